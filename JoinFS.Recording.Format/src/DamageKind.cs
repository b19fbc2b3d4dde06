/*
 * Names seven kinds of damage a file can be found to have.
 */
namespace JoinFS.Recording.Format;

// What kind of damage was found in a file.
public enum DamageKind
{
  BlockCrc = 0,
  BlockLength = 1,
  ChunkData = 2,
  ChunkRecords = 3,
  UnexpectedBlock = 4,
  IndexMismatch = 5,
  BlockTruncated = 6,
}
