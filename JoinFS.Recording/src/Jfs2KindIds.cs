using JoinFS.Recording.Format;

namespace JoinFS.Recording;

/// <summary>
/// The record kind numbers of a JFS2 stream, as declared on its writer. A JFS2 file declares its
/// kinds in its own footer, so the numbers are resolved per file.
/// </summary>
public readonly record struct Jfs2KindIds(
    uint TrackOpen, uint TrackClose, uint Identity, uint Position, uint ObjectPosition, uint Variables, uint Event)
{
    /// <summary>Declares the family's stream kinds on a fresh writer and returns their numbers.</summary>
    public static Jfs2KindIds Bind(RecordingWriter writer) => new(
        writer.BindKind(Jfs2Kinds.TrackOpen, Jfs2Kinds.TrackOpenVersion), writer.BindKind(Jfs2Kinds.TrackClose, Jfs2Kinds.TrackCloseVersion),
        writer.BindKind(Jfs2Kinds.Identity, Jfs2Kinds.IdentityVersion), writer.BindKind(Jfs2Kinds.Position, Jfs2Kinds.PositionVersion),
        writer.BindKind(Jfs2Kinds.ObjectPosition, Jfs2Kinds.ObjectPositionVersion), writer.BindKind(Jfs2Kinds.Variables, Jfs2Kinds.VariablesVersion),
        writer.BindKind(Jfs2Kinds.Event, Jfs2Kinds.EventVersion));
}
