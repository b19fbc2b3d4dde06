using JoinFS.UI.Models;

namespace JoinFS.UI.Services;

public sealed record VariableAssignment(string Model, IReadOnlyList<string> Files);

/// <summary>An X-Plane CSL package; Linked ones are already known to the plugin.</summary>
public sealed record CslPackInfo(string Name, int ModelCount, bool Linked);

public sealed record XPlaneInstallInfo(string Version, string Folder)
{
    public string DisplayName => $"X-Plane {Version} — {Folder}";
}

/// <summary>An add-on the model scan can include; Selected ones are scanned by default.</summary>
public sealed record ScanAddOn(string Key, string Name, bool Selected);

public enum ConnectionState { Disconnected, Connecting, Connected }

public enum HubStatus { Online, Offline, Unknown, Global }

public sealed record HubInfo(string Id, string Name, HubStatus Status, int Users, int Aircraft, string Version,
    string About = "", string VoiceServer = "", string NextEvent = "", bool HasPassword = false,
    bool CanJoin = true, bool Ignored = false);

public enum JoinKind { Hub, Mesh, Address }

/// <summary>What the network session joins: a hub by Id, a mesh by code or an address; Name is shown.</summary>
public sealed record JoinTarget(JoinKind Kind, string Value, string Name)
{
    public static JoinTarget ForHub(HubInfo hub) => new(JoinKind.Hub, hub.Id, hub.Name);
}

public enum JoinResult { Joined, PasswordRequired, WrongPassword, NotFound }

/// <summary>A user in the joined session. Settings is null when the peer cannot be set.</summary>
public sealed record PeerInfo(string Id, string Nickname, string Callsign, DateTime ConnectedAt, int LatencyMs,
    string Simulator, string Version, string Protocol, bool IsLegacy, int AircraftCount, int ObjectsExported,
    int NetworkPort, PeerSettings? Settings);

public enum AircraftSource { User, Simulator, Network, Recorded }

/// <summary>One aircraft the engine knows. Latitude/Longitude in degrees (null: no position yet),
/// Altitude in feet, Heading in degrees.</summary>
public sealed record AircraftInfo
{
    public required string Id { get; init; }
    public required string Callsign { get; init; }
    public AircraftSource Source { get; init; }
    public string Hub { get; init; } = "";
    public string Logon { get; init; } = "";
    public string Status { get; init; } = "";
    /// <summary>The simulator the aircraft flies in.</summary>
    public string Simulator { get; init; } = "";
    public string Approach { get; init; } = "";
    public string Tracker { get; init; } = "";
    public string Owner { get; init; } = "";
    public string Squawk { get; init; } = "";
    public double? Bearing { get; init; }
    public double? DistanceNm { get; init; }
    /// <summary>Beyond the range the engine shows aircraft in.</summary>
    public bool IsFar { get; init; }
    /// <summary>No model could be matched for it.</summary>
    public bool IsFailed { get; init; }
    public string Com1 { get; init; } = "";
    public string Com2 { get; init; } = "";
    /// <summary>The model requested by its owner.</summary>
    public string OriginalModel { get; init; } = "";
    /// <summary>The model shown for it here.</summary>
    public string Model { get; init; } = "";
    public string FlightPlan { get; init; } = "";
    public string Remarks { get; init; } = "";
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public double Altitude { get; init; }
    public double Heading { get; init; }
    public bool IsTracked { get; init; }
    public bool IsIgnored { get; init; }
}

/// <summary>A simulator object. Owner is empty for an unowned object; only those can be broadcast.</summary>
public sealed record SceneObjectInfo(string Id, string Title, string TechnicalName, string Kind,
    double Latitude, double Longitude, string Owner, bool Broadcast, bool OwnerIgnored, bool ModelIgnored);
