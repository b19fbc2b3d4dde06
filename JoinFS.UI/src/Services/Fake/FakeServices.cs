using JoinFS.UI.Models;

namespace JoinFS.UI.Services.Fake;

/// <summary>Serves the sample variable assignments without the engine.</summary>
public sealed class FakeVariablesCatalog : IVariablesCatalog
{
    /// A model with no assignment lists these files.
    private static readonly string[] Defaults = ["Plane.txt", "SingleProp.txt"];

    /// <summary>
    /// ToDictionary throws if two sample entries share a model. ToList gives this instance its own
    /// lists to edit, so the sample data is left unchanged.
    /// </summary>
    private readonly Dictionary<string, List<string>> _files =
        SampleData.Variables.ToDictionary(v => v.Model, v => v.Files.ToList());

    public int Applied { get; private set; }

    public IReadOnlyList<VariableAssignment> GetAssignments()
    {
        var rows = new List<VariableAssignment>();
        // Lists only models that have an entry, including ones seeded by an edit; untouched models
        // do not appear. The arrays are copies, so callers cannot change the stored lists.
        rows.AddRange(_files.Select(f => new VariableAssignment(f.Key, f.Value.ToArray())));
        return rows;
    }

    public bool CanPickModel { get; } = true;

    public string FilesFolder { get; } = Path.Combine(Path.GetTempPath(), "JoinFS", "Variables");

    /// <summary>A model with no assignment lists the default files.</summary>
    public IReadOnlyList<string> GetFiles(string model) =>
        _files.TryGetValue(model, out var files) ? files.ToArray() : Defaults;

    public void AddFiles(string model, IReadOnlyList<string> files)
    {
        // Seeding from the defaults keeps earlier GetFiles results valid. Adding "A.txt" to a
        // model with no entry gives Plane.txt, SingleProp.txt, A.txt.
        if (!_files.TryGetValue(model, out var list))
            _files[model] = list = Defaults.ToList(); // editing a never-seen model starts from its defaults
        list.AddRange(files);
    }

    public void RemoveFile(string model, int index)
    {
        // An unseen model is seeded from the defaults before removing, so the index refers to the
        // same list GetFiles showed. Even an index outside the list leaves the model with its own
        // copy, and it no longer follows Defaults.
        if (!_files.TryGetValue(model, out var list))
            _files[model] = list = Defaults.ToList();
        if (index >= 0 && index < list.Count)
            list.RemoveAt(index);
    }

    /// <summary>
    /// Uses exact ordinal matching against Defaults only, so "plane.txt" is not built in.
    /// </summary>
    public bool IsBuiltIn(string file) => Defaults.Contains(file);

    /// <summary>
    /// Only counts calls, so tests can check how often changes were applied.
    /// </summary>
    public void Apply() => Applied++;
}

/// <summary>Serves no map tiles.</summary>
public sealed class NoMapTiles : IMapTileSource
{
    /// <summary>
    /// Always null, so no tile is ever drawn. The token is not checked.
    /// </summary>
    public Task<byte[]?> GetTileAsync(int zoom, int x, int y, CancellationToken cancellationToken) =>
        Task.FromResult<byte[]?>(null);

    public string Attribution => "";
    public string AttributionUrl => "";
    public int MaxZoom => 19;
}

public sealed class NoMessages : IMessageSource
{
    public string? TakeMessage() => null;

    public string? Status { get; set; }

    /// <summary>
    /// Read-and-clear: a status is returned once, and later calls return null until Status is set
    /// again.
    /// </summary>
    public string? TakeStatus()
    {
        var status = Status;
        Status = null;
        return status;
    }
}

/// <summary>Stands in for the SimBrief web API while the UI runs without the engine.</summary>
public sealed class FakeSimBriefClient(TimeSpan latency) : ISimBriefClient, IConnectionLink
{
    public bool ReportsState => false;

    public ConnectionState State => ConnectionState.Disconnected;

    /// <summary>Never pushes a transition.</summary>
    public void Poll()
    {
    }

    public void Reset()
    {
    }

    public async Task<FlightPlanData?> FetchAsync(string username, bool commit, CancellationToken cancellationToken)
    {
        // Cancelling makes the delay throw rather than return null. The username and commit are
        // not used, and every call returns the same plan.
        await Task.Delay(latency, cancellationToken);
        return new FlightPlanData("HB-TDX", "BE35.0.tt", "VFR",
            "LSZH", "LSGG", "5500", "LSZH DCT KLO DCT LSGG", "Imported from SimBrief");
    }
}

/// <summary>Remembers the last plan like the engine's store, minus the file.</summary>
public sealed class InMemoryFlightPlanStore : IFlightPlanStore
{
    /// <summary>
    /// Before the first Save, every field except the first three is empty.
    /// </summary>
    private FlightPlanData _plan = new("HB-TDX", "BE35.0.tt", "VFR", "", "", "", "", "");

    public FlightPlanData Load() => _plan;

    public void Save(FlightPlanData plan) => _plan = plan;
}

