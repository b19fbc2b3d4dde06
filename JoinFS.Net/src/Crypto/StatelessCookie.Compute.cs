using System.Buffers.Binary;
using System.Net;
using System.Security.Cryptography;

namespace JoinFS.Net.Crypto;

public sealed partial class StatelessCookie
{
    // HMAC-SHA256 keyed by the secret over the address bytes, the port (big-endian) and the context,
    // cut to Size bytes.
    private static void Compute(byte[] secret, IPEndPoint source, ReadOnlySpan<byte> context, Span<byte> cookie)
    {
        using IncrementalHash hmac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, secret);

        // An IPv4 address is taken in its 16-byte IPv6 form, so every address is the same length and
        // no address and context can read as another address and context.
        Span<byte> field = stackalloc byte[16];
        source.Address.MapToIPv6().TryWriteBytes(field, out _);
        hmac.AppendData(field);

        BinaryPrimitives.WriteUInt16BigEndian(field, (ushort)source.Port);
        hmac.AppendData(field[..sizeof(ushort)]);

        hmac.AppendData(context);

        Span<byte> mac = stackalloc byte[32];
        hmac.GetHashAndReset(mac);
        mac[..Size].CopyTo(cookie);
    }
}
