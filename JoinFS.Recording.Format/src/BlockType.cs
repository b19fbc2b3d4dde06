/*
 * Numbers the five block types by the byte that starts each block.
 */
namespace JoinFS.Recording.Format;

// The type byte at the start of every block.
public enum BlockType : byte
{
  Header = 1,
  Schema = 2,
  Chunk = 3,
  Index = 4,
  Attach = 5,
}
