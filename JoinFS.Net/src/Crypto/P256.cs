/*
 * Checks raw P-256 keys and converts them into .NET ECParameters. A public key is 64 big-endian
 * bytes, X then Y, and is accepted only if both coordinates are below P and satisfy y² = x³ − 3x +
 * B mod P. A private scalar is accepted only if it lies in 1..N−1.
 */
using System.Numerics;

namespace JoinFS.Net.Crypto;

public static class P256
{
    private static readonly BigInteger P = BigInteger.Parse("0FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF",
        System.Globalization.NumberStyles.HexNumber);

    private static readonly BigInteger N = BigInteger.Parse("0FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551",
        System.Globalization.NumberStyles.HexNumber);

    private static readonly BigInteger B = BigInteger.Parse("05AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B",
        System.Globalization.NumberStyles.HexNumber);

    public const int PublicKeySize = 64;
    public const int PrivateKeySize = 32;
    public const int SharedSecretSize = 32;
    private const int CoordinateSize = 32;

    // The peer is an adversary: a point that does not satisfy the curve equation poisons the computation.
    public static bool IsValidPublicKey(ReadOnlySpan<byte> publicKey)
    {
        if (publicKey.Length != PublicKeySize)
        {
            return false;
        }

        BigInteger x = new BigInteger(publicKey[..CoordinateSize], isUnsigned: true, isBigEndian: true);
        BigInteger y = new BigInteger(publicKey[CoordinateSize..], isUnsigned: true, isBigEndian: true);
        // Coordinates at or above P are refused, so each point has only one accepted encoding.
        if (x >= P || y >= P)
        {
            return false;
        }

        BigInteger left = y * y % P;
        // C# % keeps the dividend's sign, and −3x can make the sum negative; adding P and reducing
        // again puts the value in [0, P), the same range as left.
        BigInteger right = ((x * x % P * x - 3 * x + B) % P + P) % P;
        return left == right;
    }

    public static bool IsValidPrivateKey(ReadOnlySpan<byte> privateKey)
    {
        if (privateKey.Length != PrivateKeySize)
        {
            return false;
        }

        BigInteger d = new BigInteger(privateKey, isUnsigned: true, isBigEndian: true);
        return !d.IsZero && d < N;
    }

    /// <summary>
    /// An empty private key leaves D null, so only the public point is described.
    /// </summary>
    public static System.Security.Cryptography.ECParameters Parameters(ReadOnlySpan<byte> privateKey, ReadOnlySpan<byte> publicKey)
        => new()
        {
            Curve = System.Security.Cryptography.ECCurve.NamedCurves.nistP256,
            D = privateKey.IsEmpty ? null : privateKey.ToArray(),
            Q = new()
            {
                X = publicKey[..CoordinateSize].ToArray(),
                Y = publicKey[CoordinateSize..].ToArray()
            }
        };
}
