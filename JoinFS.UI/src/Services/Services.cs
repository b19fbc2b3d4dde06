using JoinFS.UI.Models;

namespace JoinFS.UI.Services;

/// <summary>Variable files assigned to each model, and the files folder.</summary>
public interface IVariablesCatalog
{
    IReadOnlyList<VariableAssignment> GetAssignments();
    bool CanPickModel { get; }
    string FilesFolder { get; }
    IReadOnlyList<string> GetFiles(string model);
    void AddFiles(string model, IReadOnlyList<string> files);
    void RemoveFile(string model, int index);
    bool IsBuiltIn(string file);
    void Apply();
}

public interface IMapTileSource
{
    Task<byte[]?> GetTileAsync(int zoom, int x, int y, CancellationToken cancellationToken);
    string Attribution { get; }
    string AttributionUrl { get; }
    int MaxZoom { get; }
}

/// <summary>Messages and status lines the engine has for the user; each is taken once.</summary>
public interface IMessageSource
{
    string? TakeMessage();
    string? TakeStatus();
}

/// <summary>
/// A link a connector node shows. Poll picks up state changes; Reset drops the link (the simulator
/// disconnects, the session leaves).
/// </summary>
public interface IConnectionLink
{
    ConnectionState State { get; }
    void Poll();
    void Reset();
}

public interface ISimBriefClient
{
    Task<FlightPlanData?> FetchAsync(string username, bool commit, CancellationToken cancellationToken);
}

public interface IFlightPlanStore
{
    FlightPlanData Load();
    void Save(FlightPlanData plan);
}

public interface IChatSource
{
    bool IsConnected { get; }
    bool CanSend { get; }
    bool HasUnread { get; }
    double ReadUpTo { get; }
    IReadOnlyList<ChatMessage> GetMessages();
    void Send(string text);
    void MarkRead();
}

public interface IMonitorSource
{
    bool ShowNetwork { get; set; }
    bool ShowVariables { get; set; }
    IReadOnlyList<string> GetLogLines();
    int? FramesPerSecond { get; }
    void WriteNodeStatistics();
    void WritePacketStatistics();
    IReadOnlyList<string> LogFiles { get; }
}

public interface IUpdateChecker
{
    UpdateInfo? CheckForUpdate();
}

public interface IXPlaneInstalls
{
    IReadOnlyList<XPlaneInstallInfo> Installs { get; }
    bool IsValidInstall(string folder);
}

public interface IXPlaneScanSource : IXPlaneInstalls
{
    string SimFolder { get; }
    void SaveFolder(string xplaneFolder);
    IReadOnlyList<string> InitialScanFolders { get; }
    IReadOnlyList<string> ListAircraftFolders(string xplaneFolder);
    IReadOnlyList<CslPackInfo> CslPacks(string xplaneFolder);
    /// <summary>False while a scan is already running.</summary>
    bool Scan(string xplaneFolder, IReadOnlyList<string> aircraftFolders, IReadOnlyList<string> unlinkedPacks);
}

public interface IModelScanSource
{
    string SimulatorName { get; }
    string SimFolder { get; }
    void SaveFolder(string simFolder);
    string FolderPrompt { get; }
    IReadOnlyList<string> InitialSubfolders { get; }
    IReadOnlyList<string> ListSubfolders(string simFolder);
    bool ListsSubfolders { get; }
    IReadOnlyList<ScanAddOn> AddOns { get; }
    IReadOnlyList<string> AdditionalFolders { get; }
    /// <summary>False while a scan is already running.</summary>
    bool Scan(string simFolder, IReadOnlyList<string> subfolders, IReadOnlyList<string> addOns, IReadOnlyList<string> additionalFolders);
}

public interface IXPlanePluginInstaller : IXPlaneInstalls
{
    string? SavedFolder { get; }
    /// <summary>Read-and-clear: true once after the engine asked for the plugin to be installed.</summary>
    bool TakeInstallRequest();
    Task InstallAsync(string folder, CancellationToken cancellationToken);
}

public interface IAppInfo
{
    bool IsXPlaneBuild { get; }
    string Version { get; }
    string DocumentationUrl { get; }
    string DownloadUrl { get; }
    string Copyright { get; }
}

public interface ISettingsStore
{
    UserSettings Load();
    void Save(UserSettings settings);
}

/// <summary>What the desktop does for the program: links, files and pickers.</summary>
public interface IPlatform
{
    void OpenUrl(string url);
    /// <summary>Opens a file or folder with the desktop's own handler.</summary>
    void OpenFile(string path);
    /// <summary>Null when cancelled.</summary>
    Task<string?> PickFolderAsync(string title);
    /// <summary>Empty when cancelled; <paramref name="patterns"/> such as "*.jfs2" limit the choice.</summary>
    Task<IReadOnlyList<string>> PickFilesAsync(string title, bool allowMultiple, IReadOnlyList<string> patterns);
    /// <summary>Null when cancelled.</summary>
    Task<string?> PickSaveFileAsync(string title, string suggestedName);
}
