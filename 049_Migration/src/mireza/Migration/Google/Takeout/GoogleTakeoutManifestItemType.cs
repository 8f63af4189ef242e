/*
 * Marks a Takeout manifest item as a directory or a file.
 */
namespace mireza.Migration.Google.Takeout
{
  public enum GoogleTakeoutManifestItemType
  {
    Directory,
    File
  }
}
