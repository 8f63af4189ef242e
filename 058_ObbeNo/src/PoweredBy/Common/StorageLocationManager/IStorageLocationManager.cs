/*
 * The contract for every on-disk location the service uses. Most paths nest under one common
 * application folder, then a customer Guid, then an application name. Domain, archive and temp
 * paths hang directly off the common folder instead. Most getters return a directory path, and the
 * implementation creates the directory as a side effect. The configuration getters return file
 * paths without creating the file itself.
 */
using System;

namespace PoweredBy.Common.StorageLocationManager
{
    public interface IStorageLocationManager
    {
        string GetCommonApplicationFolder();

        string GetCustomerRootFolder(Guid customerId);
        string GetProjectRootFolder(Guid customerId, string applicationName);

        string BuildConfigurationFileNameByDate(DateTime dateTime);
        string GetConfigurationFolder(Guid customerId, string applicationName);
        string GetConfigurationFilePath(Guid customerId, string applicationName, DateTime startData);
        string GetConfigurationFilePath(Guid customerId, string applicationName, string configurationFileName);

        string GetCommonMigrationDataFolder();

        string GetHistoryDataFolder(Guid customerId, string applicationName);

        string GetStaticDataFolder(Guid customerId, string applicationName);

        string GetPowerShellDataFolder(Guid customerId, string applicationName);

        string GetUploadFilesFolder(Guid customerId, string applicationName);

        /// <summary>
        /// With createDir false the returned archive path may not exist yet; only its parent is
        /// guaranteed.
        /// </summary>
        string GetArchivesFolder(int archiveId, bool createDir = false);


        /// <summary>
        /// True gives a new uniquely named subfolder on every call; false gives the shared temp
        /// root that cleanup scans.
        /// </summary>
        string GetTempFolder(bool generateSubDirectory = true);

        bool DeleteFile(string file);
        /// <summary>
        /// Removes temp subfolders older than the given number of hours; the default of 120 hours
        /// is five days.
        /// </summary>
        void CleanUpTemporaryFiles(int hoursCreatedAgo = 120);

        string GetDomainRootFolder(string domain);
        string GetDomainHistoryFolder(string domain);

        string GetDomainStatisticsFolder(string domain);

        string GetFilesFolder(Guid customerId, string applicationName);

        string GetEnvironmentScanReportFolder(Guid customerId, string applicationName);

        string GetMigrationFileTemporaryFolder(Guid customerId, string applicationName);
    }
}
