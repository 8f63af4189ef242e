/*
 * Declares the file-side steps of starting a migration, from syncing a customer's project files to
 * preparing file data and paths, and rewriting a configuration file.
 */
using System;
using mireza.Migration.Core;
using PoweredBy.Common.Models;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public interface IConfigurationFilesManager
    {
        void SynchronizeProjectFiles(Configuration configuration, Guid customerId, Guid configurationId);

        void PreparingMigrationFilesData(StartMigrationData data, Configuration configuration);

        /// <summary>
        /// Both paths come back through out parameters, so one call yields the root folder and the
        /// temporary configuration path together.
        /// </summary>
        void BuildMigrationPath(StartMigrationData data, Configuration configuration, out string rootFolder,
            out string temporaryConfigurationPath);

        string UpdateConfigurationFile(string relativePath, string configurationProperty, bool forceUpdate = false);

        /// <summary>
        /// This overload also takes a configuration id and user id; forceUpdate defaults to false
        /// in both overloads.
        /// </summary>
        string UpdateConfigurationFile(string relativePath, string configurationProperty, Guid configurationId,
            Guid userId,
            bool forceUpdate = false);
    }
}
