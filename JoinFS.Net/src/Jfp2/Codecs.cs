using System.Buffers.Binary;
using System.Text;

namespace JoinFS.Net.Jfp2.Codecs;

// The version-1 packet bodies, little-endian. Encode returns the bytes written and throws
// ArgumentException when the value does not fit; Decode reads back what Encode wrote and throws
// FormatException on a short or damaged body. A longer body is accepted.

/// <summary>
/// id u32 | net-time, latitude, longitude, altitude f64 | pitch, bank, heading, velocity xyz,
/// angular velocity xyz, acceleration xyz f32 | rudder, elevator, aileron, brake left, brake right
/// i16 (16384 = 1.0) | static cg to ground, elevation f32 | state flags u8: 103 bytes.
/// </summary>
public sealed class PositionV1Codec
{
    public const int Size = 103;

    /// <summary>An axis is sent as a signed 16-bit integer: 16384 is 1.0.</summary>
    private const float AxisScale = 0x4000;

    public int Encode(ref PositionUpdate value, Span<byte> dest)
    {
        if (dest.Length < Size)
        {
            throw new ArgumentException($"A position body needs {Size} bytes.", nameof(dest));
        }
        var w = new BodyWriter(dest);
        w.U32(value.ObjectId);
        w.F64(value.NetTime);
        w.F64(value.Latitude);
        w.F64(value.Longitude);
        w.F64(value.Altitude);
        foreach (var f in (ReadOnlySpan<float>)[value.Pitch, value.Bank, value.Heading, value.VelocityX, value.VelocityY,
            value.VelocityZ, value.AngularVelocityX, value.AngularVelocityY, value.AngularVelocityZ,
            value.AccelerationX, value.AccelerationY, value.AccelerationZ])
        {
            w.F32(f);
        }
        foreach (var axis in (ReadOnlySpan<float>)[value.Rudder, value.Elevator, value.Aileron, value.BrakeLeft, value.BrakeRight])
        {
            // The negated range test also refuses NaN.
            var scaled = MathF.Round(axis * AxisScale);
            if (!(scaled >= short.MinValue && scaled <= short.MaxValue))
            {
                throw new ArgumentException($"A control axis of {axis} is outside the range a position body carries.", nameof(value));
            }
            w.U16((ushort)(short)scaled);
        }
        w.F32(value.StaticCgToGround);
        w.F32(value.Elevation);
        w.U8((byte)value.StateFlags);
        return w.Position;
    }

    public PositionUpdate Decode(ReadOnlySpan<byte> body)
    {
        if (body.Length < Size)
        {
            throw new FormatException($"A position body is {Size} bytes; this one has {body.Length}.");
        }
        var r = new BodyReader(body);
        return new PositionUpdate
        {
            ObjectId = r.U32(),
            NetTime = r.F64(),
            Latitude = r.F64(),
            Longitude = r.F64(),
            Altitude = r.F64(),
            Pitch = r.F32(),
            Bank = r.F32(),
            Heading = r.F32(),
            VelocityX = r.F32(),
            VelocityY = r.F32(),
            VelocityZ = r.F32(),
            AngularVelocityX = r.F32(),
            AngularVelocityY = r.F32(),
            AngularVelocityZ = r.F32(),
            AccelerationX = r.F32(),
            AccelerationY = r.F32(),
            AccelerationZ = r.F32(),
            Rudder = (short)r.U16() / AxisScale,
            Elevator = (short)r.U16() / AxisScale,
            Aileron = (short)r.U16() / AxisScale,
            BrakeLeft = (short)r.U16() / AxisScale,
            BrakeRight = (short)r.U16() / AxisScale,
            StaticCgToGround = r.F32(),
            Elevation = r.F32(),
            StateFlags = (PositionStateFlags)r.U8(),
        };
    }
}

