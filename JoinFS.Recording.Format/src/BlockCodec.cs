/*
 * Reads and writes the length-prefixed, CRC-checked blocks of a recording, and the bodies of its
 * Header, Schema, ChunkHeader, Index and Attach blocks. Each Write method opens a block on a
 * ByteWriter, appends its fields in a fixed order and closes the block, so EndBlock fills in the
 * length and CRC. Each Parse method reads the same fields in the same order from a body that Read
 * has already cut out. Read goes through PeekHead first, which checks the claimed length against
 * the format maximum and the caller's limit before any buffer is allocated. Parse methods throw
 * BodyException when a count or length runs past the body.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JoinFS.Recording.Format;

/// <summary>Fixed part of a ChunkHeader block body.</summary>
readonly record struct ChunkHeader(long TMin, long TMax, byte Flags, byte Compression, uint SnapshotCount, uint RecordCount, uint UncompressedLength)
{
    /// <summary>
    /// Only bit 0 of Flags is tested here; any other bits are ignored.
    /// </summary>
    public bool IsKeyframe => (Flags & 1) != 0;
}

/// <summary>One block as it stands on disk.</summary>
sealed class Block
{
    /// <summary>Whole block: 5-byte head, body, CRC-32.</summary>
    public Block(byte type, byte[] data)
    {
        Type = type;
        Data = data;
    }

    public byte Type { get; }
    public byte[] Data { get; }

    /// <summary>Body length as given in the head.</summary>
    public int BodyLength => Data.Length - Jfs2.BlockOverhead;

    /// <summary>Whole block length, for the seek table.</summary>
    public int Size => Data.Length;

    /// <summary>
    /// The span skips the 1-byte type and the 4-byte length, and BodyLength stops short of the
    /// trailing CRC, so it covers exactly the body that the length field describes.
    /// </summary>
    public ReadOnlySpan<byte> Body => Data.AsSpan(5, BodyLength);
    public ReadOnlyMemory<byte> BodyMemory => Data.AsMemory(5, BodyLength);
}

static class BlockCodec
{
    /// <summary>Fills <paramref name="buffer"/> from <paramref name="offset"/>. One stream, one thread, one reader.</summary>
    public static bool TryReadExactly(Stream s, long offset, Span<byte> buffer)
    {
        // The method seeks first, so the stream position is shared state: two callers reading one
        // stream in turns would read each other's bytes.
        s.Position = offset;
        int at = 0;
        // Stream.Read can return fewer bytes than asked, so the loop runs until the span is full.
        // A return of zero means the stream ended first, and the method returns false with the
        // position already moved.
        while (at < buffer.Length)
        {
            int n = s.Read(buffer[at..]);
            if (n <= 0)
                return false;
            at += n;
        }
        return true;
    }

    /// <summary>Only the 5-byte head. Enough to walk past a block whose body will not be read.</summary>
    public static BlockStatus PeekHead(Stream s, long offset, long limit, out byte type, out uint length)
    {
        type = 0;
        length = 0;

        Span<byte> head = stackalloc byte[5];
        // The block overhead is checked against limit before any read, so a block with no room for
        // its head and CRC is reported Truncated without touching the stream.
        if (offset + Jfs2.BlockOverhead > limit || !TryReadExactly(s, offset, head))
            return BlockStatus.Truncated;

        type = head[0];
        length = BinaryPrimitives.ReadUInt32LittleEndian(head[1..]);

        // The length is tested against the format maximum before the end check, so a huge claimed
        // length reports TooLong even when it also runs past limit.
        if (length > Jfs2.MaxBlockLength)
            return BlockStatus.TooLong;
        if (offset + Jfs2.BlockOverhead + length > limit)
            return BlockStatus.Truncated;

        return BlockStatus.Ok;
    }

    public static BlockStatus Read(Stream s, long offset, long limit, out Block? block)
    {
        block = null;

        BlockStatus head = PeekHead(s, offset, limit, out byte type, out uint length);
        if (head != BlockStatus.Ok)
            return head;

        // The allocation size is bounded because PeekHead has already capped length. The whole
        // block, head included, is read again from offset.
        byte[] data = new byte[Jfs2.BlockOverhead + (int)length];
        if (!TryReadExactly(s, offset, data))
            return BlockStatus.Truncated;

        // The block is assigned before the CRC check, so on CrcFail the caller still receives the
        // data and only the status says not to trust it.
        block = new Block(type, data);

        uint stored = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(data.Length - 4));
        // The CRC covers type, length and body, which is everything except its own four bytes.
        // This is the same span that EndBlock hashes when writing.
        return Crc32.Compute(data.AsSpan(0, data.Length - 4)) == stored
            ? BlockStatus.Ok
            : BlockStatus.CrcFail;
    }

    // ---- Header -------------------------------------------------------------

    public static void WriteHeader(ByteWriter w, RecordingHeader h)
    {
        // All keys are checked before BeginBlock, so an invalid or repeated key throws with
        // nothing written to w. Keys must be non-empty and use only a–z, 0–9, '_', '-' and '.'.
        var seen = new HashSet<string>();
        foreach (KeyValuePair<string, string> kv in h.Metadata)
        {
            if (kv.Key.Length == 0 || !kv.Key.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '_' or '-' or '.'))
                throw new ArgumentException("Metadata key '" + kv.Key + "' must be lower-case ASCII.");
            if (!seen.Add(kv.Key))
                throw new ArgumentException("Metadata key '" + kv.Key + "' occurs twice.");
        }

        int start = w.BeginBlock(BlockType.Header);

        w.U8(Jfs2.FormatMajor);
        w.U8(Jfs2.FormatMinor);
        // The required and optional feature words are always written as zero here; ParseHeader
        // returns whatever values it finds.
        w.U32(0);
        w.U32(0);
        w.I64(h.StartUtcMicroseconds);
        w.VarInt((ulong)h.Metadata.Count);
        foreach (KeyValuePair<string, string> kv in h.Metadata)
        {
            w.String(kv.Key);
            w.String(kv.Value);
        }

        w.EndBlock(start);
    }

    public static RecordingHeader ParseHeader(ReadOnlySpan<byte> body)
    {
        var r = new ByteReader(body);
        byte formatMajor = r.U8();
        byte formatMinor = r.U8();
        uint requiredFeatures = r.U32();
        uint optionalFeatures = r.U32();
        long startUtcMicroseconds = r.I64();

        ulong count = r.VarInt();
        if (count > (ulong)r.Remaining / 2)   // every pair is at least two length bytes
            throw new BodyException("Metadata runs past the end of the header.");
        // The count check above bounds this capacity, so a damaged count cannot request a huge
        // list.
        var metadata = new List<KeyValuePair<string, string>>((int)count);
        for (ulong i = 0; i < count; i++)
            metadata.Add(new KeyValuePair<string, string>(r.String(), r.String()));

        return new RecordingHeader
        {
            FormatMajor = formatMajor,
            FormatMinor = formatMinor,
            RequiredFeatures = requiredFeatures,
            OptionalFeatures = optionalFeatures,
            StartUtcMicroseconds = startUtcMicroseconds,
            Metadata = metadata
        };
    }

    // ---- Schema, ChunkHeader, Index, Attach ---------------------------------

    public static void WriteSchema(ByteWriter w, KindBinding k)
    {
        int start = w.BeginBlock(BlockType.Schema);
        w.VarInt(k.Id);
        w.String(k.Name);
        w.U8(k.Version);
        w.EndBlock(start);
    }

    public static KindBinding ParseSchema(ReadOnlySpan<byte> body)
    {
        var r = new ByteReader(body);
        uint id = r.VarInt32();
        string name = r.String();
        byte version = r.U8();
        return new KindBinding(id, name, version);
    }

    public static ChunkHeader ParseChunkHeader(ReadOnlySpan<byte> body)
    {
        var r = new ByteReader(body);
        // Arguments are evaluated left to right, so the fields are read in declaration order: two
        // I64 times, flags, compression, then three U32 counts, 30 bytes in all.
        return new ChunkHeader(r.I64(), r.I64(), r.U8(), r.U8(), r.U32(), r.U32(), r.U32());
    }

    public static void WriteIndex(ByteWriter w, IReadOnlyList<ChunkInfo> chunks, IReadOnlyList<TrackInfo> tracks)
    {
        int start = w.BeginBlock(BlockType.Index);

        w.VarInt((ulong)chunks.Count);
        foreach (ChunkInfo c in chunks)
        {
            // Each chunk entry has a fixed size of 8 + 8 + 8 + 1 = 25 bytes, and ParseIndex relies
            // on that.
            w.U64((ulong)c.Offset);
            w.I64(c.TMin);
            w.I64(c.TMax);
            w.U8(c.IsKeyframe ? (byte)1 : (byte)0);
        }

        w.VarInt((ulong)tracks.Count);
        foreach (TrackInfo t in tracks)
        {
            w.VarInt(t.Id);
            w.I64(t.FirstTime);
            w.I64(t.LastTime);
            w.String(t.Callsign);
            w.String(t.Model);
        }

        w.EndBlock(start);
    }

    public static (List<ChunkInfo> chunks, List<TrackInfo> tracks) ParseIndex(ReadOnlySpan<byte> body)
    {
        var r = new ByteReader(body);

        ulong chunkCount = r.VarInt();
        // 25 is the size of one chunk entry, so a count larger than the remaining bytes can hold
        // is rejected before any allocation. For example, 100 bytes left allows at most 4 chunks.
        if (chunkCount > (ulong)r.Remaining / 25)
            throw new BodyException("Index chunk list runs past the end.");
        var chunks = new List<ChunkInfo>((int)chunkCount);
        for (ulong i = 0; i < chunkCount; i++)
            chunks.Add(new ChunkInfo((long)r.U64(), r.I64(), r.I64(), (r.U8() & 1) != 0));

        ulong trackCount = r.VarInt();
        // A track entry takes at least 19 bytes: a one-byte id varint, two 8-byte times and two
        // one-byte string lengths.
        if (trackCount > (ulong)r.Remaining / 19)
            throw new BodyException("Index track list runs past the end.");
        var tracks = new List<TrackInfo>((int)trackCount);
        for (ulong i = 0; i < trackCount; i++)
            tracks.Add(new TrackInfo(r.VarInt32(), r.I64(), r.I64(), r.String(), r.String()));

        return (chunks, tracks);
    }

    public static void WriteAttach(ByteWriter w, string name, string mediaType, ReadOnlySpan<byte> bytes)
    {
        int start = w.BeginBlock(BlockType.Attach);
        w.String(name);
        w.String(mediaType);
        w.Bytes(bytes);
        w.EndBlock(start);
    }

    public static Attachment ParseAttach(ReadOnlySpan<byte> body)
    {
        var r = new ByteReader(body);
        string name = r.String();
        string mediaType = r.String();
        // Everything after the two strings is the attachment's content. It is copied into a new
        // array so the attachment keeps no reference to the block body.
        return new Attachment(name, mediaType, r.Bytes(r.Remaining).ToArray());
    }
}

/// <summary>A block body could not be walked.</summary>
sealed class BodyException : Exception
{
    public BodyException(string message) : base(message)
    {
    }
}
