/*
 * Pairs each record kind string with a byte version constant, all currently 1, and defines
 * TrackOwner for where a track comes from.
 */
namespace JoinFS.Recording;

public static class Jfs2Kinds
{
    public const string TrackOpen = "track-open";
    public const string TrackClose = "track-close";
    public const string Identity = "identity";
    public const string Position = "position";
    public const string ObjectPosition = "object-position";
    public const string Variables = "variables";
    public const string Event = "event";

    public const byte TrackOpenVersion = 1;
    public const byte TrackCloseVersion = 1;
    public const byte IdentityVersion = 1;
    public const byte PositionVersion = 1;
    public const byte ObjectPositionVersion = 1;
    public const byte VariablesVersion = 1;
    public const byte EventVersion = 1;
}

/// <summary>
/// Backed by byte, so Local, Network and Recorded take the values 0, 1 and 2.
/// </summary>
public enum TrackOwner : byte
{
    Local,
    Network,
    Recorded,
}
