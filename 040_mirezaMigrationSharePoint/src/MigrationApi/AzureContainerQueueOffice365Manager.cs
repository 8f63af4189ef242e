/*
 * Office 365 variant of the queue manager. It gets its migration queue and containers from
 * SharePoint through IOneDriveCsom for the site set by SetCurrentSite, then wraps the returned
 * URIs for Azure storage access. Queue provisioning stores the queue URI, and the expiry read from
 * its SAS token, in the base class, where ShouldRenewCreateQueue and GetCurrentQueueUri use them.
 * Container deletion is not performed for this target; both delete methods only log.
 */
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using Microsoft.Azure.Storage.Queue;
using NLog;
using System;
using mireza.Migration.Core;
using mireza.Common;
using mireza.Migration.SharePoint.Common;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class AzureContainerQueueOffice365Manager : AzureContainerQueueManager, IAzureContainerQueueManager
    {
        private readonly IAzureServiceWrapperO365 _azureServiceWrapperO365;
        private readonly IOneDriveCsom _oneDriveCsom;
        private static readonly Logger Logger = LogManager.GetLogger(LoggerNames.MigrationApi);

        public AzureContainerQueueOffice365Manager(Core.Configuration configuration, IOneDriveCsom oneDriveCsom, IAzureServiceWrapperO365 azureServiceWrapper, IRetryExecuter retryExecuter)
            : base(configuration, retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));

            _oneDriveCsom = oneDriveCsom;
            _azureServiceWrapperO365 = azureServiceWrapper;
        }

        public ICloudQueueWrapper CreateCloudQueue()
        {
            return ProvisionMigrationQueue();
        }

        /// <summary>
        /// Builds a fresh CloudQueue from the URI on every call; nothing is cached.
        /// </summary>
        public ICloudQueueWrapper GetQueueReference(Uri queueUri)
        {
            var cloudQueue = new CloudQueue(queueUri);
            return _azureServiceWrapperO365.CloudQueueWrapper(cloudQueue);
        }

        public void DeleteMessage(Uri queueUri, CloudQueueMessage message)
        {
            // The reference is rebuilt from the URI, so deleting needs only the queue URI and the
            // received message.
            var cloudQueueWrapper = GetQueueReference(queueUri);
            cloudQueueWrapper.DeleteMessage(message);
        }
        public bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper)
        {
            // Always returns false, reporting that nothing was deleted.
            Logger.Debug("Skipping DeleteContainer for Office 365");
            return false;
        }

        public ProvisionedMigrationContainersInfo CreateRefreshContainers()
        {
            return InternalCreateRefreshContainers();
        }
        public void DeleteContainers()
        {
            Logger.Debug("Skipping DeleteContainers for Office 365");
        }

        private ICloudQueueWrapper ProvisionMigrationQueue()
        {
            Logger.Debug("Native Provisioning Migration Queue and Container");
            var migrationQueueInfo = _oneDriveCsom.ProvisionMigrationQueue(_siteUrl);
            // A null result and an empty JobQueueUri are separate failures, and each stops before
            // any state changes.
            if (migrationQueueInfo == null)
            {
                throw new SharePointMigrationException($"Could not provision a valid job queue");
            }

            if (string.IsNullOrEmpty(migrationQueueInfo.JobQueueUri))
            {
                throw new SharePointMigrationException("Provisioned job queue is invalid");
            }

            // Stored before wrapping, so later GetCurrentQueueUri calls and renewal checks see the
            // new queue.
            _queueUri = migrationQueueInfo.JobQueueUri;
            // The expiry is parsed from the token carried in the queue URI.
            QueueExpiryDateTime = SasToken.GetExpiryFromWrapTokenUri(_queueUri);

            ICloudQueueWrapper cloudQueue = _azureServiceWrapperO365.CloudQueueWrapper(
                cloudQueue: new CloudQueue(new Uri(migrationQueueInfo.JobQueueUri))
                );

            Logger.Debug($"Get {cloudQueue.Name} reference, has expiry {QueueExpiryDateTime}");
            return cloudQueue;
        }

        private ProvisionedMigrationContainersInfo InternalCreateRefreshContainers()
        {
            // Each call provisions new containers and allocates new temp names: .tmp for the
            // manifest and .ntmp for the user group map.
            var containers = GetContainers();
            var manifestTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".tmp";
            var userGroupMapTempFile = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".ntmp";

            containers.UserGroupMapTempFile = userGroupMapTempFile;
            containers.ManifestTempFile = manifestTempFile;
            return containers;
        }

        private ProvisionedMigrationContainersInfo GetContainers()
        {
            Logger.Debug("Native Provisioning Migration Containers");
            // ContainerId is a random GUID generated locally, not a value taken from the
            // provisioning result.
            var containers = new ProvisionedMigrationContainersInfo
            {
                ContainerId = Guid.NewGuid()
            };

            var containerInfo = _oneDriveCsom.ProvisionMigrationContainers(_siteUrl);
            containers.DataContainerUri = containerInfo.DataContainerUri;
            containers.MetadataContainerUri = containerInfo.MetadataContainerUri;
            // The raw key bytes are stored as Base64, the form that UploadObject and UploadFile
            // decode with Convert.FromBase64String.
            containers.EncryptionKey = Convert.ToBase64String(containerInfo.EncryptionKey);

            containers.DataContainer = new CloudContainerWrapper(new Uri(containerInfo.DataContainerUri));
            containers.MetadataContainer = new CloudContainerWrapper(new Uri(containerInfo.MetadataContainerUri));

            Logger.Debug($"Container id: {containers.ContainerId}, Metadata Container: { containers.MetadataContainer.Name}, Data Container: {containers.DataContainer.Name}");

            return containers;
        }
    }
}
