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

        // 16 bytes hold an IPv6 address; an IPv4 address writes 4.
        Span<byte> field = stackalloc byte[16];
        source.Address.TryWriteBytes(field, out int written);
        hmac.AppendData(field[..written]);

        BinaryPrimitives.WriteUInt16BigEndian(field, (ushort)source.Port);
        hmac.AppendData(field[..sizeof(ushort)]);

        hmac.AppendData(context);

        Span<byte> mac = stackalloc byte[32];
        hmac.GetHashAndReset(mac);
        mac[..Size].CopyTo(cookie);
    }
}
