using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>The users of the joined session, read again on each Poll; a row lives while its peer does.</summary>
public sealed partial class SessionViewModel : ObservableObject, IPolled
{
    private readonly INetworkSession _network;
    private readonly Dictionary<string, PeerRowViewModel> _rowsById = new();

    [ObservableProperty] private int _peerCount;

    public SessionViewModel(AppServices services)
    {
        _network = services.Network;
        Poll();
    }

    public ObservableCollection<PeerRowViewModel> Peers { get; } = new();

    public void Poll()
    {
        var rows = new List<PeerRowViewModel>();
        foreach (var peer in _network.GetPeers())
        {
            if (_rowsById.TryGetValue(peer.Id, out var row)) row.Update(peer);
            else _rowsById[peer.Id] = row = new PeerRowViewModel(peer, _network);
            rows.Add(row);
        }
        foreach (var gone in _rowsById.Keys.Except(rows.Select(r => r.Id)).ToList())
            _rowsById.Remove(gone);
        CollectionSync.Reconcile(Peers, rows);
        PeerCount = rows.Count;
    }
}
