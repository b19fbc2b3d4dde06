namespace JoinFS.Recording.Format;

public static class Jfs2
{
    public const byte FormatMajor = 1;
    public const byte FormatMinor = 0;

    /// <remarks>Required features this build understands, and none yet.</remarks>
    public const uint KnownRequiredFeatures = 0;

    /// <summary>
    /// A legacy reader that parses the first bytes as a version number sees this value, which
    /// equals the first magic byte 0xFA.
    /// </summary>
    public const short LegacyVersionSignature = 250;

    /// <summary>Eight bytes, the first of which is what <see cref="LegacyVersionSignature" /> says it is.</summary>
    public static ReadOnlySpan<byte> Magic => [0xFA, 0x00, 0x4A, 0x46, 0x53, 0x32, 0x0D, 0x0A];

    /// <remarks>ASCII only. Recognizable in a hex dump, which matters more than it ought to.</remarks>
    public static ReadOnlySpan<byte> EndMagic => "JFS2END\n"u8;

    public const int MagicLength = 8;
    /// <summary>
    /// Footer bytes counted from end of file; EndMagic occupies the last eight of them.
    /// </summary>
    public const int FooterLength = 20;

    /// <remarks>u8 type + u32 length + u32 CRC.</remarks>
    public const int BlockOverhead = 9;

    public const int ChunkHeaderLength = 30;

    /// <summary>
    /// Upper bound on a block's declared u32 length, so a corrupt length cannot request gigabytes
    /// before the CRC is checked.
    /// </summary>
    public const int MaxBlockLength = 64 * 1024 * 1024;

    /// <summary>
    /// Separate cap on a chunk after decompression, limiting expansion from a small compressed
    /// block.
    /// </summary>
    public const int MaxUncompressedChunk = 64 * 1024 * 1024;
    /// <summary>
    /// Largest string length in UTF-8 bytes; the length itself is written as a VarInt.
    /// </summary>
    public const int MaxString = 65535;

    public const string Extension = ".jfs2";

    public const string TrackOpenKind = "track-open";
    public const string TrackCloseKind = "track-close";
}
