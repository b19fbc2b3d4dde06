/*
 * Fixed sample content for every list the UI shows: variable files per model, chat lines, log
 * lines, hubs and their passwords, peers, the simulator's and the session's aircraft, scene
 * objects, models and substitution rules. Everything is built once by static initializers on first
 * use of the class. Times taken from DateTime.Today and DateTime.Now are therefore fixed at that
 * moment and never advance. The entries refer to one another by name: model names recur in
 * Variables, Models, Rules and the aircraft lists, and hub ids recur in HubPasswords. A change to
 * one list may need a matching change in the others.
 */
using JoinFS.UI.Models;

namespace JoinFS.UI.Services.Fake;

/// <summary>The sample world the stand-ins for the engine serve.</summary>
public static class SampleData
{
    /// <summary>
    /// Each model name is paired with its list of variable file names. All three model names are
    /// also entries of Models, and all three lists begin with the same file.
    /// </summary>
    public static IReadOnlyList<VariableAssignment> Variables { get; } =
    [
        new("Asobo Cessna 172", ["Plane.txt", "SingleProp.txt", "C172.txt"]),
        new("Fenix A320", ["Plane.txt", "Airliner.txt", "A320.txt"]),
        new("de Havilland Tiger Moth", ["Plane.txt", "Biplane.txt"]),
    ];

    /// <summary>Three lines; the third is after the read mark (2), so it is unread.</summary>
    public static IReadOnlyList<ChatMessage> Chat { get; } =
    [
        new("Anna", "Anyone flying out of Zurich tonight?", "HB-ANA", 1, false, false, DateTime.Today.AddHours(19)),
        new("Marc", "Departing LSZH in ten, runway 28.", "SWR12", 2, false, false, DateTime.Today.AddHours(19).AddMinutes(3)),
        new("Anna", "See you over the Alps!", "HB-ANA", 3, false, false, DateTime.Today.AddHours(19).AddMinutes(4), true),
    ];

    /// <summary>
    /// Bare lines of text, with no timestamps or levels.
    /// </summary>
    public static IReadOnlyList<string> LogLines { get; } =
    [
        "Started JoinFS",
        "Loaded 412 models from the last scan",
        "Listening on port 6112",
        "Hub list updated: 7 hubs",
        "Simulator not connected",
    ];

    /// <summary>
    /// The list covers each HubStatus value: Global, Online, Unknown and Offline. It also covers
    /// the special cases: one hub with HasPassword, one with CanJoin false, hubs whose two counts
    /// are zero, and hubs without the two optional trailing strings.
    /// </summary>
    public static IReadOnlyList<HubInfo> Hubs { get; } =
    [
        new("global", "JoinFS Global", HubStatus.Global, 212, 148, "3.2.1",
            "The open hub everyone can join.", "voice.global.example", "Fly-in to LSGG, Saturday 18:00Z"),
        new("euro", "Euro Wings VA", HubStatus.Online, 37, 22, "3.2.1",
            "Virtual airline flying around Europe.", "ts.eurowings.example", "Group flight EDDF–LOWW, Friday"),
        new("pacific", "Pacific Flyers", HubStatus.Online, 14, 9, "3.2.0", "Island hopping in the South Pacific."),
        new("club", "Private Club", HubStatus.Online, 6, 4, "3.2.1", "Members only.", HasPassword: true),
        new("classic", "Classic Props", HubStatus.Unknown, 0, 0, "3.1.4", "Piston aircraft of every era."),
        new("night", "Night Owls", HubStatus.Offline, 0, 0, "3.0.9", "Late night IFR."),
        new("legacy", "Legacy Hub", HubStatus.Online, 3, 1, "2.9.0", "Runs an old version.", CanJoin: false),
    ];

    /// <summary>The password of each hub that has one.</summary>
    public static IReadOnlyDictionary<string, string> HubPasswords { get; } =
        new Dictionary<string, string> { ["club"] = "tigermoth" };

    /// <summary>
    /// Expression-bodied, so nothing is stored; every read returns the same literal.
    /// </summary>
    public static string MeshCode => "K7QX-29TB";

    /// <summary>
    /// The DateTime values are offsets from the time of class initialization, so they stay fixed
    /// while the clock moves on. The third peer differs from the other two: its boolean flag is
    /// true, its port is different and its PeerSettings is null.
    /// </summary>
    public static IReadOnlyList<PeerInfo> Peers { get; } =
    [
        new("p1", "Anna", "HB-ANA", DateTime.Now.AddMinutes(-42), 38, "MSFS 2020", "3.2.1", "Current", false, 1, 0, 6112,
            new PeerSettings(false, false, false, false, false)),
        new("p2", "Marc", "SWR12", DateTime.Now.AddMinutes(-17), 64, "X-Plane 12", "3.2.1", "Current", false, 2, 1, 6112,
            new PeerSettings(true, false, false, true, false)),
        new("p3", "Otto", "D-EOTT", DateTime.Now.AddMinutes(-5), 120, "FSX", "2.9.0", "Legacy", true, 1, 0, 6113, null),
    ];

