using System;
using System.Buffers.Binary;
using System.Text;

namespace JoinFS.Recording.Format;

/// <summary>Cursor over a block body. Every refusal says what it is, so a damaged body can be reported and skipped.</summary>
ref struct ByteReader
{
    // Non-strict, exactly like ByteWriter's strict one: a written string carries bytes that really are
    // valid UTF-8 (writing throws otherwise), so lenient decoding changes nothing for good data and
    // only keeps damaged data readable instead of throwing out of a scan.
    private static readonly UTF8Encoding Lenient = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: false);

    /// <summary>
    /// The reader is a ref struct over a span, so it must not be kept past the body it was made
    /// from.
    /// </summary>
    private readonly ReadOnlySpan<byte> _s;
    private int _p;

    public ByteReader(ReadOnlySpan<byte> s)
    {
        _s = s;
    }

    public int Position => _p;
    public int Remaining => _s.Length - _p;

    public ReadOnlySpan<byte> Bytes(int count)
    {
        if (count < 0 || count > _s.Length - _p)
            throw new BodyException("Truncated.");

        ReadOnlySpan<byte> r = _s.Slice(_p, count);
        _p += count;
        return r;
    }

    public byte U8() { return Bytes(1)[0]; }
    public uint U32() { return BinaryPrimitives.ReadUInt32LittleEndian(Bytes(4)); }
    public ulong U64() { return BinaryPrimitives.ReadUInt64LittleEndian(Bytes(8)); }
    public long I64() { return BinaryPrimitives.ReadInt64LittleEndian(Bytes(8)); }

    /// <summary>LEB128, at most ten bytes and 64 bits.</summary>
    public ulong VarInt()
    {
        ulong v = 0;
        for (int i = 0; i < 10; i++)
        {
            byte b = U8();
            // The tenth byte carries only bit 63, so anything above 1 there would overflow 64
            // bits; for example, ulong.MaxValue encodes as nine 0xFF bytes then 0x01.
            if (i == 9 && b > 0x01)
                throw new BodyException("Varint is longer than 10 bytes or overflows 64 bits.");
            v |= (ulong)(b & 0x7F) << (7 * i);
            if ((b & 0x80) == 0)
                return v;
        }
        throw new BodyException("Varint is longer than 10 bytes.");
    }

    public long ZigZag()
    {
        ulong u = VarInt();
        // This undoes the zig-zag mapping: 0→0, 1→-1, 2→1, 3→-2.
        return (long)(u >> 1) ^ -((long)(u & 1));
    }

    public uint VarInt32()
    {
        ulong v = VarInt();
        if (v > uint.MaxValue)
            throw new BodyException("Id does not fit 32 bits.");
        return (uint)v;
    }

    public string String()
    {
        ulong length = VarInt();
        // The cap matches the one in ByteWriter.String and keeps the int cast below in range.
        if (length > Jfs2.MaxString)
            throw new BodyException("String is longer than 65,535 bytes.");
        return Lenient.GetString(Bytes((int)length));
    }
}
