/*
 * Maps the tool's data onto a fixed folder tree under the machine-wide CommonApplicationData
 * folder, inside a vendor folder. Most getters build their path by nesting calls to a parent
 * getter and pass the result through CreateDirectoryIsRequired, so asking for a folder also
 * creates it on disk. Project folders sit under the customer id and then the application name.
 * Domain, temp, archive and shared data folders sit directly under the vendor folder. Path,
 * Directory, File and DirectoryInfo resolve to Pri.LongPath types, since System.IO is not
 * imported.
 */
using System;
using Pri.LongPath;
using MelveVia.Grpc.Common.Interfaces;
using NLog;


namespace mireza.Migration.Core.StorageLocationManager
{
    /// <summary>
    /// Responsible to located all import folders in the file system.
    /// </summary>
    public class StorageLocationManager : IStorageLocationManager
    {
        /// <summary>
        /// Names used by the getters below; {0} in CONFIGURATION_FILE_NAME_TEMPLATE receives the
        /// date part built by BuildConfigurationFileNameByDate.
        /// </summary>
        public const string CONFIGURATION_FOLDER_NAME = "Configurations";
        public const string COMMON_FOLDER_NAME = "MigrationService";
        public const string DATA_FOLDER_NAME = "Data";
        public const string CONFIGURATION_FILE_NAME_TEMPLATE = "configuration_{0}";
        public const string CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME = "Example Vendor";
        public const string FILES_DIRECTORY_NAME = "Files";

        private static readonly Logger _logger = LogManager.GetLogger("StorageLocationManager");

        public StorageLocationManager()
        {
        }

        /// <summary>
        /// Returns the common application folder.
        /// </summary>
        public string GetCommonApplicationFolder()
        {
            // Every path handed out by this class starts at this folder, which is created on first
            // use.
            return
                CreateDirectoryIsRequired(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME));
        }

        /// <summary>
        /// Returns the application folder for specific customer.
        /// </summary>
        public string GetCustomerRootFolder(Guid customerId)
        {
            // The customer id is written in the default hyphenated Guid form, 36 characters long.
            return CreateDirectoryIsRequired(Path.Combine(GetCommonApplicationFolder(), customerId.ToString()));
        }

