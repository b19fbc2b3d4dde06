using JoinFS.UI.Models;

namespace JoinFS.UI.Services;

/// <summary>The hubs the engine knows of, and which of them the user ignores.</summary>
public interface IHubDirectory
{
    IReadOnlyList<HubInfo> GetHubs();
    /// <summary>The change shows in <see cref="HubInfo.Ignored"/> and is kept in the settings.</summary>
    void SetIgnored(string hubId, bool ignored);
}

/// <summary>
/// The network session: one hub, mesh or address joined at a time (Reset leaves it), its peers, and
/// this user's own mesh.
/// </summary>
public interface INetworkSession : IConnectionLink
{
    /// <summary>What is joined or being joined; null while Disconnected.</summary>
    JoinTarget? Current { get; }
    /// <summary>A hub that needs a password answers PasswordRequired to a null password.</summary>
    JoinResult Join(JoinTarget target, string? password = null);
    /// <summary>The peers of the joined session; empty while not connected.</summary>
    IReadOnlyList<PeerInfo> GetPeers();
    void SetPeerSettings(string peerId, PeerSettings settings);
    /// <summary>The code others type to join this user's mesh.</summary>
    string MeshCode { get; }
    bool IsHosting { get; }
    void SetHosting(bool hosting);
}

/// <summary>
/// The simulator link: Connect, then Poll until Connected; Reset disconnects. Holds every aircraft
/// the engine knows (the user's, the simulator's and those from the network) and the objects.
/// </summary>
public interface ISimulatorLink : IConnectionLink
{
    string SimulatorName { get; }
    void Connect();
    IReadOnlyList<AircraftInfo> GetAircraft();
    void SetTracked(string aircraftId, bool tracked);
    void SetIgnored(string aircraftId, bool ignored);
    /// <summary>Height offset in centimetres, kept per model; 0 when none was set.</summary>
    int GetHeightOffset(string model);
    void SetHeightOffset(string model, int centimetres);
    MatchExplanation ExplainMatch(string aircraftId);
    /// <summary>Shows a played-back aircraft (Owner "Recorded") or moves it when its Id is shown already.</summary>
    void ShowRecorded(AircraftInfo aircraft);
    void RemoveRecorded(string aircraftId);
    IReadOnlyList<SceneObjectInfo> GetObjects();
    void SetBroadcast(string objectId, bool broadcast);
    void SetOwnerIgnored(string owner, bool ignored);
    void SetModelIgnored(string model, bool ignored);
    /// <summary>Read-and-clear: the key combinations (such as "Ctrl+Shift+D") pressed in the simulator since the last call.</summary>
    IReadOnlyList<string> TakePressedKeys();
    /// <summary>Runs a shortcut's action on the user's aircraft.</summary>
    void RunShortcut(ShortcutAction action);
}

/// <summary>The engine's model matching table and the models it knows.</summary>
public interface IModelCatalog
{
    IEnumerable<ModelRule> GetRules();
    string ScanStatus { get; }
    /// <summary>Every installed model, for the type and variation pickers.</summary>
    IReadOnlyList<ModelInfo> GetModels();
    /// <summary>The model now shown for <paramref name="target"/>; null when it has no substitute.</summary>
    Task<ModelInfo?> GetCurrentAsync(ModelTarget target);
    /// <summary>Setting the original model itself means "use the original".</summary>
    void SetSubstitute(ModelTarget target, string model);
    void ClearSubstitute(ModelTarget target);
}
