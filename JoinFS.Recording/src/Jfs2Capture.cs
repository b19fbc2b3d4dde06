using System.Text;
using JoinFS.Net;
using JoinFS.Net.Jfp2.Codecs;
using JoinFS.Recording.Format;

namespace JoinFS.Recording;

/// <summary>
/// Writes a recording's single stream as JFS2 events: a stream whose kinds are declared in its
/// own footer (<see cref="Jfs2KindIds"/>) and whose records carry the native JFP2 packet bodies
/// of <c>JoinFS.Net.Jfp2.Codecs</c>.
///
/// Each record's time is clamped so that it never steps back behind its own track's last time
/// or behind the start of the last closed chunk (<see cref="TimeOf"/>).
/// </summary>
public sealed class Jfs2Capture : IDisposable
{
    /// <summary>
    /// The writer policy for a recording: compressed chunks, the file write on a background
    /// thread so compression and I/O never stall the callers, and <see cref="SyncInterval"/> as
    /// the sync latency cap.
    /// </summary>
    private static readonly RecordingWriterOptions WriterOptions = new()
    {
        Compression = ChunkCompression.Deflate,
        WriterThread = true,
        SyncInterval = SyncInterval,
    };

    /// <summary>
    /// Chunk duration: 2 seconds. A chunk is closed once the span between its earliest and its
    /// latest pending record reaches this.
    /// </summary>
    private const long ChunkSpanMicroseconds = 2000000;

    /// <summary>The most entries one variables record carries: its entry count is a single byte.</summary>
    private const int MaxVariablesPerRecord = VariableSyncV1Codec.MaxEntries;

    /// <summary>The name of the attachment holding the variable names (<see cref="WriteVariableNames"/>).</summary>
    public const string VariableNamesAttachment = "variable-names.txt";

    private readonly RecordingWriter writer;
    private readonly Jfs2KindIds kinds;
    private readonly Action<string> log;

    /// <summary>The last time written per track — see <see cref="TimeOf"/>.</summary>
    private readonly Dictionary<uint, long> lastTime = new();

    private readonly PositionV1Codec positionCodec = new();
    private readonly IdentityV1Codec identityCodec = new();
    private readonly VariableSyncV1Codec variablesCodec = new();
    private readonly EventV1Codec eventCodec = new();

    // Encode buffers, reused for every packet.
    private readonly byte[] positionBody = new byte[PositionV1Codec.Size];
    private readonly byte[] identityBody = new byte[656];
    private readonly byte[] variablesBody = new byte[67070];
    private readonly byte[] objectPositionBody = new byte[ObjectPositionV1Codec.Size];
    private readonly byte[] eventBody = new byte[EventV1Codec.Size];

    /// <summary>The live state of every open track, for the keyframes.</summary>
    private readonly Dictionary<uint, TrackState> states = new();

    /// <summary>The open tracks in the order they were opened.</summary>
    private readonly List<uint> trackOrder = new();

    /// <summary>Every variable id written so far — see <see cref="WriteVariableNames"/>.</summary>
    private readonly SortedSet<uint> vuids = new();

    /// <summary>
    /// The earliest time of the last closed chunk: no later record is timed before it
    /// (<see cref="TimeOf"/>).
    /// </summary>
    private long floor;

    /// <summary>Chunks closed since the last keyframe — see <see cref="ChunksPerKeyframe"/>.</summary>
    private int chunksSinceKeyframe;

    /// <summary>Keyframe after this many ordinary chunks.</summary>
    private const int ChunksPerKeyframe = 5;

    /// <summary>Set once <see cref="Finish"/> has run; every later call is ignored.</summary>
    private bool finished;

    /// <summary>The path this capture writes — see <see cref="Create"/>.</summary>
    public string Path { get; }

    /// <summary>True once a write or an encode has thrown and the capture has stopped.</summary>
    public bool Failed { get; private set; }

    /// <summary>Tracks opened so far.</summary>
    public int TrackCount { get; private set; }
    /// <summary>Tracks closed so far.</summary>
    public int ClosedCount { get; private set; }
    /// <summary>Position records written.</summary>
    public int PositionCount { get; private set; }
    /// <summary>Object-position records written.</summary>
    public int ObjectPositionCount { get; private set; }
    /// <summary>Identity changes written after a track's open.</summary>
    public int IdentityChangeCount { get; private set; }
    /// <summary>Variable records written — each holds at most 255 entries (<see cref="MaxVariablesPerRecord"/>).</summary>
    public int VariableRecordCount { get; private set; }
    /// <summary>Event records written.</summary>
    public int EventCount { get; private set; }
    /// <summary>Keyframes written — one every <see cref="ChunksPerKeyframe"/> chunks.</summary>
    public int KeyframeCount { get; private set; }
    /// <summary>Records whose time was clamped forward (<see cref="TimeOf"/>).</summary>
    public int HeldCount { get; private set; }

