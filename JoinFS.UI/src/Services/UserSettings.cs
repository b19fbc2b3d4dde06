using JoinFS.UI.Models;

namespace JoinFS.UI.Services;

/// <summary>What the program keeps for the user between starts (see JsonSettingsStore).</summary>
public sealed class UserSettings
{
    /// <summary>Empty until onboarding is finished; while empty, onboarding opens at start.</summary>
    public string Nickname { get; set; } = "";
    public string SimbriefUsername { get; set; } = "";
    /// <summary>Set when the first model scan waits for the next successful simulator connect.</summary>
    public bool ModelScanOnConnect { get; set; }
    /// <summary>Ids of the bookmarked hubs.</summary>
    public List<string> Bookmarks { get; set; } = [];
    /// <summary>Ids of the ignored hubs.</summary>
    public List<string> IgnoredHubs { get; set; } = [];
    /// <summary>Joined hubs, meshes and addresses, latest first.</summary>
    public List<JoinTarget> Recent { get; set; } = [];
    public FlightPlanData? FlightPlan { get; set; }
    public Preferences Preferences { get; set; } = new();
    public List<ShortcutBinding> Shortcuts { get; set; } = [];
}
