/*
 * Exercises the Model Matching and Objects tabs against the fake simulator and fake model rules.
 * Edits happen through the SubstituteViewModel overlay that the pages open on MainViewModel. The
 * objects helper connects and polls the simulator before the page is opened and polled, because
 * rows only exist once the simulator has reported its objects.
 */
using JoinFS.UI;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;
using JoinFS.UI.ViewModels.Tabs;
using Xunit;

namespace JoinFS.Tests.UI;

public class ObjectsModelsTests
{
    /// <summary>
    /// Returns the services alongside the view model so that tests can drive the fake simulator
    /// directly.
    /// </summary>
    private static (MainViewModel Main, AppServices Services) Start()
    {
        var services = UiHost.CreateServices(new InMemorySettingsStore(new UserSettings { Nickname = "Tester" }));
        return (new MainViewModel(services), services);
    }

    private static T Page<T>(MainViewModel main, TabId tab)
    {
        main.GoTo(tab);
        return (T)main.CurrentPage!;
    }

    private static ObjectsViewModel ConnectedObjects(out MainViewModel main)
    {
        (main, var services) = Start();
        // Connect followed by a simulator Poll loads the fake objects. The page's own Poll then
        // builds its rows from them.
        services.Simulator.Connect();
        services.Simulator.Poll();
        var objects = Page<ObjectsViewModel>(main, TabId.Objects);
        objects.Poll();
        return objects;
    }

    [Theory]
    [InlineData("fenix", "Laminar A330,A320 Lufthansa")]
    [InlineData("FENIX  swiss", "A320 Lufthansa")]
    [InlineData("fenix moth", "")]
    public void FilterKeepsRulesHoldingEveryWord(string filter, string originals)
    {
        var models = Page<ModelMatchingViewModel>(Start().Main, TabId.Models);
        models.Filter = filter;
        Assert.Equal(originals, string.Join(",", models.Rows.Select(r => r.Original)));
        Assert.Equal(originals.Length == 0, models.IsEmpty);
    }

    [Fact]
    public async Task EditSetsThePickedModelAndRemovingTheUserRuleBringsBackTheDefault()
    {
        var main = Start().Main;
        var models = Page<ModelMatchingViewModel>(main, TabId.Models);
        // The row is looked up again on every call, so each assertion reads whichever row the list
        // holds after a change.
        ModelRuleRowViewModel Row() => Assert.Single(models.Rows, r => r.Original == "Laminar A330");
        // The built-in rule has no user override, so it cannot be removed.
        Assert.False(Row().IsRemovable);

        await Row().EditCommand.ExecuteAsync(null);
        var overlay = Assert.IsType<SubstituteViewModel>(main.Overlay);
        // The picker opens on the rule's current substitute, which is split into type and
        // variation.
        Assert.Equal(("Airbus A320", "Fenix"), (overlay.Picker.SelectedType, overlay.Picker.SelectedVariation));
        overlay.Picker.FilterText = "moth";
        Assert.Equal(new[] { "Tiger Moth" }, overlay.Picker.Types);
        overlay.OkCommand.Execute(null);
        // Confirming a pick stores a user rule, and that user rule can be removed.
        Assert.Equal(("de Havilland Tiger Moth", true), (Row().Substitute, Row().IsRemovable));

        Row().RemoveCommand.Execute(null);
        // Removing the user rule brings back the default substitute, which cannot be removed.
        Assert.Equal(("Fenix A320", false), (Row().Substitute, Row().IsRemovable));
    }

    [Fact]
    public async Task CancelLeavesTheRuleAndUseOriginalSetsTheModelItself()
    {
        var main = Start().Main;
        var models = Page<ModelMatchingViewModel>(main, TabId.Models);
        var row = models.Rows.First(r => r.Original == "A320 Lufthansa");
        await row.EditCommand.ExecuteAsync(null);
        ((SubstituteViewModel)main.Overlay!).CloseCommand.Execute(null);
        Assert.Equal("Fenix A320 Swiss", models.Rows.First(r => r.Original == "A320 Lufthansa").Substitute);

        await row.EditCommand.ExecuteAsync(null);
        ((SubstituteViewModel)main.Overlay!).UseOriginalCommand.Execute(null);
        Assert.Equal("A320 Lufthansa", models.Rows.First(r => r.Original == "A320 Lufthansa").Substitute);
    }

    [Fact]
    public void IgnoringAModelHidesItsObjectsUntilIgnoredOnesAreListed()
    {
        var objects = ConnectedObjects(out _);
        var balloon = objects.VisibleRows.Single(r => r.TechName == "Balloon_Red");
        Assert.True(balloon.HasOwner);
        // Ignoring the model hides the row from the visible list. ListIgnored brings it back,
        // marked as ignored.
        balloon.IgnoreModel = true;
        Assert.DoesNotContain(balloon, objects.VisibleRows);
        objects.ListIgnored = true;
        Assert.True(Assert.Single(objects.VisibleRows, r => r.TechName == "Balloon_Red").IsIgnored);
    }

    [Fact]
    public void OnlyUnownedObjectsBroadcastAndTheChangeReachesTheSimulator()
    {
        var objects = ConnectedObjects(out _);
        var tug = objects.VisibleRows.Single(r => r.TechName == "ASO_Tug02");
        var boat = objects.VisibleRows.Single(r => r.TechName == "Boat_Sail_Small");
        // The tug has no owner and so can be broadcast. The boat has an owner.
        Assert.Equal((true, false), (tug.IsUnowned, tug.HasOwner));
        Assert.Equal((false, true), (boat.IsUnowned, boat.HasOwner));
        tug.Broadcast = false;
        // The Poll after the change reads the state back from the simulator. Broadcast staying
        // false shows that the setting reached the simulator.
        objects.Poll();
        Assert.False(tug.Broadcast);
    }

    [Fact]
    public void SortsByLatitudeBothWaysGroupsByModelAndSubstitutesTheSelectedRow()
    {
        var objects = ConnectedObjects(out var main);
        string Order() => string.Join(",", objects.VisibleRows.Select(r => r.Id));
        // The first click on the latitude column gives o4, o1, o2, o3, and a second click reverses
        // it.
        objects.LatSort.SortCommand.Execute(null);
        Assert.Equal("o4,o1,o2,o3", Order());
        objects.LatSort.SortCommand.Execute(null);
        Assert.Equal("o3,o2,o1,o4", Order());
        objects.GroupByModel = true;
        // Grouping by model overrides the latitude order.
        Assert.Equal("o1,o2,o3,o4", Order());

        // Nothing is selected yet, so Substitute is disabled. Expanding the fourth row (o4 in the
        // grouped order) selects it for the command.
        Assert.False(objects.SubstituteCommand.CanExecute(null));
        objects.VisibleRows[3].ToggleExpandedCommand.Execute(null);
        objects.SubstituteCommand.Execute(null);
        Assert.Equal("Boat_Sail_Small", Assert.IsType<SubstituteViewModel>(main.Overlay).ModelToReplace);
    }
}
