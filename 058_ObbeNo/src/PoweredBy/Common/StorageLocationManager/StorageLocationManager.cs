/*
 * Builds every storage path by nesting Path.Combine calls on top of GetCommonApplicationFolder.
 * That root is the MigrationService folder under the machine-wide CommonApplicationData folder.
 * Each getter calls the next level up, and the private CreateDirectory helper makes the folder
 * exist at every level. A project path therefore has the form root, then customer Guid, then
 * application name, then a subfolder name. The class keeps no state besides the static logger, so
 * instances are interchangeable. Archives get an extra access rule when first created. Temp
 * folders are created per call and removed later by CleanUpTemporaryFiles.
 */
using MelveVia.Grpc.Common.Interfaces;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using NLog;

namespace PoweredBy.Common.StorageLocationManager
{
    public class StorageLocationManager : IStorageLocationManager
    {
        /// <summary>
        /// A single named logger shared by all instances; it is used only where an exception is
        /// swallowed and reported instead of rethrown.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("StorageLocationManager");

        public const string CONFIGRUATION_DATA_FILE_NAME = "ConfigurationData.xml";

        public const string CONFIGURATION_FOLDER_NAME = "Configurations";
        public const string COMMON_FOLDER_NAME = "MigrationService";
        public const string DATA_FOLDER_NAME = "Data";
        public const string CONFIGURATION_FILE_NAME_TEMPLATE = "configuration_{0}";

        public const string CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME = "Northwind Vendor";

        public const string FILES_DIRECTORY_NAME = "Files";

        #region Private

        /// <summary>
        /// Idempotent: an existing folder is left untouched and the same path is returned, so
        /// getters can chain through it. Directory.CreateDirectory also creates any missing parent
        /// folders.
        /// </summary>
        private static string CreateDirectory(string originalDir)
        {
            if (!Directory.Exists(originalDir))
                Directory.CreateDirectory(originalDir);
            return originalDir;
        }

        //Method to grant the given account access to the storage directory
        private static void AddStorageDirectorySecurity(DirectoryInfo dirInfo, string account,
            FileSystemRights rights)
        {
            // Get a DirectorySecurity object that represents the 
            // current security settings.
            var dirSecurity = dirInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings.
            var fileSystemRule = new FileSystemAccessRule(account,
                rights, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow);

            // SetAccessRule replaces any existing allow rule for this account rather than adding a
            // second one. The inheritance flags carry the rule down to child folders and files.
            dirSecurity.SetAccessRule(fileSystemRule);

            // Set the new access settings.
            dirInfo.SetAccessControl(dirSecurity);
        }

        #endregion

