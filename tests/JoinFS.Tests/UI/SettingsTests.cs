/*
 * Tests the settings page and the overlays reached from it or at start-up, using real or in-memory
 * settings stores. Fake services are swapped in with record with-expressions. Start builds a
 * MainViewModel whose services use the given store, so a test can act through the view models and
 * then read the store back. Settings navigates to the settings tab and asserts its page type.
 * Several tests build their own fakes so they can queue input and read what the fakes recorded.
 */
using Avalonia.Input;
using Avalonia.Media;
using JoinFS.UI;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;
using JoinFS.UI.ViewModels.Tabs;
using Xunit;

namespace JoinFS.Tests.UI;

public class SettingsTests
{
    private static SettingsViewModel Settings(MainViewModel main)
    {
        main.GoTo(TabId.Settings);
        return Assert.IsType<SettingsViewModel>(main.CurrentPage);
    }

    /// <summary>
    /// When no services are passed, defaults are built from the store. The with-expression always
    /// sets Settings to that same store, so the view models and the assertions share one store.
    /// </summary>
    private static MainViewModel Start(ISettingsStore store, AppServices? services = null) =>
        new((services ?? UiHost.CreateServices(store)) with { Settings = store });

    [Fact]
    public void EditsMadeInSettingsAreThereOnTheNextStart()
    {
        // A GUID-named folder under the temp path keeps runs apart, and the finally deletes the
        // whole folder recursively whether or not the assertions pass.
        var path = Path.Combine(Path.GetTempPath(), "joinfs-settings-" + Guid.NewGuid().ToString("N"), "settings.json");
        try
        {
            var settings = Settings(Start(new JsonSettingsStore(path)));
            var nickname = settings.Profile.Rows[0];
            // Rows[0] is the nickname row. No save step follows any of these edits, yet the
            // restart below reads them all back.
            nickname.EditCommand.Execute(null);
            Assert.True(nickname.IsEditing);
            nickname.Value = "Kim";
            settings.UserInterface.AlwaysOnTop = true;
            // MapStyleOptions[1] comes back as MapStyle.Watercolor, and the colour command takes a
            // brush as its parameter and keeps its colour.
            settings.UserInterface.SelectedMapStyleOption = settings.UserInterface.MapStyleOptions[1];
            settings.Simulator.PickColorCommand.Execute(Brushes.Red);
            // Row 0 is checked after the restart to make sure enabling row 2 switched on nothing
            // else.
            settings.Shortcuts.Rows[2].Enabled = true;

            // A second store on the same path, with new services, proves the values come from the
            // file and not from the first instance.
            var restarted = Start(new JsonSettingsStore(path));
            var again = Settings(restarted);
            Assert.Equal("Kim", restarted.Profile.Nickname);
            Assert.Equal("Kim", again.Profile.Rows[0].Value);
            Assert.True(again.UserInterface.AlwaysOnTop);
            Assert.Equal(MapStyle.Watercolor, again.UserInterface.MapStyle);
            Assert.Equal(Colors.Red, again.Simulator.LabelColor);
            Assert.True(again.Shortcuts.Rows[2].Enabled);
            Assert.False(again.Shortcuts.Rows[0].Enabled);
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(path)!, true);
        }
    }

    [Fact]
    public void OneSectionIsOpenAtATime()
    {
        var settings = Settings(Start(new InMemorySettingsStore(new UserSettings { Nickname = "Tester" })));
        // Opening Shortcuts closes Profile, so OpenSection and the IsOpen flags always agree on at
        // most one section; toggling the open one again leaves none.
        settings.Profile.ToggleCommand.Execute(null);
        settings.Shortcuts.ToggleCommand.Execute(null);
        Assert.Same(settings.Shortcuts, settings.OpenSection);
        Assert.Equal([settings.Shortcuts], settings.Sections.Where(s => s.IsOpen));
        settings.Shortcuts.ToggleCommand.Execute(null);
        Assert.Null(settings.OpenSection);
        Assert.DoesNotContain(settings.Sections, s => s.IsOpen);
    }

    [Fact]
    public void ChangeCapturesTheNextCombinationWhichThenRunsItsAction()
    {
        var store = new InMemorySettingsStore(new UserSettings { Nickname = "Tester" });
        // The simulator is built by hand over fakes that share the same store, so its PressedKeys
        // queue can be filled and its ShortcutsRun list read.
        var simulator = new FakeSimulatorLink(new FakeNetworkSession(new FakeHubDirectory(store)));
        var main = Start(store, UiHost.CreateServices(store) with { Simulator = simulator });
        var settings = Settings(main);
        var slowDown = settings.Shortcuts.Rows.Single(r => r.Binding.Action == ShortcutAction.SlowDown);

        slowDown.ChangeCommand.Execute(null);
        var capture = Assert.IsType<ShortcutCaptureViewModel>(main.Overlay);
        // A lone modifier is not a full combination: Capture returns false and the overlay stays.
        // The first combination with a non-modifier key returns true, closes the overlay, and
        // stores "Ctrl+Shift+S" in both the row and the store.
        Assert.False(capture.Capture(Key.LeftCtrl, KeyModifiers.Control));
        Assert.Same(capture, main.Overlay);
        Assert.True(capture.Capture(Key.S, KeyModifiers.Control | KeyModifiers.Shift));
        Assert.NotSame(capture, main.Overlay);
        Assert.Equal("Ctrl+Shift+S", slowDown.Combination);
        Assert.Equal("Ctrl+Shift+S", store.Load().Shortcuts.Single(b => b.Action == ShortcutAction.SlowDown).Combination);

        // Switched off, the combination does nothing; switched on, it runs its action once per press.
        simulator.PressedKeys.Enqueue("Ctrl+Shift+S");
        main.PollShortcuts();
        Assert.Empty(simulator.ShortcutsRun);
        slowDown.Enabled = true;
        simulator.PressedKeys.Enqueue("Ctrl+Shift+S");
        // Each PollShortcuts takes queued presses. Two polls over Ctrl+Shift+S and Ctrl+D record
        // SlowDown only once, and Ctrl+D adds nothing.
        simulator.PressedKeys.Enqueue("Ctrl+D");
        main.PollShortcuts();
        main.PollShortcuts();
        Assert.Equal([ShortcutAction.SlowDown], simulator.ShortcutsRun);
    }

    [Fact]
    public void ScanModelsNeedsAFolderAndAnIdleScannerThenScansTheTickedChoices()
    {
        var store = new InMemorySettingsStore(new UserSettings { Nickname = "Tester" });
        var scanner = new FakeModelScanSource();
        var main = Start(store, UiHost.CreateServices(store) with { ModelScan = scanner });
        Settings(main).Models.OpenModelScanningCommand.Execute(null);
        var scan = Assert.IsType<ScanModelsViewModel>(main.Overlay);

        // A blank folder is refused with an error, and no subfolders are offered for it.
        scan.FolderPath = " ";
        scan.ScanCommand.Execute(null);
        Assert.NotNull(scan.ErrorMessage);
        Assert.True(scan.HasNoSubfolders);

        scan.FolderPath = @"D:\MSFS";
        scan.Subfolders.Single(s => s.Name == "Boats").IsSelected = true;
        scan.OtherFolders = "D:\\Community\n\n  E:\\More  ";
        // A busy scanner blocks the scan: nothing is recorded and the overlay stays open.
        scanner.Busy = true;
        scan.ScanCommand.Execute(null);
        Assert.Empty(scanner.Scans);
        Assert.Same(scan, main.Overlay);

        scanner.Busy = false;
        scan.ErrorMessage = null;
        scan.ScanCommand.Execute(null);
        // The scan gets the folder, Airplanes with the ticked Boats, and the add-on list.
        // OtherFolders is split into lines, with the blank line dropped and the spaces around
        // "E:\More" trimmed.
        var (folder, subfolders, addOns, others) = Assert.Single(scanner.Scans);
        Assert.Equal(@"D:\MSFS", folder);
        Assert.Equal(["Airplanes", "Boats"], subfolders);
        Assert.Equal(["Aerosoft CRJ"], addOns);
        Assert.Equal([@"D:\Community", @"E:\More"], others);
        // A successful scan also records the folder as the scanner's sim folder and closes the
        // overlay.
        Assert.Equal(@"D:\MSFS", scanner.SimFolder);
        Assert.NotSame(scan, main.Overlay);
    }

    [Fact]
    public void XPlaneScanRefusesAFolderThatIsNotAnInstallAndLinksTheTickedPacks()
    {
        var scanner = new FakeXPlaneScanSource();
        scanner.InvalidFolders.Add(@"C:\Temp");
        scanner.UnlinkedPacks.Add("Bluebell");
        var profile = new ProfileViewModel(new InMemorySettingsStore()) { ModelScanOnConnect = true };
        // Built without a MainViewModel: the profile, fake scanner and platform are passed in
        // directly.
        var scan = new ScanXPlaneModelsViewModel(profile, scanner, new FakePlatform()) { FolderPath = @"C:\Temp" };
        scan.ScanCommand.Execute(null);
        Assert.Equal(XPlaneFolderText.NotAnInstall, scan.ErrorMessage);
        Assert.Empty(scanner.Scans);

        // A folder in InvalidFolders is refused before any scan. A valid one scans the aircraft
        // and links the packs from UnlinkedPacks, then turns off the profile's ModelScanOnConnect.
        scan.FolderPath = @"C:\X-Plane 12";
        scan.ScanCommand.Execute(null);
        var (_, aircraft, packs) = Assert.Single(scanner.Scans);
        Assert.Equal(["Laminar Research"], aircraft);
        Assert.Equal(["Bluebell"], packs);
        Assert.False(profile.ModelScanOnConnect);
    }

    [Fact]
    public async Task PluginInstallOpensOnRequestAndRefusesAFolderThatIsNotAnInstall()
    {
        var store = new InMemorySettingsStore(new UserSettings { Nickname = "Tester" });
        var installer = new FakeXPlanePluginInstaller { InstallRequested = true };
        installer.InvalidFolders.Add(@"C:\Temp");
        var main = Start(store, UiHost.CreateServices(store) with { PluginInstaller = installer });
        // InstallRequested makes the first Poll open the install overlay, and choosing
        // Installations[1] fills in XPlanePath.
        main.Poll();
        var install = Assert.IsType<InstallXPlanePluginViewModel>(main.Overlay);
        install.SelectedInstallation = install.Installations[1];
        Assert.Equal(@"D:\Games\X-Plane 11", install.XPlanePath);

        // A path the installer marks invalid stops with the NotAnInstall text, and only the valid
        // path reaches Installed.
        install.XPlanePath = @"C:\Temp";
        await install.InstallCommand.ExecuteAsync(null);
        Assert.Equal(XPlaneFolderText.NotAnInstall, install.ErrorMessage);
        Assert.Empty(installer.Installed);

        install.XPlanePath = @"D:\Games\X-Plane 11";
        await install.InstallCommand.ExecuteAsync(null);
        Assert.Equal([@"D:\Games\X-Plane 11"], installer.Installed);
    }

    [Fact]
    public void UpdateOfferShowsOnceAtStartAndDownloadOpensItsUrl()
    {
        var store = new InMemorySettingsStore(new UserSettings { Nickname = "Tester" });
        var platform = new FakePlatform();
        var services = UiHost.CreateServices(store) with { Platform = platform };
        var main = Start(store, services);
        // For a known user the update offer is the start overlay. Download opens its Url through
        // the platform, and after the next Poll no overlay is left.
        Assert.IsType<UpdateAvailableViewModel>(main.Overlay).DownloadCommand.Execute(null);
        main.Poll();
        Assert.Null(main.Overlay);
        Assert.Equal([services.Updates.CheckForUpdate()!.Url], platform.OpenedUrls);
    }

    [Fact]
    public void AboutOpensFromSettingsAndItsLinksOpenTheirUrls()
    {
        var store = new InMemorySettingsStore(new UserSettings { Nickname = "Tester" });
        var platform = new FakePlatform();
        var services = UiHost.CreateServices(store) with { Platform = platform };
        var main = Start(store, services);
        Settings(main).OpenAboutCommand.Execute(null);
        var about = Assert.IsType<AboutViewModel>(main.Overlay);

        // The links open in order: the documentation address from AppInfo, then the same update
        // Url the start-up offer uses.
        about.OpenDocumentationCommand.Execute(null);
        about.OpenUpdateCommand.Execute(null);
        Assert.Equal([services.AppInfo.DocumentationUrl, services.Updates.CheckForUpdate()!.Url], platform.OpenedUrls);
    }
}