/// <summary>Holds a copy of the sample chat, so it can be sent to and marked read.</summary>
public sealed class FakeChatSource : IChatSource
{
    private readonly List<ChatMessage> _messages = SampleData.Chat.ToList();

    public bool IsConnected { get; set; } = true;

    public bool CanSend { get; set; } = true;

    public bool HasUnread { get; private set; } = true;

    public double ReadUpTo { get; private set; } = 2;

    public IReadOnlyList<ChatMessage> GetMessages() => _messages.ToArray();

    public int Arrivals { get; private set; }

    /// <summary>
    /// The number passed is one past the count before adding, e.g. 4 when three messages are held.
    /// </summary>
    public void Send(string text) =>
        _messages.Add(new ChatMessage("You", text, "", _messages.Count + 1, false, true, DateTime.Now, false));

    public void Say(string from, string text)
    {
        _messages.Add(new ChatMessage(from, text, "", _messages.Count + 1, false, false, DateTime.Now, false));
        // Only incoming messages are counted; Send does not change Arrivals. HasUnread is not set
        // again here.
        Arrivals++;
    }

    public void MarkRead()
    {
        HasUnread = false;
        // Sets the mark above any finite value; it starts at 2.
        ReadUpTo = double.MaxValue;
    }
}

/// <summary>Holds its own copy of the sample lines, so each instance adds to its own log.</summary>
public sealed class FakeMonitorSource : IMonitorSource
{
    private readonly List<string> _lines = SampleData.LogLines.ToList();

    public bool ShowNetwork { get; set; } = true;

    public IReadOnlyList<string> GetLogLines() => _lines.ToArray();

    public int? FramesPerSecond => 48;

    public bool ShowVariables { get; set; }

    public void WriteNodeStatistics() => _lines.Add("== NODE STATS ==");

    public void WritePacketStatistics() => _lines.Add("== RECEIVED PACKETS ==");

    public IReadOnlyList<string> LogFiles => Array.Empty<string>();

    /// <summary>Appends, like the engine's log.</summary>
    public void Log(string line) => _lines.Add(line);
}

/// <summary>Always reports an update.</summary>
public sealed class FakeUpdateChecker : IUpdateChecker
{
    public UpdateInfo? CheckForUpdate() =>
        new("26.7.0", "https://github.com/pelralix/JoinFS/releases");
}

/// <summary>
/// Holds its own scan state and records each scan instead of running it.
/// </summary>
public sealed class FakeXPlaneScanSource : IXPlaneScanSource
{
    public List<string> SavedFolders { get; } = [];

    public IReadOnlyList<string> InitialScanFolders { get; set; } = ["Laminar Research"];

    public string SimFolder { get; set; } = @"C:\X-Plane 12";

    /// <summary>
    /// Every call is appended, duplicates included, in call order.
    /// </summary>
    public void SaveFolder(string xplaneFolder)
    {
        SimFolder = xplaneFolder;
        SavedFolders.Add(xplaneFolder);
    }

    /// <summary>
    /// Any non-blank path gets the same four names, whether or not it exists.
    /// </summary>
    public IReadOnlyList<string> ListAircraftFolders(string xplaneFolder) =>
        string.IsNullOrWhiteSpace(xplaneFolder)
            ? Array.Empty<string>()
            : ["Extra Aircraft", "FlyJSim", "Laminar Research", "Zibo 737"];

    /// <summary>Without an engine, any non-blank path not listed in <see cref="InvalidFolders"/> holds an install.</summary>
    public bool IsValidInstall(string folder) => !string.IsNullOrWhiteSpace(folder) && !InvalidFolders.Contains(folder);

    /// <summary>Three sample packs; one listed in <see cref="UnlinkedPacks"/> reads as not linked.</summary>
    public IReadOnlyList<CslPackInfo> CslPacks(string xplaneFolder) =>
        string.IsNullOrWhiteSpace(xplaneFolder)
            ? Array.Empty<CslPackInfo>()
            : new List<CslPackInfo>(
                new (string Name, int ModelCount)[]
                {
                    ("X-CSL", 14), ("Bluebell", 6), ("IVAO_CSL", 9),
                }.Select(p => new CslPackInfo(p.Name, p.ModelCount, !UnlinkedPacks.Contains(p.Name))));

    /// <summary>
    /// Matched by exact pack name; adding "Bluebell" makes only that pack report false.
    /// </summary>
    public HashSet<string> UnlinkedPacks { get; } = [];

    public bool Busy { get; set; }

    /// <summary>Records the request instead of running anything, so tests can assert what was asked for and when.</summary>
    public List<(string Folder, IReadOnlyList<string> Aircraft, IReadOnlyList<string> Packs)> Scans { get; } = [];

    public bool Scan(string xplaneFolder, IReadOnlyList<string> aircraftFolders,
        IReadOnlyList<string> unlinkedPacks)
    {
        // While Busy is set, nothing is recorded and false is returned. Scan never sets Busy
        // itself.
        if (Busy) return false;
        // The caller's list references are stored as given, not copied.
        Scans.Add((xplaneFolder, aircraftFolders, unlinkedPacks));
        return true;
    }

