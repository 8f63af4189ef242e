using System;
using System.Collections.Generic;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// The azure container queue hosted manager class.
    /// </summary>
    public class AzureContainerQueueHostedManager : AzureContainerQueueManager, IAzureContainerQueueManager
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("AzureContainerQueueHostedManager");

        /// <summary>
        /// The azure service wrapper.
        /// </summary>
        private readonly IAzureServiceWrapper azureServiceWrapper;

        /// <summary>
        /// The existing session.
        /// </summary>
        /// <remarks>Used when there is existing container structure and queue.</remarks>
        private readonly string continueSession;

        /// <summary>
        /// The new session.
        /// </summary>
        /// <remarks>Used when there is existing container structure and queue.</remarks>
        private readonly string newSession;

        private readonly ConcurrentHashSet<string> containersInUse = new ConcurrentHashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureContainerQueueHostedManager"/> class.
        /// This class manages the containers and queues used by Migration Package API Calls.
        /// Note: No copying of package is done in this scenario instead WebDeploy uses FileSystem to access manifest.xml and migration.package file.
        /// The Migration API in this scenario do not upload package file to BlobStorage.
        /// This is typically used for On-Premise MigrationApi Deployment
        /// </summary>
        /// <param name="configuration">
        /// The migration api configuration.
        /// </param>
        /// <param name="userConfigurationNodeId">
        /// The web config user defined configuration node id.
        /// Used to create User Containers and Queues.
        /// </param>
        /// <param name="azureServiceWrapper">
        /// a service to wrap azure calls behind Mockable Interfaces.
        /// </param>
        /// <param name="retryExecuter">
        /// The retryer.
        /// </param>
        public AzureContainerQueueHostedManager(Configuration configuration, string userConfigurationNodeId, IAzureServiceWrapper azureServiceWrapper, IRetryExecuter retryExecuter)
            : base(configuration, retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            // The session names are built from this id, so an empty id would give names shared
            // across nodes.
            ThrowIf.Argument.IsEmpty(userConfigurationNodeId, nameof(userConfigurationNodeId));

            this.azureServiceWrapper = azureServiceWrapper;

            // The queue name is lowercased and has its dashes removed, to fit queue naming rules.
            // It is fixed for the life of the instance, so every CreateCloudQueue call uses the
            // same queue.
            this.newSession = ("hostedMigrationSession" + userConfigurationNodeId.Replace("-", string.Empty))
                .ToLower();

            // This value seeds both container session ids and the cleanup prefix. It keeps any
            // dashes from the node id, so the cleanup step cuts at the last of them.
            this.continueSession = (userConfigurationNodeId + "wingtip").ToLower();
        }

        /// <summary>
        /// Cretates the Migration Containers.
        /// </summary>
        /// <returns>
        /// The <see cref="MigrationContainersInfo"/>.
        /// </returns>
        public ProvisionedMigrationContainersInfo CreateRefreshContainers()
        {
            return this.CreateContainers();
        }

        /// <summary>
        /// Do no create any containers only populates Cloud Objects from subscription key that is
        /// used by the UPLOAD Package.
        /// </summary>
        /// <returns>
        /// MigrationContainersInfo including the references to the containers.
        /// </returns>
        private ProvisionedMigrationContainersInfo CreateContainers()
        {
            // // we must create local temp to so
            // // no collision occurs if multi processes schedule at same time generate GUID.TEMP
            // // webjob logs are sent to same server.
            string uniqueTempDataFile = this.Configuration.StorageContext.GetTempFileName(this.Configuration.ApplicationName) + ".tmp";
            // Each temp name is taken from a separate call so the manifest and user-group map
            // files do not share a path.
            string uniqueTempMetadataFile = this.Configuration.StorageContext.GetTempFileName(this.Configuration.ApplicationName) + ".tmp";

            var output = new ProvisionedMigrationContainersInfo();

            // The deconstruction order matches the returned tuple. The first element holds
            // the data container and the second the metadata container.
            var (data, metadata) = this.CreateOrRefreshContainers(output);

            output.MetadataContainer = metadata;
            output.DataContainer = data;
            output.ManifestTempFile = uniqueTempDataFile;
            output.UserGroupMapTempFile = uniqueTempMetadataFile;

            // create the SASToken for output.
            var results = this.CreateContainerQueueUris(output);

            output.DataContainerUri = results.DataContainerUri;
            output.MetadataContainerUri = results.MetadataContainerUri;

            return output;
        }

        /// <summary>
        /// Deletes the containers.
        /// </summary>
        public void DeleteContainers()
        {
            this.DeleteExistingContainers();
        }

        /// <summary>
        /// The get cloud queue reference.
        /// </summary>
        /// <param name="queueUri">
        /// The queue uri.
        /// </param>
        /// <returns>
        /// The <see cref="ICloudQueueWrapper"/>.
        /// </returns>
        public ICloudQueueWrapper GetQueueReference(Uri queueUri)
        {
            // The queue name is the URI path with its slashes trimmed, so any query string such as
            // a signature is ignored. A path with more than one segment keeps its inner slash.
            string queueName = queueUri.AbsolutePath.Trim('/');
            var queue = this.azureServiceWrapper.CloudQueueClientWrapper.GetQueueReference(queueName);

            return queue;
        }

        /// <summary>
        /// The delete message.
        /// </summary>
        /// <param name="queueUri">
        /// The queue uri.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        public void DeleteMessage(Uri queueUri, CloudQueueMessage message)
        {
            var queue = this.GetQueueReference(queueUri);
            queue.DeleteMessage(message);
        }

        /// <summary>
        /// The delete container.
        /// </summary>
        /// <param name="cloudContainerWrapper">
        /// The cloud container wrapper.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public new bool DeleteContainer(ICloudContainerWrapper cloudContainerWrapper)
        {
            // This returns false when the container is already gone, without throwing.
            return cloudContainerWrapper.DeleteIfExists();
        }

        /// <summary>
        /// The delete existing containers.
        /// </summary>
        private void DeleteExistingContainers()
        {
            try
            {
                // The ContainerUri refers to the Webjob ContainerUri.
                // we need to remove the calling user uniqueID from the queue Name
                string queueStartName;
                // The session id may carry a "-n" suffix from GenerateNewSessionId. Cutting at the
                // last dash gives the shared prefix, so the listing matches every suffixed
                // variant. Example: "abcwingtip-2" becomes "abcwingtip".
                int idx = this.continueSession.LastIndexOf('-');
                queueStartName = this.continueSession;
                if (idx != -1)
                {
                    queueStartName = this.continueSession.Substring(0, idx);
                }

                var searchStrings = new List<string>();
                searchStrings.Add(string.Format(Constants.DataContainerName, queueStartName));
                searchStrings.Add(string.Format(Constants.MetadataContainerName, queueStartName));

                ContainerResultSegment resultSegment;

                foreach (string prefix in searchStrings)
                {
                    Logger.Debug("deleting containers starting with {0}", prefix);

                    BlobContinuationToken token = null;
                    do
                    {
                        // The prefix search is done once for the data name pattern and once for
                        // the metadata name pattern. Paging continues until the continuation token
                        // is null, so result sets longer than one segment are fully removed.
                        resultSegment = this.azureServiceWrapper.CloudBlobClientWrapper.ListContainersSegmented(
                            prefix,
                            ContainerListingDetails.None,
                            null,
                            token);
                        foreach (var iContainer in resultSegment.Results)
                        {
                            Logger.Debug("deleting container with name= {0}", iContainer.Name);
                            // Every container whose name starts with the prefix is deleted. That
                            // includes containers made by earlier runs that share the same node
                            // id.
                            iContainer.Delete();
                            Logger.Debug("deleted container with name= {0}", iContainer.Name);
                        }

                        token = resultSegment.ContinuationToken;
                    }
                    while (token != null);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so cleanup never stops the caller. A failure
                // partway leaves the remaining containers in place.
                if (ex is StorageException se)
                {
                    Logger.Error(
                        se,
                        $"{nameof(this.DeleteExistingContainers)}:ERROR Failed to Delete Blob Containers/Files. Message:{se.Message}:HttpStatus: {se.RequestInformation?.HttpStatusCode}:ErrorMessage: {se.RequestInformation?.ExtendedErrorInformation?.ErrorMessage}");
                }
                else
                {
                    Logger.Error(
                        ex,
                        $"{nameof(this.DeleteExistingContainers)}:ERROR Failed to Delete Blob Containers/Files. Message:{ex.Message}");
                }
            }
        }

        /// <summary>
        /// Creates the Data and Metadata storage queues.
        /// </summary>
        /// <returns><see cref="CloudQueue"/> to Metadata Storage.</returns>
        /// <exception cref="SharePointMigrationException">missing configuration value queue name or one of containers not found.</exception>
        public ICloudQueueWrapper CreateCloudQueue()
        {
            return this.CreateMigrationQueues();
        }

        /// <summary>
        /// Creates the queues.
        /// </summary>
        /// <returns>
        /// the queue to be set as config/@queuename.
        /// </returns>
        /// <exception cref="SharePointMigrationException">missing configuration value queue name or one of containers not found.</exception>
        private ICloudQueueWrapper CreateMigrationQueues()
        {
            Logger.Debug("metadata queue name={0}", this.newSession);

            // this creates name because its missing from configuration file.
            var queueMetadata = this.CreateCloudQueue(this.newSession);

            if (queueMetadata == null)
            {
                throw new SharePointMigrationException(
                    "failed to create the cloud storage queue=" + this.newSession);
            }

            // The queue link grants read, add and update, but not delete or process. A null or
            // empty result is treated as failure below.
            this._queueUri = GetSASUri(queueMetadata, SharedAccessQueuePermissions.Read | SharedAccessQueuePermissions.Add | SharedAccessQueuePermissions.Update);

            if (string.IsNullOrEmpty(this._queueUri))
            {
                throw new SharePointMigrationException("unable to use shared access queue.");
            }

            Logger.Debug("metadata queueName={0}", queueMetadata.Name);

            // The stored expiry is taken from the signed link itself, so it matches what storage
            // will enforce.
            this.QueueExpiryDateTime = SasToken.GetExpiryFromWrapTokenUri(this._queueUri);

            Logger.Debug(
                "metadata queueName={0}:queueExpiryDateTime={1}",
                queueMetadata.Name,
                this.QueueExpiryDateTime);

            return queueMetadata;
        }

        /// <summary>
        /// Create the container the blob container name must be lowercase.
        /// </summary>
        /// <param name="blobContainerName">
        ///     The container name.
        /// </param>
        /// <returns>
        ///     The <see cref="ICloudContainerWrapper"/>.
        /// </returns>
        /// <exception cref="Exception">
        ///     container does not exists and could not be created
        /// </exception>
        private ICloudContainerWrapper CreateCloudBlobContainer(string blobContainerName)
        {
            var container = this.azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(blobContainerName);
            try
            {
                // CreateIfNotExists lets a container left from an earlier run be reused as is,
                // along with its contents.
                container.CreateIfNotExists();
            }
            catch (Exception exception)
            {
                LogAndRethrowException(exception);
            }

            return container;
        }

        /// <summary>
        /// The log and rethrow exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        private static void LogAndRethrowException(Exception exception)
        {
            // A null exception returns without throwing, so the caller goes on with the container
            // or queue reference it already holds.
            if (exception == null)
            {
                return;
            }

            Logger.Error(exception);

            // Storage rejects recreating a container while its earlier deletion is still pending.
            // That case is turned into a message asking for a new package or id.
            if (exception.GetBaseException().Message?.Contains("Your previous request to create the named container succeeded") ?? false)
            {
                throw new SharePointMigrationException("The container is marked for deletion please choose new package or Wingtip Id");
            }

            // The base exception is rethrown, not the wrapper, so the outer context and the
            // original stack trace are lost.
            throw exception.GetBaseException();
        }

        /// <summary>
        /// Creates the queue if not exists.
        /// </summary>
        /// <param name="queue">
        /// The queue.
        /// </param>
        /// <returns>The <see cref="ICloudQueueWrapper"/>.</returns>
        private ICloudQueueWrapper CreateCloudQueue(string queue)
        {
            var queueWrapper = this.azureServiceWrapper.CloudQueueClientWrapper.GetQueueReference(queue);

            try
            {
                Logger.Debug(
                    queueWrapper.CreateIfNotExists()
                        ? "completed : Queue Creation:" + queueWrapper.Name
                        : "already exists : Queue Creation:" + queueWrapper.Name + ":SKIPPED CREATION");
            }
            catch (Exception exception)
            {
                LogAndRethrowException(exception);
            }

            return queueWrapper;
        }

        /// <summary>
        /// Creates containers.
        /// </summary>
        /// <param name="output">The migration containers info.</param>
        /// <param name="useExistingContainers">if set to <c>true</c> [continue session].</param>
        private (ICloudContainerWrapper DataContainer, ICloudContainerWrapper MetadataContainer) CreateOrRefreshContainers(IProvisionedMigrationContainersInfo output, bool useExistingContainers = false)
        {
            // A new ContainerId is set on every call, even when the session id is reused.
            output.ContainerId = Guid.NewGuid();

            var sessionId = this.GenerateNewSessionId(this.continueSession);

            // useExistingContainers only changes the log text. Containers are always created if
            // they do not exist.
            Logger.Debug("{name}: {status}, SessionId, {id}", "Containers", useExistingContainers ? "reusing existing" : "creating new", sessionId);
            string blobContainerName = string.Format(Constants.DataContainerName, sessionId);
            ICloudContainerWrapper dataContainer = this.CreateCloudBlobContainer(blobContainerName);

            string blobContainerNameMetadata = string.Format(Constants.MetadataContainerName, sessionId);
            ICloudContainerWrapper metaDataContainer = this.CreateCloudBlobContainer(blobContainerNameMetadata);

            Logger.Debug("{name}: {status}, SessionId, {id}", "Containers", useExistingContainers ? "reused existing" : "created new", sessionId);

            return (dataContainer, metaDataContainer);
        }

        /// <summary>
        /// Creates the container URI.
        /// </summary>
        /// <param name="provisionedMigrationContainers">The migration container information.</param>
        private ProvisionedMigrationContainersInfo CreateContainerQueueUris(ProvisionedMigrationContainersInfo provisionedMigrationContainers)
        {
            // The data container is read and list only, while the metadata container also allows
            // write, so the importer can write only to metadata.
            string dataContainerUri = GetSASUri(provisionedMigrationContainers.DataContainer, SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.List);
            string metadataContainerUri = GetSASUri(provisionedMigrationContainers.MetadataContainer, SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List);

            provisionedMigrationContainers.MetadataContainerUri = metadataContainerUri;
            provisionedMigrationContainers.DataContainerUri = dataContainerUri;

            return provisionedMigrationContainers;
        }

        /// <summary>
        /// The get sas uri.
        /// </summary>
        /// <param name="cloudContainer">
        /// The cloud container.
        /// </param>
        /// <param name="perms">
        /// The perms.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GetSASUri(
            ICloudContainerWrapper cloudContainer,
            SharedAccessBlobPermissions perms)
        {
            var sasToken = cloudContainer.GetSharedAccessSignature(
                new SharedAccessBlobPolicy()
                {
                    Permissions = perms,

                    SharedAccessStartTime =
                        DateTime.UtcNow.AddDays(-1d),

                    SharedAccessExpiryTime =
                        DateTime.UtcNow.AddDays(7d)
                });

            // we return the URI and SASToken
            string dataContainerUri = cloudContainer.StorageUri.PrimaryUri + sasToken;

            return dataContainerUri;
        }

        /// <summary>
        /// The GetSASUri.
        /// </summary>
        /// <param name="cloudQueue">
        ///     The cloudQueue Metadata.
        /// </param>
        /// <param name="perms">
        ///     Permissions to use.
        /// </param>
        /// <returns>
        ///     The <see cref="string" />.
        /// </returns>
        private static string GetSASUri(ICloudQueueWrapper cloudQueue, SharedAccessQueuePermissions perms)
        {
            // time difference can cause an exception in Azure Platform set start 4Hr before and expiry 10 min
            // probably only an issue if using local time. Requires testing to see impact.
            string sasToken = cloudQueue.GetSharedAccessSignature(
                new SharedAccessQueuePolicy()
                {
                    Permissions = perms,
                    SharedAccessStartTime = DateTime.UtcNow.AddDays(-1d),
                    SharedAccessExpiryTime = DateTime.UtcNow.AddDays(21d)
                });

            // We return the URI and SASToken
            string queueUri = cloudQueue.StorageUri.PrimaryUri + sasToken;
            return queueUri;
        }

        /// <summary>
        /// The set user info.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        private string GenerateNewSessionId(string sessionId)
        {
            ThrowIf.Argument.IsEmpty(sessionId, nameof(sessionId));

            // Each call claims a session id not yet handed out by this instance, so repeated calls
            // get distinct container names. If the id is taken, a numeric suffix after the last
            // dash is bumped, or "-0" is appended when there is no dash. Example: "abcwingtip"
            // becomes "abcwingtip-0", then "abcwingtip-1", then "abcwingtip-2".
            while (this.containersInUse.Contains(sessionId))
            {
                int dashIndex = sessionId.LastIndexOf('-');
                int currentVersion = 0;

                // got the dash, now find out what version we currently are
                if (dashIndex != -1 && int.TryParse(sessionId.Substring(dashIndex + 1), out currentVersion))
                {
                    sessionId = sessionId.Substring(0, dashIndex);

                    currentVersion++;
                }

                sessionId = string.Format("{0}-{1}", sessionId, currentVersion);
            }

            // The id is recorded before it is returned, so a later call in this instance will skip
            // it.
            this.containersInUse.Add(sessionId);
            return sessionId;
        }
    }
}
