/*
 * Tests the shell behaviour of MainViewModel with fake services from UiHost: navigation, the
 * overlay stack, the notice bar, and the simulator node's connect and disconnect cycle. Known
 * gives a store with a nickname, which avoids the onboarding wizard that an empty store opens.
 */
using JoinFS.UI;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;
using Xunit;

namespace JoinFS.Tests.UI;

public class ShellTests
{
    private static InMemorySettingsStore Known() => new(new UserSettings { Nickname = "Tester" });

    [Fact]
    public void EachNavItemShowsItsOwnPageAndIsTheOnlyActiveOne()
    {
        var main = new MainViewModel(UiHost.CreateServices(Known()));
        var pages = new HashSet<object>();
        // Each nav command must show a page not seen before (HashSet.Add returns false on a
        // repeat) and leave only its own item active; eleven items give eleven pages.
        foreach (var item in main.NavItems)
        {
            item.Command.Execute(null);
            Assert.True(pages.Add(main.CurrentPage!));
            Assert.Equal([item], main.NavItems.Where(n => n.IsActive));
        }
        Assert.Equal(11, pages.Count);
    }

    [Fact]
    public void OverlaysStackAndOnlyDismissableOnesCloseOnAClickOutside()
    {
        // A new user gets the update offer under the wizard.
        var main = new MainViewModel(UiHost.CreateServices(new InMemorySettingsStore()));
        var wizard = Assert.IsType<OnboardingViewModel>(main.Overlay);
        // The wizard is not dismissable, so a click outside leaves it in place.
        main.DismissOverlayCommand.Execute(null);
        Assert.Same(wizard, main.Overlay);

        // A message shown on top of the wizard is dismissable, and closing it reveals the wizard
        // underneath again.
        var message = new MessageViewModel("Note", "Hello");
        main.ShowOverlay(message);
        Assert.Same(message, main.Overlay);
        main.DismissOverlayCommand.Execute(null);
        Assert.Same(wizard, main.Overlay);

        // Skipping the wizard uncovers the update offer beneath it, which is dismissable and
        // leaves no overlay.
        wizard.SkipCommand.Execute(null);
        Assert.IsType<UpdateAvailableViewModel>(main.Overlay);
        main.DismissOverlayCommand.Execute(null);
        Assert.Null(main.Overlay);
        Assert.False(main.HasOverlay);
    }

    [Fact]
    public void NoticeShowsEngineStatusAndProblemsAndIsDismissed()
    {
        var messages = new NoMessages { Status = "Scan finished" };
        var main = new MainViewModel(UiHost.CreateServices(Known()) with { Messages = messages });
        // Poll turns the message status into a notice that is not a problem.
        main.Poll();
        Assert.Equal("Scan finished", main.NoticeText);
        Assert.False(main.NoticeIsProblem);

        // Nothing chosen in the hub picker: the network node cannot join.
        main.Network.Command.Execute(null);
        Assert.True(main.HasNotice);
        Assert.True(main.NoticeIsProblem);
        // Once dismissed, the notice stays hidden through the next Poll.
        main.DismissNoticeCommand.Execute(null);
        Assert.False(main.HasNotice);
        main.Poll();
        Assert.False(main.HasNotice);
    }

    [Fact]
    public void SimulatorNodeConnectsOnPollRunsTheDeferredScanOnceAndDisconnects()
    {
        var settings = Known();
        // Load returns the settings object the services read, so setting the flag on it is enough
        // for the deferred scan to run.
        settings.Load().ModelScanOnConnect = true;
        var services = UiHost.CreateServices(settings);
        var main = new MainViewModel(services);
        var scans = ((FakeModelScanSource)services.ModelScan).Scans;

        // The command only starts connecting. The connection and the deferred scan both happen on
        // Poll, which also clears the flag.
        main.Simulator.Command.Execute(null);
        Assert.True(main.Simulator.IsConnecting);
        Assert.Empty(scans);
        main.Poll();
        Assert.True(main.Simulator.IsConnected);
        Assert.Single(scans);
        Assert.False(settings.Load().ModelScanOnConnect);

        // A disconnect and reconnect then scan no more, because the flag is already off.
        main.Simulator.Command.Execute(null);
        Assert.True(main.Simulator.IsIdle);
        main.Simulator.Command.Execute(null);
        main.Poll();
        Assert.Single(scans);
    }
}
