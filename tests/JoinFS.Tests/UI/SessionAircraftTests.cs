/*
 * Tests the session and aircraft tabs of the main view model against fake services. Each test
 * starts from a joined session built by Joined. Page switches to a tab, Aircraft finds an aircraft
 * row by id, and Run fires one of that row's action links by its visible text. Assertions then
 * read both the view models and the fake services, so a change must reach the backing service and
 * not only the row or overlay. Overlays opened by row actions are read from main.Overlay.
 */
using JoinFS.UI;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;
using JoinFS.UI.ViewModels.Tabs;
using Xunit;

namespace JoinFS.Tests.UI;

public class SessionAircraftTests
{
    /// <summary>The simulator connected and the Euro Wings hub joined.</summary>
    private static (MainViewModel Main, AppServices Services) Joined()
    {
        // Seeding a nickname gives a known user; an empty store opens the onboarding wizard
        // instead, as ShellTests shows.
        var services = UiHost.CreateServices(new InMemorySettingsStore(new UserSettings { Nickname = "Tester" }));
        var main = new MainViewModel(services);
        services.Simulator.Connect();
        // Single throws unless exactly one hub has the id "euro", so a change to the fake hub list
        // fails every test here at setup.
        main.Join(JoinTarget.ForHub(services.Hubs.GetHubs().Single(h => h.Id == "euro")));
        // One Poll after connecting and joining lets the view model take in the new state before
        // any tab is read.
        main.Poll();
        return (main, services);
    }

    private static T Page<T>(MainViewModel main, TabId tab)
    {
        // The cast throws if the tab shows another page type, so a wrong TabId fails at once
        // instead of giving a null page.
        main.GoTo(tab);
        return (T)main.CurrentPage!;
    }

    /// <summary>
    /// Single fails if the id is filtered out of the list (see the include-box test) or appears
    /// twice.
    /// </summary>
    private static AircraftRowViewModel Aircraft(MainViewModel main, string id) =>
        Page<AircraftViewModel>(main, TabId.Aircraft).Rows.Single(r => r.Aircraft.Id == id);

    /// <summary>
    /// Links are matched across all action groups by their exact display text, so relabelling a
    /// link, ellipsis included, breaks these lookups; null is passed as the command parameter.
    /// </summary>
    private static void Run(AircraftRowViewModel row, string link) =>
        row.ActionGroups.SelectMany(g => g.Links).Single(l => l.Display == link).Command.Execute(null);

    [Fact]
    public void HandOverNeedsCockpitEntryAndSettingsStayWithThePeer()
    {
        var (main, services) = Joined();
        var session = Page<SessionViewModel>(main, TabId.Session);
        // Three peers are in the hub, and Otto has no stored settings at all.
        Assert.Equal(3, session.PeerCount);
        Assert.False(session.Peers.Single(p => p.Nickname == "Otto").HasSettings);

        var anna = session.Peers.Single(p => p.Nickname == "Anna");
        // While cockpit entry is off, setting HandOverControls is refused. Once entry is on, the
        // hand-over can be set, and turning entry off again clears it.
        anna.HandOverControls = true;
        Assert.False(anna.HandOverControls);
        anna.AllowCockpitEntry = true;
        Assert.True(anna.CanHandOverControls);
        anna.HandOverControls = true;
        Assert.True(anna.HandOverControls);
        anna.AllowCockpitEntry = false;
        Assert.False(anna.HandOverControls);
        anna.AllowCockpitEntry = true;
        anna.AllowMultipleObjects = true;

        // A new SessionViewModel over the same services shows which values live in the services'
        // peer data. Cockpit entry and multiple objects survive, but the hand-over does not.
        var reopened = new SessionViewModel(services).Peers.Single(p => p.Nickname == "Anna");
        Assert.True(reopened.AllowCockpitEntry);
        Assert.False(reopened.HandOverControls);
        Assert.True(reopened.AllowMultipleObjects);
    }

    [Fact]
    public void RowActionsForgetTheSettingsAndIgnoreThePeer()
    {
        var (main, services) = Joined();
        // Marc starts with saved settings, so his primary action offers to forget them.
        var marc = Page<SessionViewModel>(main, TabId.Session).Peers.Single(p => p.Nickname == "Marc");
        Assert.Equal("Forget Settings", marc.PrimaryActionText);

        marc.PrimaryActionCommand.Execute(null);
        marc.SecondaryActionCommand.Execute(null);

        // Peer p2 is the one shown as Marc. After both actions it still has a settings object, now
        // unsaved and ignored, and both action labels flip to their opposite.
        var kept = services.Network.GetPeers().Single(p => p.Id == "p2").Settings!;
        Assert.False(kept.IsSaved);
        Assert.True(kept.IsIgnored);
        Assert.True(marc.IsIgnored);
        Assert.Equal("Save Settings", marc.PrimaryActionText);
        Assert.Equal("Unignore", marc.SecondaryActionText);
    }

