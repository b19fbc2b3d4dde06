/*
 * Builds a scene from a recording by reading its chunks in order into one builder per track, then
 * keeping each track that has an identity and at least one position. Load opens the reader and
 * hands it to Read, which decodes each record kind it plays into frames. Read counts the records
 * it skips or cannot decode and turns those counts into notes. After a gap it drops chunks until a
 * keyframe arrives, and it applies snapshots only where the state they restate may be missing. If
 * no track survives, the exception carries the notes.
 */
using JoinFS.Net.Jfp2.Codecs;
using JoinFS.Recording.Format;

namespace JoinFS.Recording;

/// <summary>
/// A .jfs2 recording turned into something to lay out: every aircraft it holds, with where it was over
/// the whole scene. Pure data – nothing in this class draws.
/// </summary>
/// <remarks>
/// Record kinds this build does not play are skipped, and <see cref="Notes"/> says which and how many.
/// If no track can be laid out, loading fails with those notes, saying when a newer version is needed.
/// </remarks>
public sealed class Jfs2Scene
{
    /// <summary>When the recording started, UTC.</summary>
    public DateTime StartUtc { get; private set; }

    /// <summary>
    /// What was noticed while reading: damage, unreadable and skipped records, identity changes.
    /// </summary>
    public List<string> Notes { get; } = new();

    /// <summary>The notes that report a problem with the recording.</summary>
    public List<string> Warnings { get; } = new();

    /// <summary>
    /// Tracks that could be laid out, in the order their TrackOpen records first appeared.
    /// </summary>
    public List<SceneTrack> Tracks { get; } = new();
    public IReadOnlyList<KeyValuePair<string, string>> Metadata { get; private set; } = Array.Empty<KeyValuePair<string, string>>();

    /// <summary>The record kinds and versions this build plays.</summary>
    private static readonly (string Name, byte Version)[] Known = {
        (Jfs2Kinds.TrackOpen, Jfs2Kinds.TrackOpenVersion), (Jfs2Kinds.TrackClose, Jfs2Kinds.TrackCloseVersion), (Jfs2Kinds.Identity, Jfs2Kinds.IdentityVersion),
        (Jfs2Kinds.Position, Jfs2Kinds.PositionVersion), (Jfs2Kinds.ObjectPosition, Jfs2Kinds.ObjectPositionVersion), (Jfs2Kinds.Variables, Jfs2Kinds.VariablesVersion),
        (Jfs2Kinds.Event, Jfs2Kinds.EventVersion),
    };

    /// <summary>The kinds without which a track has nothing to lay out.</summary>
    private static readonly string[] Essential = { Jfs2Kinds.TrackOpen, Jfs2Kinds.Identity, Jfs2Kinds.Position, Jfs2Kinds.ObjectPosition };

    /// <summary>
    /// Per-track accumulator. Identity is the first identity decoded and becomes the track's
    /// starting identity. Latest is the newest identity, and later identities are compared with it
    /// to decide whether a change frame is needed. LastTime starts at negative infinity so that a
    /// track's first snapshot position always passes the later-than check.
    /// </summary>
    private sealed class Building
    {
        public TrackOpenV1 Open;
        public JoinFS.Net.IdentityUpdate Identity;
        public bool HasIdentity;
        public JoinFS.Net.IdentityUpdate Latest;
        public readonly List<SceneFrame> Frames = new();
        public int PositionCount;
        public double LastTime = double.NegativeInfinity;

        public void Add(SceneFrame frame)
        {
            Frames.Add(frame);
            // Keeps the highest time seen, not the time of the last frame added, so a frame
            // stamped earlier cannot pull LastTime back.
            LastTime = Math.Max(LastTime, frame.Time);
        }
    }

    public static Jfs2Scene Load(Stream stream)
    {
        RecordingReader reader;
        // Opening errors become InvalidOperationException, the same type Read throws when nothing
        // plays, so a caller catches a single type.
        try { reader = RecordingReader.Open(stream, leaveOpen: true); }
        catch (Jfs2FormatException error) { throw new InvalidOperationException("This recording cannot be opened: " + error.Message, error); }
        using (reader) return Read(reader);
    }

