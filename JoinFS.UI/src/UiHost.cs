using System;
using Avalonia.Controls;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;

namespace JoinFS.UI;

/// <summary>What the program runs on: the main window, the services, the log.</summary>
public static class UiHost
{
    /// <summary>Null until App has made the window (and always in tests).</summary>
    public static Window? MainWindowOrNull { get; set; }

    /// <summary>
    /// The services on the stand-ins for the engine (Services/Fake). Settings come from the JSON file
    /// unless <paramref name="settings"/> is given; without a window the platform is FakePlatform.
    /// </summary>
    public static AppServices CreateServices(ISettingsStore? settings = null)
    {
        settings ??= new JsonSettingsStore(JsonSettingsStore.DefaultPath);
        var hubs = new FakeHubDirectory(settings);
        var network = new FakeNetworkSession(hubs);
        var simBrief = new FakeSimBriefClient(TimeSpan.FromSeconds(1));
#if XPLANE
        const bool isXPlaneBuild = true;
#else
        const bool isXPlaneBuild = false;
#endif
        return new AppServices
        {
            AppInfo = new FakeAppInfo(isXPlaneBuild),
            Settings = settings,
            Platform = MainWindowOrNull is { } window ? new AvaloniaPlatform(window) : new FakePlatform(),
            Hubs = hubs,
            Network = network,
            Simulator = new FakeSimulatorLink(network),
            Models = new FakeModelCatalog(),
            Variables = new FakeVariablesCatalog(),
            MapTiles = new NoMapTiles(),
            Messages = new NoMessages(),
            SimBrief = simBrief,
            SimBriefLink = simBrief,
            FlightPlans = new SettingsFlightPlanStore(settings),
            Chat = new FakeChatSource(),
            Monitor = new FakeMonitorSource(),
            Updates = new FakeUpdateChecker(),
            ModelScan = new FakeModelScanSource(),
            XPlaneScan = new FakeXPlaneScanSource(),
            // The engine asks for the plugin while none is installed.
            PluginInstaller = new FakeXPlanePluginInstaller { InstallRequested = isXPlaneBuild },
        };
    }

    public static void Log(string line) => Console.Error.WriteLine(line);
}
