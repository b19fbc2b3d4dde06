/*
 * Covers the Hubs tab and the Home summary fed by the fake network, using a MainViewModel built
 * from UiHost services. The settings store is kept so that a second Start on the same store acts
 * as a restart. Hub rows are found by display name, and joins take effect on the Home page after
 * main.Poll.
 */
using JoinFS.UI;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Tabs;
using Xunit;

namespace JoinFS.Tests.UI;

public class HomeHubsTests
{
    /// <summary>
    /// Every MainViewModel built from the same store shares that store's saved settings.
    /// </summary>
    private static MainViewModel Start(ISettingsStore store) => new(UiHost.CreateServices(store));

    private static T Page<T>(MainViewModel main, TabId tab)
    {
        main.GoTo(tab);
        return (T)main.CurrentPage!;
    }

    private static InMemorySettingsStore Store() => new(new UserSettings { Nickname = "Tester" });

    /// <summary>
    /// Single throws when the name is not in the current list. Tests that look up an offline hub
    /// must turn ShowOfflineHubs on first.
    /// </summary>
    private static HubRowViewModel Row(HubsViewModel hubs, string name) => hubs.Hubs.Single(r => r.Name == name);

    [Fact]
    public void JoiningFromARowConnectsAndHomeCountsFollow()
    {
        var main = Start(Store());
        var home = Page<HomeViewModel>(main, TabId.Home);
        Assert.Equal(0, home.ConnectedUsers);
        Assert.False(home.HasMarkers);

        var hubs = Page<HubsViewModel>(main, TabId.Hubs);
        Row(hubs, "Euro Wings VA").JoinCommand.Execute(null);
        // Joining through the row's command is only reflected in the Home counts and markers after
        // Poll.
        main.Poll();

        Assert.Equal("Leave", Row(hubs, "Euro Wings VA").JoinText);
        Assert.Equal("Join", Row(hubs, "Pacific Flyers").JoinText);
        Assert.Equal("Euro Wings VA", home.HubName);
        Assert.Equal(3, home.ConnectedUsers);
        Assert.Equal(3, home.AircraftTracked);
        Assert.Equal(["n1", "n2", "n3"], home.Markers.Select(m => m.Id));

        // The same command on a joined row leaves the hub. After Poll the counts drop back to 0.
        Row(hubs, "Euro Wings VA").JoinCommand.Execute(null);
        main.Poll();
        Assert.Equal("Join", Row(hubs, "Euro Wings VA").JoinText);
        Assert.Equal(0, home.ConnectedUsers);
    }

    [Fact]
    public async Task DoubleClickJoinsButOfflineAndClosedHubsCannotBeJoined()
    {
        var main = Start(Store());
        var hubs = Page<HubsViewModel>(main, TabId.Hubs);
        // Offline hubs are turned on so that the "Night Owls" row exists to be looked up.
        hubs.ShowOfflineHubs = true;
        Assert.False(Row(hubs, "Night Owls").JoinCommand.CanExecute(null));
        Assert.False(Row(hubs, "Legacy Hub").JoinCommand.CanExecute(null));

        // The double-click handler joins a joinable hub just as the Join command does.
        await Row(hubs, "Pacific Flyers").JoinOnDoubleClickAsync();
        main.Poll();
        Assert.True(Row(hubs, "Pacific Flyers").IsJoined);
    }

    [Fact]
    public void HeadersSortAndASecondClickReverses()
    {
        var hubs = Page<HubsViewModel>(Start(Store()), TabId.Hubs);
        // Users, most first, at start.
        Assert.Equal("JoinFS Global", hubs.Hubs[0].Name);
        // The initial order is by users, most first. The header's trailing ▼ marks that column as
        // the active sort.
        Assert.EndsWith("▼", hubs.UsersColumn.Header);

        hubs.UsersColumn.SortCommand.Execute(null);
        // One click on the already active users column reverses the order to fewest first.
        Assert.Equal([0, 3, 6, 14, 37, 212], hubs.Hubs.Select(r => r.Users));

        hubs.NameColumn.SortCommand.Execute(null);
        Assert.Equal("Classic Props", hubs.Hubs[0].Name);
        // Sorting by name moves the sort, and the users header loses its arrow mark.
        Assert.Equal("Users", hubs.UsersColumn.Header);
    }

    [Fact]
    public void OfflineHubsShowOnlyWhenAskedFor()
    {
        var hubs = Page<HubsViewModel>(Start(Store()), TabId.Hubs);
        // Six hubs are listed by default. Turning on ShowOfflineHubs adds the seventh, "Night
        // Owls".
        Assert.Equal(6, hubs.HubCount);
        Assert.DoesNotContain(hubs.Hubs, r => r.IsOffline);

        hubs.ShowOfflineHubs = true;
        Assert.Equal(7, hubs.HubCount);
        Assert.Contains(hubs.Hubs, r => r.Name == "Night Owls");
    }

    [Fact]
    public void BookmarkAndIgnoreAreKeptInTheSettings()
    {
        var store = Store();
        var hubs = Page<HubsViewModel>(Start(store), TabId.Hubs);
        Row(hubs, "Pacific Flyers").ToggleBookmarkCommand.Execute(null);
        Row(hubs, "Classic Props").ToggleIgnoreCommand.Execute(null);
        // Bookmarks and ignores are saved at once by hub id ("pacific", "classic"), not by display
        // name.
        Assert.Equal(["pacific"], store.Load().Bookmarks);
        Assert.Equal(["classic"], store.Load().IgnoredHubs);

        // A restart on the same settings.
        var again = Page<HubsViewModel>(Start(store), TabId.Hubs);
        Assert.Equal("Remove bookmark", Row(again, "Pacific Flyers").BookmarkText);
        Assert.True(Row(again, "Classic Props").IsIgnored);
        Assert.Equal("Unignore", Row(again, "Classic Props").IgnoreText);

        // A second toggle on each row undoes it, both in the store and on the row.
        Row(again, "Pacific Flyers").ToggleBookmarkCommand.Execute(null);
        Row(again, "Classic Props").ToggleIgnoreCommand.Execute(null);
        Assert.Empty(store.Load().Bookmarks);
        Assert.False(Row(again, "Classic Props").IsIgnored);
    }

    [Fact]
    public void MeshButtonStartsAndStopsHosting()
    {
        var services = UiHost.CreateServices(Store());
        var hubs = Page<HubsViewModel>(new MainViewModel(services), TabId.Hubs);
        // The Hubs tab shows the mesh code from the network service itself.
        Assert.Equal(services.Network.MeshCode, hubs.MeshCode);

        // The button starts hosting on the network service, and a second press stops it. The
        // button text follows the state.
        hubs.ToggleMeshCommand.Execute(null);
        Assert.True(services.Network.IsHosting);
        Assert.True(hubs.IsMeshActive);
        Assert.Equal("Stop Mesh", hubs.MeshButtonText);

        hubs.ToggleMeshCommand.Execute(null);
        Assert.False(services.Network.IsHosting);
        Assert.Equal("Start Mesh", hubs.MeshButtonText);
    }
}