/// <summary>
/// id u32 | is-aircraft u8 | is-plane u8 | type role u8 | callsign, model, livery, ICAO type, ICAO
/// airline, registration, flight number, class code, WTC: each a u8 byte-length and UTF-8 (a null
/// text is written empty). Variable length: the whole must fit the buffer given.
/// </summary>
public sealed class IdentityV1Codec
{
    public int Encode(ref IdentityUpdate value, Span<byte> dest)
    {
        string[] texts = [value.Callsign, value.Model, value.Livery, value.IcaoType, value.IcaoAirline,
            value.Registration, value.FlightNumber, value.ClassCode, value.Wtc];
        var size = 7;
        foreach (var text in texts)
        {
            var length = Encoding.UTF8.GetByteCount(text ?? "");
            if (length > byte.MaxValue)
            {
                throw new ArgumentException($"An identity text of {length} bytes is longer than {byte.MaxValue}.", nameof(value));
            }
            size += 1 + length;
        }
        if (size > dest.Length)
        {
            throw new ArgumentException($"This identity needs {size} bytes; the buffer has {dest.Length}.", nameof(dest));
        }
        var w = new BodyWriter(dest);
        w.U32(value.ObjectId);
        w.U8(value.IsAircraft ? (byte)1 : (byte)0);
        w.U8(value.IsPlane ? (byte)1 : (byte)0);
        w.U8(value.TypeRole);
        foreach (var text in texts)
        {
            w.Text(text, 1);
        }
        return w.Position;
    }

    public IdentityUpdate Decode(ReadOnlySpan<byte> body)
    {
        var r = new BodyReader(body);
        return new IdentityUpdate
        {
            ObjectId = r.U32(),
            IsAircraft = r.U8() != 0,
            IsPlane = r.U8() != 0,
            TypeRole = r.U8(),
            Callsign = r.Text(1),
            Model = r.Text(1),
            Livery = r.Text(1),
            IcaoType = r.Text(1),
            IcaoAirline = r.Text(1),
            Registration = r.Text(1),
            FlightNumber = r.Text(1),
            ClassCode = r.Text(1),
            Wtc = r.Text(1),
        };
    }
}

/// <summary>
/// id u32 | entry count u8 | per entry: vuid u32, kind u8, then an i32, an f32 or a u16 byte-length
/// and UTF-8 text of at most <see cref="MaxText"/> bytes. At most 5 + 255 × 263 = 67070 bytes.
/// </summary>
public sealed class VariableSyncV1Codec
{
    public const int MaxEntries = byte.MaxValue;
    public const int MaxText = 256;

    public int Encode(ref VariableSyncUpdate value, Span<byte> dest)
    {
        var entries = value.Entries ?? [];
        if (entries.Count > MaxEntries)
        {
            throw new ArgumentException($"A variables body carries at most {MaxEntries} entries, not {entries.Count}.", nameof(value));
        }
        var size = 5;
        foreach (var entry in entries)
        {
            size += 5 + entry.Kind switch
            {
                VariableKind.Integer or VariableKind.Float => 4,
                VariableKind.Text when Encoding.UTF8.GetByteCount(entry.StringValue ?? "") is var length && length <= MaxText => 2 + length,
                VariableKind.Text => throw new ArgumentException($"Variable {entry.Vuid:x8} has more than {MaxText} bytes of text.", nameof(value)),
                _ => throw new ArgumentException($"Variable {entry.Vuid:x8} has no kind {entry.Kind}.", nameof(value)),
            };
        }
        if (size > dest.Length)
        {
            throw new ArgumentException($"These variables need {size} bytes; the buffer has {dest.Length}.", nameof(dest));
        }
        var w = new BodyWriter(dest);
        w.U32(value.ObjectId);
        w.U8((byte)entries.Count);
        foreach (var entry in entries)
        {
            w.U32(entry.Vuid);
            w.U8((byte)entry.Kind);
            switch (entry.Kind)
            {
                case VariableKind.Integer: w.U32((uint)entry.IntValue); break;
                case VariableKind.Float: w.F32(entry.FloatValue); break;
                default: w.Text(entry.StringValue, 2); break;
            }
        }
        return w.Position;
    }

