/*
 * File hash algorithms, with explicit values from 0 to 3.
 */
namespace mireza.Common
{
  public enum FileHashType {
    Md5 = 0,
    Sha1 = 1,
    DropBoxSha256 = 2,
    None = 3
  }
}
