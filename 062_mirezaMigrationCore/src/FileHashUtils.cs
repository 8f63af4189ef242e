/*
 * Picks the file hash algorithm that goes with a platform. GetType maps export platforms: the
 * Google platforms give CRC32C, Dropbox its own type, Box and the Amazon platforms MD5, Exchange
 * web-service exports XSHA256, and anything else None. GetImportType maps the import platform of a
 * configuration, where Office365 depends on two further settings.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class FileHashUtils
    {
        public static FileHashType GetType(MigrationPlatformExport platform)
        {
            switch (platform)
            {
                case MigrationPlatformExport.GoogleAppsMigration:
                case MigrationPlatformExport.GoogleVault:
                case MigrationPlatformExport.GoogleCloudStorage:
                case MigrationPlatformExport.BackupGoogleCloudStorage:
                    return FileHashType.CRC32C;
                case MigrationPlatformExport.Dropbox:
                    return FileHashType.dropbox;
                case MigrationPlatformExport.Box:
                case MigrationPlatformExport.AmazonStorage:
                case MigrationPlatformExport.BackupAmazonStorage:
                    return FileHashType.MD5;
            }

            // check exchange

            if (PlatformVersionHelper.IsExchangeWSExportPlatform(platform))
            {
                // Reached only for platforms not named in the switch; those the helper reports as
                // Exchange web-service exports get XSHA256.
                return FileHashType.XSHA256;
            }

            return FileHashType.None;
        }

        public static FileHashType GetImportType(Configuration configuration)
        {
            var hashType = FileHashType.None;

            switch (configuration.MigrationPlatformImport)
            {
                case MigrationPlatformImport.Office365:
                    // For Office365, the SharePoint Online migration API switch turned on gives
                    // CRC32C; with it off, the result is XSHA256 only under Modern Exchange
                    // authentication and None otherwise.
                    if (!configuration.SharePointOnlineMigrationApi)
                    {
                        // SPO migration api uses library API which gives SharePoint Hashes
                        hashType = configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern
                        ? FileHashType.XSHA256 : FileHashType.None;
                    }
                    else
                    {
                        // fallthrough to googleapps 
                        hashType = FileHashType.CRC32C;
                    }
                    break;

                case MigrationPlatformImport.GoogleApps:
                case MigrationPlatformImport.GoogleCloudStorage:
                    hashType = FileHashType.CRC32C;
                    break;

                case MigrationPlatformImport.AmazonStorage:
                    hashType = FileHashType.MD5;
                    break;
            }

            // Import platforms not listed keep the initial None.
            return hashType;
        }
    }
}
