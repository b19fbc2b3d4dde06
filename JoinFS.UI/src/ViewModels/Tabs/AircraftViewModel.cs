/*
 * Lists the aircraft the simulator service reports, one reused row per aircraft id. Poll fetches
 * the list, updates the existing rows and drops those whose ids are gone. Rebuild then filters out
 * far aircraft whose source box is clear, sorts with the current column and reconciles the result
 * into Rows. Row actions come back here: track and ignore go to the simulator service and re-poll
 * at once, while the model actions open overlays through the shell.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Every aircraft the engine knows: the user's, the simulator's, the session's and played-back ones.
/// Aircraft beyond range (IsFar) are listed only when the include box of their source is ticked.
/// </summary>
public sealed partial class AircraftViewModel : ObservableObject, IPolled
{
    private readonly AppServices _services;
    private readonly IShell _shell;
    private readonly SortController<AircraftRowViewModel> _sort;
    /// <summary>
    /// Keeping rows by id means a row that is opened stays the same object, and so stays open,
    /// while its data updates.
    /// </summary>
    private readonly Dictionary<string, AircraftRowViewModel> _rowsById = new();

    /// <summary>
    /// The plain count when every row is visible, or the visible count of the total otherwise, e.g.
    /// "2 of 3".
    /// </summary>
    [ObservableProperty] private string _totalString = "0";
    [ObservableProperty] private bool _includeAllHubAircraft;
    [ObservableProperty] private bool _includeAllSimulatorAircraft;

    public AircraftViewModel(AppServices services, IShell shell)
    {
        _services = services;
        _shell = shell;
        // Rebuild is the callback run when the sort changes, and "hub" is the initial sort key.
        _sort = new SortController<AircraftRowViewModel>(Rebuild, "hub");
        HubColumn = _sort.Add("hub", Loc.T("Hub"), r => r.Hub);
        LogonColumn = _sort.Add("logon", Loc.T("Logon"), r => r.Logon);
        StatusColumn = _sort.Add("status", Loc.T("Status"), r => r.Status);
        SimulatorColumn = _sort.Add("simulator", Loc.T("Simulator"), r => r.Simulator);
        ApproachColumn = _sort.Add("approach", Loc.T("Approach"), r => r.Approach);
        TrackerColumn = _sort.Add("tracker", Loc.T("Tracker"), r => r.Tracker);
        OwnerColumn = _sort.Add("owner", Loc.T("Owner"), r => r.Owner);
        Poll();
    }

    public SortColumn HubColumn { get; }
    public SortColumn LogonColumn { get; }
    public SortColumn StatusColumn { get; }
    public SortColumn SimulatorColumn { get; }
    public SortColumn ApproachColumn { get; }
    public SortColumn TrackerColumn { get; }
    public SortColumn OwnerColumn { get; }

    public string StatusHeaderTooltip =>
        Loc.T("Far: beyond the range aircraft are shown in. Failed: no model could be matched.");

    public ObservableCollection<AircraftRowViewModel> Rows { get; } = new();

    /// <summary>
    /// Ticking either box only filters the kept rows again; no new data is fetched.
    /// </summary>
    partial void OnIncludeAllHubAircraftChanged(bool value) => Rebuild();

    partial void OnIncludeAllSimulatorAircraftChanged(bool value) => Rebuild();

    public void Poll()
    {
        var listed = new HashSet<string>();
        foreach (var aircraft in _services.Simulator.GetAircraft())
        {
            // When an id appears twice in one listing, the first occurrence is kept and later ones
            // are skipped.
            if (!listed.Add(aircraft.Id)) continue;
            if (_rowsById.TryGetValue(aircraft.Id, out var row)) row.Update(aircraft);
            else _rowsById[aircraft.Id] = new AircraftRowViewModel(aircraft, this);
        }
        // ToList copies the stale ids first, because removing from the dictionary while
        // enumerating its keys would throw.
        foreach (var gone in _rowsById.Keys.Except(listed).ToList())
            _rowsById.Remove(gone);
        Rebuild();
    }

    /// <summary>
    /// Near aircraft always show. A far aircraft shows only when the box of its source is ticked,
    /// but far aircraft from any other source always show.
    /// </summary>
    private bool Includes(AircraftInfo aircraft) => !aircraft.IsFar || aircraft.Source switch
    {
        AircraftSource.Network => IncludeAllHubAircraft,
        AircraftSource.Simulator => IncludeAllSimulatorAircraft,
        _ => true,
    };

    private void Rebuild()
    {
        List<AircraftRowViewModel> visible = [.. _rowsById.Values.Where(r => Includes(r.Aircraft))];
        CollectionSync.Reconcile(Rows, [.. _sort.Apply(visible)]);
        // The total counts hidden rows too. E.g. with three rows, one of them a far network
        // aircraft, and the hub box clear, this reads "2 of 3".
        TotalString = visible.Count == _rowsById.Count
            ? visible.Count.ToString()
            : Loc.F("{0} of {1}", visible.Count, _rowsById.Count);
    }

    internal void SetTracked(AircraftRowViewModel row, bool tracked)
    {
        // The re-poll brings in the changed state, and with it the new button labels, without
        // waiting for the next poll.
        _services.Simulator.SetTracked(row.Aircraft.Id, tracked);
        Poll();
    }

    internal void SetIgnored(AircraftRowViewModel row, bool ignored)
    {
        _services.Simulator.SetIgnored(row.Aircraft.Id, ignored);
        Poll();
    }

    /// <summary>The substitute is chosen for the model the aircraft's owner asked for.</summary>
    internal async Task SubstituteAsync(AircraftRowViewModel row)
    {
        var target = new ModelTarget(row.Aircraft.OriginalModel);
        // Awaited before the overlay opens, so the overlay starts with the current substitute.
        var current = await _services.Models.GetCurrentAsync(target);
        _shell.ShowOverlay(new SubstituteViewModel(target, current, _services.Models));
    }

    internal void AdjustHeight(AircraftRowViewModel row) =>
        _shell.ShowOverlay(new AdjustHeightViewModel(row.Aircraft.Model, _services.Simulator));

    internal void ExplainMatch(AircraftRowViewModel row) =>
        _shell.ShowOverlay(new ExplainMatchViewModel(_services.Simulator.ExplainMatch(row.Aircraft.Id)));

    internal void ShowVariables(AircraftRowViewModel row) =>
        _shell.ShowOverlay(new VariablesOverlayViewModel(row.Aircraft.Model, _services.Variables, _services.Models, _services.Platform));
}
