/*
 * Builds a JFS2 file block by block. Kinds bind to ids through schema blocks, records collect in
 * an open chunk until EndChunk encodes its payload, and attachments and the index go out as blocks
 * of their own. Every disk operation passes through Hand or WriteBlock, which either write at once
 * or queue a pooled copy for an optional background thread, so writes keep the order of the calls.
 * The position and the chunk table change where the write happens, and a disk error on the thread
 * is kept and raised by the caller's next call. Finish must come last: it closes open tracks,
 * writes the index and syncs.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace JoinFS.Recording.Format;

// Writes a JFS2 file: one instance is one file. Not thread-safe.
//
// The file starts with a header block, followed by schema, chunk and attachment blocks,
// and ends with an index block when the file is finished.
public sealed class RecordingWriter : IDisposable
{
  // The most one chunk payload may be.
  const int MaxPayload = Jfs2.MaxBlockLength - Jfs2.ChunkHeaderLength;

  // The most a record adds to a chunk beside its body.
  const int MaxRecordHeader = 25;

  readonly Stream _stream;
  /// <summary>
  /// When true Dispose leaves _stream open; Resume always sets it.
  /// </summary>
  readonly bool _leaveOpen;
  /// <summary>
  /// What the options asked for; WriteChunk still stores a chunk uncompressed when Deflate does not
  /// make it shorter.
  /// </summary>
  readonly ChunkCompression _compression;
  long _position;     // where the next block goes; read by Position
  int _chunkCount;    // chunks written; read on other threads
  int _chunksEnded;   // chunks ended on the calling thread, written or not

  // Forever true after Finish.
  bool _finished;

  // Null unless the options asked for one: a thread that does all the disk work, fed by a
  // queue, so encoding does not wait on the disk.
  readonly TimeSpan? _syncInterval;
  /// <summary>
  /// _queue and _thread are set together in the constructor and cleared together by
  /// StopWriterThread, so a null queue means every write happens on the calling thread.
  /// </summary>
  BlockingCollection<Job>? _queue;
  Thread? _thread;
  volatile Exception? _failure;  // a disk error, seen by the thread handing over the next job

  // Buffers for the block being built, a chunk's payload, and a chunk's block.
  readonly ByteWriter _block = new(initialCapacity: 4096);
  /// <summary>
  /// Filled by EndChunk on the calling thread, then copied into a pooled array, so it can be reused
  /// before the queued job runs.
  /// </summary>
  readonly ByteWriter _payload = new(initialCapacity: 4096);
  /// <summary>
  /// Used only inside WriteChunk, which runs on the writer thread when there is one, so it is kept
  /// apart from _block.
  /// </summary>
  readonly ByteWriter _chunkBlock = new(initialCapacity: 4096);

  // Every kind bound, and every track and every chunk this file has written.
  readonly Dictionary<uint, KindBinding> _kinds = [];
  /// <summary>
  /// Maps name and version back to an id so a repeated BindKind returns the same id.
  /// </summary>
  readonly Dictionary<(string Name, byte Version), uint> _kindIds = [];
  /// <summary>
  /// Sorted, so the index lists tracks in id order.
  /// </summary>
  readonly SortedDictionary<uint, WriterTrack> _tracks = [];
  /// <summary>
  /// Chunk-table entries, appended by WriteChunk after each chunk is written; Resume seeds it with
  /// the recovered chunks.
  /// </summary>
  readonly List<ChunkInfo> _chunks = [];
  /// <summary>
  /// Ids start at 1; Resume moves this past the highest recovered id.
  /// </summary>
  uint _nextKind = 1;
  /// <summary>
  /// The TMin of the last chunk ended; MinValue lets the file's first records take any time.
  /// </summary>
  long _lastChunkTMin = long.MinValue;

  // Time since the last sync to disk.
  readonly Stopwatch _sinceSync = Stopwatch.StartNew();

  // The chunk being filled, in the order things go into it. Bodies sit end to end in one
  // array, growing as it needs, and each record points into it by offset and length.
  readonly List<ChunkCodec.Pending> _snapshot = [];
  readonly List<ChunkCodec.Pending> _records = [];
  byte[] _bodies = new byte[4096];
  int _bodiesLength;
  /// <summary>
  /// Each record adds its body length plus MaxRecordHeader, e.g. a 100-byte body adds 125, so
  /// CheckRoom can refuse a record before the encoded payload could pass MaxPayload.
  /// </summary>
  int _estimate;              // worst case, what decides the chunk is full
  /// <summary>
  /// Start at the extremes so the first record sets both.
  /// </summary>
  long _pendingTMin = long.MaxValue;   // the open chunk's time range
  long _pendingTMax = long.MinValue;
  bool _active;          // a chunk is open
  bool _keyframe;        // the open chunk is a keyframe chunk

  /// <summary>
  /// Only the factories call this; position is the offset the next block gets, 0 for a new file and
  /// the valid end for a resumed one.
  /// </summary>
  RecordingWriter(Stream stream, bool leaveOpen, RecordingWriterOptions? options, long position)
  {
    _stream = stream;
    _leaveOpen = leaveOpen;
    _compression = options?.Compression ?? ChunkCompression.None;
    _syncInterval = options?.SyncInterval;
    _position = position;
    if (options?.WriterThread ?? false)
    {
      // A BlockingCollection with no bound, backed by a first-in first-out queue, so jobs run in
      // the order added and adding never waits.
      _queue = [];
      // A background thread does not keep the process alive if Dispose is never called.
      _thread = new Thread(WriterLoop) { IsBackground = true, Name = "JFS2 writer" };
      _thread.Start();
    }
  }

  //--------------------------------------------------------------------------------------------
  // The block at the front: what the file is and how it encodes things.
  //--------------------------------------------------------------------------------------------

  // Creates a file on `stream`, writing the magic and the header block. Offsets count from
  // where the writer starts. Dispose closes `stream` unless `leaveOpen` is set.
  public static RecordingWriter Create(Stream stream, RecordingHeader header,
    RecordingWriterOptions? options = null, bool leaveOpen = false)
  {
    var writer = new RecordingWriter(stream, leaveOpen, options, 0);
    try
    {
      // The magic goes into the same buffer ahead of the header block, so both go out in one
      // write.
      writer._block.Bytes(Jfs2.Magic);
      BlockCodec.WriteHeader(writer._block, header);
      writer.WriteBlock();
    }
    catch
    {
      writer.StopWriterThread();   // the caller never gets an instance to dispose
      throw;
    }
    return writer;
  }

  // A new file at `path`, which replaces one already there rather than failing. Dispose
  // closes the stream it made.
  public static RecordingWriter Create(string path, RecordingHeader header,
    RecordingWriterOptions? options = null)
  {
    // FileShare.Read lets readers open the file while it is being written.
    var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
    try
    {
      return Create(stream, header, options, leaveOpen: false);
    }
    catch
    {
      stream.Dispose();
      throw;
    }
  }

  // Continues a file from the state a reader recovered: truncates it at the end of its last
  // valid block and restores its kinds, chunks and tracks. The stream is left open.
  internal static RecordingWriter Resume(Stream stream, RecordingModel model,
    RecordingWriterOptions? options = null)
  {
    // Cuts off anything after the last valid block before writing resumes, so new blocks follow
    // valid data directly.
    stream.SetLength(model.ValidEnd);
    stream.Position = model.ValidEnd;
    var writer = new RecordingWriter(stream, leaveOpen: true, options, model.ValidEnd);
    foreach (var kind in model.Kinds.Values)
    {
      writer._kinds[kind.Id] = kind;
      writer._kindIds[(kind.Name, kind.Version)] = kind.Id;
      // Keeps the next id past every recovered id, e.g. ids 1, 2 and 5 give 6.
      writer._nextKind = Math.Max(writer._nextKind, kind.Id + 1);
    }
    writer._chunks.AddRange(model.Chunks);
    // Both counters start at the recovered count so EnsureChunk does not treat the next chunk as
    // the file's first keyframe.
    writer._chunkCount = writer._chunksEnded = writer._chunks.Count;
    foreach (var chunk in model.Chunks)
      writer._lastChunkTMin = Math.Max(writer._lastChunkTMin, chunk.TMin);
    foreach (var track in model.Tracks)
      writer._tracks[track.Id] = new WriterTrack
      {
        First = track.FirstTime, Last = track.LastTime, Open = track.IsOpen,
        Callsign = track.Callsign, Model = track.Model,
      };
    return writer;
  }

  //--------------------------------------------------------------------------------------------
  // Kinds, records, chunks, attachments and the end of the file.
  //--------------------------------------------------------------------------------------------

  // The kind's id: a kind already bound by that name and version keeps its id; a new one
  // gets a schema block of its own. The version must be at least 1.
  public uint BindKind(string name, byte version)
  {
    CheckUsable();
    if (name.Length == 0 || version == 0)
      throw new ArgumentException(
        "A kind needs a name and a version of at least 1.");
    // A repeated bind returns the existing id and writes no schema block.
    if (_kindIds.TryGetValue((name, version), out var already))
      return already;
    var kind = new KindBinding(_nextKind, name, version);
    // The schema block goes out before the kind is recorded, so a direct write that throws leaves
    // the kind unbound and its id unused.
    BlockCodec.WriteSchema(_block, kind);
    WriteBlock();
    _nextKind += 1;
    _kinds[kind.Id] = kind;
    _kindIds[(name, version)] = kind.Id;
    return kind.Id;
  }

  // A record, in file order. Its time must not be earlier than the previous chunk's TMin,
  // nor than the last time of its track.
  //
  // track-open and track-close need a track; a track id opens once, and every other record
  // on a track needs it open.
  public void Add(uint kind, uint track, long time, ReadOnlySpan<byte> body)
  {
    CheckUsable();
    // NameOf rejects an unbound kind before any other check.
    string name = NameOf(kind);
    if (time < _lastChunkTMin)
      throw new ArgumentOutOfRangeException(nameof(time),
        "A record may not be earlier than the TMin of the previous chunk.");
    // Room is checked before any state changes, so a refused record leaves the open chunk as it
    // was.
    CheckRoom(body.Length);
    WriterTrack? trackInfo = null;
    bool opens = name == Jfs2.TrackOpenKind, closes = name == Jfs2.TrackCloseKind;
    // Track 0 is a record with no track: only track-open and track-close are refused for it.
    if (track == 0)
    {
      if (opens || closes) throw new ArgumentException(
        "track-open and track-close need a track.");
    }
    else if (opens)
    {
      // A closed track keeps its entry, so its id can never open again.
      if (_tracks.ContainsKey(track))
        throw new InvalidOperationException(
          $"Track {track} was already opened; track ids are never reused.");
    }
    else
    {
      if (!_tracks.TryGetValue(track, out trackInfo) || !trackInfo.Open)
        throw new InvalidOperationException($"Track {track} is not open.");
      if (time < trackInfo.Last)
        throw new ArgumentOutOfRangeException(nameof(time),
          $"Times of track {track} must not decrease.");
    }
    // A chunk opens only after every check has passed.
    EnsureChunk();
    _records.Add(Stash(kind, track, time, body));
    if (time < _pendingTMin) _pendingTMin = time;
    if (time > _pendingTMax) _pendingTMax = time;
    // For a track-open record trackInfo stays null, so only this branch touches the track.
    if (opens)
      _tracks[track] = new WriterTrack { First = time, Last = time, Open = true };
    else if (trackInfo != null)
    {
      trackInfo.Last = time;
      // A closed track keeps its entry for the index but refuses further records.
      if (closes) trackInfo.Open = false;
    }
  }

  // Ends the open chunk and begins a keyframe chunk; snapshots added with AddSnapshot go
  // first in it.
  public void StartKeyframeChunk()
  {
    CheckUsable();
    // EndChunk writes a non-empty open chunk and drops an empty one, so the keyframe chunk always
    // starts empty.
    EndChunk();
    _active = true;
    _keyframe = true;
  }

  // A snapshot of an open track, for the chunk StartKeyframeChunk began; allowed only
  // before that chunk's first record.
  public void AddSnapshot(uint kind, uint track, long time, ReadOnlySpan<byte> body)
  {
    CheckUsable();
    // Once a record has been added, the snapshot section is closed.
    if (!_active || !_keyframe || _records.Count > 0)
      throw new InvalidOperationException(
        "Snapshot records go first in a chunk begun with StartKeyframeChunk.");
    // Called only to reject an unbound kind.
    NameOf(kind);
    if (!_tracks.TryGetValue(track, out var info) || !info.Open)
      throw new InvalidOperationException(
        $"Track {track} is not open, so it has no snapshot.");
    CheckRoom(body.Length);
    // Snapshot times enter neither the chunk's time range nor the track's last time.
    _snapshot.Add(Stash(kind, track, time, body));
  }

  // Ends the open chunk and hands its payload over to be written; a chunk with no records
  // is dropped.
  public void EndChunk()
  {
    CheckFailure();
    if (!_active) return;
    // A keyframe chunk holding only snapshots also counts as empty, and its snapshots are dropped.
    if (_records.Count == 0)
    {
      ResetChunk();   // nothing to write; the next record begins a fresh one
      return;
    }
    long tMin = _pendingTMin;
    _payload.Clear();
    // The payload is encoded from _bodies now, because ResetChunk below lets the next chunk reuse
    // that array.
    ChunkCodec.EncodePayload(_payload, tMin, _snapshot, _records, _bodies);
    // Rent copies the payload, so _payload can be cleared for the next chunk while this job waits
    // in the queue.
    var job = new Job
    {
      Bytes = Rent(_payload.Span),
      Length = _payload.Length,
      Chunk = true,
      TMin = tMin,
      TMax = _pendingTMax,
      Keyframe = _keyframe,
      SnapshotCount = _snapshot.Count,
      RecordCount = _records.Count,
    };
    _lastChunkTMin = tMin;            // the next chunk's records must not start earlier
    // Counted here rather than in WriteChunk so EnsureChunk on this thread sees it at once, even
    // while the job is still queued.
    _chunksEnded += 1;
    ResetChunk();
    Hand(job);
  }

  // An attachment: named bytes with a media type, written as a block of its own.
  public void AddAttachment(string name, string mediaType, ReadOnlySpan<byte> bytes)
  {
    CheckUsable();
    // Goes out as its own block straight away, so it lands before the open chunk, which is written
    // only when it ends.
    BlockCodec.WriteAttach(_block, name, mediaType, bytes);
    WriteBlock();
  }

  // A track's callsign and model, kept for the index.
  public void SetTrackLabel(uint track, string callsign, string model)
  {
    CheckUsable();
    if (!_tracks.TryGetValue(track, out var info))
      throw new InvalidOperationException($"Track {track} does not exist.");
    // Labels stay in memory and reach the file only through the index Finish writes.
    info.Callsign = callsign;
    info.Model = model;
  }

  // Pushes what has been written to disk: every block written so far then survives a
  // power cut.
  public void Sync()
  {
    CheckFailure();
    // Queued like any other job, so it covers every block handed over before it; with a writer
    // thread this returns before the sync runs.
    Hand(new Job { SyncOnly = true });
  }

  // Ends the open chunk, closes every track still open at its last time (or the last
  // chunk's TMin, if later), writes the index block with its offset and the end magic, and
  // syncs. After this, Add and the other writing calls throw.
  public void Finish()
  {
    // A second Finish does nothing instead of throwing as the other calls do.
    if (_finished) return;
    CheckUsable();
    EndChunk();             // anything open goes out first
    // Joining the thread means _chunks holds every chunk before the index is built from it, and
    // the calls below write directly.
    StopWriterThread();     // everything from here on is written on this thread
    // A failure the thread hit on its last jobs surfaces here.
    CheckFailure();
    var open = _tracks.Where(kv => kv.Value.Open).ToList();
    if (open.Count > 0)
    {
      // Reuses a bound track-close kind of any version, else binds version 1.
      uint trackClose = _kinds.Values.FirstOrDefault(k => k.Name == Jfs2.TrackCloseKind)?.Id
        ?? BindKind(Jfs2.TrackCloseKind, 1);
      foreach (var kv in open)
        Add(trackClose, kv.Key, Math.Max(kv.Value.Last, _lastChunkTMin), default);
      // These closing records go out as one more chunk ahead of the index.
      EndChunk();
    }
    long indexOffset = _position;
    BlockCodec.WriteIndex(_block, _chunks,
      _tracks.Select(kv => new TrackInfo(kv.Key, kv.Value.First, kv.Value.Last,
        kv.Value.Callsign, kv.Value.Model)).ToList());
    // After what WriteIndex put in the buffer come the 8-byte index offset, a CRC32 over just
    // those 8 bytes, and the end magic, all in one write.
    _block.U64((ulong)indexOffset);
    _block.U32(Crc32.Compute(_block.Span.Slice(_block.Length - 8)));
    _block.Bytes(Jfs2.EndMagic);
    WriteBlock();
    // With the thread gone this syncs directly, so the file is on disk when Finish returns.
    Sync();
    _finished = true;
  }

  // Disposing does not finish the file or end the open chunk; Sync first if what was
  // written must outlive a power cut.
  public void Dispose()
  {
    // Stopping the thread first lets queued jobs finish before the stream is closed.
    StopWriterThread();
    if (!_leaveOpen) _stream.Dispose();
  }

  //--------------------------------------------------------------------------------------------
  // Supporting members, from the blocks filling to the actual writes.
  //--------------------------------------------------------------------------------------------

  public long Position => Interlocked.Read(ref _position);

  // Chunks written so far; safe to read from any thread.
  public int ChunkCount => Volatile.Read(ref _chunkCount);

  // The open chunk: its records, worst-case size and time range.
  public int PendingRecords => _records.Count;
  /// <summary>
  /// The worst-case estimate, not the encoded size.
  /// </summary>
  public int PendingBytes => _estimate;
  /// <summary>
  /// Null while the open chunk has no records, since the fields then hold their starting extremes.
  /// </summary>
  public long? PendingTMin => _records.Count > 0 ? _pendingTMin : null;
  public long? PendingTMax => _records.Count > 0 ? _pendingTMax : null;

  void CheckUsable()
  {
    if (_finished) throw new InvalidOperationException("The file is finished.");
    CheckFailure();
  }

  void CheckFailure()
  {
    // Read once into a local because the writer thread may set it at any moment.
    var failure = _failure;
    if (failure != null)
      throw new IOException("Writing the recording failed: " + failure.Message, failure);
  }

  // A pool array, returned by Return once its job is done. ArrayPool may hand back a
  // longer array, so the length travels with the job.
  static byte[] Rent(ReadOnlySpan<byte> bytes)
  {
    var rented = ArrayPool<byte>.Shared.Rent(bytes.Length);
    bytes.CopyTo(rented);
    return rented;
  }

  // Runs one disk operation now, or queues it for the writer thread when there is one;
  // operations run in the order handed over.
  void Hand(Job job)
  {
    if (_queue == null) Do(job);
    else _queue.Add(job);
  }

  void WriterLoop()
  {
    // GetConsumingEnumerable ends when the queue is completed and drained, so a wait on
    // this thread also waits for everything handed over before it.
    foreach (var job in _queue.GetConsumingEnumerable())
    {
      // Jobs after a failure are still drained so their pooled arrays go back to the pool.
      if (_failure != null) Return(job);   // a dead file writes nothing more, not even a sync
      else
      {
        // The exception is stored, not thrown, so the thread keeps draining and the caller meets
        // it through CheckFailure.
        try { Do(job); }
        catch (Exception e) { _failure = e; }
      }
    }
  }

  // Completes the queue and waits for the thread to drain it and exit. Idempotent.
  void StopWriterThread()
  {
    if (_queue == null) return;
    // Nulling _queue below matters: the completed collection would refuse new jobs, and a null
    // queue makes Hand and WriteBlock write directly.
    _queue.CompleteAdding();
    _thread!.Join();
    _queue.Dispose();
    _queue = null;
    _thread = null;
  }

  static void Return(Job job)
  {
    // The old bytes stay in the array the pool gets back.
    if (job.Bytes != null) ArrayPool<byte>.Shared.Return(job.Bytes, clearArray: false);
    job.Bytes = null;
  }

  void Do(Job job)
  {
    // The finally returns the array even when the write throws.
    try
    {
      if (job.SyncOnly) SyncNow();
      else if (!job.Chunk) Write(job.Bytes!, job.Length);
      else WriteChunk(job);
    }
    finally { Return(job); }
  }

  void WriteChunk(Job job)
  {
    var raw = job.Bytes!.AsSpan(0, job.Length);
    var body = raw;
    var compression = ChunkCompression.None;
    if (_compression == ChunkCompression.Deflate)
    {
      var deflated = ChunkCodec.Deflate(raw);
      // Deflate is kept only when it saves bytes, e.g. a 1000-byte payload that deflates to 1000
      // or more is stored raw with compression None.
      if (deflated.Length < raw.Length) { body = deflated; compression = ChunkCompression.Deflate; }
    }
    // Taken before the write, for the chunk's table entry.
    long chunkOffset = _position;
    _chunkBlock.Clear();
    // start is handed back to EndBlock to close this block.
    int start = _chunkBlock.BeginBlock(BlockType.Chunk);
    _chunkBlock.I64(job.TMin);
    _chunkBlock.I64(job.TMax);
    _chunkBlock.U8(job.Keyframe ? (byte)1 : (byte)0);
    _chunkBlock.U8((byte)compression);
    _chunkBlock.U32((uint)job.SnapshotCount);
    _chunkBlock.U32((uint)job.RecordCount);
    _chunkBlock.U32((uint)raw.Length);   // the raw payload's length; the compressed one is the block's remainder
    _chunkBlock.Bytes(body);
    _chunkBlock.EndBlock(start);
    Write(_chunkBlock.Buffer, _chunkBlock.Length);
    // Each chunk is flushed to the stream at once, but reaches the disk only through a sync.
    _stream.Flush();
    // The entry is added only after the write returns, so the index lists only chunks that reached
    // the stream.
    _chunks.Add(new ChunkInfo(chunkOffset, job.TMin, job.TMax, job.Keyframe));
    Volatile.Write(ref _chunkCount, _chunks.Count);  // read from other threads
    // With an interval of 5 seconds, the first chunk written 5 or more seconds after the last sync
    // triggers one; with no interval only Sync and Finish sync.
    if (_syncInterval is { } interval && _sinceSync.Elapsed >= interval) SyncNow();
  }

  void SyncNow()
  {
    _stream.Flush();
    // flushToDisk reaches the device; other stream types get only Flush.
    if (_stream is FileStream file) file.Flush(flushToDisk: true);
    _sinceSync.Restart();
  }

  void Write(byte[] bytes, int length)
  {
    _stream.Write(bytes, 0, length);
    // Interlocked so Position, read from other threads, never sees a torn 64-bit value.
    Interlocked.Add(ref _position, length);
  }

  string NameOf(uint kind)
  {
    if (!_kinds.TryGetValue(kind, out var binding))
      throw new ArgumentException($"Kind {kind} is not bound; call BindKind first.");
    return binding.Name;
  }

  void CheckRoom(int bodyLength)
  {
    // Summed in long so a body length near int.MaxValue cannot wrap round and pass.
    if ((long)_estimate + bodyLength + MaxRecordHeader > MaxPayload)
      throw new InvalidOperationException("The chunk is full; call EndChunk.");
  }

  // Opens a chunk for the next record if none is open; the file's first chunk is a keyframe.
  void EnsureChunk()
  {
    if (_active) return;
    _active = true;
    // Only a chunk opened before any has ended starts as a keyframe by itself; later ones need
    // StartKeyframeChunk.
    _keyframe = _chunksEnded == 0;
  }

  ChunkCodec.Pending Stash(uint kind, uint track, long time, ReadOnlySpan<byte> body)
  {
    if (_bodiesLength + body.Length > _bodies.Length)
      Array.Resize(ref _bodies, Math.Max(_bodies.Length * 2, _bodiesLength + body.Length));
    body.CopyTo(_bodies.AsSpan(_bodiesLength));
    // The record keeps an offset into _bodies rather than a copy, so _bodies must not be reset
    // until EncodePayload has run.
    var record = new ChunkCodec.Pending(kind, track, time, _bodiesLength, body.Length);
    _bodiesLength += body.Length;
    _estimate += body.Length + MaxRecordHeader;
    return record;
  }

  // Empties the open chunk; _chunksEnded keeps its count.
  void ResetChunk()
  {
    _active = false;
    _keyframe = false;
    _snapshot.Clear();
    _records.Clear();
    _bodiesLength = 0;
    _estimate = 0;
    _pendingTMin = long.MaxValue;
    _pendingTMax = long.MinValue;
  }

  void WriteBlock()
  {
    // Written now, or a copy queued for the writer thread.
    if (_queue == null) Write(_block.Buffer, _block.Length);
    else _queue.Add(new Job { Bytes = Rent(_block.Span), Length = _block.Length });
    // Cleared on both paths, which is why the queued path copies the bytes first.
    _block.Clear();
  }

  // One disk operation: a block, a chunk, or a sync.
  sealed class Job
  {
    /// <summary>
    /// A pooled array, possibly longer than Length; null for a sync or after Return.
    /// </summary>
    public byte[]? Bytes;
    public int Length;
    /// <summary>
    /// Chunk selects WriteChunk over a plain write; the chunk fields below matter only then.
    /// </summary>
    public bool Chunk;
    public bool SyncOnly;      // Bytes is then absent: push what is in the file to disk
    public long TMin, TMax;    // the chunk's, for its chunk-table entry
    public bool Keyframe;
    public int SnapshotCount;
    public int RecordCount;
  }

  // What this writer knows of a track: its span so far and its callsign and model.
  sealed class WriterTrack
  {
    /// <summary>
    /// First is the opening record's time; Last is the newest record's, which Add keeps from
    /// decreasing.
    /// </summary>
    public long First, Last;
    public bool Open;
    /// <summary>
    /// Empty until SetTrackLabel; the index takes these values as they stand.
    /// </summary>
    public string Callsign = "", Model = "";
  }
}
