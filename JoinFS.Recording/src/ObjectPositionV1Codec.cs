/*
 * Writes one solid object's position into a fixed 89-byte little-endian body and reads it back.
 * Encode and Decode step through the same field order with a running offset, so adding, removing
 * or moving a field in one means the same change in the other and a new Size. WriteFloat and
 * ReadFloat move that offset on by 4 for each single-precision field. Neither method keeps state
 * between calls.
 */
using System;
using System.Buffers.Binary;
using JoinFS.Net;

namespace JoinFS.Recording
{
    /// <summary>
    /// The version-1 codec for a solid object's recorded position body.
    /// </summary>
    /// <remarks>
    /// <para>
    /// net-time, latitude, longitude and altitude are double little-endian; every other field is 4
    /// bytes little-endian; the state flags are 1 byte. The body is 89 bytes.
    /// </para>
    /// </remarks>
    public static class ObjectPositionV1Codec
    {
        /// <summary>The body size in bytes.</summary>
        public const int Size = 89;

        /// <summary>Writes the body into <paramref name="dest"/> and returns <see cref="Size"/>.</summary>
        public static int Encode(in ObjectPositionUpdate v, Span<byte> dest)
        {
            // Checking the length first means none of the writes below can run past dest. A larger
            // span is accepted, and only its first 89 bytes are written.
            if (dest.Length < Size)
            {
                throw new ArgumentException($"An object-position body needs {Size} bytes.", nameof(dest));
            }
            // Worked offsets: the id takes 4 bytes, four doubles bring p to 36, thirteen floats
            // bring it to 88, and the flag byte ends it at 89, equal to Size.
            int p = 0;
            BinaryPrimitives.WriteUInt32LittleEndian(dest.Slice(p, 4), v.ObjectId);
            p += 4;
            BinaryPrimitives.WriteDoubleLittleEndian(dest.Slice(p, 8), v.NetTime);
            p += 8;
            BinaryPrimitives.WriteDoubleLittleEndian(dest.Slice(p, 8), v.Latitude);
            p += 8;
            BinaryPrimitives.WriteDoubleLittleEndian(dest.Slice(p, 8), v.Longitude);
            p += 8;
            BinaryPrimitives.WriteDoubleLittleEndian(dest.Slice(p, 8), v.Altitude);
            p += 8;
            WriteFloat(dest, ref p, v.Pitch);
            WriteFloat(dest, ref p, v.Bank);
            WriteFloat(dest, ref p, v.Heading);
            WriteFloat(dest, ref p, v.VelocityX);
            WriteFloat(dest, ref p, v.VelocityY);
            WriteFloat(dest, ref p, v.VelocityZ);
            WriteFloat(dest, ref p, v.AngularVelocityX);
            WriteFloat(dest, ref p, v.AngularVelocityY);
            WriteFloat(dest, ref p, v.AngularVelocityZ);
            WriteFloat(dest, ref p, v.AccelerationX);
            WriteFloat(dest, ref p, v.AccelerationY);
            WriteFloat(dest, ref p, v.AccelerationZ);
            // Object-only tail: height, then the state flags.
            WriteFloat(dest, ref p, v.Height);
            // The state flags are stored as a single byte, so only flag values that fit in 8 bits
            // come back unchanged from Decode.
            dest[p++] = (byte)v.StateFlags;
            return p;
        }

        /// <summary>Reads the body from <paramref name="src"/>.</summary>
        public static ObjectPositionUpdate Decode(ReadOnlySpan<byte> src)
        {
            // A longer src is accepted and bytes past Size are ignored. A shorter one fails here,
            // before any slice could throw partway through.
            if (src.Length < Size)
            {
                throw new FormatException($"An object-position body is {Size} bytes; this one has {src.Length}.");
            }
            int p = 0;
            var value = default(ObjectPositionUpdate);
            value.ObjectId = BinaryPrimitives.ReadUInt32LittleEndian(src.Slice(p, 4));
            p += 4;
            value.NetTime = BinaryPrimitives.ReadDoubleLittleEndian(src.Slice(p, 8));
            p += 8;
            value.Latitude = BinaryPrimitives.ReadDoubleLittleEndian(src.Slice(p, 8));
            p += 8;
            value.Longitude = BinaryPrimitives.ReadDoubleLittleEndian(src.Slice(p, 8));
            p += 8;
            value.Altitude = BinaryPrimitives.ReadDoubleLittleEndian(src.Slice(p, 8));
            p += 8;
            value.Pitch = ReadFloat(src, ref p);
            value.Bank = ReadFloat(src, ref p);
            value.Heading = ReadFloat(src, ref p);
            value.VelocityX = ReadFloat(src, ref p);
            value.VelocityY = ReadFloat(src, ref p);
            value.VelocityZ = ReadFloat(src, ref p);
            value.AngularVelocityX = ReadFloat(src, ref p);
            value.AngularVelocityY = ReadFloat(src, ref p);
            value.AngularVelocityZ = ReadFloat(src, ref p);
            value.AccelerationX = ReadFloat(src, ref p);
            value.AccelerationY = ReadFloat(src, ref p);
            value.AccelerationZ = ReadFloat(src, ref p);
            value.Height = ReadFloat(src, ref p);
            // The flag byte is cast straight back, with no check that only defined flag bits are
            // set.
            value.StateFlags = (PositionStateFlags)src[p];
            return value;
        }

        /// <summary>
        /// at is passed by ref so each call moves the caller's offset on. The Size check made
        /// before is what keeps every slice in range.
        /// </summary>
        private static void WriteFloat(Span<byte> dest, ref int at, float value)
        {
            BinaryPrimitives.WriteSingleLittleEndian(dest.Slice(at, 4), value);
            at += 4;
        }

        private static float ReadFloat(ReadOnlySpan<byte> src, ref int at)
        {
            float value = BinaryPrimitives.ReadSingleLittleEndian(src.Slice(at, 4));
            at += 4;
            return value;
        }
    }
}
