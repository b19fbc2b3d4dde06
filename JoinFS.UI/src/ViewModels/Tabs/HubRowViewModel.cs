using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One hub of the Hubs table. The row lives while its hub is listed, so its expansion survives
/// refreshes; Update swaps in the hub's latest state.
/// </summary>
public sealed partial class HubRowViewModel : ObservableObject
{
    private readonly HubsViewModel _owner;

    [ObservableProperty] private bool _isExpanded;

    internal HubRowViewModel(HubsViewModel owner) => _owner = owner;

    public HubInfo Hub { get; private set; } = null!;

    /// <summary>True while the session is on this hub (joining or joined).</summary>
    public bool IsJoined { get; private set; }

    public bool IsBookmarked { get; private set; }

    internal void Update(HubInfo hub, bool isJoined, bool isBookmarked)
    {
        if (hub == Hub && isJoined == IsJoined && isBookmarked == IsBookmarked) return;
        Hub = hub;
        IsJoined = isJoined;
        IsBookmarked = isBookmarked;
        // Every shown value follows from these three, so all bindings read again.
        OnPropertyChanged(string.Empty);
        JoinCommand.NotifyCanExecuteChanged();
    }

    public string Name => Hub.Name;
    public HubStatus Status => Hub.Status;
    public string StatusText => Loc.T(Hub.Status.ToString());
    public bool IsOnline => Hub.Status == HubStatus.Online;
    public bool IsGlobal => Hub.Status == HubStatus.Global;
    public bool IsOffline => Hub.Status == HubStatus.Offline;
    public bool HasPassword => Hub.HasPassword;
    public int Users => Hub.Users;
    public int Aircraft => Hub.Aircraft;
    public string Version => Hub.Version;
    public string About => Hub.About;
    public string VoiceServer => Hub.VoiceServer;
    public string NextEvent => Hub.NextEvent;
    public bool IsIgnored => Hub.Ignored;

    public string AutomationName => Loc.F("{0}, {1}, {2} users", Name, StatusText, Users);

    public string JoinText => IsJoined ? Loc.T("Leave") : Loc.T("Join");
    public string BookmarkText => IsBookmarked ? Loc.T("Remove bookmark") : Loc.T("Bookmark");
    public string IgnoreText => IsIgnored ? Loc.T("Unignore") : Loc.T("Ignore");

    [RelayCommand]
    private void ToggleExpand() => IsExpanded = !IsExpanded;

    /// <summary>As in onboarding's list, an offline hub is not joinable.</summary>
    private bool CanJoin => IsJoined || (Hub.CanJoin && !IsOffline);

    [RelayCommand(CanExecute = nameof(CanJoin))]
    private void Join() => _owner.Join(this);

    /// <summary>A double-click joins the hub; on the joined hub it does nothing.</summary>
    public Task JoinOnDoubleClickAsync()
    {
        if (!IsJoined && CanJoin) _owner.Join(this);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void ToggleBookmark() => _owner.ToggleBookmark(this);

    [RelayCommand]
    private void ToggleIgnore() => _owner.ToggleIgnore(this);
}
