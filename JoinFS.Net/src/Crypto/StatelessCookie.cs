using System.Net;
using System.Security.Cryptography;

namespace JoinFS.Net.Crypto;

// This cookie lets the server reject a hello that does not come from the address it names,
// before holding anything on its behalf.
//
// It is a MAC. The only property that matters is that the client cannot generate it, and it is the first thing
// that is checked: a hello with a wrong cookie is rejected without holding any state, which is the whole
// point.
public sealed partial class StatelessCookie
{
    public const int Size = 16;
    public const int MaxContext = 64;

    // A secret is replaced after this many seconds.
    public const double SecretLifetimeSeconds = 60;

    private readonly byte[] current = new byte[32];
    private readonly byte[] previous = new byte[32];
    private double currentSince;
    private bool started;

    public StatelessCookie()
    {
    }

    // True when the cookie was made for this source and context with the current or the previous secret.
    public bool Validate(double now, IPEndPoint source, ReadOnlySpan<byte> context, ReadOnlySpan<byte> cookie)
    {
        // Oversized context and wrong-length cookies are refused before any secret is touched.
        if (cookie.Length != Size || context.Length > MaxContext)
        {
            return false;
        }

        // Rotation happens before computing, so an expired secret is never used to check a cookie.
        Advance(now);

        Span<byte> expected = stackalloc byte[Size];

        // Both secrets are always computed and compared, so the time taken does not show which
        // secret matched.
        Compute(current, source, context, expected);
        bool valid = CryptographicOperations.FixedTimeEquals(expected, cookie);

        // Cookies issued just before a rotation stay valid for up to one more lifetime.
        Compute(previous, source, context, expected);
        valid |= CryptographicOperations.FixedTimeEquals(expected, cookie);

        return valid;
    }

    public void Issue(double now, IPEndPoint source, ReadOnlySpan<byte> context, Span<byte> cookie)
    {
        if (cookie.Length != Size)
        {
            throw new ArgumentException($"A cookie is {Size} bytes.", nameof(cookie));
        }

        Advance(now);

        // Issuing always uses the current secret.
        Compute(current, source, context, cookie);
    }

    // The secret is replaced every lifetime and the old one kept as the previous one. Before the first use,
    // after two lifetimes without use, or when the clock goes back, both secrets are replaced.
    private void Advance(double now)
    {
        double age = now - currentSince;
        // After a gap of two lifetimes, for example 120 seconds, the old current secret would
        // already have expired as previous, so both are replaced.
        if (!started || age >= 2 * SecretLifetimeSeconds || age < 0)
        {
            RandomNumberGenerator.Fill(current);
            RandomNumberGenerator.Fill(previous);
            currentSince = now;
            started = true;
        }
        else if (age >= SecretLifetimeSeconds)
        {
            // Between 60 and 120 seconds, the old current secret becomes previous. currentSince
            // moves to now, not to the lifetime boundary.
            current.CopyTo(previous, 0);
            RandomNumberGenerator.Fill(current);
            currentSince = now;
        }
    }
}
