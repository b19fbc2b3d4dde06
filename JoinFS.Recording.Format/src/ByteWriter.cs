using System;
using System.Buffers.Binary;
using System.Text;

namespace JoinFS.Recording.Format;

/// <summary>Little-endian primitives and LEB128 varints, appended to a growable buffer.</summary>
sealed class ByteWriter
{
    // No preamble and no replacement: a string that will not encode as UTF-8 must fail here,
    // not come out as something else and later fail to parse as somebody else's string.
    private static readonly UTF8Encoding Strict = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    private byte[] _buf;
    private int _n;

    public ByteWriter(int initialCapacity = 256)
    {
        // The minimum of 16 keeps doubling in Grow useful even when the requested capacity is
        // zero.
        _buf = new byte[Math.Max(initialCapacity, 16)];
    }

    public int Length => _n;
    /// <summary>
    /// Buffer is the whole backing array, which is usually longer than Length; only Span is trimmed
    /// to the written bytes.
    /// </summary>
    public byte[] Buffer => _buf;
    public ReadOnlySpan<byte> Span => _buf.AsSpan(0, _n);

    public void Clear() { _n = 0; }

    private Span<byte> Grow(int count)
    {
        if (_n + count > _buf.Length)
            Array.Resize(ref _buf, Math.Max(_buf.Length * 2, _n + count));
        Span<byte> r = _buf.AsSpan(_n, count);
        _n += count;
        return r;
    }

    public void U8(byte v) { Grow(1)[0] = v; }
    public void U32(uint v) { BinaryPrimitives.WriteUInt32LittleEndian(Grow(4), v); }
    public void U64(ulong v) { BinaryPrimitives.WriteUInt64LittleEndian(Grow(8), v); }
    public void I64(long v) { BinaryPrimitives.WriteInt64LittleEndian(Grow(8), v); }
    public void Bytes(ReadOnlySpan<byte> b) { b.CopyTo(Grow(b.Length)); }

    public void VarInt(ulong v)
    {
        while (v >= 0x80)
        {
            // The cast keeps the low 7 bits and sets the continuation bit; 300 encodes as 0xAC
            // 0x02.
            U8((byte)(v | 0x80));
            v >>= 7;
        }
        U8((byte)v);
    }

    /// <summary>
    /// Maps -1 to 1 and 1 to 2, so small negative time deltas stay one byte long.
    /// </summary>
    public void ZigZag(long v) { VarInt((ulong)((v << 1) ^ (v >> 63))); }

    /// <summary>A string bound for the wire. It has to be valid UTF-16 first, or it cannot come out as UTF-8.</summary>
    public void String(string s)
    {
        int length = Strict.GetByteCount(s);       // throws on an unpaired surrogate
        if (length > Jfs2.MaxString)
            throw new ArgumentException($"A string of {length} bytes is longer than 65535.");
        VarInt((ulong)length);
        Strict.GetBytes(s, Grow(length));
    }

    /// <summary>Opens a block; the body follows, then <see cref="EndBlock"/> writes the length and CRC.</summary>
    public int BeginBlock(BlockType type)
    {
        int start = _n;
        U8((byte)type);
        // Placeholder for the length; EndBlock overwrites it once the body size is known.
        U32(0);
        return start;
    }

    public void EndBlock(int start)
    {
        // The length counts the body only: everything written since start, minus the five-byte
        // head.
        BinaryPrimitives.WriteUInt32LittleEndian(_buf.AsSpan(start + 1), (uint)(_n - start - 5));
        // The CRC covers the head, with its real length, and the body, matching what
        // BlockCodec.Read checks.
        U32(Crc32.Compute(_buf.AsSpan(start, _n - start)));
    }
}
