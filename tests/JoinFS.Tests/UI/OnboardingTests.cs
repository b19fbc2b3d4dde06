/*
 * Tests the first-start onboarding wizard, the address book's matching and choice, and joining
 * with and without passwords, all through MainViewModel on UiHost services. Settings that carry a
 * nickname skip the wizard, while settings without one show it as the overlay. Joins take effect
 * on main.Poll, and the join target is then visible on the network service.
 */
using JoinFS.UI;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;
using Xunit;

namespace JoinFS.Tests.UI;

public class OnboardingTests
{
    private static InMemorySettingsStore Known() => new(new UserSettings { Nickname = "Tester" });

    [Fact]
    public void WizardJoinsTheChosenHubAndIsNotShownOnTheNextStart()
    {
        // The settings file goes in its own new temp directory, which the test deletes recursively
        // at the end.
        var path = Path.Combine(Path.GetTempPath(), "joinfs-" + Guid.NewGuid(), "settings.json");
        var services = UiHost.CreateServices(new JsonSettingsStore(path));
        var main = new MainViewModel(services);
        var wizard = Assert.IsType<OnboardingViewModel>(main.Overlay);
        Assert.Equal("Step 1 of 2", wizard.StepText);

        // A one-letter nickname keeps Next disabled, while two letters are accepted.
        wizard.Nickname = "A";
        Assert.False(wizard.NextCommand.CanExecute(null));
        wizard.Nickname = "Al";
        // Choosing SimBrief blocks Next until DropSimbrief is executed.
        wizard.UseSimbriefCommand.Execute(null);
        Assert.False(wizard.NextCommand.CanExecute(null));
        wizard.DropSimbriefCommand.Execute(null);
        wizard.NextCommand.Execute(null);

        Assert.True(wizard.IsHubs);
        // Offline hubs and hubs that cannot be joined are left out.
        Assert.DoesNotContain(wizard.Hubs, r => r.Name is "Night Owls" or "Legacy Hub");
        Assert.Equal("JoinFS Global", wizard.Hubs[0].Name); // most users first
        // Connect stays disabled until a hub is selected.
        Assert.False(wizard.ConnectCommand.CanExecute(null));
        wizard.SelectedHub = wizard.Hubs.Single(r => r.Name == "Euro Wings VA");
        wizard.ConnectCommand.Execute(null);
        main.Poll();

        Assert.IsNotType<OnboardingViewModel>(main.Overlay);
        Assert.True(main.Network.IsConnected);
        // The network's join target holds the hub id "euro", not the display name.
        Assert.Equal("euro", services.Network.Current!.Value);
        // The simulator is not connected, so the first scan waits for it.
        Assert.True(services.Settings.Load().ModelScanOnConnect);

        // A fresh start on the same JSON file gives no wizard, the saved nickname, and the joined
        // hub's name in the address book.
        var next = new MainViewModel(UiHost.CreateServices(new JsonSettingsStore(path)));
        Assert.IsNotType<OnboardingViewModel>(next.Overlay);
        Assert.Equal("Al", next.Profile.Nickname);
        Assert.Equal("Euro Wings VA", next.AddressBook.Text);
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }

    [Fact]
    public void SimulatorStepOnlyWhenNoFolderIsKnown()
    {
        // With no known simulator folder, the wizard inserts a simulator step. The step count
        // grows from 2 to 3.
        var services = UiHost.CreateServices(new InMemorySettingsStore()) with
        {
            ModelScan = new FakeModelScanSource { SimFolder = "" },
        };
        var wizard = Assert.IsType<OnboardingViewModel>(new MainViewModel(services).Overlay);
        wizard.Nickname = "Al";
        wizard.NextCommand.Execute(null);
        Assert.True(wizard.IsSimulator);
        Assert.Equal("Step 2 of 3", wizard.StepText);
        wizard.BackCommand.Execute(null);
        Assert.True(wizard.IsWelcome);
        // Back is disabled on the first step.
        Assert.False(wizard.BackCommand.CanExecute(null));
    }

    [Theory]
    [InlineData("", 5)]
    [InlineData("wings", 1)]
    [InlineData("club private", 1)]
    [InlineData("users", 5)]
    [InlineData("zzz", 0)]
    [InlineData("Private Club", 5)]
    [InlineData("10.0.0.7:6112", 0)]
    [InlineData("QW12-ER34", 0)]
    public void AddressBookOffersRowsHoldingEveryWord(string text, int offered)
    {
        var book = new MainViewModel(UiHost.CreateServices(Known())).AddressBook;
        book.Text = text;
        Assert.Equal(offered, book.Rows.Count(r => book.Offers(r, text)));
    }

    [Fact]
    public void TypedTextPicksAMeshOrAddressAndLeavingRestoresTheChoice()
    {
        var book = new MainViewModel(UiHost.CreateServices(Known())).AddressBook;
        book.Text = "k7qx-29tb";
        // A typed mesh code is chosen as a mesh target and upper-cased.
        Assert.Equal(new JoinTarget(JoinKind.Mesh, "K7QX-29TB", "K7QX-29TB"), book.Chosen);
        book.Text = "Euro";
        // After other text is typed, RestoreText puts back the text of the last choice.
        book.RestoreText();
        Assert.Equal("K7QX-29TB", book.Text);
        book.Text = "hub.example.org:6112";
        // Text in host:port form is chosen as an address.
        Assert.Equal(JoinKind.Address, book.Chosen!.Kind);
    }

    [Fact]
    public void PasswordHubAsksFirstAndAWrongPasswordFailsWithANotice()
    {
        var main = new MainViewModel(UiHost.CreateServices(Known()));
        main.AddressBook.Text = "Private Club";

        // Network.Command joins or leaves. For a hub that has a password it first opens the
        // password prompt.
        main.Network.Command.Execute(null);
        var prompt = Assert.IsType<PasswordPromptViewModel>(main.Overlay);
        prompt.Password = "wrong";
        prompt.ConfirmCommand.Execute(null);
        // A wrong password closes the prompt, leaves the network idle, and raises a notice marked
        // as a problem.
        Assert.IsNotType<PasswordPromptViewModel>(main.Overlay);
        Assert.True(main.NoticeIsProblem);
        Assert.True(main.Network.IsIdle);

        main.Network.Command.Execute(null);
        prompt = Assert.IsType<PasswordPromptViewModel>(main.Overlay);
        prompt.Password = "tigermoth";
        prompt.ConfirmCommand.Execute(null);
        // The right password only shows as connected after Poll, and the earlier notice is then
        // cleared.
        main.Poll();
        Assert.True(main.Network.IsConnected);
        Assert.False(main.HasNotice);

        // The same command while connected leaves the hub.
        main.Network.Command.Execute(null);
        Assert.True(main.Network.IsIdle);
    }

    [Fact]
    public void HubWithoutPasswordAndMeshCodeJoinWithoutAPrompt()
    {
        var services = UiHost.CreateServices(Known());
        var main = new MainViewModel(services);
        main.AddressBook.Text = "Pacific Flyers";
        main.Network.Command.Execute(null);
        Assert.IsNotType<PasswordPromptViewModel>(main.Overlay);
        main.Poll();
        Assert.True(main.Network.IsConnected);

        // Leaving first lets the mesh code be joined next. A mesh join also needs no prompt.
        main.Network.Command.Execute(null);
        main.AddressBook.Text = "AB12-CD34";
        main.Network.Command.Execute(null);
        main.Poll();
        Assert.True(main.Network.IsConnected);
        Assert.Equal(new JoinTarget(JoinKind.Mesh, "AB12-CD34", "AB12-CD34"), services.Network.Current);
    }
}