    /// <summary>
    /// Starts as the shared default list. Assigning replaces the list for this instance only.
    /// </summary>
    public IReadOnlyList<XPlaneInstallInfo> Installs { get; set; } = FakeXPlaneInstalls.Default;

    /// <summary>
    /// Matching is by exact string, so a trailing separator ("C:\X-Plane 12\") makes a different
    /// entry from "C:\X-Plane 12".
    /// </summary>
    public HashSet<string> InvalidFolders { get; } = [];
}

/// <summary>Two sample X-Plane installs.</summary>
public static class FakeXPlaneInstalls
{
    public static IReadOnlyList<XPlaneInstallInfo> Default { get; } =
    [
        new("12", @"C:\X-Plane 12"),
        new("11", @"D:\Games\X-Plane 11"),
    ];
}

/// <summary>
/// Stands in for the simulator's model scanner: records each scan instead of running it.
/// </summary>
public sealed class FakeModelScanSource : IModelScanSource
{
    public string SimulatorName => "Microsoft Flight Simulator 2020";

    public string SimFolder { get; set; } = @"C:\Flight Simulator Packages";

    public List<string> SavedFolders { get; } = [];

    public void SaveFolder(string simFolder)
    {
        SimFolder = simFolder;
        SavedFolders.Add(simFolder);
    }

    public string FolderPrompt => "Please specify the 'Flight Simulator Packages' folder:";

    public IReadOnlyList<string> InitialSubfolders { get; } = ["Airplanes"];

    public IReadOnlyList<string> ListSubfolders(string simFolder) =>
        string.IsNullOrWhiteSpace(simFolder)
            ? Array.Empty<string>()
            : ["Airplanes", "Boats", "Rotorcraft"];

    public bool ListsSubfolders { get; set; } = true;

    public IReadOnlyList<ScanAddOn> AddOns { get; } = [new("Aerosoft CRJ", "Aerosoft CRJ", true), new("Fenix A320", "Fenix A320", false)];

    public IReadOnlyList<string> AdditionalFolders { get; } = ["D:\\Community"];

    public bool Busy { get; set; }

    /// <summary>Records the request instead of running anything, so tests can assert what was asked for and when.</summary>
    public List<(string Folder, IReadOnlyList<string> Subfolders, IReadOnlyList<string> AddOns, IReadOnlyList<string> AdditionalFolders)> Scans { get; } = [];

    public bool Scan(string simFolder, IReadOnlyList<string> subfolders, IReadOnlyList<string> addOns, IReadOnlyList<string> additionalFolders)
    {
        // While Busy is set, nothing is recorded and false is returned. Scan never sets Busy
        // itself.
        if (Busy) return false;
        Scans.Add((simFolder, subfolders, addOns, additionalFolders));
        return true;
    }
}

/// <summary>Stands in for the plugin installer: records each install instead of copying anything.</summary>
public sealed class FakeXPlanePluginInstaller : IXPlanePluginInstaller
{
    public List<string> Installed { get; } = [];

    public string? SavedFolder { get; private set; } = @"C:\X-Plane 12";

    public bool IsValidInstall(string folder) => !string.IsNullOrWhiteSpace(folder) && !InvalidFolders.Contains(folder);

    public bool InstallRequested { get; set; }

    /// <summary>Clears the flag and reports it.</summary>
    public bool TakeInstallRequest()
    {
        // Read-and-clear, so one request is reported once.
        var requested = InstallRequested;
        InstallRequested = false;
        return requested;
    }

    /// <summary>
    /// Completes at once and ignores the token. The folder becomes SavedFolder and is appended to
    /// Installed on every call.
    /// </summary>
    public Task InstallAsync(string folder, CancellationToken cancellationToken)
    {
        SavedFolder = folder;
        Installed.Add(folder);
        return Task.CompletedTask;
    }

    public IReadOnlyList<XPlaneInstallInfo> Installs { get; set; } = FakeXPlaneInstalls.Default;

    public HashSet<string> InvalidFolders { get; } = [];
}

public sealed class FakeAppInfo(bool isXPlaneBuild = false) : IAppInfo
{
    public bool IsXPlaneBuild { get; } = isXPlaneBuild;

    public string Version => "26.6.0";

    public string SessionLabel { get; } = "JoinFS-FS2024 (fake data)";

    public string DocumentationUrl => "https://github.com/pelralix/JoinFS/wiki";

    public string DownloadUrl => "https://github.com/pelralix/JoinFS/releases";

    public string Copyright => "© 2026 JoinFS Project. All rights reserved.";
}

/// <summary>Holds settings in memory instead of a file.</summary>
public sealed class InMemorySettingsStore(UserSettings? initial = null) : ISettingsStore
{
    /// <summary>
    /// A null initial gives fresh default settings. Load returns the stored instance itself, so
    /// edits to it are visible before Save.
    /// </summary>
    private UserSettings _settings = initial ?? new UserSettings();

    public UserSettings Load() => _settings;

    public void Save(UserSettings settings) => _settings = settings;
}
