using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Interactive first-run walkthrough: welcome (name), simulator folder + aircraft scan, pick a default
/// network. Every step can be skipped, and IsDismissable = false keeps it open through any overlay
/// click-away.
/// </summary>
public sealed partial class OnboardingViewModel : OverlayViewModel
{
    private readonly ProfileViewModel _profile;
    private readonly IModelScanSource _modelScan;
    private readonly IXPlaneScanSource _xplaneScan;
    private readonly IHubDirectory _hubDirectory;
    private readonly bool _isXPlaneBuild;
    private readonly System.Func<bool> _isSimulatorConnected;
    private readonly IPlatform _platform;
    private readonly System.Action<HubInfo?> _finished;
    /// <summary>The folder the simulator source already knows — when there is one, the Simulator step
    /// is left out.</summary>
    private readonly string _knownFolder;
    private readonly Dictionary<string, OnboardingHubRow> _rowsById = new();
    /// <summary>The joinable networks, ordered by name; the picker shows them in the current sort order.</summary>
    private List<OnboardingHubRow> _joinable = new();
    private readonly SortController<OnboardingHubRow> _sort;

    /// <summary>Nicknames shorter than this keep the Welcome step from advancing.</summary>
    public const int MinNicknameLength = 2;

    public OnboardingViewModel(ProfileViewModel profile, IModelScanSource modelScan,
        IXPlaneScanSource xplaneScan, IHubDirectory hubDirectory, bool isXPlaneBuild,
        System.Func<bool> isSimulatorConnected, IPlatform platform, System.Action<HubInfo?> finished)
    {
        _profile = profile;
        _modelScan = modelScan;
        _xplaneScan = xplaneScan;
        _hubDirectory = hubDirectory;
        _isXPlaneBuild = isXPlaneBuild;
        _isSimulatorConnected = isSimulatorConnected;
        _platform = platform;
        _finished = finished;
        _knownFolder = (isXPlaneBuild ? xplaneScan.SimFolder : modelScan.SimFolder).Trim();
        // The field opens with the known folder already in it, so a user setting up a second install only
        // edits the path (e.g. swaps D: for E:) instead of retyping the whole locator.
        _folder = _knownFolder;
        // The sort controller calls Rebuild whenever the sort changes, and it starts on "users".
        // It has to exist before Refresh, because Rebuild applies it.
        _sort = new SortController<OnboardingHubRow>(Rebuild, "users");
        NameColumn = _sort.Add("name", Loc.T("Name"), r => r.Name);
        StatusColumn = _sort.Add("status", Loc.T("Status"), r => r.Status);
        UsersColumn = _sort.Add("users", Loc.T("Users"), r => r.Users, descending: true);
        AircraftColumn = _sort.Add("aircraft", Loc.T("Aircraft"), r => r.Aircraft, descending: true);
        // This runs last because Rebuild needs the sort controller and all four columns to be set
        // up.
        Refresh();
    }

    public override string Title => Loc.T("Welcome to JoinFS");

    public override bool IsDismissable => false;

    // ----- Steps -----

