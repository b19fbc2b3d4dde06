using System.Security.Cryptography;

namespace JoinFS.Net.Crypto;

// Key pairs of P-256.
// The private key and the public key are raw fixed-length fields, without an ASN.1 encoding.
public sealed class P256KeyPair
{
    private readonly byte[] privateKey;
    private readonly byte[] publicKey;

    private P256KeyPair(byte[] privateKey, byte[] publicKey)
    {
        this.privateKey = privateKey;
        this.publicKey = publicKey;
    }

    // The 64 octets of the public key, X then Y.
    public ReadOnlySpan<byte> PublicKey => publicKey;
    /// <summary>
    /// This exposes the stored private bytes directly, not a copy.
    /// </summary>
    public ReadOnlySpan<byte> PrivateKey => privateKey;

    public static P256KeyPair Generate()
    {
        using ECDiffieHellman ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        // D, X and Y are taken to be exactly 32 bytes each, which fills the 64-byte public key
        // with no gap.
        ECParameters parameters = ecdh.ExportParameters(includePrivateParameters: true);

        byte[] publicKey = new byte[P256.PublicKeySize];
        parameters.Q.X!.CopyTo(publicKey, 0);
        parameters.Q.Y!.CopyTo(publicKey, P256.PublicKeySize / 2);

        return new(parameters.D!, publicKey);
    }

    // An invalid key, or a private key that does not belong to the public key, is refused.
    public static bool TryLoad(ReadOnlySpan<byte> privateKey, ReadOnlySpan<byte> publicKey, out P256KeyPair? pair)
    {
        pair = null;
        // The range checks come first, so the platform import below only sees well-formed values.
        if (!P256.IsValidPrivateKey(privateKey) || !P256.IsValidPublicKey(publicKey))
        {
            return false;
        }

        try
        {
            // The spans are copied, so later changes to the caller's buffers do not reach the
            // pair.
            P256KeyPair candidate = new(privateKey.ToArray(), publicKey.ToArray());
            if (!candidate.Matches())
            {
                return false;
            }

            pair = candidate;
            return true;
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    // The shared secret is the x coordinate of the own private scalar times the remote point.
    public void Agree(ReadOnlySpan<byte> remotePublicKey, Span<byte> secret)
    {
        // The peer point is checked here, so an off-curve point never reaches the key agreement.
        if (!P256.IsValidPublicKey(remotePublicKey))
        {
            throw new CryptographicException("The peer key is not a point of P-256.");
        }

        if (secret.Length != P256.SharedSecretSize)
        {
            throw new ArgumentException("The secret is 32 bytes.", nameof(secret));
        }

        using ECDiffieHellman own = ECDiffieHellman.Create(P256.Parameters(privateKey, publicKey));
        using ECDiffieHellman remote = ECDiffieHellman.Create(P256.Parameters([], remotePublicKey));

        // The raw agreement is the 32-byte x coordinate, without hashing.
        byte[] agreed = own.DeriveRawSecretAgreement(remote.PublicKey);

        agreed.CopyTo(secret);
        // The temporary copy is wiped; the caller owns the bytes left in secret.
        CryptographicOperations.ZeroMemory(agreed);
    }

    private bool Matches()
    {
        // The private scalar determines the point; this checks the pair rather than trusting the caller's copy.
        P256KeyPair probe = Generate();
        Span<byte> left = stackalloc byte[P256.SharedSecretSize];
        Span<byte> right = stackalloc byte[P256.SharedSecretSize];
        // Both directions agree only if the stored private scalar produces the stored public
        // point.
        Agree(probe.publicKey, left);
        probe.Agree(publicKey, right);
        return CryptographicOperations.FixedTimeEquals(left, right);
    }
}
