/*
 * Lists the public hubs as rows kept in a dictionary keyed by hub id, so a row, and whether it is
 * expanded, lives as long as its hub is listed. Refresh reads the hubs, the bookmarks and the
 * joined hub, updates or creates rows, and drops rows whose hubs are gone. It then calls Rebuild,
 * which hides offline hubs unless they are asked for, sorts the rest and reconciles the shown
 * collection. Poll, the constructor and the join, bookmark and ignore actions end in Refresh. A
 * sort click or the offline toggle only calls Rebuild.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The public hubs, sortable by each column, offline ones only on request, and this user's own mesh.
/// Bookmarks are kept in the settings (the hub picker lists them); ignoring goes through the directory.
/// </summary>
public sealed partial class HubsViewModel : ObservableObject, IPolled
{
    private readonly AppServices _services;
    private readonly IShell _shell;
    private readonly SortController<HubRowViewModel> _sort;
    /// <summary>
    /// Rows by hub id; a row is removed only when a Refresh no longer lists its hub.
    /// </summary>
    private readonly Dictionary<string, HubRowViewModel> _rowsById = new();

    [ObservableProperty] private int _hubCount;
    [ObservableProperty] private bool _showOfflineHubs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MeshButtonText))]
    private bool _isMeshActive;

    public HubsViewModel(AppServices services, IShell shell)
    {
        _services = services;
        _shell = shell;
        // Users is added with descending set, so the table starts sorted by users, busiest hub
        // first.
        _sort = new SortController<HubRowViewModel>(Rebuild, "users");
        NameColumn = _sort.Add("name", Loc.T("Name"), r => r.Name);
        StatusColumn = _sort.Add("status", Loc.T("Status"), r => r.Status);
        UsersColumn = _sort.Add("users", Loc.T("Users"), r => r.Users, descending: true);
        AircraftColumn = _sort.Add("aircraft", Loc.T("Aircraft"), r => r.Aircraft, descending: true);
        VersionColumn = _sort.Add("version", Loc.T("Version"), r => r.Version, descending: true);
        Refresh();
    }

    public SortColumn NameColumn { get; }
    public SortColumn StatusColumn { get; }
    public SortColumn UsersColumn { get; }
    public SortColumn AircraftColumn { get; }
    public SortColumn VersionColumn { get; }

    public ObservableCollection<HubRowViewModel> Hubs { get; } = new();

    public string MeshCode => _services.Network.MeshCode;

    public string MeshButtonText => IsMeshActive ? Loc.T("Stop Mesh") : Loc.T("Start Mesh");

    public void Poll() => Refresh();

    partial void OnShowOfflineHubsChanged(bool value) => Rebuild();

    /// <summary>Reads the hubs, the bookmarks and the session again, keeping the rows of hubs still listed.</summary>
    public void Refresh()
    {
        var network = _services.Network;
        // A joined id is set only for a hub join; any other kind of target, or a disconnected
        // session, leaves it null, so no row shows as joined.
        var joined = network.State != ConnectionState.Disconnected && network.Current is { Kind: JoinKind.Hub } current
            ? current.Value
            : null;
        var bookmarks = _services.Settings.Load().Bookmarks;
        var listed = new HashSet<string>();
        foreach (var hub in _services.Hubs.GetHubs())
        {
            // When one hub id is listed twice, only its first entry updates the row.
            if (!listed.Add(hub.Id)) continue;
            if (!_rowsById.TryGetValue(hub.Id, out var row)) _rowsById[hub.Id] = row = new HubRowViewModel(this);
            row.Update(hub, hub.Id == joined, bookmarks.Contains(hub.Id));
        }
        // ToList copies the keys first, because removing from the dictionary while enumerating its
        // keys would throw.
        foreach (var gone in _rowsById.Keys.Except(listed).ToList())
            _rowsById.Remove(gone);
        IsMeshActive = network.IsHosting;
        Rebuild();
    }

    private void Rebuild()
    {
        List<HubRowViewModel> visible = [.. _rowsById.Values.Where(r => ShowOfflineHubs || !r.IsOffline)];
        CollectionSync.Reconcile(Hubs, [.. _sort.Apply(visible)]);
        // HubCount counts the visible rows, so it drops when offline hubs are hidden.
        HubCount = visible.Count;
    }

    internal void Join(HubRowViewModel row)
    {
        // The joined hub's link leaves it; any other row joins (the shell asks for a password when needed).
        if (row.IsJoined) _services.Network.Reset();
        else _shell.Join(JoinTarget.ForHub(row.Hub));
        Refresh();
    }

    internal void ToggleBookmark(HubRowViewModel row)
    {
        var settings = _services.Settings.Load();
        // Removing the id, then adding it back only when the row was not bookmarked, flips the
        // bookmark using the row's state from the last Refresh.
        settings.Bookmarks.Remove(row.Hub.Id);
        if (!row.IsBookmarked) settings.Bookmarks.Add(row.Hub.Id);
        _services.Settings.Save(settings);
        Refresh();
    }

    internal void ToggleIgnore(HubRowViewModel row)
    {
        _services.Hubs.SetIgnored(row.Hub.Id, !row.IsIgnored);
        Refresh();
    }

    [RelayCommand]
    private void ToggleMesh()
    {
        _services.Network.SetHosting(!_services.Network.IsHosting);
        // The flag is read back from the network rather than set to the requested value.
        IsMeshActive = _services.Network.IsHosting;
    }
}
