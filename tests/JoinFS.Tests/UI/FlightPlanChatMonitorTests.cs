/*
 * Drives the flight plan, SimBrief prompt, chat and monitor view models through MainViewModel and
 * the fake services that UiHost supplies. Each test builds its services and then swaps in specific
 * fakes using with expressions. It then executes commands and calls Poll, which is the step that
 * brings service state into the view models.
 */
using JoinFS.UI;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;
using JoinFS.UI.ViewModels.Tabs;
using Xunit;

namespace JoinFS.Tests.UI;

public class FlightPlanChatMonitorTests
{
    /// <summary>
    /// The settings already carry a nickname. The fake SimBrief client is given a delay: zero here,
    /// so fetches finish at once, or one minute in the cancel test, which keeps a fetch running.
    /// </summary>
    private static AppServices Services(ISimBriefClient? simBrief = null)
    {
        var services = UiHost.CreateServices(new InMemorySettingsStore(new UserSettings { Nickname = "Tester" }));
        return services with { SimBrief = simBrief ?? new FakeSimBriefClient(TimeSpan.Zero) };
    }

    /// <summary>
    /// Navigates to the tab and casts the page it shows. The cast throws if that tab's page is not
    /// a T.
    /// </summary>
    private static T Page<T>(MainViewModel main, TabId tab)
    {
        main.GoTo(tab);
        return (T)main.CurrentPage!;
    }

    /// <summary>
    /// The call throws HttpRequestException at once rather than returning a faulted task. The
    /// failure text "offline" is what the prompt is expected to show.
    /// </summary>
    private sealed class UnreachableSimBrief : ISimBriefClient
    {
        public Task<FlightPlanData?> FetchAsync(string username, bool commit, CancellationToken cancellationToken) =>
            throw new HttpRequestException("offline");
    }

