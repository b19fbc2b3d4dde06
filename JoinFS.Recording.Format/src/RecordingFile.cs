/*
 * Declares the types that describe a recording: a header with format version, feature flags and
 * metadata pairs, plus kind bindings, chunk and track summaries, attachments, record entries
 * grouped into chunks, and damage and failure reports.
 */
namespace JoinFS.Recording.Format;

public sealed class RecordingHeader
{
    public long StartUtcMicroseconds { get; init; }

    /// <summary>
    /// Defaults to the version in the Jfs2 constants, 1.0.
    /// </summary>
    public byte FormatMajor { get; init; } = Jfs2.FormatMajor;
    public byte FormatMinor { get; init; } = Jfs2.FormatMinor;
    public uint RequiredFeatures { get; init; }
    public uint OptionalFeatures { get; init; }
    public IReadOnlyList<KeyValuePair<string, string>> Metadata { get; init; } = [];

    /// <summary>
    /// Scans in order and returns the first exact, case-sensitive key match, so a later duplicate
    /// key is never returned; null means absent.
    /// </summary>
    public string? GetMetadata(string key)
    {
        foreach (KeyValuePair<string, string> entry in Metadata)
        {
            if (entry.Key == key)
            {
                return entry.Value;
            }
        }

        return null;
    }
}

public sealed record KindBinding(uint Id, string Name, byte Version);

public sealed record ChunkInfo(long Offset, long TMin, long TMax, bool IsKeyframe)
{
    public bool PrecededByGap { get; init; }
}

public sealed record TrackInfo(uint Id, long FirstTime, long LastTime, string Callsign, string Model)
{
    public bool IsOpen { get; init; }
}

/// <summary>A document riding along with the recording, by name.</summary>
public sealed record Attachment(string Name, string MediaType, byte[] Bytes);

public readonly record struct RecordEntry(
    uint Kind,
    uint Track,
    long Time,
    ReadOnlyMemory<byte> Body,
    bool IsSnapshot);

/// <summary>
/// Stores the given references and counts as they are, with no check that SnapshotCount matches the
/// records.
/// </summary>
public sealed class RecordChunk(int index, ChunkInfo info, IReadOnlyList<RecordEntry> records, int snapshotCount, bool isComplete)
{
    public int Index { get; } = index;
    public ChunkInfo Info { get; } = info;
    public IReadOnlyList<RecordEntry> Records { get; } = records;

    public int SnapshotCount { get; } = snapshotCount;

    public bool IsComplete { get; } = isComplete;
}

public sealed record Jfs2Damage(DamageKind Kind, long Offset, string Message);

public sealed class Jfs2FormatException(Jfs2Failure reason, string message) : Exception(message)
{
    /// <summary>
    /// The failure kind, so a catch can branch on it rather than on the message text.
    /// </summary>
    public Jfs2Failure Reason { get; } = reason;
}
