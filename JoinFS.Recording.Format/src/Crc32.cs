/*
 * Computes the reflected CRC-32 of a byte span through a 256-entry table built once, when the type
 * is initialized.
 */
namespace JoinFS.Recording.Format;

/// <summary>The standard reflected CRC-32 (polynomial 0xEDB88320).</summary>
internal static class Crc32
{
    private static uint[] MakeTable()
    {
        uint[] table = new uint[256];

        for (uint n = 0; n < 256; n++)
        {
            uint value = n;

            for (int bit = 0; bit < 8; bit++)
            {
                // Each step drops the low bit and folds in the polynomial when that bit was 1.
                value = (value & 1) != 0 ? 0xEDB88320u ^ (value >> 1) : value >> 1;
            }

            table[n] = value;
        }

        return table;
    }

    public static uint Compute(ReadOnlySpan<byte> data)
    {
        uint crc = uint.MaxValue;

        foreach (byte current in data)
        {
            crc = Table[(crc ^ current) & 0xFF] ^ (crc >> 8);
        }

        // Empty input yields 0, the inverse of the all-ones start.
        return ~crc;
    }

    private static readonly uint[] Table = MakeTable();
}
