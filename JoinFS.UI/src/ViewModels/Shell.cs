using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels;

/// <summary>The pages, in the order of the sidebar.</summary>
public enum TabId { Home, Hubs, Session, Aircraft, Objects, Models, FlightPlan, Recorder, Chat, Monitor, Settings }

/// <summary>What pages and overlays ask of the main window.</summary>
public interface IShell
{
    /// <summary>Shows <paramref name="overlay"/> over the current one until it closes.</summary>
    void ShowOverlay(OverlayViewModel overlay);
    void GoTo(TabId tab);
    /// <summary>Joins through the network session, asking for a password when the hub needs one; a failure shows as a notice.</summary>
    void Join(JoinTarget target);
}

/// <summary>A page the shell polls every 250 ms.</summary>
public interface IPolled
{
    void Poll();
}

/// <summary>A page told each time it becomes the current page.</summary>
public interface IShownAware
{
    void OnShown();
}
