namespace JoinFS.UI.Services;

/// <summary>
/// Every service the view models use, one property each. UiHost.CreateServices builds it; tests
/// swap single services with a with-expression.
/// </summary>
public sealed record AppServices
{
    public required IAppInfo AppInfo { get; init; }
    public required ISettingsStore Settings { get; init; }
    public required IPlatform Platform { get; init; }
    public required IHubDirectory Hubs { get; init; }
    public required INetworkSession Network { get; init; }
    public required ISimulatorLink Simulator { get; init; }
    public required IModelCatalog Models { get; init; }
    public required IVariablesCatalog Variables { get; init; }
    public required IMapTileSource MapTiles { get; init; }
    public required IMessageSource Messages { get; init; }
    public required ISimBriefClient SimBrief { get; init; }
    /// <summary>The SimBrief link the flight-plan node shows.</summary>
    public required IConnectionLink SimBriefLink { get; init; }
    public required IFlightPlanStore FlightPlans { get; init; }
    public required IChatSource Chat { get; init; }
    public required IMonitorSource Monitor { get; init; }
    public required IUpdateChecker Updates { get; init; }
    public required IModelScanSource ModelScan { get; init; }
    public required IXPlaneScanSource XPlaneScan { get; init; }
    public required IXPlanePluginInstaller PluginInstaller { get; init; }
}
