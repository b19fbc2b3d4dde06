/*
 * Names the four outcomes of reading one block, from success to overlength.
 */
namespace JoinFS.Recording.Format;

// The outcome of reading one block.
internal enum BlockStatus
{
  Ok = 0,
  CrcFail = 1,
  Truncated = 2,
  TooLong = 3,
}
