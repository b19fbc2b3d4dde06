/*
 * Exercises the recording path end to end: a Jfs2Capture writes tracks and records to a temporary
 * .jfs2 file, and RecordingReader or Jfs2Scene.Load reads it back to check counts, chunk layout,
 * track data and attachments. Jfs2SceneWriter is checked by writing hand-built scene tracks and
 * comparing what Load returns. Two tests cover damaged input: a file copied while the capture was
 * still writing, and a stream whose only kinds are bound at a version the loader rejects. Each
 * file-based test deletes its file in a finally block.
 */
using System.Text;
using JoinFS.Net;
using JoinFS.Recording;
using JoinFS.Recording.Format;
using Xunit;

namespace JoinFS.Tests.Recording;

public class CaptureTests
{
    /// <summary>
    /// A fresh GUID file name in the temp folder keeps tests from sharing or clobbering each
    /// other's files.
    /// </summary>
    static string TempPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jfs2");

    /// <summary>
    /// Only the aircraft and plane flags, callsign and model are set; every other identity field
    /// keeps its default.
    /// </summary>
    static IdentityUpdate Identity(string callsign, string model) =>
        new() { IsAircraft = true, IsPlane = true, Callsign = callsign, Model = model };

    /// <summary>
    /// Only latitude varies, so each call gives a position that differs from the one before.
    /// </summary>
    static PositionUpdate At(double latitude) => new() { Latitude = latitude, Longitude = 0.1, Altitude = 300 };

