/*
 * Tells whether the flight-plan store holds a non-blank plan, and gives a localized label for it.
 * The constructor loads the plan once; later changes are seen only when a caller runs Refresh,
 * which also raises Text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels;

/// <summary>Whether a flight plan is filed, for the flight-plan node.</summary>
public sealed partial class FlightPlanStatus : ObservableObject
{
    private readonly IFlightPlanStore _store;

    public FlightPlanStatus(IFlightPlanStore store)
    {
        _store = store;
        Refresh();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Text))]
    private bool _isFiled;

    public string Text => IsFiled ? Loc.T("Filed") : Loc.T("Not filed");

    public void Refresh() => IsFiled = !_store.Load().IsBlank;
}