    /// <summary>
    /// How long a buffered record may wait before the file is synced (<see
    /// cref="RecordingWriterOptions.SyncInterval"/>): <b>5 seconds</b>.
    /// </summary>
    public static TimeSpan SyncInterval => TimeSpan.FromSeconds(5);

    /// <summary>
    /// Starts capturing to <paramref name="path"/>. Throws when the file cannot be written — the
    /// one failure the capture lets through.
    /// </summary>
    /// <param name="log">The recorder's log: capture failures reported exactly once, here.</param>
    public static Jfs2Capture Create(string path, string app, string simulator, DateTime startUtc, Action<string> log,
        IEnumerable<KeyValuePair<string, string>>? more = null, RecordingWriterOptions? options = null)
    {
        var metadata = new List<KeyValuePair<string, string>> { new("app", app) };
        // An empty simulator name leaves out the "sim" entry.
        if (simulator.Length > 0)
        {
            metadata.Add(new KeyValuePair<string, string>("sim", simulator));
        }
        if (more is not null)
        {
            // Extra entries follow app and sim in the order given. Duplicate keys are kept as they
            // are.
            metadata.AddRange(more);
        }

        var header = new RecordingHeader
        {
            StartUtcMicroseconds = (startUtc.ToUniversalTime() - DateTime.UnixEpoch).Ticks / TimeSpan.TicksPerMicrosecond,
            Metadata = metadata,
        };

        var writer = RecordingWriter.Create(path, header, options ?? WriterOptions);
        // The writer already holds the file. If binding the kinds throws, it is disposed here
        // before the exception is rethrown.
        try
        {
            return new Jfs2Capture(writer, path, log);
        }
        catch
        {
            writer.Dispose();
            throw;
        }
    }

    private Jfs2Capture(RecordingWriter writer, string path, Action<string> log)
    {
        this.writer = writer;
        Path = path;
        this.log = log;
        // The kinds are declared on the fresh writer, before any record is added.
        kinds = Jfs2KindIds.Bind(writer);
    }

