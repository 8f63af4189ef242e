using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Interface IStorageLocationManager identifies the operations that are necessary to
    /// build and resolve file system paths for configurations and uploaded files
    /// </summary>
    public interface IStorageLocationManager
    {
        /// <summary>
        /// Gets the common application folder.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetCommonApplicationFolder();

        /// <summary>
        /// Gets the customer root folder.
        /// </summary>
        /// <returns>Builds the file system path for a given ConfigurationData token.</returns>
        /// <param name="customerId">The customer identifier.</param>
        string GetCustomerRootFolder(Guid customerId);

        /// <summary>
        /// Gets the project folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>System.String.</returns>
        string GetProjectRootFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Builds the name of the configuration file by date.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns>System.String.</returns>
        string BuildConfigurationFileNameByDate(DateTime dateTime);

        /// <summary>
        /// Gets the configuration folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>represents the folder in which migration and configuration settings files are
        /// stored</returns>
        string GetConfigurationFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the configuration file path.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="startData">The start data.</param>
        /// <returns>represents the file path of the configuration that on the file system</returns>
        string GetConfigurationFilePath(Guid customerId, string applicationName, DateTime startData);

        /// <summary>
        /// Gets the configuration file path.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="configurationFileName">Name of the configuration file.</param>
        /// <returns>represents the file path of the configuration that on the file system</returns>
        string GetConfigurationFilePath(Guid customerId, string applicationName, string configurationFileName);

        /// <summary>
        /// Gets the common migration data folder.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetCommonMigrationDataFolder();

        /// <summary>
        /// Gets the history data folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>represents the classified folder in which a configuration data folder is stored
        /// on the file system</returns>
        string GetHistoryDataFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the static data folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>represents the classified folder in which a configuration data folder is stored
        /// on the file system</returns>
        string GetStaticDataFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the shell data folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>represents the classified folder in which a Shell scripts are stored on the file
        /// system</returns>
        string GetPowerShellDataFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the upload files folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>represents the classified folder in which uploaded files are stored on the file
        /// system</returns>
        string GetUploadFilesFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the archives folder.
        /// </summary>
        /// <param name="archiveId">The archive identifier.</param>
        /// <param name="createDir">if set to <c>true</c> [create dir].</param>
        /// <returns>represents the classified folder in which uploaded archives are stored on the
        /// file system</returns>
        string GetArchivesFolder(int archiveId, bool createDir = false);

        /// <summary>
        /// Gets the temporary folder.
        /// </summary>
        /// <param name="generateSubDirectory">if set to <c>true</c> [generate sub directory].</param>
        /// <returns>represents the classified folder in which ZIP archives and their extracted files
        /// are stored on the file system</returns>
        string GetTempFolder(bool generateSubDirectory = true);

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="file">The file.</param>
        bool DeleteFile(string file);

        /// <summary>
        /// Cleans up temporary files.
        /// </summary>
        /// <param name="hoursCreatedAgo">The hours created ago.</param>
        void CleanUpTemporaryFiles(int hoursCreatedAgo = 120);

        /// <summary>
        /// Gets the domain root folder.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <returns>System.String.</returns>
        string GetDomainRootFolder(string domain);

        /// <summary>
        /// Gets the domain history folder.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <returns>System.String.</returns>
        string GetDomainHistoryFolder(string domain);

        /// <summary>
        /// Gets the domain statistics folder.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <returns>System.String.</returns>
        string GetDomainStatisticsFolder(string domain);

        /// <summary>
        /// Gets the files folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>System.String.</returns>
        string GetFilesFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the report folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>System.String.</returns>
        string GetEnvironmentScanReportFolder(Guid customerId, string applicationName);

        string GetEnvironmentScanReportHistoryFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the migration file working folder.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>System.String.</returns>
        string GetMigrationFileTemporaryFolder(Guid customerId, string applicationName);

        /// <summary>
        /// The root folder of the failed items of a configuration of this domain.
        /// </summary>
        string GetFailedItemRootFolder(string domain, string configurationId);
    }
}
