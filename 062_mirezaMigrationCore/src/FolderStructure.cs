using mireza.Common;
using NLog;
using Pri.LongPath;
using System;

namespace mireza.Migration.Core
{
    public static class FolderStructure
    {
        /// <summary>
        /// Creates every working folder a run needs, and clears leftover admin and verify reports
        /// from the static folder. The storage context is initialised first because every path
        /// comes from it.
        /// </summary>
        /// <param name="createSubFolder">false: only the application's own folder (and its temp
        /// folder) is made, not the history, data, static and result folders below it.</param>
        /// <param name="skipLoggingUpload">Callers that must not start a log upload pass true; this
        /// method makes folders only and starts none.</param>
        public static void CreateRequiredFolders(Configuration configuration, bool createSubFolder = true, bool skipLoggingUpload = false)
        {
            configuration.InitStorageContext();
            string appName = configuration.ApplicationName;
            string domain = configuration.ImportDomain;

            Directory.CreateDirectory(configuration.StorageContext.GetTempFolder(appName));

            Directory.CreateDirectory(configuration.StorageContext.GetApplicationFolder(appName));

            if (!createSubFolder)
            {
                return;
            }

            Directory.CreateDirectory(configuration.StorageContext.GetHistoryFolder(appName));

            Directory.CreateDirectory(configuration.StorageContext.GetDataFolder(appName));

            Directory.CreateDirectory(configuration.StorageContext.GetStaticFolder(appName));

            Directory.CreateDirectory(configuration.StorageContext.GetBaseResultsFolder(appName));
            Directory.CreateDirectory(configuration.StorageContext.GetBaseMigrationReadinessScanResultsFolder(appName));

            // Admin reports are deleted both unprefixed and under each user-kind prefix, so no
            // report from an earlier run remains.
            FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetStaticFolder(appName), Constants.BD_ADMIN_XML_PATTERN);
            foreach (string prefix in new string[] { Constants.BD_ADMIN_XML_PATTERN_EXCHANGEUSER, Constants.BD_ADMIN_XML_PATTERN_GNUSER, Constants.BD_ADMIN_XML_PATTERN_EXUSER })
            {
                FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetStaticFolder(appName), prefix + Constants.BD_ADMIN_XML_PATTERN);
            }
            // The empty prefix removes plain verify reports, and the preflight prefix removes
            // preflight ones.
            foreach (string prefix in new string[] { string.Empty, Constants.BD_PREFLIGHT_IMPORT_PATTERN })
            {
                FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetStaticFolder(appName), prefix + Constants.BD_VERIFY_REPORT_PATTERN);
            }

            // Multi-server runs also need per-domain folders. A missing domain throws after the
            // shared folders and cleanup are already done.
            if (configuration.MultiServerMigration)
            {
                if (!string.IsNullOrEmpty(domain))
                {
                    Directory.CreateDirectory(configuration.StorageContext.GetDomainHistoryFolder(domain));
                    Directory.CreateDirectory(configuration.StorageContext.GetDomainStaticFolder(domain));

                    // The failed-item folder is keyed by app name too, so it is skipped when no
                    // app name is set.
                    if (!string.IsNullOrEmpty(appName))
                    {
                        Directory.CreateDirectory(configuration.StorageContext.GetDomainFailedItemFolder(domain, appName));
                    }
                }
                else
                {
                    throw new ArgumentException(@"A Multi-Server import must have a valid ""domain"".");
                }
            }

            Directory.CreateDirectory(configuration.StorageContext.GetBaseDriveScanResultsFolder(appName));
        }
    }
}
