/*
 * Declares tracking of migration jobs keyed by Guid: provisioned container info, encryption keys
 * and log file names, each store with its own clear method, plus removal of jobs and processing of
 * existing ones. Initialise receives a manifest builder, a queue monitor, a configuration, a
 * folder flag, a user type and a user id; Close takes a callback for checking exceptions.
 */
using mireza.Migration.SharePoint.MigrationApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IMigrationApiJobManager
    {
        void ProcessExistingJobs();
        /// <summary>
        /// Takes the job id as a string, unlike the Guid-keyed members.
        /// </summary>
        void DeleteSavedJob(string jobId);
        void RemoveJobKey(Guid jobId);
        void RemoveJob(Guid jobId);
        void AddOrUpdateJobLogFile(Guid id, string fileName);
        void ClearJobLogs();
        void ClearJobKeys();

        bool TryGetJobContainerInfo(Guid jobId, out IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo);
        void ClearJobContainerInfo();
        void TryAdd(Guid jobId, IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo);
        /// <summary>
        /// Returns whether the store is empty and gives its count through the out parameter.
        /// </summary>
        bool IsEmpty(out int count);
        /// <summary>
        /// Returns void, so the key comes back only through the out parameter.
        /// </summary>
        void TryGetJobKey(Guid jobId, out string encryptionKey);

        void ThrowIfError();

        void Close(Action checkExceptions);
        void Initialise(IMigrationApiManifestBuilder migrationApiConfiguration, IAzureMessageQueueMonitor azureMessageQueueMonitor, Core.OneDriveSharePoint.Interfaces.IMigrationApiConfiguration manifestBuilder, bool isFolder, Core.UserType userType, string userId);
        void Add(IProvisionedMigrationContainersInfo containersInfo);
        void CancelQueueJobCreator();
    }
}
