/*
 * Drives the Recorder tab against files in a temporary folder. Files are written with
 * Jfs2SceneWriter or as plain text, and the fake platform answers the open and save dialogs
 * through NextFiles and NextSaveFile. xUnit builds a new instance for each test, so each test gets
 * its own folder, services and MainViewModel. OpenAsync loads the two-aircraft recording that most
 * tests start from.
 */
using JoinFS.Net;
using JoinFS.Recording;
using JoinFS.UI;
using JoinFS.UI.Services;
using JoinFS.UI.Services.Fake;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Tabs;
using Xunit;

namespace JoinFS.Tests.UI;

public class RecorderTests
{
    /// <summary>
    /// Each test gets its own new temporary folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly AppServices _services = UiHost.CreateServices(new InMemorySettingsStore());
    private readonly MainViewModel _main;
    private readonly RecorderViewModel _tab;

    public RecorderTests()
    {
        _main = new MainViewModel(_services);
        _main.GoTo(TabId.Recorder);
        _tab = (RecorderViewModel)_main.CurrentPage!;
    }

    /// <summary>
    /// The cast relies on UiHost services using the fake platform, whose dialog answers the tests
    /// set.
    /// </summary>
    private FakePlatform Platform => (FakePlatform)_services.Platform;

    /// <summary>The recorder tab with a.jfs2 open: ALC1 and BOB2 flying north for 10 s.</summary>
    private async Task<RecorderViewModel> OpenAsync()
    {
        var path = Path.Combine(_folder, "a.jfs2");
        var tracks = new[] { "ALC1", "BOB2" }.Select(callsign =>
        {
            var track = new SceneTrack { Identity = new IdentityUpdate { IsAircraft = true, Callsign = callsign, Model = "Trainer" } };
            // Eleven frames from 0 to 10 s give a length of 0:10. Latitude is written as t / 100.
            for (var t = 0; t <= 10; t++) track.Frames.Add(new ScenePositionFrame(t, new PositionUpdate { Latitude = t / 100.0 }));
            return track;
        }).ToList();
        Jfs2SceneWriter.Write(path, tracks, "test", DateTime.UtcNow, null);
        // The next open dialog returns this path.
        Platform.NextFiles = [path];
        await _tab.OpenCommand.ExecuteAsync(null);
        return _tab;
    }

    private static string Callsigns(RecorderViewModel tab) => string.Join(" ", tab.LoadedAircraft.Select(a => a.Callsign));

    [Fact]
    public async Task OpenTrimAtTheMiddleAndSaveGiveAFileWithTheSameAircraftAndHalfTheLength()
    {
        var tab = await OpenAsync();
        Assert.Equal(("a.jfs2", "0:10", "ALC1 BOB2"), (tab.LoadedTitle, tab.LengthText, Callsigns(tab)));

        tab.PlayheadFraction = 0.5;
        tab.TrimStartCommand.Execute(null);
        // Trimming at half of 10 s leaves 0:05 and moves the playhead back to the new start.
        Assert.Equal(("0:05", 0.0), (tab.LengthText, tab.PlayheadFraction));

        var saved = Path.Combine(_folder, "b.jfs2");
        Platform.NextSaveFile = saved;
        await tab.SaveCommand.ExecuteAsync(null);
        Platform.NextFiles = [saved];
        await tab.OpenCommand.ExecuteAsync(null);
        Assert.Equal(("b.jfs2", "0:05", "ALC1 BOB2"), (tab.LoadedTitle, tab.LengthText, Callsigns(tab)));
    }

    [Fact]
    public async Task AddAppendsAnotherFilesTracks()
    {
        var tab = await OpenAsync();
        Platform.NextFiles = [Path.Combine(_folder, "a.jfs2")];
        await tab.AddCommand.ExecuteAsync(null);
        // Add appends the other file's tracks after the loaded ones and joins the titles with " +
        // ".
        Assert.Equal(("a.jfs2 + a.jfs2", "ALC1 BOB2 ALC1 BOB2"), (tab.LoadedTitle, Callsigns(tab)));
    }

    [Fact]
    public async Task PlayingShowsTheTickedAircraftAtThePlayheadInTheSimulator()
    {
        var tab = await OpenAsync();
        // Unticking the second aircraft leaves only ALC1 to be played.
        tab.LoadedAircraft[1].IsSelected = false;
        tab.PlayCommand.Execute(null);
        tab.PlayheadFraction = 0.55;

        var played = Assert.Single(_services.Simulator.GetAircraft(), a => a.Source == AircraftSource.Recorded);
        // A playhead at 0.55 of 10 s is 5.5 s. The expected latitude is that of the frame at 5 s,
        // 0.05, converted to degrees: 0.05 × 180 / π ≈ 2.865.
        Assert.Equal(("ALC1", "Recorded", 5 / 100.0 * 180 / Math.PI), (played.Callsign, played.Owner, played.Latitude!.Value));
        tab.StopCommand.Execute(null);
        // Stop removes the recorded aircraft from the simulator.
        Assert.DoesNotContain(_services.Simulator.GetAircraft(), a => a.Source == AircraftSource.Recorded);
    }

    [Fact]
    public async Task RecordingTheUsersAircraftAndSavingGiveAFileWithItsTrack()
    {
        _services.Simulator.Connect();
        _main.Poll();
        _tab.RecordCommand.Execute(null);
        // Two Polls between starting and stopping the recording feed the user's aircraft, HB-TDX,
        // into the track.
        _main.Poll();
        _main.Poll();
        _tab.RecordCommand.Execute(null);
        Assert.Equal("HB-TDX", Callsigns(_tab));

        var saved = Path.Combine(_folder, "recorded.jfs2");
        Platform.NextSaveFile = saved;
        await _tab.SaveCommand.ExecuteAsync(null);
        using var stream = File.OpenRead(saved);
        var track = Assert.Single(Jfs2Scene.Load(stream).Tracks);
        Assert.Equal(("HB-TDX", 3), (track.Identity.Callsign, track.Frames.Count));
    }

    [Fact]
    public async Task OverdubRecordsTheTickedAircraftWhileTheLoadedRecordingPlays()
    {
        var tab = await OpenAsync();
        _services.Simulator.Connect();
        _main.Poll();
        tab.OverdubCommand.Execute(null);
        _main.Poll();
        tab.OverdubCommand.Execute(null);
        // Overdub plays the loaded recording while recording, and stopping it leaves playback
        // running. The new track is appended after the loaded ones.
        Assert.Equal((true, "ALC1 BOB2 HB-TDX"), (tab.IsPlaying, Callsigns(tab)));
    }

    [Theory]
    [InlineData("notes.txt")]
    [InlineData("notes.jfs2")]
    public async Task AFileThatCannotBeReadShowsTheLoadersMessageAndKeepsTheLoadedOne(string name)
    {
        var tab = await OpenAsync();
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, "not a recording, just some notes");
        using var stream = File.OpenRead(path);
        // The expected error is the message the matching loader itself throws, chosen by file
        // extension.
        var error = Record.Exception(() => name.EndsWith(".jfs2") ? Jfs2Scene.Load(stream) : LegacyJfsImporter.Read(stream).Scene);

        Platform.NextFiles = [path];
        await tab.OpenCommand.ExecuteAsync(null);

        // Opening the bad file shows that same message and keeps the recording that was already
        // loaded.
        Assert.Equal(error.Message, tab.StatusMessage);
        Assert.Equal(("a.jfs2", "ALC1 BOB2"), (tab.LoadedTitle, Callsigns(tab)));
    }
}
