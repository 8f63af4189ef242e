/*
 * Builds the export settings for the migration API from a migration configuration, a user type and
 * a user ID. GetMigrationApiExportSettings first picks a source type and an optional site type by
 * matching the platform and the user type by name. It rejects the pair if it is still "Other" with
 * no site type. It then fills SiteUrl through GetSearchRootSiteUrl. That method returns a fixed
 * URL constant for most platforms and reads a stored per-user directory setting for the rest.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class MigrationApiExportSettingsHelper
    {
        // Constant definitions
        public const string OTHER_SOURCE_TYPE = "Other";
        /// <summary>
        /// Each source type string can be the first argument of the MigrationApiExportSettings
        /// constructor in GetMigrationApiExportSettings.
        /// </summary>
        public const string SHAREPOINT_ONPREM_SERVER_SOURCE_TYPE = "SharePointOnPremServer";
        public const string FILE_SHARE_SOURCE_TYPE = "FileShare";
        public const string SHAREPOINT_ONLINE_SOURCE_TYPE = "SharePointOnline";
        public const string ONEDRIVE_SOURCE_TYPE = "OneDrive";
        public const string GOOGLE_DRIVE_SOURCE_TYPE = "GoogleDrive";
        public const string GOOGLE_SHARED_DRIVE_SOURCE_TYPE = "GoogleSharedDrive";
        public const string AMAZON_STORAGE_SOURCE_TYPE = "AmazonS3";
        public const string GOOGLE_TAKEOUT_SOURCE_TYPE = "GoogleTakeout";

        /// <summary>
        /// The URL strings act as site type values (HTTP_AZURE_COM) and as the SiteUrl results
        /// returned by GetSearchRootSiteUrl.
        /// </summary>
        public const string HTTP_AZURE_COM = "http://azure.com";
        public const string HTTP_AMAZON_COM = "http://amazon.com";
        public const string HTTP_GCP_COM = "http://gcp.com";
        public const string HTTP_GOOGLE_TAKEOUT_COM = "http://googletakeout.com";
        public const string HTTP_GOOGLE_VAULT_COM = "http://googlevault.com";
        public const string HTTP_DROPBOX_COM = "http://dropbox.com";
        public const string HTTP_BOX_COM = "http://box.com";
        public const string HTTP_GOOGLE_COM = "http://google.com";
        public const string FILE_SYSTEM = "http://LocalFileSystem";

        public MigrationApiExportSettingsHelper()
        {
        }

        public static MigrationApiExportSettings GetMigrationApiExportSettings(Configuration configuration, UserType userType, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsEmpty(userId, "userId");

            // This marker is OTHER_SOURCE_TYPE ("Other"). The check below compares
            // against the same constant, so both stay in step.
            string sourceType = OTHER_SOURCE_TYPE;
            // Null means no site type was chosen. Only SharePoint with AzureADAccessTokenUser and
            // the default platform branch set it.
            string siteType = null;

            // Matched by name: several platforms and account types below are not members of the
            // engine's enums (nothing sets them), so they are compared as text and never match.
            switch (configuration.MigrationPlatform.ToString())
            {
                case "SharePoint":
                    // The user type is compared as text. An unmatched user type keeps "Other" with
                    // a null site type, which the check after the switch rejects.
                    switch (userType.ToString())
                    {
                        case "SystemAccount": 
                            sourceType = SHAREPOINT_ONLINE_SOURCE_TYPE; 
                            break;
                        case "AzureADAccessTokenUser":
                            siteType = HTTP_AZURE_COM;
                            break;
                        default:
                            break;
                    }
                    break;
                // SystemAccount and the three token user types all yield the file share source
                // type. Any other user type falls through to the rejection check.
                case "FileShareCustom":
                    switch (userType.ToString())
                    {
                        case "SystemAccount": 
                            sourceType = FILE_SHARE_SOURCE_TYPE; 
                            break;
                        case "GoogleADAccessTokenUser":
                        case "AmazonStoreAccessTokenUser":
                        case "DropboxAccessTokenUser":
                            sourceType = FILE_SHARE_SOURCE_TYPE;
                            break;
                        default:
                            break;
                    }
                    break;
                case "FileShare":
                    sourceType = FILE_SHARE_SOURCE_TYPE;
                    break;
                case "OneDrive":
                    sourceType = ONEDRIVE_SOURCE_TYPE;
                    break;
                case "OneDriveForBusiness":
                case "SharePointOnline":
                case "SharePointOnPrem":
                case "SharePointOnPremCustom":
                    // For these four platforms the enum name itself becomes the source type, so
                    // renaming an enum member changes the string sent in the settings.
                    sourceType = configuration.MigrationPlatform.ToString();
                    break;
                case "GoogleDrive":
                case "GoogleDriveForProfessionals":
                    sourceType = GOOGLE_DRIVE_SOURCE_TYPE;
                    break;
                default:
                    // Platforms not listed above keep the "Other" source type and pass their
                    // enum name as the site type, so they never fail the check below. Some of them
                    // can still fail later in GetSearchRootSiteUrl.
                    siteType = configuration.MigrationPlatform.ToString();
                    break;
            }

            // Only the SharePoint and FileShareCustom branches with an unmatched user type can
            // reach this throw. Every other branch sets either a non-"Other" source type or a site
            // type.
            if (sourceType == OTHER_SOURCE_TYPE && siteType == null)
            {
                throw new SharePointMigrationException("Unknown Siteurl field html");
            }

            MigrationApiExportSettings migrationApiExportSettings = new MigrationApiExportSettings(sourceType, siteType);
            // SiteUrl is resolved after the settings object is built. An exception from the lookup
            // therefore discards the object, and the caller gets nothing back.
            migrationApiExportSettings.SiteUrl = GetSearchRootSiteUrl(configuration, userId);
            return migrationApiExportSettings;
        }

        /// <summary>
        /// Maps the platform name to a root URL. The userId argument matters only for the three
        /// platforms that read a stored setting; every other case ignores it.
        /// </summary>
        private static string GetSearchRootSiteUrl(Configuration configuration, string userId)
        {
            switch (configuration.MigrationPlatform.ToString())
            {
                case "FileShare":
                    return MigrationApiExportSettingsHelper.FILE_SYSTEM;
                case "SharePoint":
                    return MigrationApiExportSettingsHelper.HTTP_AZURE_COM;
                case "OneDriveForBusiness":
                    return MigrationApiExportSettingsHelper.HTTP_DROPBOX_COM;
                case "SharePointOnline":
                    return MigrationApiExportSettingsHelper.HTTP_BOX_COM;
                case "GoogleSharedDrive":
                    return MigrationApiExportSettingsHelper.HTTP_GOOGLE_COM;
                case "FileShareCustom":
                case "GoogleDrive":
                case "GoogleDriveForProfessionals":
                    // UserId is set before Load, so the "UI:Source:DirectoryToScan" lookup is made
                    // for that user. The loaded Value is returned unchanged as the site URL.
                    InternalObjectCache internalObjectCache = new InternalObjectCache(configuration, null);
                    internalObjectCache.UserId = userId;
                    internalObjectCache.Load("UI:Source:DirectoryToScan");
                    return internalObjectCache.Value;
                case "SharePointOnPrem":
                    return MigrationApiExportSettingsHelper.HTTP_GCP_COM;
                case "SharePointOnPremCustom":
                    return MigrationApiExportSettingsHelper.HTTP_GOOGLE_TAKEOUT_COM;
                case "GoogleVault":
                    return MigrationApiExportSettingsHelper.HTTP_GOOGLE_VAULT_COM;
                case "OneDrive":
                    return MigrationApiExportSettingsHelper.HTTP_AMAZON_COM;
                default:
                    // Any platform not listed here throws, including platforms that passed the
                    // type check in GetMigrationApiExportSettings through its default branch.
                    throw new ArgumentOutOfRangeException(string.Format("Invalid platform {0}", configuration.MigrationPlatform));
            }
        }
    }
}
