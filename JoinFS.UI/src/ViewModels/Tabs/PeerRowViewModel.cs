using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One user of the session. Where the peer can be set (its Settings are not null), each change is
/// handed to the session at once as the peer's PeerSettings; Hand Over Controls needs Allow Cockpit Entry.
/// </summary>
public sealed partial class PeerRowViewModel : ObservableObject
{
    private readonly INetworkSession _network;
    private PeerInfo _peer;
    private string _connected;

    [ObservableProperty] private bool _isExpanded;

    public PeerRowViewModel(PeerInfo peer, INetworkSession network)
    {
        _network = network;
        _peer = peer;
        _connected = ConnectedFor(peer);
    }

    internal void Update(PeerInfo peer)
    {
        var connected = ConnectedFor(peer);
        if (peer == _peer && connected == _connected) return;
        _peer = peer;
        _connected = connected;
        // Every shown value follows from the peer, so all bindings read again.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>How long the peer has been connected, as hours:minutes.</summary>
    private static string ConnectedFor(PeerInfo peer)
    {
        var span = DateTime.Now - peer.ConnectedAt;
        return $"{(int)span.TotalHours}:{span.Minutes:00}";
    }

    public string Id => _peer.Id;
    public string Nickname => _peer.Nickname;
    public string Callsign => _peer.Callsign;
    public string Connected => _connected;
    public string Latency => Loc.F("{0} ms", _peer.LatencyMs);
    public string Simulator => _peer.Simulator;
    public string Version => _peer.Version;
    public string Protocol => _peer.Protocol;
    public bool IsLegacy => _peer.IsLegacy;
    public int AircraftCount => _peer.AircraftCount;
    public int ObjectsExported => _peer.ObjectsExported;
    public int NetworkPort => _peer.NetworkPort;

    public string AccessibleName => Loc.F("{0}, {1}", Nickname, Callsign);

    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    public PeerTips Tips => PeerTips.Instance;

    public bool HasSettings => _peer.Settings != null;

    public bool IsIgnored => _peer.Settings?.IsIgnored ?? false;

    public bool AllowCockpitEntry
    {
        get => _peer.Settings?.CockpitEntry ?? false;
        // Taking cockpit entry away also takes hand over away.
        set => Change(s => s with { CockpitEntry = value, HandOverControls = value && s.HandOverControls });
    }

    public bool HandOverControls
    {
        get => _peer.Settings?.HandOverControls ?? false;
        set => Change(s => s with { HandOverControls = value && s.CockpitEntry });
    }

    public bool CanHandOverControls => AllowCockpitEntry;

    public bool AllowMultipleObjects
    {
        get => _peer.Settings?.MultipleObjects ?? false;
        set => Change(s => s with { MultipleObjects = value });
    }

    public string PrimaryActionText => _peer.Settings?.IsSaved == true ? Loc.T("Forget Settings") : Loc.T("Save Settings");

    public string SecondaryActionText => IsIgnored ? Loc.T("Unignore") : Loc.T("Ignore");

    /// <summary>Saved settings are kept for this peer beyond the session.</summary>
    [RelayCommand]
    private void PrimaryAction() => Change(s => s with { IsSaved = !s.IsSaved });

    [RelayCommand]
    private void SecondaryAction() => Change(s => s with { IsIgnored = !s.IsIgnored });

    private void Change(Func<PeerSettings, PeerSettings> change)
    {
        if (_peer.Settings is not { } settings) return;
        var next = change(settings);
        if (next == settings) return;
        _network.SetPeerSettings(_peer.Id, next);
        _peer = _peer with { Settings = next };
        OnPropertyChanged(string.Empty);
    }
}

/// <summary>The tooltips of a peer row's settings.</summary>
public sealed class PeerTips
{
    public static PeerTips Instance { get; } = new();

    public string AllowCockpitEntry => Loc.T("Lets this user sit in your cockpit and see what you see.");

    public string HandOverControls => Loc.T("Lets this user fly your aircraft; needs Allow Cockpit Entry.");
}
