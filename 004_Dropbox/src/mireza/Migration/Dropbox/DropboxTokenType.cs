/*
 * Enumerates two Dropbox token kinds, FileAccess and UserAccess, for callers to choose between.
 */
namespace mireza.Migration.Dropbox
{
    public enum DropboxTokenType
    {
        FileAccess,
        UserAccess
    }
}
