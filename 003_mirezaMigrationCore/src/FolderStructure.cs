/*
 * Creates the local folders the application needs: temp, application, history, data, static,
 * results and drive scan results, all named from the application name, plus a domain history
 * folder for multi-server migrations.
 */
namespace mireza.Migration.Core
{
    using System;

    using global::Pri.LongPath;

    /// <summary>
    ///     Helper class to create commonly used folder objects in the application.
    /// </summary>
    public static class FolderStructure
    {
        public static void CreateRequiredFolders(Configuration configuration)
        {
            // The storage context must be initialized first because every folder path below comes
            // from it.
            configuration.InitStorageContext();

            // The application name serves as the namespace for every folder that is not
            // domain-specific.
            string namespaced = configuration.ApplicationName;
            string domain = configuration.ImportDomain;

            /* Temp folder */
            global::Pri.LongPath.Directory.CreateDirectory(configuration.StorageContext.GetTempFolder(namespaced));

            /* History folder */
            global::Pri.LongPath.Directory.CreateDirectory(
                configuration.StorageContext.GetApplicationFolder(namespaced));
            global::Pri.LongPath.Directory.CreateDirectory(
                configuration.StorageContext.GetHistoryFolder(namespaced));

            /* Application folder */
            global::Pri.LongPath.Directory.CreateDirectory(
                configuration.StorageContext.GetDataFolder(namespaced));

            /* Migration Static folder */
            global::Pri.LongPath.Directory.CreateDirectory(
                configuration.StorageContext.GetStaticFolder(namespaced));
 
            /* Results Folder */
            global::Pri.LongPath.Directory.CreateDirectory(
                configuration.StorageContext.GetBaseResultsFolder(namespaced));

            /* Domain folders */
            if (configuration.MultiServerMigration)
            {
                // Multi-server mode requires an import domain; without one the method throws after
                // the earlier folders already exist and before the drive scan results folder is
                // made.
                if (!string.IsNullOrEmpty(domain))
                {
                    global::Pri.LongPath.Directory.CreateDirectory(
                        configuration.StorageContext.GetDomainHistoryFolder(domain));
                }
                else
                {
                    throw new ArgumentException("Defined as multiserver, but did not include a domain identifier in configuration.");
                }
            }

            // Created in every mode, once the domain check has passed.
            global::Pri.LongPath.Directory.CreateDirectory(
                configuration.StorageContext.GetBaseDriveScanResultsFolder(namespaced));
        }
    }
}
