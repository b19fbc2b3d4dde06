using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The start page: what is joined, how many users and aircraft there are, and a map of every
/// aircraft with a position. Poll reads it all again from the session and the simulator.
/// </summary>
public sealed partial class HomeViewModel : ObservableObject, IPolled
{
    private readonly AppServices _services;

    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private string _hubName = "";
    [ObservableProperty] private int _connectedUsers;
    [ObservableProperty] private int _aircraftTracked;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMarkers))]
    private IReadOnlyList<MapMarker> _markers = [];

    public HomeViewModel(AppServices services)
    {
        _services = services;
        TileSource = services.MapTiles;
        Poll();
    }

    public IMapTileSource TileSource { get; }

    public bool HasMarkers => Markers.Count > 0;

    public string Attribution => TileSource.Attribution;

    /// <summary>A tile source without attribution (no tiles at all) shows no link.</summary>
    public bool ShowAttribution => Attribution.Length > 0;

    [RelayCommand]
    private void OpenAttribution() => _services.Platform.OpenUrl(TileSource.AttributionUrl);

    public void Poll()
    {
        var network = _services.Network;
        var joined = network.State != ConnectionState.Disconnected ? network.Current : null;
        HubName = joined?.Name ?? Loc.T("Not connected");
        Subtitle = joined == null
            ? Loc.T("Join a hub on the Hubs tab, or share your own mesh, to fly with others.")
            : network.State == ConnectionState.Connected
                ? Loc.F("You are flying on {0}.", joined.Name)
                : Loc.F("Joining {0}…", joined.Name);
        ConnectedUsers = network.GetPeers().Count;

        var aircraft = _services.Simulator.GetAircraft();
        AircraftTracked = aircraft.Count;
        List<MapMarker> markers =
        [
            .. aircraft.Where(a => a is { Latitude: not null, Longitude: not null })
                .Select(a => new MapMarker(a.Id, a.Callsign, a.Latitude!.Value, a.Longitude!.Value, (int)Math.Round(a.Heading))),
        ];
        // A new list only when a marker changed, so the map redraws only then.
        if (!markers.SequenceEqual(Markers)) Markers = markers;
    }
}
