/*
 * Names the two encodings a chunk payload can be stored with.
 */
namespace JoinFS.Recording.Format;

// How chunk payloads are compressed.
public enum ChunkCompression : byte
{
  None = 0,
  Deflate = 1,
}
