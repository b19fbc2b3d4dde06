/*
 * Holds the eight plan fields for editing. They are filled from the flight plan store when built,
 * and Save writes them back trimmed. Save reports whether the stored plan is blank, in which case
 * none is filed. A plan fetched through the SimBrief prompt overlay goes through Fill and then
 * Save, so it replaces both the form and the stored plan at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The user's flight plan: loaded from the store, edited here and saved back. A plan fetched from
/// SimBrief fills the fields and is saved at once.
/// </summary>
public sealed partial class FlightPlanViewModel : ObservableObject
{
    private readonly IFlightPlanStore _store;
    private readonly ISimBriefClient _simBrief;
    private readonly IShell _shell;
    private readonly ProfileViewModel _profile;

    [ObservableProperty] private string _callsign = "";
    [ObservableProperty] private string _type = "";
    [ObservableProperty] private string _rules = "";
    [ObservableProperty] private string _from = "";
    [ObservableProperty] private string _to = "";
    [ObservableProperty] private string _altitude = "";
    [ObservableProperty] private string _route = "";
    [ObservableProperty] private string _remarks = "";
    [ObservableProperty] private string _statusText = "";

    public FlightPlanViewModel(AppServices services, IShell shell, ProfileViewModel profile)
    {
        _store = services.FlightPlans;
        _simBrief = services.SimBrief;
        _shell = shell;
        _profile = profile;
        Fill(_store.Load());
    }

    private void Fill(FlightPlanData plan)
    {
        Callsign = plan.Callsign;
        Type = plan.Type;
        Rules = plan.Rules;
        From = plan.From;
        To = plan.To;
        Altitude = plan.Altitude;
        Route = plan.Route;
        Remarks = plan.Remarks;
    }

    [RelayCommand]
    private void Save()
    {
        // Trimming happens only here, so the fields keep what was typed while the stored plan
        // holds the trimmed text.
        var plan = new FlightPlanData(Callsign.Trim(), Type.Trim(), Rules.Trim(), From.Trim(), To.Trim(),
            Altitude.Trim(), Route.Trim(), Remarks.Trim());
        _store.Save(plan);
        // IsBlank is read from the trimmed plan, so fields holding only spaces are judged as they
        // are saved.
        StatusText = plan.IsBlank ? Loc.T("Saved. The plan is blank, so none is filed.") : Loc.T("Flight plan saved and filed.");
    }

    /// <summary>Opens the SimBrief prompt; the plan it fetches replaces this one.</summary>
    [RelayCommand]
    public void LoadFromSimbrief() =>
        _shell.ShowOverlay(new SimbriefPromptViewModel(_simBrief, _profile, plan =>
        {
            // Fill must come first, because Save reads the properties; in the other order the old
            // fields would be saved.
            Fill(plan);
            Save();
        }));
}
