/*
 * Names the four reasons a file is refused as JFS2.
 */
namespace JoinFS.Recording.Format;

// Why a file could not be opened as JFS2.
public enum Jfs2Failure
{
  NotJfs2 = 0,
  HeaderDamaged = 1,
  UnsupportedMajor = 2,
  UnsupportedFeatures = 3,
}