    /// <summary>The wizard's steps for this particular run — the Simulator step only exists when the
    /// simulator source hasn't already found an install (otherwise there'd be nothing useful to ask).</summary>
    private IReadOnlyList<OnboardingStep> Steps =>
        _knownFolder.Length > 0
            ? [OnboardingStep.Welcome, OnboardingStep.Hubs]
            : [OnboardingStep.Welcome, OnboardingStep.Simulator, OnboardingStep.Hubs];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWelcome), nameof(IsSimulator), nameof(IsHubs), nameof(StepText), nameof(CanGoBack))]
    [NotifyCanExecuteChangedFor(nameof(NextCommand), nameof(BackCommand), nameof(ConnectCommand))]
    private OnboardingStep _step = OnboardingStep.Welcome;

    public bool IsWelcome => Step == OnboardingStep.Welcome;
    public bool IsSimulator => Step == OnboardingStep.Simulator;
    public bool IsHubs => Step == OnboardingStep.Hubs;
    /// <summary>
    /// For example, the Hubs step reads "Step 2 of 2" when a folder is already known, and "Step 3
    /// of 3" otherwise.
    /// </summary>
    public string StepText => Loc.F("Step {0} of {1}", Steps.ToList().IndexOf(Step) + 1, Steps.Count);

    /// <summary>The nickname entered on the Welcome step.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(NextCommand))]
    private string _nickname = "";

    // ----- SimBrief identity -----

    /// <summary>A Welcome-step choice, Use / Don't use; when set, a SimBrief username is required to
    /// go on.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NoSimbrief))]
    [NotifyCanExecuteChangedFor(nameof(NextCommand))]
    private bool _usesSimbrief;

    /// <summary>Inverse of UsesSimbrief, for the "Don't use it" option.</summary>
    public bool NoSimbrief => !UsesSimbrief;

    [RelayCommand]
    private void UseSimbrief() => UsesSimbrief = true;

    [RelayCommand]
    private void DropSimbrief() => UsesSimbrief = false;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(NextCommand))]
    private string _simbriefUsername = "";

    // ----- Simulator step -----

    /// <summary>The model scan's folder prompt; empty for the X-Plane build.</summary>
    public string FolderHint => _isXPlaneBuild ? "" : _modelScan.FolderPrompt;
    public bool HasFolderHint => FolderHint.Length > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FolderError), nameof(HasFolderError))]
    [NotifyCanExecuteChangedFor(nameof(NextCommand))]
    private string _folder = "";

    /// <summary>Set only for the X-Plane build, and only once the path isn't an install at all.</summary>
    public string? FolderError =>
        _isXPlaneBuild && Folder.Trim().Length > 0 && !_xplaneScan.IsValidInstall(Folder.Trim())
            ? XPlaneFolderText.NotAnInstall
            : null;
    public bool HasFolderError => FolderError != null;

    [RelayCommand]
    private async Task BrowseAsync()
    {
        var picked = await _platform.PickFolderAsync(_isXPlaneBuild
            ? Loc.T("Select the root X-Plane folder")
            : Loc.T("Select the main simulator folder"));
        // A null result means the picker was cancelled, so the typed folder stays.
        if (picked != null) Folder = picked;
    }

    private bool CanScan => Folder.Trim().Length > 0 && FolderError == null;

    // ----- Hubs step -----

    public SortColumn NameColumn { get; }
    public SortColumn StatusColumn { get; }
    public SortColumn UsersColumn { get; }
    public SortColumn AircraftColumn { get; }
    public ObservableCollection<OnboardingHubRow> Hubs { get; } = new();
    public bool HasHubs => Hubs.Count > 0;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private OnboardingHubRow? _selectedHub;

    /// <summary>Reloads the joinable networks from the hub list, keeping the existing rows of hubs that
    /// are still listed.</summary>
    public void Refresh()
    {
        var joinable = new List<OnboardingHubRow>();
        var added = new HashSet<string>();
        var hubs = _hubDirectory.GetHubs()
            .Where(h => h.CanJoin && !h.Ignored
                        && (h.Status is HubStatus.Online or HubStatus.Unknown or HubStatus.Global))
            .OrderBy(h => h.Name, System.StringComparer.OrdinalIgnoreCase);
        foreach (var hub in hubs)
        {
            // Only the first hub with a given Id is shown.
            if (!added.Add(hub.Id)) continue;
            // An existing row object is reused, so a selected row stays selected across refreshes
            // instead of failing the Contains check in Rebuild.
            if (_rowsById.TryGetValue(hub.Id, out var existing)) existing.Update(hub);
            else _rowsById[hub.Id] = existing = new OnboardingHubRow(hub);
            joinable.Add(existing);
        }
        // The keys are copied first because removing from the dictionary while enumerating its
        // keys would throw.
        foreach (var id in _rowsById.Keys.Except(added).ToList())
            _rowsById.Remove(id);

        _joinable = joinable;
        Rebuild();
    }

    /// <summary>Re-renders the picker from the joinable list, in the current sort order.</summary>
    private void Rebuild()
    {
        CollectionSync.Reconcile(Hubs, [.. _sort.Apply(_joinable)]);
        // A selection whose hub left the list is cleared, which also disables ConnectCommand.
        if (SelectedHub != null && !Hubs.Contains(SelectedHub)) SelectedHub = null;
        // HasHubs has no backing field, so its change has to be raised by hand.
        OnPropertyChanged(nameof(HasHubs));
    }

    private bool CanConnect => IsHubs && SelectedHub != null;

    [RelayCommand(CanExecute = nameof(CanConnect))]
    private void Connect() => Complete(SelectedHub?.Hub);

    [RelayCommand]
    private void Skip() => Complete(null);

    // ----- Navigation -----

    public bool CanGoBack => Step > 0;

    /// <summary>
    /// The Hubs step never allows Next, since it is the last step and Next would index past the end
    /// of Steps. An empty folder passes the Simulator step because FolderError is null for empty
    /// input, so the user can go on without a folder.
    /// </summary>
    private bool CanNext => Step switch
    {
        OnboardingStep.Welcome => Nickname.Trim().Length >= MinNicknameLength
                                  && (!UsesSimbrief || !string.IsNullOrWhiteSpace(SimbriefUsername)),
        OnboardingStep.Simulator => FolderError == null,
        _ => false,
    };

    [RelayCommand(CanExecute = nameof(CanNext))]
    private void Next() => Step = Steps[Steps.ToList().IndexOf(Step) + 1];

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back() => Step = Steps[Steps.ToList().IndexOf(Step) - 1];

    /// <summary>Applies the nickname and folder, starts the first scan when the folder is usable, closes
    /// the wizard, then hands <paramref name="hub"/> (null unless a hub was connected) to the host.</summary>
    private void Complete(HubInfo? hub)
    {
        // The SimBrief username is passed only when the user chose to use it; text typed before
        // switching to "Don't use" is dropped.
        _profile.CompleteOnboarding(Nickname, UsesSimbrief ? SimbriefUsername : null);
        var folder = Folder.Trim();
        // The folder is saved only when it differs from the one the source already knew.
        if (folder.Length > 0 && !XPlaneFolderText.Same(folder, _knownFolder))
        {
            if (_isXPlaneBuild) _xplaneScan.SaveFolder(folder);
            else _modelScan.SaveFolder(folder);
        }
        // The scan runs even when the folder equals the known one, as long as it is non-empty and
        // has no error.
        if (CanScan) StartScan(folder);
        // The overlay closes before the host gets the hub, so the host acts with the wizard
        // already gone.
        Close();
        _finished(hub);
    }

    /// <summary>Kicks off the simulator's folder scan with whatever's known right now, or — for the MSFS
    /// build with no connection yet — records that the next successful connect should perform one
    /// (<see cref="ProfileViewModel.ModelScanOnConnect"/>).</summary>
    private void StartScan(string folder)
    {
        if (_isXPlaneBuild)
        {
            // Only CSL packs that are not linked are passed as extra add-ons.
            var extraAddOns = _xplaneScan.CslPacks(folder).Where(p => !p.Linked).Select(p => p.Name).ToArray();
            _xplaneScan.Scan(folder, [], extraAddOns);
        }
        else if (_isSimulatorConnected())
        {
            var addOnKeys = _modelScan.AddOns.Where(a => a.Selected).Select(a => a.Key).ToArray();
            // Initial subfolders are passed only when the source lists subfolders; otherwise the
            // list is empty.
            _modelScan.Scan(folder, _modelScan.ListsSubfolders ? _modelScan.InitialSubfolders : [],
                addOnKeys, _modelScan.AdditionalFolders);
        }
        else
        {
            // No live connection — the scan is deferred to the next successful connect.
            _profile.ModelScanOnConnect = true;
        }
    }
}
