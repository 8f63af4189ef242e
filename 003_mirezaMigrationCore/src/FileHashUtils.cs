/*
 * Maps an export or import platform to the file hash kind used for its files; any platform not
 * listed in a switch gets FileHashType.None, and on the import side only Google has a hash kind.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    public class FileHashUtils
    {
        public static FileHashType GetType(MigrationPlatformExport platform)
        {
            switch (platform)
            {
                // Both Google export platforms fall through to the same MD5 result.
                case MigrationPlatformExport.GoogleVault:
                case MigrationPlatformExport.GoogleAppsMigration:
                    return FileHashType.Md5;
                case MigrationPlatformExport.Dropbox:
                    return FileHashType.Dropbox;
                case MigrationPlatformExport.Box:
                    return FileHashType.Sha1;
                default:
                    return FileHashType.None;
            }

        }

        public static FileHashType GetType(MigrationPlatformImport platform)
        {
            // The initial None is overwritten on every switch branch.
            FileHashType hashType = FileHashType.None;
            switch (platform)
            {
                case MigrationPlatformImport.Google:
                    hashType = FileHashType.Md5;
                    break;
                default:
                    hashType = FileHashType.None;
                    break;
            }
            return hashType;
        }
    }
}
