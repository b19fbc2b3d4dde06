/*
 * Builds the main window's view model from the app services. Every page is created once and kept
 * for the app's lifetime, and the connector nodes are wired to their toggle commands. Overlays are
 * kept in a list used as a stack: Overlay always shows the last entry, and closing any overlay
 * falls back to the one beneath it. The notice bar shows one message at a time, and each new
 * notice replaces the last. Poll, called from outside, refreshes the nodes, the notices, the
 * address book, the hub tip and the chat badge, and then every page that implements IPolled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.ViewModels;

/// <summary>
/// The main window: sidebar pages, connector nodes, hub picker, notice bar and the overlay host.
/// Overlays stack; the last one shown is on top until it closes.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IShell
{
    private readonly AppServices _services;
    /// <summary>
    /// Holds one instance per tab. GoTo indexes this dictionary, so a TabId with no entry would
    /// throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<TabId, object> _pages = new();
    private readonly List<OverlayViewModel> _overlays = new();
    /// <summary>
    /// Set only when the offered version is newer than the running one. OpenReleases then links to
    /// it rather than to the general download page.
    /// </summary>
    private readonly UpdateInfo? _update;
    /// <summary>
    /// Both pages are also kept as typed fields, because LoadFlightPlan and PollShortcuts call into
    /// them directly.
    /// </summary>
    private readonly FlightPlanViewModel _flightPlanPage;
    private readonly SettingsViewModel _settingsPage;

    public MainViewModel(AppServices services)
    {
        _services = services;
        Profile = new ProfileViewModel(services.Settings);
        AddressBook = new AddressBookViewModel(services.Hubs, services.Settings);
        Simulator = new ConnectorNodeViewModel(services.Simulator, ToggleSimulatorCommand);
        Network = new ConnectorNodeViewModel(services.Network, ToggleNetworkCommand);
        FlightPlan = new ConnectorNodeViewModel(services.SimBriefLink, ShowFlightPlanCommand);
        FlightPlanStatus = new FlightPlanStatus(services.FlightPlans);
        // The flight-plan node starts hidden unless a plan is already filed; Poll keeps the two in
        // step afterwards.
        FlightPlan.IsVisible = FlightPlanStatus.IsFiled;
        Version = services.AppInfo.Version;

        // These are created before the page table, so the typed fields and the table hold the same
        // instances.
        _flightPlanPage = new FlightPlanViewModel(services, this, Profile);
        _settingsPage = new SettingsViewModel(services, this, Profile);
        _pages[TabId.Home] = new HomeViewModel(services);
        _pages[TabId.Hubs] = new HubsViewModel(services, this);
        _pages[TabId.Session] = new SessionViewModel(services);
        _pages[TabId.Aircraft] = new AircraftViewModel(services, this);
        _pages[TabId.Objects] = new ObjectsViewModel(services, this);
        _pages[TabId.Models] = new ModelMatchingViewModel(services.Models, this);
        _pages[TabId.FlightPlan] = _flightPlanPage;
        _pages[TabId.Recorder] = new RecorderViewModel(services);
        _pages[TabId.Chat] = new ChatViewModel(services);
        _pages[TabId.Monitor] = new MonitorViewModel(services);
        _pages[TabId.Settings] = _settingsPage;
        NavItems = new ObservableCollection<NavItemViewModel>(
        [
            Nav(TabId.Home, "Home", "IconHome"),
            Nav(TabId.Hubs, "Hubs", "IconHubs"),
            Nav(TabId.Session, "Session", "IconSession"),
            Nav(TabId.Aircraft, "Aircraft", "IconAircraft"),
            Nav(TabId.Objects, "Objects", "IconObjects"),
            Nav(TabId.Models, "Models", "IconModels"),
            Nav(TabId.FlightPlan, "Flight Plan", "IconFlightPlan"),
            Nav(TabId.Recorder, "Recorder", "IconRecorder"),
            Nav(TabId.Chat, "Chat", "IconChat"),
            Nav(TabId.Monitor, "Monitor", "IconMonitor"),
            Nav(TabId.Settings, "Settings", "IconSettings"),
        ]);
        // Makes CurrentPage non-null from the start and marks the Home item active.
        GoTo(TabId.Home);
        UpdateHubTip();

        // Overlays stack, so the update offer waits under onboarding until the wizard is done.
        var update = services.Updates.CheckForUpdate();
        // Both version strings must parse, and the offered one must be strictly greater. An equal
        // version or an unparsable string shows no offer. E.g. an offered 3.2.1 against a running
        // 3.2.0 compares greater, so the offer is shown.
        if (update != null && System.Version.TryParse(update.Version, out var offered)
            && System.Version.TryParse(Version, out var running) && offered > running)
        {
            _update = update;
            IsUpdateAvailable = true;
            ShowOverlay(new UpdateAvailableViewModel(update, services.Platform,
                () => UiHost.Log("Update " + update.Version + " offer closed")));
        }
        if (!Profile.HasNickname)
            ShowOverlay(new OnboardingViewModel(Profile, services.ModelScan, services.XPlaneScan, services.Hubs,
                services.AppInfo.IsXPlaneBuild, () => services.Simulator.State == ConnectionState.Connected,
                services.Platform, hub =>
                {
                    // A null hub, meaning none was chosen in the wizard, joins nothing.
                    if (hub != null) Join(JoinTarget.ForHub(hub));
                }));
    }

    /// <summary>
    /// Each item's command captures its own tab, so a click calls GoTo for that tab. The titles are
    /// localized once, when the items are created.
    /// </summary>
    private NavItemViewModel Nav(TabId tab, string title, string iconKey) =>
        new(tab, Loc.T(title), iconKey, new RelayCommand(() => GoTo(tab)));

    public ProfileViewModel Profile { get; }
    public ObservableCollection<NavItemViewModel> NavItems { get; }
    public AddressBookViewModel AddressBook { get; }
    public ConnectorNodeViewModel Simulator { get; }
    public ConnectorNodeViewModel Network { get; }
    public ConnectorNodeViewModel FlightPlan { get; }
    public FlightPlanStatus FlightPlanStatus { get; }
    public string Version { get; }
    /// <summary>
    /// Set once in the constructor; it raises no change notification, as it never changes
    /// afterwards.
    /// </summary>
    public bool IsUpdateAvailable { get; }

    [ObservableProperty] private object? _currentPage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOverlay))]
    private OverlayViewModel? _overlay;

    public bool HasOverlay => Overlay != null;

    [ObservableProperty] private string _hubTip = "";

    // ----- Navigation -----

    public void GoTo(TabId tab)
    {
        CurrentPage = _pages[tab];
        // Leaves exactly one item active: the one whose tab matches.
        foreach (var item in NavItems) item.IsActive = item.Tab == tab;
    }

    partial void OnCurrentPageChanged(object? value)
    {
        // The generated setter ignores an equal value, so choosing the page already shown does not
        // call OnShown a second time.
        if (value is IShownAware shown) shown.OnShown();
    }

    // ----- Overlays -----

    public void ShowOverlay(OverlayViewModel overlay)
    {
        // The overlay is subscribed here and unsubscribed in OnOverlayClosed, so it is listened to
        // only while it is open.
        overlay.CloseRequested += OnOverlayClosed;
        _overlays.Add(overlay);
        Overlay = overlay;
    }

    private void OnOverlayClosed(object? sender, EventArgs e)
    {
        var overlay = (OverlayViewModel)sender!;
        overlay.CloseRequested -= OnOverlayClosed;
        _overlays.Remove(overlay);
        // The closing overlay is removed wherever it sits in the stack, not only from the top. The
        // view then shows the new last entry, or null when none is left. E.g. with the update
        // offer and onboarding both open, closing onboarding shows the offer again.
        Overlay = _overlays.LastOrDefault();
    }

    /// <summary>A click outside the overlay: closes it only when it is dismissable.</summary>
    [RelayCommand]
    private void DismissOverlay()
    {
        // Does nothing when no overlay is open or the top one is not dismissable.
        if (Overlay is { IsDismissable: true } overlay) overlay.Close();
    }

    // ----- Notice -----

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotice))]
    private string _noticeText = "";

    [ObservableProperty] private bool _noticeIsProblem;

    /// <summary>
    /// A notice shows while its text is non-empty; DismissNotice hides it by clearing the text.
    /// </summary>
    public bool HasNotice => NoticeText.Length > 0;

    private void ShowNotice(string text, bool isProblem)
    {
        NoticeText = text;
        NoticeIsProblem = isProblem;
    }

    [RelayCommand]
    private void DismissNotice() => NoticeText = "";

    // ----- Connector nodes -----

    [RelayCommand]
    private void ToggleSimulator()
    {
        // Any state other than Disconnected, Connected included, resets instead, so one command
        // both connects and disconnects.
        if (_services.Simulator.State == ConnectionState.Disconnected) _services.Simulator.Connect();
        else _services.Simulator.Reset();
        // The node reads the new state at once, rather than waiting for the next Poll.
        Simulator.Refresh();
    }

    /// <summary>Leaves the session, or joins the hub picker's choice.</summary>
    [RelayCommand]
    private void ToggleNetwork()
    {
        if (_services.Network.State != ConnectionState.Disconnected)
        {
            _services.Network.Reset();
            Network.Refresh();
            UpdateHubTip();
        }
        else if (AddressBook.Chosen is { } target) Join(target);
        else ShowNotice(Loc.T("Choose a hub, mesh code or address to join."), true);
    }

    /// <summary>
    /// The first attempt is made without a password. Only PasswordRequired opens the prompt, whose
    /// confirm retries with the typed password and passes that second result to Joined; any other
    /// result goes to Joined at once.
    /// </summary>
    public void Join(JoinTarget target)
    {
        var result = _services.Network.Join(target);
        if (result == JoinResult.PasswordRequired)
            ShowOverlay(new PasswordPromptViewModel(target.Name,
                password => Joined(target, _services.Network.Join(target, password))));
        else Joined(target, result);
    }

    private void Joined(JoinTarget target, JoinResult result)
    {
        if (result == JoinResult.Joined)
        {
            // Clears only a problem notice, such as one left by an earlier failed join; an
            // information notice stays.
            AddressBook.Remember(target);
            if (NoticeIsProblem) DismissNotice();
        }
        else if (result == JoinResult.WrongPassword) ShowNotice(Loc.F("Wrong password for {0}.", target.Name), true);
        else ShowNotice(Loc.F("Could not join {0}.", target.Name), true);
        // Runs for every outcome, so the node and the tip match the network's state after the
        // attempt.
        Network.Refresh();
        UpdateHubTip();
    }

    /// <summary>
    /// Chooses from three cases in order: a current session, reported as joined or joining
    /// according to the node's IsConnected; else a chosen target that is not yet joined; else a
    /// prompt to pick one.
    /// </summary>
    private void UpdateHubTip() => HubTip = _services.Network.Current is { } current
        ? (Network.IsConnected ? Loc.F("Joined {0}", current.Name) : Loc.F("Joining {0}…", current.Name))
        : AddressBook.Chosen is { } chosen
            ? Loc.F("{0} — click the network node to join", chosen.Name)
            : Loc.T("Pick a hub, or type a mesh code or an address");

    [RelayCommand]
    private void ShowFlightPlan() => GoTo(TabId.FlightPlan);

    [RelayCommand]
    private void LoadFlightPlan() => _flightPlanPage.LoadFromSimbrief();

    [RelayCommand]
    private void OpenReleases() => _services.Platform.OpenUrl(_update?.Url ?? _services.AppInfo.DownloadUrl);

    // ----- Polling -----

    public void Poll()
    {
        // Read before Simulator.Poll, so the step from not connected to connected can be told
        // apart from staying connected.
        var wasConnected = Simulator.IsConnected;
        Simulator.Poll();
        // The deferred scan runs only on that step, and only while the profile still asks for it.
        if (!wasConnected && Simulator.IsConnected && Profile.ModelScanOnConnect) RunDeferredScan();
        Network.Poll();
        FlightPlan.Poll();
        FlightPlanStatus.Refresh();
        FlightPlan.IsVisible = FlightPlanStatus.IsFiled;
        // Each Take call gives at most one item per poll. Messages show as problems and statuses
        // as plain notices; a status taken in the same poll replaces the message.
        if (_services.Messages.TakeMessage() is { } message) ShowNotice(message, true);
        if (_services.Messages.TakeStatus() is { } status) ShowNotice(status, false);
        // Every true result stacks a new installer overlay.
        if (_services.PluginInstaller.TakeInstallRequest())
            ShowOverlay(new InstallXPlanePluginViewModel(_services.PluginInstaller, _services.Platform));
        AddressBook.Refresh();
        UpdateHubTip();
        // Only the Chat item carries the unread badge.
        foreach (var item in NavItems.Where(n => n.Tab == TabId.Chat)) item.HasUnread = _services.Chat.HasUnread;
        // Every page that implements IPolled is polled, whether or not it is shown.
        foreach (var page in _pages.Values.OfType<IPolled>()) page.Poll();
    }

    public void PollShortcuts() => _settingsPage.PollShortcuts();

    /// <summary>The scan onboarding left for the first connect; it stays deferred while the scanner is busy.</summary>
    private void RunDeferredScan()
    {
        var scan = _services.ModelScan;
        var addOns = scan.AddOns.Where(a => a.Selected).Select(a => a.Key).ToArray();
        // Subfolders are passed only when the scanner lists them, and an empty list otherwise.
        // When Scan returns false the flag stays set, so the next connect tries again.
        if (scan.Scan(scan.SimFolder, scan.ListsSubfolders ? scan.InitialSubfolders : [], addOns, scan.AdditionalFolders))
            Profile.ModelScanOnConnect = false;
    }
}
