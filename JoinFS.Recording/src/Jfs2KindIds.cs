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
        writer.BindKind("track-open", 1), writer.BindKind("track-close", 1), writer.BindKind("identity", 1),
        writer.BindKind("position", 1), writer.BindKind("object-position", 1), writer.BindKind("variables", 1),
        writer.BindKind("event", 1));
}
