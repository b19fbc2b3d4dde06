using System;

namespace JoinFS.Recording.Format;

/// <summary>
/// Per-file settings for a writer.
/// </summary>
public sealed class RecordingWriterOptions
{
	/// <summary>
	/// None unless set, so by default chunks are written uncompressed.
	/// </summary>
	public ChunkCompression Compression { get; init; } = ChunkCompression.None;

	/// <summary>
	/// Whether frames are compressed, packed and handed to the file by a writer thread instead of by
	/// the caller.
	/// </summary>
	public bool WriterThread { get; init; } = false;

	/// <summary>
	/// Forces the stream to stable storage at most this far apart. Off by default.
	/// </summary>
	public TimeSpan? SyncInterval { get; init; } = null;
}
