using JoinFS.UI.Models;

namespace JoinFS.UI.Services;

/// <summary>Keeps the user's flight plan in the settings, so it is there after a restart.</summary>
public sealed class SettingsFlightPlanStore(ISettingsStore settings) : IFlightPlanStore
{
    /// <summary>Blank until a plan is saved.</summary>
    public FlightPlanData Load() => settings.Load().FlightPlan ?? new("", "", "", "", "", "", "", "");

    public void Save(FlightPlanData plan)
    {
        var current = settings.Load();
        current.FlightPlan = plan;
        settings.Save(current);
    }
}