    public VariableSyncUpdate Decode(ReadOnlySpan<byte> body)
    {
        var r = new BodyReader(body);
        var value = new VariableSyncUpdate { ObjectId = r.U32() };
        int count = r.U8();
        value.Entries = new List<VariableEntry>(count);
        for (var index = 0; index < count; index++)
        {
            var entry = new VariableEntry { Vuid = r.U32(), Kind = (VariableKind)r.U8() };
            switch (entry.Kind)
            {
                case VariableKind.Integer: entry.IntValue = (int)r.U32(); break;
                case VariableKind.Float: entry.FloatValue = r.F32(); break;
                case VariableKind.Text: entry.StringValue = r.Text(2); break;
                default: throw new FormatException($"Variable {entry.Vuid:x8} has an unknown kind {(byte)entry.Kind}.");
            }
            value.Entries.Add(entry);
        }
        return value;
    }
}

/// <summary>id u32 | event id u32 | data u32: 12 bytes.</summary>
public sealed class EventV1Codec
{
    public const int Size = 12;

    public int Encode(ref EventUpdate value, Span<byte> dest)
    {
        if (dest.Length < Size)
        {
            throw new ArgumentException($"An event body needs {Size} bytes.", nameof(dest));
        }
        var w = new BodyWriter(dest);
        w.U32(value.ObjectId);
        w.U32(value.EventId);
        w.U32(value.Data);
        return w.Position;
    }

    public EventUpdate Decode(ReadOnlySpan<byte> body)
    {
        var r = new BodyReader(body);
        return new EventUpdate { ObjectId = r.U32(), EventId = r.U32(), Data = r.U32() };
    }
}

/// <summary>Writes little-endian fields one after another; the caller has checked that they fit.</summary>
internal ref struct BodyWriter(Span<byte> dest)
{
    private readonly Span<byte> dest = dest;

    public int Position { get; private set; }

    public void U8(byte value) => dest[Position++] = value;

    public void U16(ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(Next(2), value);

    public void U32(uint value) => BinaryPrimitives.WriteUInt32LittleEndian(Next(4), value);

    public void F32(float value) => BinaryPrimitives.WriteSingleLittleEndian(Next(4), value);

    public void F64(double value) => BinaryPrimitives.WriteDoubleLittleEndian(Next(8), value);

    /// <summary>A byte-length of <paramref name="prefix"/> bytes (1 or 2), then the UTF-8.</summary>
    public void Text(string? text, int prefix)
    {
        var bytes = Encoding.UTF8.GetBytes(text ?? "");
        if (prefix == 1)
        {
            U8((byte)bytes.Length);
        }
        else
        {
            U16((ushort)bytes.Length);
        }
        bytes.CopyTo(Next(bytes.Length));
    }

    private Span<byte> Next(int count)
    {
        var span = dest.Slice(Position, count);
        Position += count;
        return span;
    }
}

/// <summary>Reads little-endian fields one after another; a body that ends too soon is a FormatException.</summary>
internal ref struct BodyReader(ReadOnlySpan<byte> body)
{
    private readonly ReadOnlySpan<byte> body = body;
    private int position;

    public byte U8() => Next(1)[0];

    public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Next(2));

    public uint U32() => BinaryPrimitives.ReadUInt32LittleEndian(Next(4));

    public float F32() => BinaryPrimitives.ReadSingleLittleEndian(Next(4));

    public double F64() => BinaryPrimitives.ReadDoubleLittleEndian(Next(8));

    public string Text(int prefix) => Encoding.UTF8.GetString(Next(prefix == 1 ? U8() : U16()));

    private ReadOnlySpan<byte> Next(int count)
    {
        if (body.Length - position < count)
        {
            throw new FormatException($"The body ends after {body.Length} bytes, before its field at byte {position}.");
        }
        var span = body.Slice(position, count);
        position += count;
        return span;
    }
}