        public string GetCommonApplicationFolder()
        {
            return CreateDirectory(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), COMMON_FOLDER_NAME));
        }

        public string GetCustomerRootFolder(Guid customerId)
        {
            // Guid.ToString gives the hyphenated 36-character form, so each customer folder is
            // named by its id in that format.
            return CreateDirectory(Path.Combine(GetCommonApplicationFolder(), customerId.ToString()));
        }

        public string GetProjectRootFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetCustomerRootFolder(customerId), applicationName));
        }

        public string BuildConfigurationFileNameByDate(DateTime dateTime)
        {
            // The result has the form configuration_dd_MM_yyyy_HH_mm_ss with no file extension.
            // Two calls within the same second give the same name.
            return string.Format(CONFIGURATION_FILE_NAME_TEMPLATE,
                string.Format("{0}_{1}", dateTime.ToString("dd_MM_yyyy"), dateTime.ToString("HH_mm_ss")));
        }

        public string GetConfigurationFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName),
                CONFIGURATION_FOLDER_NAME));
        }

        public string GetConfigurationFilePath(Guid customerId, string applicationName, DateTime startData)
        {
            // Only the folder is created here; the returned file path is not created or checked.
            return Path.Combine(CreateDirectory(GetConfigurationFolder(customerId, applicationName)),
                BuildConfigurationFileNameByDate(startData));
        }

        public string GetConfigurationFilePath(Guid customerId, string applicationName, string configurationFileName)
        {
            return Path.Combine(CreateDirectory(GetConfigurationFolder(customerId, applicationName)),
                configurationFileName);
        }

        public string GetCommonMigrationDataFolder()
        {
            // The path is root, then Data, then Common. Only the last level is passed to
            // CreateDirectory, which also creates Data.
            return CreateDirectory(Path.Combine(Path.Combine(GetCommonApplicationFolder(), DATA_FOLDER_NAME),
                @"Common"));
        }

        public string GetHistoryDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName), @"History"));

        }

        public string GetPowerShellDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName), @"PowerShell"));
        }

        public string GetStaticDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName), @"StaticData"));
        }

        public string GetUploadFilesFolder(Guid customerId, string applicationName)
        {
            // This resolves to the same Files folder as GetFilesFolder, because
            // FILES_DIRECTORY_NAME is also "Files".
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName), @"Files"));
        }
        

        public string GetArchivesFolder(int archiveId, bool createDir)
        {
            string archiveFolder = Path.Combine(GetCommonApplicationFolder(), @"Archives");

            var dirInfo = new DirectoryInfo(archiveFolder);

            // The access rule is applied only when this call creates the Archives root; an
            // Archives folder that already exists keeps its current rules.
            if (!dirInfo.Exists)
            {
                dirInfo.Create();

                // Grants the Everyone account full control with inheritance, so every archive
                // subfolder created later gets the same access.
                AddStorageDirectorySecurity(dirInfo, "Everyone",
                    FileSystemRights.FullControl);
            }

            var archivesFolder = Path.Combine(archiveFolder, archiveId.ToString());

            // Without createDir the per-archive folder is not created, and the caller must create
            // it before writing.
            if (createDir)
            {
                CreateDirectory(archivesFolder);
            }

            return archivesFolder;
        }

        public string GetTempFolder(bool generateSubDirectory = true)
        {
            var tempFolder = Path.Combine(GetCommonApplicationFolder(), @"Temp");

            if (generateSubDirectory)
            {
                // A fresh Guid per call keeps concurrent callers from sharing a temp directory.
                tempFolder = Path.Combine(tempFolder, Guid.NewGuid().ToString());
            }

            return CreateDirectory(tempFolder);
        }        

        public string GetDomainRootFolder(string domain)
        {
            return CreateDirectory(Path.Combine(Path.Combine(GetCommonApplicationFolder(), @"Domains"), domain));
        }

        public string GetDomainHistoryFolder(string domain)
        {
            return CreateDirectory(Path.Combine(GetDomainRootFolder(domain), @"History"));
        }

        public string GetFailedItemRootFolder(string domain, string configurationId)
        {
            // This path-combine overload takes three parts, giving domain root, then FailedItems,
            // then configurationId. The method is not part of IStorageLocationManager, so it can
            // be called only through the class type.
            return CreateDirectory(Path.Combine(GetDomainRootFolder(domain), "FailedItems", configurationId));
        }
        

        public void CleanUpTemporaryFiles(int hoursCreatedAgo = 120)
        {
            try
            {
                // Passing false targets the shared Temp root itself instead of creating a new Guid
                // subfolder to scan.
                var dirInfo = new DirectoryInfo(GetTempFolder(false));

                foreach (var newDirInfo in dirInfo.GetDirectories())
                {
                    // With the default of 120 hours, a folder created 100 hours ago is kept and
                    // one created 130 hours ago is deleted. Loose files directly under Temp are
                    // never touched.
                    if (newDirInfo.CreationTime.AddHours(hoursCreatedAgo) <= DateTime.Now)
                    {
                        // This is a recursive delete of the folder and all its contents.
                        newDirInfo.Delete(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole sweep, so folders after the failing one stay until
                // a later call. The error is logged and not rethrown.
                Logger.Error(ex, "Failed recursively delete the temporaly directory");
            }
        }

        public string GetDomainStatisticsFolder(string domain)
        {
            return CreateDirectory(Path.Combine(GetDomainRootFolder(domain), @"Statistics"));
        }

        public bool DeleteFile(string file)
        {
            bool isDeleted = false;

            // A missing file is not an error; it simply returns false.
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                    isDeleted = true;
                }
                catch (Exception exc)
                {
                    // A failed delete is logged and reported as false instead of being thrown.
                    Logger.Error(exc,"Exception occurred on File Delete {0}.",file);
                }
            }

            return isDeleted;
        }
        public string GetFilesFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName),
                FILES_DIRECTORY_NAME));
        }

        public string GetEnvironmentScanReportFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName),@"EnvironmentScanReport"));
        }
        /// <summary>
        /// Like GetFailedItemRootFolder, this is reachable only through the class type, not the
        /// interface.
        /// </summary>
        public string GetEnvironmentScanReportHistoryFolder(Guid customerId, string applicationName)
        {
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName),@"EnvironmentScanReportsHistory"));
        }
        public string GetMigrationFileTemporaryFolder(Guid customerId, string applicationName)
        {
            // This project-level Temp folder is separate from the common Temp root, so
            // CleanUpTemporaryFiles never removes it.
            return CreateDirectory(Path.Combine(GetProjectRootFolder(customerId, applicationName),@"Temp"));
        }
    }
}