    /// <summary>
    /// Of six aircraft, ai2 is hidden unless all simulator aircraft are included, and n3 unless all
    /// hub aircraft are. With neither box ticked the total reads "4 of 6", with one box "5 of 6",
    /// and with both just "6" because nothing is hidden.
    /// </summary>
    [Theory]
    [InlineData(false, false, "4 of 6", "ai2,n3")]
    [InlineData(true, false, "5 of 6", "ai2")]
    [InlineData(false, true, "5 of 6", "n3")]
    [InlineData(true, true, "6", "")]
    public void IncludeBoxesAddTheFarAircraftOfTheirSource(bool hub, bool simulator, string total, string hidden)
    {
        var aircraft = Page<AircraftViewModel>(Joined().Main, TabId.Aircraft);
        aircraft.IncludeAllHubAircraft = hub;
        aircraft.IncludeAllSimulatorAircraft = simulator;

        Assert.Equal(total, aircraft.TotalString);
        var listed = aircraft.Rows.Select(r => r.Aircraft.Id).ToList();
        // Except keeps the expected order, so the hidden ids compare as a comma-joined string, and
        // "" means every aircraft is listed.
        Assert.Equal(hidden, string.Join(",", new[] { "user", "ai1", "ai2", "n1", "n2", "n3" }.Except(listed)));
    }

    [Fact]
    public void TrackAndIgnoreChangeTheRow()
    {
        // Both actions apply to the same row. Afterwards its first group offers Untrack and
        // Unignore, and the simulator's own n1 carries both flags, so the row writes through to
        // the simulator service.
        var (main, services) = Joined();
        var row = Aircraft(main, "n1");
        Run(row, "Track");
        Run(row, "Ignore");

        Assert.True(row.IsTracked);
        Assert.True(row.IsIgnored);
        Assert.Equal(["Untrack", "Unignore"], row.ActionGroups[0].Links.Select(l => l.Display));
        Assert.Contains(services.Simulator.GetAircraft(), a => a is { Id: "n1", IsTracked: true, IsIgnored: true });
    }

    [Fact]
    public void HeightStepsAreKeptForTheModel()
    {
        var (main, services) = Joined();
        Run(Aircraft(main, "n2"), "Adjust Height…");
        var adjust = Assert.IsType<AdjustHeightViewModel>(main.Overlay);
        Assert.Equal("Fenix A320", adjust.ModelName);
        Assert.Equal("Off", adjust.AdjustmentText);

        // Trace from Off: RaiseLarge gives +50 cm, then LowerSmall and LowerLarge give 50 − 5 − 50
        // = −5 cm. Zero is shown as "Off".
        adjust.RaiseLargeCommand.Execute(null);
        Assert.Equal("+50 cm", adjust.AdjustmentText);
        adjust.LowerSmallCommand.Execute(null);
        adjust.LowerLargeCommand.Execute(null);
        Assert.Equal("-5 cm", adjust.AdjustmentText);
        adjust.Close();

        // The simulator's A320 shows the same model, so it has the same offset.
        Run(Aircraft(main, "ai1"), "Adjust Height…");
        adjust = Assert.IsType<AdjustHeightViewModel>(main.Overlay);
        Assert.Equal("-5 cm", adjust.AdjustmentText);
        // The offset is kept per model name, not per aircraft id, and Reset puts it back to 0 in
        // the simulator service.
        adjust.ResetCommand.Execute(null);
        Assert.Equal(0, services.Simulator.GetHeightOffset("Fenix A320"));
    }

    [Fact]
    public void ExplainMatchShowsWhyTheSubstituteWasChosen()
    {
        var (main, _) = Joined();
        Run(Aircraft(main, "n2"), "Explain Match…");

        // Single on Decisive requires exactly one decisive attribute row, here Title.
        var explain = Assert.IsType<ExplainMatchViewModel>(main.Overlay);
        Assert.Contains("SWR12", explain.Title);
        Assert.Equal("Substituted", explain.Outcome);
        Assert.Equal("Title", explain.Rows.Single(r => r.Decisive).Attribute);
        Assert.Equal(3, explain.Steps.Count);
    }

    [Fact]
    public async Task VariablesListRemoveAddEditAndApplyOnClose()
    {
        // The fakes are cast to reach their hooks: NextFiles supplies what the add picker returns,
        // and OpenedFiles records which files were opened for editing.
        var (main, services) = Joined();
        var catalog = (FakeVariablesCatalog)services.Variables;
        var platform = (FakePlatform)services.Platform;
        Run(Aircraft(main, "n2"), "Variables…");
        var variables = Assert.IsType<VariablesOverlayViewModel>(main.Overlay);
        // n2 gets the full list view, not the simple one, with three files in this order.
        Assert.False(variables.IsSimple);
        Assert.Equal(["Plane.txt", "Airliner.txt", "A320.txt"], variables.VariableFiles);

        variables.SelectedVariableFile = "Airliner.txt";
        variables.RemoveFileCommand.Execute(null);
        // The added file lies inside catalog.FilesFolder, so it is listed by name only and goes
        // after the remaining files.
        platform.NextFiles = [Path.Combine(catalog.FilesFolder, "Mine.txt")];
        await variables.AddFilesCommand.ExecuteAsync(null);
        Assert.Equal(["Plane.txt", "A320.txt", "Mine.txt"], catalog.GetFiles("Fenix A320"));

        // Editing Mine.txt opens its full path. Editing Plane.txt opens nothing and sets ErrorText
        // instead, so exactly one file is opened.
        variables.SelectedVariableFile = "Mine.txt";
        variables.EditFileCommand.Execute(null);
        variables.SelectedVariableFile = "Plane.txt";
        variables.EditFileCommand.Execute(null);
        Assert.Equal([Path.Combine(catalog.FilesFolder, "Mine.txt")], platform.OpenedFiles);
        Assert.NotNull(variables.ErrorText);

        // Applied counts exactly one apply after a remove, an add and the close, so edits are not
        // applied one by one.
        variables.Close();
        Assert.Equal(1, catalog.Applied);
    }
}