    [Fact]
    public void SavedPlanIsFiledAndThereAfterARestart()
    {
        // A new temporary file under a fresh Guid name lets a second JsonSettingsStore read what
        // the first one saved. The finally block removes the file.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        try
        {
            var store = new JsonSettingsStore(path);
            store.Save(new UserSettings { Nickname = "Tester" });
            var main = new MainViewModel(UiHost.CreateServices(store));
            Assert.False(main.FlightPlanStatus.IsFiled);
            var plan = Page<FlightPlanViewModel>(main, TabId.FlightPlan);
            (plan.From, plan.To, plan.Route) = ("LSZH", "LSGG", "DCT KLO");
            plan.SaveCommand.Execute(null);
            // The filed status only changes after a Poll, which comes after the save.
            main.Poll();
            Assert.True(main.FlightPlanStatus.IsFiled);

            // A new MainViewModel over a new store on the same path stands in for a restart. The
            // plan has to come back from the JSON file.
            var again = Page<FlightPlanViewModel>(new MainViewModel(UiHost.CreateServices(new JsonSettingsStore(path))), TabId.FlightPlan);
            Assert.Equal(("LSZH", "LSGG", "DCT KLO"), (again.From, again.To, again.Route));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task LoadFlightPlanFetchesWithTheProfileUsernameAndFillsTheTab()
    {
        var main = new MainViewModel(Services());
        main.Profile.SimbriefUsername = "pilot";
        main.LoadFlightPlanCommand.Execute(null);
        // The prompt opens already filled in with the profile's SimBrief username.
        var prompt = Assert.IsType<SimbriefPromptViewModel>(main.Overlay);
        Assert.Equal("pilot", prompt.Username);
        await prompt.FetchCommand.ExecuteAsync(null);
        // A successful fetch closes the prompt and fills the flight plan tab with the fake
        // client's plan, which runs from LSZH to LSGG.
        Assert.IsNotType<SimbriefPromptViewModel>(main.Overlay);
        var plan = Page<FlightPlanViewModel>(main, TabId.FlightPlan);
        Assert.Equal(("LSZH", "LSGG"), (plan.From, plan.To));
        main.Poll();
        Assert.True(main.FlightPlanStatus.IsFiled);
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("pilot", true)]
    public async Task AnEmptyUsernameOrAFailureSaysSoAndLeavesThePlan(string username, bool unreachable)
    {
        // The two cases use different services. An empty username uses the normal fake. "pilot"
        // uses the client that throws.
        var main = new MainViewModel(Services(unreachable ? new UnreachableSimBrief() : null));
        main.LoadFlightPlanCommand.Execute(null);
        var prompt = Assert.IsType<SimbriefPromptViewModel>(main.Overlay);
        prompt.Username = username;
        await prompt.FetchCommand.ExecuteAsync(null);
        // On failure the same prompt stays open instead of closing.
        Assert.Same(prompt, main.Overlay);
        Assert.NotEqual("", prompt.StatusText);
        // Contains with an empty string holds for any text. So for the empty username, only the
        // NotEqual check requires a message to be shown.
        Assert.Contains(unreachable ? "offline" : "", prompt.StatusText);
        Assert.Equal("", Page<FlightPlanViewModel>(main, TabId.FlightPlan).From);
    }

    [Fact]
    public async Task CancelStopsAFetchUnderWay()
    {
        var main = new MainViewModel(Services(new FakeSimBriefClient(TimeSpan.FromMinutes(1))));
        main.LoadFlightPlanCommand.Execute(null);
        var prompt = Assert.IsType<SimbriefPromptViewModel>(main.Overlay);
        prompt.Username = "pilot";
        // The fetch is started without being awaited, so the fake's one-minute delay keeps it busy
        // while Close is executed.
        var fetch = prompt.FetchCommand.ExecuteAsync(null);
        Assert.True(prompt.IsBusy);
        prompt.CloseCommand.Execute(null);
        // Awaiting must finish without an exception after Close. Busy must then be cleared, and no
        // plan may reach the tab.
        await fetch;
        Assert.False(prompt.IsBusy);
        Assert.Equal("", Page<FlightPlanViewModel>(main, TabId.FlightPlan).From);
    }

    [Fact]
    public void SentMessageShowsAsOwnAndShowingChatMarksItRead()
    {
        var main = new MainViewModel(Services());
        // The first Poll brings in the fake's messages and marks the chat nav item unread.
        main.Poll();
        var nav = main.NavItems.Single(n => n.Tab == TabId.Chat);
        Assert.True(nav.HasUnread);
        var chat = Page<ChatViewModel>(main, TabId.Chat);
        // Of the three messages, only the last is flagged as the first unread one.
        Assert.Equal(new[] { false, false, true }, chat.Messages.Select(m => m.IsFirstUnread));
        // A Poll after the chat page has been shown clears the unread mark.
        main.Poll();
        Assert.False(nav.HasUnread);

        chat.Draft = "Hello there";
        chat.SendCommand.Execute(null);
        // A sent message is appended at once as the user's own, and the draft is emptied.
        Assert.Equal(("Hello there", true), (chat.Messages[^1].Text, chat.Messages[^1].IsOwn));
        Assert.Equal("", chat.Draft);
    }

    [Fact]
    public void ArrivalsShowOnPollAndTheBoxClosesWhenSendingIsNotAllowed()
    {
        var source = new FakeChatSource();
        var chat = new ChatViewModel(Services() with { Chat = source });
        source.Say("Marc", "Cleared for takeoff");
        // With CanSend false, Poll still delivers the arrival. But sending is disabled even when a
        // draft is present, and the watermark carries a message instead.
        source.CanSend = false;
        chat.Poll();
        Assert.Equal("Cleared for takeoff", chat.Messages[^1].Text);
        chat.Draft = "Roger";
        Assert.False(chat.CanChat);
        Assert.False(chat.SendCommand.CanExecute(null));
        Assert.NotEqual("", chat.DraftWatermark);
    }

    [Fact]
    public void MonitorCommandsWriteToTheLogAndTheTogglesChangeTheSource()
    {
        var source = new FakeMonitorSource();
        var platform = new FakePlatform();
        var monitor = new MonitorViewModel(Services() with { Monitor = source, Platform = platform });
        monitor.NodeStatisticsCommand.Execute(null);
        monitor.ReceivedPacketsCommand.Execute(null);
        // Each command appends its own header line to the log.
        Assert.Equal(new[] { "== NODE STATS ==", "== RECEIVED PACKETS ==" }, monitor.LogLines.TakeLast(2));
        source.Log("Peer joined");
        // A line logged by the source appears only after Poll.
        monitor.Poll();
        Assert.Equal("Peer joined", monitor.LogLines[^1]);

        (monitor.LogNetwork, monitor.LogVariables) = (false, true);
        // Setting the toggles writes straight through to the source's ShowNetwork and
        // ShowVariables flags.
        Assert.Equal((false, true), (source.ShowNetwork, source.ShowVariables));
        Assert.Contains("48", monitor.LogInfo);

        monitor.ViewLogsCommand.Execute(null);
        Assert.NotEqual("", monitor.StatusText);
        // Viewing logs here sets a status message, and the platform opens no file.
        Assert.Empty(platform.OpenedFiles);
    }
}