        /// <summary>
        /// Returns the folder of an application for specific customer.
        /// </summary>
        public string GetProjectRootFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetCustomerRootFolder(customerId), applicationName));
        }

        /// <summary>
        /// Build configuration file name (configuration_DATE_startTime) by given date
        /// </summary>
        /// <param name="dateTime">Date and time of migration start processing</param>
        /// <returns>Configuration file name (configuration_DATE_startTime)</returns>
        public string BuildConfigurationFileNameByDate(DateTime dateTime)
        {
            // Gives names such as configuration_2024-03-05_14-07-09,123.
            return string.Format(CONFIGURATION_FILE_NAME_TEMPLATE, string.Format("{0}_{1}", dateTime.ToString("yyyy'-'MM'-'dd"), dateTime.ToString("HH'-'mm'-'ss','fff")));
        }

        /// <summary>
        /// Returns the migration configuration folder
        /// </summary>
        public string GetConfigurationFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName),
                CONFIGURATION_FOLDER_NAME));
        }

        public string GetConfigurationFilePath(Guid customerId, string applicationName, DateTime startData)
        {
            // Only the folder is created; the returned file path is left untouched and has no
            // extension. Two starts within the same millisecond give the same path.
            return Path.Combine(
                CreateDirectoryIsRequired(GetConfigurationFolder(customerId, applicationName)),
                BuildConfigurationFileNameByDate(startData));
        }

        /// <summary>
        /// Same folder rule as the overload above, with the caller's file name joined as given.
        /// </summary>
        public string GetConfigurationFilePath(Guid customerId, string applicationName, string configurationFileName)
        {
            return Path.Combine(
                CreateDirectoryIsRequired(GetConfigurationFolder(customerId, applicationName)),
                configurationFileName);
        }

        /// <summary>
        /// Returns the common migration data folder
        /// </summary>
        public string GetCommonMigrationDataFolder()
        {
            // Shared by all customers: the vendor folder, then MigrationService, then Data.
            return CreateDirectoryIsRequired(
                Path.Combine(Path.Combine(GetCommonApplicationFolder(), COMMON_FOLDER_NAME), DATA_FOLDER_NAME));
        }

        /// <summary>
        /// Returns the migration history folder
        /// </summary>
        public string GetHistoryDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName),
                DATA_FOLDER_NAME));
        }
        /// <summary>
        /// Returns the migration static folder
        /// </summary>
        public string GetStaticDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), "Static"));
        }
        /// <summary>
        /// Returns the upload files folder
        /// </summary>
        public string GetUploadFilesFolder(Guid customerId, string applicationName)
        {
            // FILES_DIRECTORY_NAME is "Files", so this returns the same folder as GetFilesFolder
            // below.
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName),
               FILES_DIRECTORY_NAME));
        }

        public string GetTempFolder(bool generateSubDirectory = true)
        {
            // With generateSubDirectory true, each call returns a new GUID-named folder inside
            // Temp, so callers do not share scratch space. With false, it returns the Temp root
            // itself, which CleanUpTemporaryFiles scans.
            var result = Path.Combine(GetCommonApplicationFolder(), "Temp");
            if (generateSubDirectory)
            {
                result = Path.Combine(result, Guid.NewGuid().ToString());
            }

            return CreateDirectoryIsRequired(result);
        }

        public string GetDomainRootFolder(string domain)
        {
            // Domain folders are keyed by the domain string as given, under a Domains folder
            // shared by all customers.
            return CreateDirectoryIsRequired(Path.Combine(Path.Combine(GetCommonApplicationFolder(), "Domains"), domain));
        }

        public string GetDomainHistoryFolder(string domain)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetDomainRootFolder(domain), DATA_FOLDER_NAME));
        }

        public string GetFailedItemRootFolder(string domain, string configurationId)
        {
            // One folder per domain and configuration id, for example
            // Domains\<domain>\FailedItems\<configurationId>.
            return CreateDirectoryIsRequired(Path.Combine(GetDomainRootFolder(domain), "FailedItems", configurationId));
        }

        /// <summary>
        /// Deletes whole subfolders of the Temp root, recursively, once they are at least
        /// hoursCreatedAgo hours old, comparing creation times in local time. With the default of
        /// 120, a folder created Monday at 10:00 is removed by any run from Saturday 10:00 onward.
        /// Files lying directly in Temp are not touched. The first exception ends the pass: it is
        /// logged rather than thrown, and the remaining folders wait for the next call.
        /// </summary>
        public void CleanUpTemporaryFiles(int hoursCreatedAgo = 120)
        {
            try
            {
                var tempFolderPath = GetTempFolder(false);
                var tempFolder = new DirectoryInfo(tempFolderPath);
                foreach (var directoryInfo in tempFolder.GetDirectories())
                {
                    // Refresh re-reads the folder's attributes, so CreationTime reflects the disk
                    // rather than cached data.
                    directoryInfo.Refresh();
                    if (directoryInfo.CreationTime.AddHours(hoursCreatedAgo) <= DateTime.Now)
                    {
                        directoryInfo.Delete(true);
                    }
                }
            }
            catch (Exception x)
            {
                _logger.Error(x, "Error cleaning up temp directory");
            }
        }

        public string GetDomainStatisticsFolder(string domain)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetDomainRootFolder(domain), "Statistics"));
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file gives false with
        /// no log entry; a failed delete gives false after logging.
        /// </summary>
        public bool DeleteFile(string file)
        {
            var result = false;
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                    result = true;
                }
                catch (Exception x)
                {
                    _logger.Error(x, "Failed to delete file {File}", file);
                }
            }

            return result;
        }

        public string GetFilesFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName),
                "Files"));
        }

        public string GetEnvironmentScanReportFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), "Reports"));
        }

        public string GetEnvironmentScanReportHistoryFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), "EnvironmentScanReportsHistory"));
        }

        public string GetMigrationFileTemporaryFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), "Temp"));
        }

        /// <summary>
        /// Returns the folder of the PowerShell data (scripts and their output) of a project.
        /// </summary>
        public string GetPowerShellDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), "PowerShell"));
        }

        /// <summary>
        /// Returns the folder of one results archive under the common Archives folder; it is created
        /// only when createDir is true. The Windows manager also opens the Archives folder to all users.
        /// </summary>
        public virtual string GetArchivesFolder(int archiveId, bool createDir = false)
        {
            var archiveDir = Path.Combine(GetCommonApplicationFolder(), "Archives", archiveId.ToString());
            // For archiveId 42 the path ends in Archives\42; without createDir the folder may not
            // exist yet.
            return createDir ? CreateDirectoryIsRequired(archiveDir) : archiveDir;
        }

        #region Utility functions

        /// <summary>
        /// Creates a directory if it does NOT exists
        /// </summary>
        protected static string CreateDirectoryIsRequired(string path)
        {
            // Returns the path it was given, which lets the getters nest calls; an existing
            // directory is left as it is.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        #endregion Utility functions
    }
}