    /// <summary>
    /// A track came into view: writes its open record and its identity, and starts its state.
    /// A track opened again replaces its earlier state.
    /// </summary>
    public void OpenTrack(uint track, double seconds, TrackOwner owner, string nickname, string sourceApp, string simulator, IdentityUpdate identity)
    {
        if (Failed || finished)
        {
            return;
        }

        try
        {
            // On a reopen the track's old lastTime still applies, so the new open is never timed
            // before the track's earlier records.
            var openTime = TimeOf(track, seconds);
            var open = new TrackOpenV1(owner, nickname, sourceApp, simulator).Encode();
            writer.Add(kinds.TrackOpen, track, openTime, open);
            lastTime[track] = openTime;

            identity = Sanitised(identity, track);
            var n = identityCodec.Encode(ref identity, identityBody);
            writer.Add(kinds.Identity, track, openTime, identityBody.AsSpan(0, n));

            // A reopen replaces the earlier state with a fresh one, which drops the previous
            // position and variables.
            states[track] = new TrackState
            {
                Open = open,
                OpenTime = openTime,
                Identity = identityBody.AsSpan(0, n).ToArray(),
                IdentityTime = openTime,
            };
            // A track reopened without a close is added to the order again, so a keyframe lists it
            // twice.
            trackOrder.Add(track);
            // Set after the identity has been sanitised, so the label never takes a null callsign
            // or model.
            writer.SetTrackLabel(track, identity.Callsign, identity.Model);
            TrackCount++;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>A model / livery reselection. Written only when the encoded identity changed.</summary>
    public void Identity(uint track, double seconds, IdentityUpdate identity)
    {
        if (Failed || finished || !states.TryGetValue(track, out var state))
        {
            return;
        }

        try
        {
            identity = Sanitised(identity, track);
            var n = identityCodec.Encode(ref identity, identityBody);
            // The comparison is made on the encoded bytes, after sanitising, so a null text and an
            // empty one count as the same identity.
            if (identityBody.AsSpan(0, n).SequenceEqual(state.Identity))
            {
                // A re-send of the identity already written changes nothing.
                return;
            }

            // The time is taken only after the identity is known to have changed, so a re-send
            // neither moves the track's time nor counts as held.
            var at = TimeOf(track, seconds);
            writer.Add(kinds.Identity, track, at, identityBody.AsSpan(0, n));
            // Copied out of the shared buffer, because the next identity encode overwrites
            // identityBody.
            state.Identity = identityBody.AsSpan(0, n).ToArray();
            state.IdentityTime = at;
            lastTime[track] = at;
            writer.SetTrackLabel(track, identity.Callsign, identity.Model);
            IdentityChangeCount++;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>Position of an open track.</summary>
    public void Position(uint track, double seconds, ref PositionUpdate position)
    {
        if (Failed || finished || !states.TryGetValue(track, out var state))
        {
            return;
        }

        try
        {
            var at = TimeOf(track, seconds);

            // The object id and the wire time are the track and the recorded time.
            position.ObjectId = track;
            // The wire time is the clamped time in seconds, so the body agrees with the record's
            // own timestamp.
            position.NetTime = at / 1_000_000d;

            positionCodec.Encode(ref position, positionBody);
            // The whole fixed-size buffer is written. The position codec's return value is not
            // used.
            writer.Add(kinds.Position, track, at, positionBody);
            // Kept after the write, so the keyframe carries the same bytes the stream carried.
            KeepPosition(state, kinds.Position, at, positionBody);
            lastTime[track] = at;
            PositionCount++;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>Object position (a static object).</summary>
    public void ObjectPosition(uint track, double seconds, ref ObjectPositionUpdate position)
    {
        if (Failed || finished || !states.TryGetValue(track, out var state))
        {
            return;
        }

        try
        {
            var at = TimeOf(track, seconds);
            position.ObjectId = track;
            position.NetTime = at / 1_000_000d;

            // Static codec taking the update by 'in'. Its result length is not used, and the full
            // 89-byte buffer is written.
            ObjectPositionV1Codec.Encode(in position, objectPositionBody);
            writer.Add(kinds.ObjectPosition, track, at, objectPositionBody);
            KeepPosition(state, kinds.ObjectPosition, at, objectPositionBody);
            lastTime[track] = at;
            ObjectPositionCount++;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>
    /// Scene variables, sent as DELTAS: only values new or different for this track are written,
    /// and the track's state keeps the latest value of each for the keyframes.
    /// </summary>
    public void Variables(uint track, double seconds,
        Dictionary<uint, int>? integers, Dictionary<uint, float>? floats, Dictionary<uint, string>? strings)
    {
        if (Failed || finished || !states.TryGetValue(track, out var state))
        {
            return;
        }

        try
        {
            List<VariableEntry> changes = [];

            if (integers is not null)
            {
                foreach (var (vuid, value) in integers)
                {
                    // A vuid seen for the first time is always written, whatever its value.
                    if (!state.Integers.TryGetValue(vuid, out var previous) || previous != value)
                    {
                        state.Integers[vuid] = value;
                        changes.Add(new VariableEntry { Vuid = vuid, Kind = VariableKind.Integer, IntValue = value });
                    }
                }
            }

            if (floats is not null)
            {
                foreach (var (vuid, value) in floats)
                {
                    // Compared on the bits: (+0) and (-0) differ and a NaN equals itself.
                    if (!state.Floats.TryGetValue(vuid, out var previous)
                        || BitConverter.SingleToInt32Bits(previous) != BitConverter.SingleToInt32Bits(value))
                    {
                        state.Floats[vuid] = value;
                        changes.Add(new VariableEntry { Vuid = vuid, Kind = VariableKind.Float, FloatValue = value });
                    }
                }
            }

            if (strings is not null)
            {
                foreach (var (vuid, raw) in strings)
                {
                    // A null string is stored and compared as empty, so changing from null to ""
                    // or back is not a change.
                    var value = raw ?? "";
                    if (!state.Strings.TryGetValue(vuid, out var previous) || previous != value)
                    {
                        state.Strings[vuid] = value;
                        changes.Add(new VariableEntry { Vuid = vuid, Kind = VariableKind.Text, StringValue = value });
                    }
                }
            }

            if (changes.Count == 0)
            {
                return;
            }

            // Only ids that were actually written are collected, so the names attachment lists
            // each written id once, in ascending order.
            foreach (var change in changes)
            {
                vuids.Add(change.Vuid);
            }

            // The time is taken only when there is a change to write, so a call with no changes
            // leaves lastTime and HeldCount alone.
            var at = TimeOf(track, seconds);

            WriteVariableRecords(track, at, changes, snapshot: false);

            state.VariablesTime = at;
            lastTime[track] = at;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>An event on an open track.</summary>
    public void Event(uint track, double seconds, uint eventId, uint data)
    {
        // Only an open track passes this check: the writer refuses a record on a closed track,
        // which would stop the capture.
        if (Failed || finished || !states.ContainsKey(track))
        {
            return;
        }

        try
        {
            var at = TimeOf(track, seconds);
            var update = new EventUpdate { ObjectId = track, EventId = eventId, Data = data };
            var n = eventCodec.Encode(ref update, eventBody);
            writer.Add(kinds.Event, track, at, eventBody.AsSpan(0, n));
            lastTime[track] = at;
            EventCount++;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>A track went away: writes its close record and drops its state.</summary>
    public void CloseTrack(uint track, double seconds)
    {
        // The state is removed before the try, so when the close write throws, the track is
        // already gone from the keyframes.
        if (Failed || finished || !states.Remove(track))
        {
            return;
        }

        try
        {
            // Removed from the keyframe order before the close record, so a keyframe started by
            // EndChunkIfDue below does not snapshot this track.
            trackOrder.Remove(track);
            var at = TimeOf(track, seconds);
            writer.Add(kinds.TrackClose, track, at, ReadOnlySpan<byte>.Empty);
            lastTime[track] = at;
            ClosedCount++;
            EndChunkIfDue();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>
    /// Closes the capture and seals the recording file. Idempotent. The variable names, when
    /// <paramref name="variableName"/> is given, are attached BEFORE the writer's own
    /// <see cref="RecordingWriter.Finish"/>.
    /// </summary>
    public void Finish(Func<uint, string>? variableName = null)
    {
        if (finished)
        {
            return;
        }

        // Set first, so a failure inside Finish or a second call never seals the file twice.
        finished = true;
        // After a failure nothing more is written, but the writer is still disposed below.
        if (!Failed)
        {
            try
            {
                if (variableName is not null)
                {
                    WriteVariableNames(variableName);
                }
                // The attachment has to go in before the writer seals the file.
                writer.Finish();
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        }
        // Runs on every path, including after a failure, so the file handle is released.
        writer.Dispose();
    }

    /// <summary>Finishes the capture without variable names.</summary>
    public void Dispose() => Finish(null);

    /// <summary>
    /// The names of the variables this recording carries: one attachment of `id&lt;TAB&gt;name`
    /// lines (the id as 8 hex digits), one per variable id written; ids without a name are omitted.
    /// </summary>
    private void WriteVariableNames(Func<uint, string> variableName)
    {
        var text = new StringBuilder();
        foreach (var vuid in vuids)
        {
            var name = variableName(vuid);
            // A null or empty name leaves its id out, and if no id has a name, no attachment is
            // added.
            if (!string.IsNullOrEmpty(name))
            {
                text.Append(vuid.ToString("x8")).Append('\t')
                    .Append(name.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '))
                    .Append('\n');
            }
        }

        if (text.Length > 0)
        {
            writer.AddAttachment(VariableNamesAttachment, "text/plain; charset=utf-8",
                Encoding.UTF8.GetBytes(text.ToString()));
        }
    }

    /// <summary>
    /// The record's time in microseconds. When it would step back behind the track's last time
    /// or behind <see cref="floor"/>, the record is held at that time instead.
    /// </summary>
    private long TimeOf(uint track, double seconds)
    {
        // Rounded to the nearest microsecond: 1.0000004 s gives 1000000, 1.0000006 s gives
        // 1000001.
        var at = (long)Math.Round(seconds * 1_000_000d);
        // The bound is the later of the track's last time and the floor, so a track never written
        // to is bounded by the floor alone. Example: last 5000000 and floor 6000000 hold a record
        // at 4800000 to 6000000.
        var last = lastTime.TryGetValue(track, out var trackLast) ? Math.Max(trackLast, floor) : floor;
        if (at < last)
        {
            HeldCount++;
            return last;
        }
        return at;
    }

    /// <summary>
    /// Closes the pending chunk once its records span <see cref="ChunkSpanMicroseconds"/>, and
    /// starts a keyframe every <see cref="ChunksPerKeyframe"/> closed chunks.
    /// </summary>
    private void EndChunkIfDue()
    {
        if (writer.PendingTMin is { } tMin
            && writer.PendingTMax is { } tMax
            && tMax - tMin >= ChunkSpanMicroseconds)
        {
            // Once this chunk closes, no later record is timed before its start.
            floor = tMin;
            writer.EndChunk();

            // The counter is reset only inside StartKeyframe, so it counts the chunks closed since
            // the last keyframe.
            if (++chunksSinceKeyframe >= ChunksPerKeyframe)
            {
                StartKeyframe();
            }
        }
    }

    /// <summary>
    /// A keyframe: a keyframe chunk is started and every open track's state is re-added as
    /// snapshot records — its open, its identity, its last position (if any) and all its
    /// variables.
    /// </summary>
    private void StartKeyframe()
    {
        chunksSinceKeyframe = 0;

        writer.StartKeyframeChunk();

        KeyframeCount++;
        foreach (var track in trackOrder)
        {
            // Every id in trackOrder has a state, because OpenTrack adds to both and CloseTrack
            // removes from both.
            var state = states[track];
            writer.AddSnapshot(kinds.TrackOpen, track, state.OpenTime, state.Open);
            writer.AddSnapshot(kinds.Identity, track, state.IdentityTime, state.Identity);
            if (state.Position is not null)
            {
                writer.AddSnapshot(state.PositionKind, track, state.PositionTime, state.Position);
            }
            // Uses the time of the track's last variable change. A track that never had variables
            // keeps the default of 0, and its Entries here come from empty dictionaries.
            WriteVariableRecords(track, state.VariablesTime,
                SceneVariablesFrame.Entries(state.Integers, state.Floats, state.Strings), snapshot: true);
        }
    }

    /// <summary>
    /// The variable entries as records of at most <see cref="MaxVariablesPerRecord"/> each — a
    /// variables body carries a one-byte entry count. Shared by the live writes and the keyframe
    /// snapshots; only snapshot records are added as such.
    /// </summary>
    private void WriteVariableRecords(uint track, long time, List<VariableEntry> entries, bool snapshot)
    {
        // Example: 600 entries make three records of 255, 255 and 90. An empty list writes no
        // record.
        for (var index = 0; index < entries.Count; index += MaxVariablesPerRecord)
        {
            var body = new VariableSyncUpdate
            {
                ObjectId = track,
                Entries = entries.GetRange(index, Math.Min(MaxVariablesPerRecord, entries.Count - index)),
            };
            var length = variablesCodec.Encode(ref body, variablesBody);
            if (snapshot)
            {
                writer.AddSnapshot(kinds.Variables, track, time, variablesBody.AsSpan(0, length));
            }
            else
            {
                writer.Add(kinds.Variables, track, time, variablesBody.AsSpan(0, length));
                // Only live records are counted. Keyframe snapshots are not.
                VariableRecordCount++;
            }
        }
    }

    /// <summary>Keeps the state's owned copy of a position's encoded bytes — the buffers are reused for the next packet.</summary>
    private static void KeepPosition(TrackState state, uint kind, long time, byte[] body)
    {
        // The array is reused while the size stays the same, and reallocated only when the kind
        // and so the length change.
        if (state.Position is null || state.Position.Length != body.Length)
        {
            state.Position = new byte[body.Length];
        }
        body.CopyTo(state.Position, 0);
        state.PositionKind = kind;
        state.PositionTime = time;
    }

    /// <summary>The identity with its object id set to the track and every missing text empty.</summary>
    private static IdentityUpdate Sanitised(IdentityUpdate identity, uint track)
    {
        identity.ObjectId = track;
        identity.Callsign ??= "";
        identity.Model ??= "";
        identity.Livery ??= "";
        identity.IcaoType ??= "";
        identity.IcaoAirline ??= "";
        identity.Registration ??= "";
        identity.FlightNumber ??= "";
        identity.ClassCode ??= "";
        identity.Wtc ??= "";
        return identity;
    }

    /// <summary>
    /// Sets Failed, so every later call returns at once and the log receives the message only once.
    /// </summary>
    private void Fail(Exception ex)
    {
        Failed = true;
        log($"Recorder: the JFS2 recording '{Path}' stopped ({ex.Message}); the recording itself carries on.");
    }

    /// <summary>The live state of one open track.</summary>
    private sealed class TrackState
    {
        /// <summary>
        /// The time of the last variable change, written as the time of this track's keyframe
        /// variable records.
        /// </summary>
        public long VariablesTime;
        public byte[] Open = null!;
        public long OpenTime;
        public byte[] Identity = null!;
        public long IdentityTime;
        /// <summary>
        /// Null until the first position or object position of this open.
        /// </summary>
        public byte[]? Position;
        /// <summary>
        /// Records whether Position holds a position or an object-position body, so the keyframe
        /// writes it under the right kind.
        /// </summary>
        public uint PositionKind;
        public long PositionTime;
        public readonly Dictionary<uint, int> Integers = new();
        public readonly Dictionary<uint, float> Floats = new();
        public readonly Dictionary<uint, string> Strings = new();
    }
}
