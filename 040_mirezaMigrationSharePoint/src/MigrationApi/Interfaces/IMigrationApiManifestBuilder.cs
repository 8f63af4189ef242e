/*
 * Declares building of migration packages: item entries are written into provisioned containers,
 * and the export settings, requirements, system data, manifest and user-group map documents are
 * returned as streams. Item status is recorded and read by document id as an int. Packages are
 * held in a blocking collection, and Initialise links the builder to a job manager.
 */
using mireza.Migration.SharePoint.MigrationApi.Models;
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.SharePoint.DeploymentRequirements;
using mireza.Migration.SharePoint.DeploymentSystemData;
using mireza.Migration.SharePoint.DeploymentViewFormsList;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Common.Security;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IMigrationApiManifestBuilder
    {
        void SetConfiguration(IMigrationApiConfiguration migrationApiConfiguration);

        void ResetManifest();
        void RecordItem(string documentId, int status);

        /// <summary>
        /// A BlockingCollection lets threads that add packages and threads that take them share one
        /// collection.
        /// </summary>
        BlockingCollection<PackageWrapper> Containers { get; set; }

        /// <summary>
        /// Picks the container from the folder flag, file size, original location and batch flag.
        /// </summary>
        IProvisionedMigrationContainersInfo GetCreateManifestContainer(bool isFolder, long fileSize, string originalLocation, bool isBatch);
        void CreateItem(IManifestArguments manifestArguments, IProvisionedMigrationContainersInfo container);
        
        Stream ExportSettings(MigrationApiExportSettings migrationApiExportSettings);
        Stream Requirements();
        Stream SystemData();
        Stream Manifest(string filePath);
        Stream UserGroupMap(string filePath);
        bool IsContainerClosed(Guid containerId);
        /// <summary>
        /// disposeContainerTracker defaults to false.
        /// </summary>
        void Clear(bool disposeContainerTracker = false);
        void Initialise(IMigrationApiJobManager migrationApiJobManager);
        void ThrowIfError();
        void Close(Action checkExceptions);
        int GetItemStatus(string documentId);
        /// <summary>
        /// Takes no argument, unlike IsContainerClosed, which checks one container by Guid.
        /// </summary>
        bool CloseContainer();
    }
}