    [Fact]
    public void CaptureWritesAFinishedFileWithKeyframesAndVariableNames()
    {
        var path = TempPath();
        try
        {
            // The callback argument is a lambda that ignores its input.
            var capture = Jfs2Capture.Create(path, "test", "sim", DateTime.UtcNow, _ => { });
            capture.OpenTrack(1, 0, TrackOwner.Local, "me", "test", "sim", Identity("A1", "C172"));
            capture.OpenTrack(2, 0, TrackOwner.Network, "you", "test", "sim", Identity("B2", "B738"));
            // This repeats the identity the track was opened with, and the next call changes only
            // the callsign; the count check below expects just one identity change.
            capture.Identity(1, 0.1, Identity("A1", "C172"));
            capture.Identity(1, 0.2, Identity("A1X", "C172"));
            var solid = new ObjectPositionUpdate { Latitude = 0.2 };
            capture.ObjectPosition(2, 0.3, ref solid);
            // The second call repeats integer 10 with the same value and passes no text, and the
            // count check expects a single variable record.
            capture.Variables(1, 0.4, new() { [10] = 1 }, null, new() { [11] = "on" });
            capture.Variables(1, 0.5, new() { [10] = 1 }, null, null);
            capture.Event(1, 0.6, 42, 7);
            // Fifty positions at half-second steps starting at time 1 end at 25.5, before track 2
            // is closed at 26.
            for (var i = 0; i < 50; i++)
            {
                var p = At(i * 0.001);
                capture.Position(1, 1 + i * 0.5, ref p);
            }
            capture.CloseTrack(2, 26);
            // The name lookup gives an empty string for every id but 10, and the attachment check
            // expects no line for text variable 11.
            capture.Finish(vuid => vuid == 10 ? "GEAR" : "");

            Assert.False(capture.Failed);
            Assert.Equal((1, 1, 1, 1, 50), (capture.IdentityChangeCount, capture.VariableRecordCount, capture.EventCount, capture.ObjectPositionCount, capture.PositionCount));
            using var reader = RecordingReader.Open(path);
            Assert.True(reader.IsFinished);
            // Fifty positions are expected to span more than ten chunks.
            Assert.True(reader.Chunks.Count > 10);
            var keyframes = Enumerable.Range(0, reader.Chunks.Count).Where(i => reader.Chunks[i].IsKeyframe);
            // Keyframes are expected at chunk 0 and every fifth chunk after it (0, 5, 10, ...).
            Assert.Equal(Enumerable.Range(0, reader.Chunks.Count).Where(i => i % 5 == 0), keyframes);
            // The track table is expected to hold the latest callsign rather than the one given to
            // OpenTrack.
            Assert.Equal("A1X", reader.Tracks.Single(t => t.Id == 1).Callsign);
            // Each line is the id as eight lowercase hex digits, a tab, the name and a newline, so
            // 10 becomes 0000000a.
            Assert.Equal("0000000a\tGEAR\n", Encoding.UTF8.GetString(reader.GetAttachment(Jfs2Capture.VariableNamesAttachment)!.Bytes));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void SceneWriterAndLoadKeepTracksFramesAndTimes()
    {
        // Frames are in rising time order and cover position, variables, event and identity kinds.
        var aircraft = new SceneTrack { Id = 7, Nickname = "me", Identity = Identity("A1", "C172") };
        aircraft.Frames.AddRange(new SceneFrame[]
        {
            new ScenePositionFrame(0.5, At(0.5)),
            new SceneVariablesFrame(1, new VariableSyncUpdate { Entries = [new() { Vuid = 3, Kind = VariableKind.Float, FloatValue = 0.25f }] }),
            new SceneEventFrame(1.5, 42, 7),
            new SceneIdentityFrame(2, Identity("A1X", "C172")),
            new ScenePositionFrame(2.5, At(0.6)),
        });
        // This track has an event but no position frame of any kind.
        var noPosition = new SceneTrack { Id = 8, Identity = Identity("N", "") };
        noPosition.Frames.Add(new SceneEventFrame(1, 1, 1));
        var solid = new SceneTrack { Id = 9, Identity = Identity("S", "Tower") };
        solid.Frames.Add(new SceneObjectPositionFrame(1.25, new ObjectPositionUpdate { Latitude = 0.3 }));
        var path = TempPath();
        try
        {
            var written = Jfs2SceneWriter.Write(path, [aircraft, noPosition, solid], "test", DateTime.UtcNow, null);
            // The expected result is two tracks and six frames: the aircraft's five plus the
            // object's one, with the position-less track left out.
            Assert.Equal(new Jfs2SceneWriter.Result(2, 6), written);

            using var file = File.OpenRead(path);
            var scene = Jfs2Scene.Load(file);
            // Loaded ids are 1 and 2, not the original 7 and 9, in the order the tracks were kept.
            Assert.Equal(new uint[] { 1, 2 }, scene.Tracks.Select(t => t.Id));
            Assert.Equal(["A1", "S"], scene.Tracks.Select(t => t.Identity.Callsign));
            // Zip pairs the loaded tracks with the aircraft and object tracks only, matching the
            // dropped middle track.
            foreach (var (loaded, original) in scene.Tracks.Zip(new[] { aircraft, solid }))
            {
                Assert.Equal(original.Frames.Select(f => (f.GetType(), f.Time)), loaded.Frames.Select(f => (f.GetType(), f.Time)));
            }
            var frames = scene.Tracks[0].Frames;
            Assert.Equal(0.6, ((ScenePositionFrame)frames[4]).Position.Latitude);
            Assert.Equal(0.25f, ((SceneVariablesFrame)frames[1]).Variables.Entries![0].FloatValue);
            Assert.Equal((42u, 7u), (((SceneEventFrame)frames[2]).EventId, ((SceneEventFrame)frames[2]).Data));
            Assert.Equal("A1X", ((SceneIdentityFrame)frames[3]).Identity.Callsign);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void LoadPlaysAnUnfinishedCaptureAsFarAsItWasWritten()
    {
        var path = TempPath();
        try
        {
            // The passed options are a fresh RecordingWriterOptions.
            var capture = Jfs2Capture.Create(path, "test", "", DateTime.UtcNow, _ => { }, options: new RecordingWriterOptions());
            capture.OpenTrack(1, 0, TrackOwner.Local, "me", "test", "", Identity("A1", "C172"));
            for (var i = 0; i < 22; i++)
            {
                var p = At(i * 0.001);
                capture.Position(1, i * 0.5, ref p);
            }
            var crashed = new MemoryStream();
            // FileShare.ReadWrite lets the file be read while the capture still holds it open;
            // copying before Dispose keeps the bytes as they stood mid-write.
            using (var live = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) live.CopyTo(crashed);
            capture.Dispose();

            var scene = Jfs2Scene.Load(crashed);
            // Four chunks of five positions were closed; the last two were still pending.
            Assert.Equal(20, scene.Tracks.Single().Frames.Count);
            Assert.Contains(scene.Notes, n => n.Contains("not finished"));
            Assert.Contains(scene.Warnings, n => n.Contains("not finished"));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void LoadOfOnlyUnknownKindsAsksForANewerVersion()
    {
        // A raw RecordingWriter is used so the stream holds only kinds bound at version 2.
        var stream = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable by Load after the writer is disposed.
        using (var writer = RecordingWriter.Create(stream, new RecordingHeader(), leaveOpen: true))
        {
            var open = writer.BindKind("track-open", 2);
            var position = writer.BindKind("position", 2);
            writer.Add(open, 1, 0, [1, 2, 3]);
            writer.Add(position, 1, 10, [4, 5, 6]);
            writer.Finish();
        }

        var error = Assert.Throws<InvalidOperationException>(() => Jfs2Scene.Load(stream));
        Assert.Contains("needs a newer version", error.Message);
    }
}