    private static Jfs2Scene Read(RecordingReader reader)
    {
        // The header start is in microseconds, and each microsecond is 10 ticks. For example,
        // 1_500_000 µs becomes 15_000_000 ticks, which is 1.5 s after the Unix epoch.
        var scene = new Jfs2Scene
        {
            StartUtc = DateTime.UnixEpoch.AddTicks(reader.Header.StartUtcMicroseconds * TimeSpan.TicksPerMicrosecond), Metadata = reader.Header.Metadata,
        };
        var notes = scene.Notes;
        // Records a problem in both Notes and Warnings. The identity-change count is added to
        // Notes alone because it is not a problem.
        void Note(string text)
        {
            notes.Add(text);
            scene.Warnings.Add(text);
        }
        var tracks = new Dictionary<uint, Building>();
        var order = new List<uint>();
        var skipped = new Dictionary<string, int>();
        var unreadable = 0;
        var identityChanges = 0;
        var discontinuity = false;
        var damaged = new HashSet<uint>();  // tracks with unreadable records, until their next snapshot
        var positionCodec = new PositionV1Codec();
        var identityCodec = new IdentityV1Codec();
        var variablesCodec = new VariableSyncV1Codec();
        var eventCodec = new EventV1Codec();

        if (!reader.IsFinished) Note("The recording was not finished (the program stopped while recording); it is played as far as it was written.");
        for (var chunkIndex = 0; chunkIndex < reader.Chunks.Count; chunkIndex++)
        {
            // An unreadable chunk is treated like a gap, so the chunks after it are dropped until
            // a keyframe.
            if (!reader.TryReadChunk(chunkIndex, out var chunk))
            {
                discontinuity = true;
                continue;
            }
            discontinuity |= chunk.Info.PrecededByGap;
            if (discontinuity && !chunk.Info.IsKeyframe) continue; // drop up to the keyframe that closes the gap
            // Remembers that this keyframe closes a gap, so every snapshot in it is applied and
            // none is dropped as a restatement.
            var atGap = discontinuity;
            discontinuity = false;
            // Tracks whose snapshots must be applied even without a gap: those not yet opened,
            // those still without an identity, or those marked damaged. This set is built before
            // the next loop clears the damage marks, and it treats the first SnapshotCount records
            // as the snapshots.
            var fresh = new HashSet<uint>();
            for (var index = 0; index < chunk.SnapshotCount; index++)
            {
                var track = chunk.Records[index].Track;
                if (!tracks.TryGetValue(track, out var known) || !known.HasIdentity || damaged.Contains(track)) fresh.Add(track);
            }
            for (var index = 0; index < chunk.SnapshotCount; index++) damaged.Remove(chunk.Records[index].Track);
            foreach (var record in chunk.Records)
            {
                if (record.IsSnapshot && !atGap && !fresh.Contains(record.Track)) continue; // a snapshot restates what is already known
                var kind = reader.GetKind(record.Kind);
                if (kind is null || !IsKnown(kind))
                {
                    // An unregistered kind number is named "kind " plus the number, and a known
                    // kind is named by its name, " v" and its version. The matching for a newer
                    // build relies on that " v".
                    var named = kind is null ? "kind " + record.Kind : kind.Name + " v" + kind.Version;
                    skipped[named] = skipped.GetValueOrDefault(named) + 1;
                    continue;
                }
                try
                {
                    // Record times are microseconds; 2_500_000 becomes 2.5 s.
                    var time = record.Time / 1_000_000.0;
                    switch (kind.Name)
                    {
                        case Jfs2Kinds.TrackOpen:
                            // A repeated TrackOpen for a known track is ignored, so the first
                            // header and the track's place in the order stay.
                            if (!tracks.ContainsKey(record.Track))
                            {
                                tracks[record.Track] = new() { Open = TrackOpenV1.Decode(record.Body.Span) };
                                order.Add(record.Track);
                            }
                            break;
                        case Jfs2Kinds.Identity:
                        {
                            // An identity for a track that was never opened is dropped.
                            if (!tracks.TryGetValue(record.Track, out var building)) break;
                            var identity = identityCodec.Decode(record.Body.Span);
                            if (!building.HasIdentity)
                            {
                                building.Identity = identity;
                                building.Latest = identity;
                                building.HasIdentity = true;
                            }
                            else if (!building.Latest.SameAs(ref identity))
                            {
                                // A snapshot identity is placed no earlier than the track's latest
                                // frame. With LastTime at 10 and a snapshot at 8, the change frame
                                // lands at 10.
                                var frameTime = record.IsSnapshot ? Math.Max(time, building.LastTime) : time;
                                building.Add(new SceneIdentityFrame(frameTime, identity));
                                building.Latest = identity;
                                identityChanges++;
                            }
                            break;
                        }
                        case Jfs2Kinds.Position:
                            // A snapshot position is added only when it is strictly later than
                            // LastTime, so a restated position neither duplicates nor moves
                            // backward.
                            if (tracks.TryGetValue(record.Track, out var positionTrack) && (!record.IsSnapshot || time > positionTrack.LastTime))
                            {
                                positionTrack.Add(new ScenePositionFrame(time, positionCodec.Decode(record.Body.Span)));
                                positionTrack.PositionCount++;
                            }
                            break;
                        case Jfs2Kinds.ObjectPosition:
                            if (tracks.TryGetValue(record.Track, out var objectTrack) && (!record.IsSnapshot || time > objectTrack.LastTime))
                            {
                                objectTrack.Add(new SceneObjectPositionFrame(time, ObjectPositionV1Codec.Decode(record.Body.Span)));
                                objectTrack.PositionCount++;
                            }
                            break;
                        case Jfs2Kinds.Variables:
                            if (tracks.TryGetValue(record.Track, out var variablesTrack))
                            {
                                // Snapshot variables are clamped to LastTime in the same way as
                                // snapshot identities.
                                var frameTime = record.IsSnapshot ? Math.Max(time, variablesTrack.LastTime) : time;
                                variablesTrack.Add(new SceneVariablesFrame(frameTime, variablesCodec.Decode(record.Body.Span)));
                            }
                            break;
                        case Jfs2Kinds.Event:
                            if (tracks.TryGetValue(record.Track, out var eventTrack))
                            {
                                var ev = eventCodec.Decode(record.Body.Span);
                                eventTrack.Add(new SceneEventFrame(time, ev.EventId, ev.Data));
                            }
                            break;
                    }
                }
                catch (Exception error) when (error is FormatException or ArgumentException or IndexOutOfRangeException)
                {
                    unreadable++;
                    damaged.Add(record.Track); // the state behind those fields is short until a snapshot lands
                }
            }
            // A chunk that ended short means the next chunk follows a gap, so it too waits for a
            // keyframe.
            if (!chunk.IsComplete) discontinuity = true;
        }
        foreach (var damage in reader.Damage) Note($"Damaged recording: {damage.Message} (at byte {damage.Offset}).");
        if (unreadable > 0) Note($"{unreadable} records could not be read and were skipped.");
        if (identityChanges > 0) notes.Add($"{identityChanges} identity changes (callsign, model) during tracks.");
        // Sorting by name gives the skip notes a fixed order.
        foreach (var (named, count) in skipped.OrderBy(pair => pair.Key)) Note($"{count} '{named}' records were skipped; this build does not play them yet.");

        foreach (var id in order)
        {
            var building = tracks[id];
            // A track with no position or no identity is left out without a note.
            if (building.PositionCount == 0 || !building.HasIdentity) continue;
            var track = new SceneTrack
            {
                Id = id, Nickname = building.Open.Nickname ?? "", Owner = building.Open.Owner, SourceApp = building.Open.SourceApp ?? "", Simulator = building.Open.Simulator ?? "", Identity = building.Identity,
            };
            track.Frames.AddRange(building.Frames);
            scene.Tracks.Add(track);
        }
        if (scene.Tracks.Count == 0)
        {
            // A newer version is asked for when a skipped key names an essential kind with a
            // version this build lacks. Skipping only non-essential kinds gives the plainer
            // message.
            var needsNewer = skipped.Keys.Any(key => Essential.Any(name => key.StartsWith(name + " v", StringComparison.Ordinal)));
            throw new InvalidOperationException(needsNewer
                ? "This recording needs a newer version of JoinFS to play: " + string.Join(" ", notes)
                : "This recording holds nothing that can be played. " + string.Join(" ", notes));
        }
        return scene;
    }

    /// <summary>
    /// A kind counts only when both its name and its version match an entry in Known.
    /// </summary>
    private static bool IsKnown(KindBinding kind) => Known.Any(known => known.Name == kind.Name && known.Version == kind.Version);

    /// <summary>
    /// Sets the start time. A null metadata argument keeps the metadata already held.
    /// </summary>
    internal void Initialise(DateTime startUtc, IReadOnlyList<KeyValuePair<string, string>>? metadata = null)
    {
        StartUtc = startUtc;
        Metadata = metadata ?? Metadata;
    }
}