    /// <summary>The user's own aircraft and the simulator's traffic, present while the simulator is connected.</summary>
    public static IReadOnlyList<AircraftInfo> SimulatorAircraft { get; } =
    [
        new() { Id = "user", Callsign = "HB-TDX", Source = AircraftSource.User, Status = "User", Simulator = "MSFS 2020",
            Owner = "You", Squawk = "7000", Com1 = "118.100", Com2 = "121.500", OriginalModel = "Beechcraft Bonanza G36",
            Model = "Beechcraft Bonanza G36", Latitude = 47.4582, Longitude = 8.5555, Altitude = 1416, Heading = 280 },
        new() { Id = "ai1", Callsign = "EZY45K", Source = AircraftSource.Simulator, Status = "AI", Simulator = "MSFS 2020",
            Owner = "Simulator", Squawk = "3421", OriginalModel = "Fenix A320", Model = "Fenix A320", Latitude = 47.52,
            Longitude = 8.61, Altitude = 6500, Heading = 95, Bearing = 52, DistanceNm = 4.1 },
        new() { Id = "ai2", Callsign = "N172SP", Source = AircraftSource.Simulator, Status = "AI", Simulator = "MSFS 2020",
            Owner = "Simulator", Squawk = "1200", OriginalModel = "Asobo Cessna 172", Model = "Asobo Cessna 172",
            Latitude = 47.1, Longitude = 8.0, Altitude = 3500, Heading = 180, Bearing = 226, DistanceNm = 29.3, IsFar = true },
    ];

    /// <summary>Aircraft the joined session sends; Hub is filled in with the joined hub's name.</summary>
    public static IReadOnlyList<AircraftInfo> NetworkAircraft { get; } =
    [
        new() { Id = "n1", Callsign = "HB-ANA", Source = AircraftSource.Network, Logon = "Anna", Status = "Flying",
            Simulator = "MSFS 2020", Approach = "ILS 28", Tracker = "Anna", Owner = "Anna", Squawk = "4621",
            Bearing = 315, DistanceNm = 2.4, Com1 = "118.100", Com2 = "121.500", OriginalModel = "Pilatus PC-12",
            Model = "Pilatus PC-12", FlightPlan = "LSZH DCT KLO DCT LSGG", Remarks = "Sightseeing",
            Latitude = 47.47, Longitude = 8.52, Altitude = 4500, Heading = 240 },
        new() { Id = "n2", Callsign = "SWR12", Source = AircraftSource.Network, Logon = "Marc", Status = "Taxiing",
            Simulator = "X-Plane 12", Tracker = "Marc", Owner = "Marc", Squawk = "2000", Bearing = 90, DistanceNm = 0.6,
            Com1 = "121.850", OriginalModel = "Laminar A330", Model = "Fenix A320", FlightPlan = "LSZH UL613 KJFK",
            Latitude = 47.455, Longitude = 8.565, Altitude = 1416, Heading = 100 },
        new() { Id = "n3", Callsign = "D-EOTT", Source = AircraftSource.Network, Logon = "Otto", Status = "Flying",
            Simulator = "FSX", Owner = "Otto", Squawk = "7000", Bearing = 12, DistanceNm = 88, IsFar = true, IsFailed = true,
            OriginalModel = "Klemm Kl 35", Model = "", Latitude = 48.9, Longitude = 8.9, Altitude = 5500, Heading = 10 },
    ];

    /// <summary>
    /// The fourth string is empty for the first two objects and names an owner for the other two.
    /// Only the second object has its first boolean flag set.
    /// </summary>
    public static IReadOnlyList<SceneObjectInfo> Objects { get; } =
    [
        new("o1", "Fuel Truck", "ASO_FuelTruck01", "Ground vehicle", 47.4571, 8.5549, "", false, false, false),
        new("o2", "Pushback Tug", "ASO_Tug02", "Ground vehicle", 47.4589, 8.5561, "", true, false, false),
        new("o3", "Hot Air Balloon", "Balloon_Red", "Airship", 47.51, 8.6, "Anna", false, false, false),
        new("o4", "Sailing Boat", "Boat_Sail_Small", "Boat", 47.26, 8.68, "Marc", false, false, false),
    ];

    /// <summary>
    /// Seven models share five distinct second strings, two of which appear twice. Grouping by that
    /// string therefore gives fewer groups than there are models.
    /// </summary>
    public static IReadOnlyList<ModelInfo> Models { get; } =
    [
        new("Asobo Cessna 172", "Cessna 172", "Asobo"),
        new("Asobo Cessna 172 Floats", "Cessna 172", "Floats"),
        new("Beechcraft Bonanza G36", "Bonanza", "G36"),
        new("Fenix A320", "Airbus A320", "Fenix"),
        new("Fenix A320 Swiss", "Airbus A320", "Swiss"),
        new("Pilatus PC-12", "PC-12", "Standard"),
        new("de Havilland Tiger Moth", "Tiger Moth", "Standard"),
    ];

    /// <summary>
    /// Each rule maps a first model name to a name from Models. The first name of both rules
    /// flagged true is the OriginalModel of a network aircraft: the first of these aircraft shows
    /// the mapped model, while the second has an empty Model and IsFailed set.
    /// </summary>
    public static IReadOnlyList<ModelRule> Rules { get; } =
    [
        new("Laminar A330", "Fenix A320", true),
        new("Klemm Kl 35", "de Havilland Tiger Moth", true),
        new("Cessna 172SP Skyhawk", "Asobo Cessna 172", false),
        new("A320 Lufthansa", "Fenix A320 Swiss", false),
    ];
}
