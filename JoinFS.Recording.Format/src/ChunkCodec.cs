/*
 * Turns a chunk block into a RecordChunk and, for writing, builds the payload of a new chunk.
 * Decode checks the fixed ChunkHeader part, the claimed size and the compression, then inflates or
 * takes the stored bytes and walks the records with ParseRecords. Faults are added to the caller's
 * damage list instead of being thrown. A fault before the records makes Decode return null, while
 * a fault inside the records keeps those already read and marks the chunk incomplete.
 * EncodePayload writes the layout that ParseRecords reads: a snapshot run, then a timed run, each
 * delta-coded from tmin, which Deflate can then compress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace JoinFS.Recording.Format;

/// <summary>ChunkHeader-through-CRC to <see cref="RecordChunk"/>, and back for the append path.</summary>
static class ChunkCodec
{
    /// <summary>
    /// From one ChunkHeader block to its records. <paramref name="isBound"/> says whether a kind id is
    /// in the file's schema; a record of an unbound kind cannot be decoded and stops the chunk there.
    /// </summary>
    public static RecordChunk? Decode(Block block, long offset, int chunkIndex, Func<uint, bool> isBound,
        List<Jfs2Damage> damage, bool precededByGap = false)
    {
        ReadOnlySpan<byte> body = block.Body;
        if (body.Length < Jfs2.ChunkHeaderLength)
        {
            damage.Add(new Jfs2Damage(DamageKind.ChunkData, offset, "Chunk block is shorter than its fixed part."));
            return null;
        }

        ChunkHeader h = BlockCodec.ParseChunkHeader(body);
        ReadOnlyMemory<byte> stored = block.BodyMemory[Jfs2.ChunkHeaderLength..];

        // This is checked before inflating, because Inflate allocates an array of exactly the
        // claimed size.
        if (h.UncompressedLength > Jfs2.MaxUncompressedChunk)
        {
            damage.Add(new Jfs2Damage(DamageKind.ChunkData, offset, $"Chunk claims {h.UncompressedLength} uncompressed bytes."));
            return null;
        }

        ReadOnlyMemory<byte> payload;
        switch ((ChunkCompression)h.Compression)
        {
            case ChunkCompression.None:
                if (stored.Length != h.UncompressedLength)
                {
                    damage.Add(new Jfs2Damage(DamageKind.ChunkData, offset, "Stored chunk length differs from UncompressedLength."));
                    return null;
                }
                payload = stored;
                break;
            case ChunkCompression.Deflate:
                // Inflate must produce exactly UncompressedLength bytes; short, corrupt or
                // overlong data all give null.
                byte[]? inflated = Inflate(stored, (int)h.UncompressedLength);
                if (inflated == null)
                {
                    damage.Add(new Jfs2Damage(DamageKind.ChunkData, offset, "Chunk data does not inflate to UncompressedLength."));
                    return null;
                }
                payload = inflated;
                break;
            default:
                damage.Add(new Jfs2Damage(DamageKind.ChunkData, offset, $"Unknown chunk compression {h.Compression}."));
                return null;
        }

        var info = new ChunkInfo(offset, h.TMin, h.TMax, h.IsKeyframe) { PrecededByGap = precededByGap };
        List<RecordEntry> records = ParseRecords(payload, h, isBound, out bool complete, out string? problem);
        if (!complete)
            damage.Add(new Jfs2Damage(DamageKind.ChunkRecords, offset, problem!));

        // The snapshot count is capped by what was parsed. With SnapshotCount 5 but only 3 records
        // read before a fault, the chunk reports 3.
        return new RecordChunk(chunkIndex, info, records,
            (int)Math.Min(h.SnapshotCount, (uint)records.Count), complete);
    }

    /// <summary>Raw DEFLATE (RFC 1951): exactly <paramref name="expected"/> bytes and nothing after them.</summary>
    private static byte[]? Inflate(ReadOnlyMemory<byte> stored, int expected)
    {
        try
        {
            var raw = new byte[expected];
            // DeflateStream needs a stream, so the stored bytes are copied into a read-only
            // MemoryStream.
            using var input = new MemoryStream(stored.ToArray(), writable: false);
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            {
                // ReadExactly throws EndOfStreamException when the data ends early, and a corrupt
                // stream gives InvalidDataException. Both are caught below and turn into null.
                deflate.ReadExactly(raw);
                return deflate.ReadByte() == -1 ? raw : null;   // trailing data where none were said
            }
        }
        catch (Exception ex) when (ex is InvalidDataException or EndOfStreamException)
        {
            return null;
        }
    }

    private static List<RecordEntry> ParseRecords(ReadOnlyMemory<byte> payload, ChunkHeader h,
        Func<uint, bool> isBound, out bool complete, out string? problem)
    {
        // The sum is taken in ulong so that two large uint counts cannot wrap.
        ulong total = (ulong)h.SnapshotCount + h.RecordCount;
        // Each record needs at least four bytes, one per varint, so the capacity is capped by the
        // payload length. A 100-byte payload claiming 1000 records reserves room for 25.
        var records = new List<RecordEntry>((int)Math.Min(total, (ulong)payload.Length / 4));
        var r = new ByteReader(payload.Span);

        // Times are running sums of zigzag deltas. With TMin 1000 and deltas 0, 5, 3, the records
        // get 1000, 1005, 1008.
        long time = h.TMin;
        complete = true;
        problem = null;

        try
        {
            for (ulong i = 0; i < total; i++)
            {
                if (i == h.SnapshotCount)
                    time = h.TMin;   // the timed run is delta-coded from TMin again

                uint kind = r.VarInt32();
                uint track = r.VarInt32();
                time += r.ZigZag();
                ulong bodyLen = r.VarInt();
                // This check comes after the record's head is read but before its body, so an
                // unbound kind stops parsing at that record.
                if (!isBound(kind))
                    throw new BodyException($"Record {i} uses kind {kind}, which no Schema binds.");
                if (bodyLen > (ulong)r.Remaining)
                    throw new BodyException($"Record {i} does not fit the chunk.");

                int start = r.Position;
                r.Bytes((int)bodyLen);
                // The body is a slice of the payload, not a copy. For an uncompressed chunk, that
                // means the block's own array.
                records.Add(new RecordEntry(kind, track, time, payload[start..(start + (int)bodyLen)],
                    i < h.SnapshotCount));
            }
        }
        catch (BodyException ex)
        {
            // Records read before the fault stay in the list; the caller learns of the gap through
            // complete and problem.
            complete = false;
            problem = ex.Message;
        }

        return records;
    }

    // ---- Append path: encode a chunk ----------------------------------------

    /// <summary>Writes a chunk's records, snapshot run then timed run, delta-coded within each.</summary>
    public static void EncodePayload(ByteWriter w, long tmin, List<Pending> snapshot, List<Pending> records, byte[] bodies)
    {
        // Both runs start from tmin, which matches the reset that ParseRecords makes at
        // SnapshotCount.
        Run(w, tmin, snapshot, bodies);
        Run(w, tmin, records, bodies);
    }

    private static void Run(ByteWriter w, long time, List<Pending> run, byte[] bodies)
    {
        foreach (Pending p in run)
        {
            w.VarInt(p.Kind);
            w.VarInt(p.Track);
            // Deltas are zigzag-coded so that a negative step, from a record earlier than the one
            // before it, still encodes as a short varint. Fields go out in the order ParseRecords
            // reads them: kind, track, delta, length, body.
            w.ZigZag(p.Time - time);
            w.VarInt((ulong)p.BodyLength);
            // Each Pending entry points into the shared bodies array by start and length.
            w.Bytes(bodies.AsSpan(p.BodyStart, p.BodyLength));
            time = p.Time;
        }
    }

    public static byte[] Deflate(ReadOnlySpan<byte> raw)
    {
        using var output = new MemoryStream();
        // leaveOpen keeps output usable after the DeflateStream is disposed. Disposing at the end
        // of this using flushes the final deflate block, which must happen before ToArray.
        using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, leaveOpen: true))
            deflate.Write(raw);
        return output.ToArray();
    }

    /// <summary>A record gathered by the writer, not yet placed in a chunk.</summary>
    public readonly record struct Pending(uint Kind, uint Track, long Time, int BodyStart, int BodyLength);
}
