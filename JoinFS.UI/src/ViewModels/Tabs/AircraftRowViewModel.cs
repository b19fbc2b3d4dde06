/*
 * Wraps one AircraftInfo as a row of the Aircraft table. AircraftViewModel keeps each row across
 * polls and calls Update with fresh data; Update swaps the record and raises a change for every
 * property at once. The row holds its open state and a set of action buttons. Those buttons call
 * back into the owning AircraftViewModel, which talks to the services and opens the overlays. The
 * buttons are rebuilt only when their labels would change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One aircraft of the Aircraft table. Opened, it shows the aircraft's details and its actions:
/// track and ignore it, and substitute, adjust the height, explain the match and set the variables
/// of its model.
/// </summary>
public sealed partial class AircraftRowViewModel : ObservableObject
{
    /// <summary>
    /// The table that created this row; every action is carried out through it.
    /// </summary>
    private readonly AircraftViewModel _owner;

    [ObservableProperty] private bool _isOpen;

    public AircraftRowViewModel(AircraftInfo aircraft, AircraftViewModel owner)
    {
        _owner = owner;
        Aircraft = aircraft;
        ActionGroups = Actions();
    }

    public AircraftInfo Aircraft { get; private set; }

    internal void Update(AircraftInfo aircraft)
    {
        // When the new value equals the current one under AircraftInfo's == operator, no
        // notification is raised.
        if (aircraft == Aircraft) return;
        // Only the track and ignore labels depend on the aircraft. Other changes therefore keep
        // the same action objects, and the bindings to them stay in place.
        var relink = aircraft.IsTracked != Aircraft.IsTracked || aircraft.IsIgnored != Aircraft.IsIgnored;
        Aircraft = aircraft;
        if (relink) ActionGroups = Actions();
        // Every shown value follows from the aircraft, so all bindings read again.
        OnPropertyChanged(string.Empty);
    }

    public bool IsTracked => Aircraft.IsTracked;
    public bool IsIgnored => Aircraft.IsIgnored;
    public string Hub => Aircraft.Hub;
    public string Logon => Aircraft.Logon;
    public string Status => Aircraft.Status;
    public bool IsFar => Aircraft.IsFar;
    public bool IsFailed => Aircraft.IsFailed;
    public string Simulator => Aircraft.Simulator;
    public string Approach => Aircraft.Approach;
    public string Tracker => Aircraft.Tracker;
    public string Owner => Aircraft.Owner;

    /// <summary>
    /// Failed is checked first, so an aircraft that is both failed and far shows the failed text.
    /// </summary>
    public string StatusTooltip =>
        IsFailed ? Loc.T("No model could be matched for this aircraft.")
        : IsFar ? Loc.T("Beyond the range aircraft are shown in.")
        : "";

    public string AutomationName => Loc.F("{0}, {1}", Aircraft.Callsign, Status);

    public string Squawk => Aircraft.Squawk;

    /// <summary>The bearing to the aircraft, with its distance when known.</summary>
    public string Bearing => Aircraft.Bearing is not { } bearing ? ""
        : Aircraft.DistanceNm is { } distance ? Loc.F("{0:0}° {1:0.#} nm", bearing, distance)
        : Loc.F("{0:0}°", bearing);

    public string Frequency1 => Aircraft.Com1;
    public string Frequency2 => Aircraft.Com2;
    public string OriginalModel => Aircraft.OriginalModel;
    public string FlightPlan => Aircraft.FlightPlan;
    public string Remarks => Aircraft.Remarks;

    /// <summary>
    /// Replaced as a whole on relink; the empty-name notification in Update makes bindings read the
    /// new list.
    /// </summary>
    public IReadOnlyList<ActionGroup> ActionGroups { get; private set; }

    [RelayCommand]
    private void ToggleOpen() => IsOpen = !IsOpen;

    /// <summary>
    /// The labels read IsTracked and IsIgnored when built, and each command flips the value current
    /// at click time. E.g. for a tracked aircraft the first button reads Untrack and calls
    /// SetTracked with false.
    /// </summary>
    private IReadOnlyList<ActionGroup> Actions() =>
    [
        new(Loc.T("AIRCRAFT"),
        [
            new(IsTracked ? Loc.T("Untrack") : Loc.T("Track"), new RelayCommand(() => _owner.SetTracked(this, !IsTracked))),
            new(IsIgnored ? Loc.T("Unignore") : Loc.T("Ignore"), new RelayCommand(() => _owner.SetIgnored(this, !IsIgnored))),
        ]),
        new(Loc.T("MODEL"),
        [
            new(Loc.T("Substitute Model…"), new AsyncRelayCommand(() => _owner.SubstituteAsync(this)),
                Loc.T("Choose the model shown for the model this aircraft asks for")),
            new(Loc.T("Adjust Height…"), new RelayCommand(() => _owner.AdjustHeight(this)),
                Loc.T("Raise or lower the model shown, for every aircraft using it")),
            new(Loc.T("Explain Match…"), new RelayCommand(() => _owner.ExplainMatch(this)),
                Loc.T("Why this model was chosen")),
            new(Loc.T("Variables…"), new RelayCommand(() => _owner.ShowVariables(this)),
                Loc.T("The variable files of the model shown")),
        ]),
    ];
}
