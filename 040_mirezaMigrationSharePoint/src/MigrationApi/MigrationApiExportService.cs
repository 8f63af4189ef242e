/*
 * Exports a SharePoint list through asynchronous migration API read jobs and feeds the resulting
 * manifests to the manifest reader. Process creates a storage container and queue and hands their
 * SAS URLs to each read job. It splits the list into jobs by folder file counts, then polls the
 * queue until every job has reported its end. Queue messages, optionally AES encrypted with a key
 * held by this instance, report job progress and point at manifest blobs. User manifests fill
 * Users and Groups, archive manifests go to the manifest reader, and MaxListItemId is read once
 * all jobs are done. The job table, queue, container and read options are instance state shared
 * across calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Queue;
using Newtonsoft.Json;
using NLog;
using mireza.Common;
using mireza.Common.Logging;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.ManifestReader;
using mireza.Migration.SharePoint.MigrationApi.Models;
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class MigrationApiExportService : IMigrationApiExportService
    {
        private static readonly Logger Log = LogManager.GetLogger("MigrationApiExportService");

        /// <summary>
        ///     A dictionary of JobIds and their finished status
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> asyncReadJobs = new ConcurrentDictionary<Guid, bool>();

        /// <summary>
        /// SAS URL for the queue, set by CreateQueueContainers and sent with every read job so the
        /// job can add its status messages.
        /// </summary>
        private string claimsUserConfigQueueSasKey;
        private readonly string claimsUserConfigQueueMessageName;
        private readonly string claimsUserConfigContainerName;
        /// <summary>
        /// SAS URL for the container that read jobs write manifest blobs into; set together with
        /// the queue key.
        /// </summary>
        private string claimsUserConfigContainerSasKey;
        private readonly IRetryExecuter retryExecuter;
        private int maxListItemId;
        private Dictionary<string, int> groups;
        private Dictionary<string, int> users;

        private readonly IManifestReader manifestReader;

        private readonly IAzureServiceWrapper azureServiceWrapper;


        private readonly IOneDriveCsom sharePoint;

        private readonly IUserStatistics userStatistics;
        private readonly Configuration configuration;

        private IMigrationExportConfiguration migrationApiExportConfiguration;
        private ICloudQueueWrapper queue;
        private ICloudContainerWrapper container;
        private AsyncReadOptionsCsom readOptions;

        /// <summary>
        /// When null or empty, messages and blobs are read as plain text. Otherwise the key is sent
        /// with every read job and used to decrypt messages, and blobs that carry an iv.
        /// </summary>
        private readonly string aes256CbcKey;

        public MigrationApiExportService(IManifestReader manifestReader,
            IAzureServiceWrapper azureServiceWrapper, IOneDriveCsom oneDriveCsom,
            Configuration configuration, string userConfigurationNodeId,
            IRetryExecuter retryExecuter, bool encrypt = true, IUserStatistics userStatistics = null, string aes256CbcKey = null)
        {
            ThrowIf.Argument.IsNull(manifestReader, "manifestReader");
            ThrowIf.Argument.IsNull(azureServiceWrapper, "azureServiceWrapper");
            ThrowIf.Argument.IsNull(oneDriveCsom, "oneDriveCsom");
            ThrowIf.Argument.IsNull(userConfigurationNodeId, "userConfigurationNodeId");
            ThrowIf.Argument.IsNull(retryExecuter, "retryExecuter");
            this.manifestReader = manifestReader;
            this.azureServiceWrapper = azureServiceWrapper;
            sharePoint = oneDriveCsom;
            this.userStatistics = userStatistics;
            this.configuration = configuration;
            this.retryExecuter = retryExecuter;

            // With encrypt true and no key supplied, a new key is generated. A supplied key is
            // used even when encrypt is false, and encrypt false with no key leaves the exchange
            // unencrypted.
            if (encrypt && string.IsNullOrEmpty(aes256CbcKey))
            {
                //set things up for an encrypted exchange
                this.aes256CbcKey = AzureMessageFileHelper.GenerateKey();
            }
            else
            {
                this.aes256CbcKey = aes256CbcKey;
            }

            // Queue and container share one name: csu followed by the node id without hyphens, in
            // lower case, so node id AB-12 gives csuab12.
            this.claimsUserConfigQueueMessageName = ("csu" + userConfigurationNodeId.Replace("-", string.Empty)).ToLower();
            this.claimsUserConfigContainerName = ("csu" + userConfigurationNodeId.Replace("-", string.Empty)).ToLower();
        }

        private string GetHostFromSpSiteUrl()
        {
            return new Uri(migrationApiExportConfiguration.SiteUrl).GetLeftPart(UriPartial.Authority);
        }


        public void Process(IMigrationExportConfiguration migrationExportConfiguration)
        {
            Log.Debug("{0}: {1}", MigrationLogLocalization.MigrationStart, migrationExportConfiguration.SiteUrl);
            var sw = Stopwatch.StartNew();
            ThrowIf.Argument.IsNull(migrationExportConfiguration, "migrationApiExportConfiguration");
            // Stored for the helpers that follow: job creation and manifest saving read the site
            // URL, list id and batch size from this field.
            migrationApiExportConfiguration = migrationExportConfiguration;


            // Must run before any job is queued, because the SAS URLs it produces are sent with
            // each job.
            CreateQueueContainers();
            
            // One object shared by the jobs created below; CreateSpReadJob and
            // CreateSpMultiUrlReadJob overwrite IncludeDirectDescendantsOnly on it for each job.
            readOptions = new AsyncReadOptionsCsom
            {
                IncludeDirectDescendantsOnly = false,
                IncludeSecurity = true,
                IncludeExtendedMetadata = true,
                IncludeVersions = false
            };

            var absolutePath = new Uri(migrationApiExportConfiguration.ListUrl).AbsolutePath;
            // Empties messages left over from earlier runs; such messages would be dropped anyway,
            // because their job ids are not in asyncReadJobs.
            queue.Clear();
            // The loop that follows keeps calling FetchQueueMessages, which itself returns only
            // once every job is marked finished; if no job was queued, the loop does not run.
            QueueSpAsyncReadJobs(absolutePath, migrationApiExportConfiguration.ListId, false);

            while (asyncReadJobs.Any(on => !on.Value)) FetchQueueMessages(userStatistics);

            sw.Stop();
            Log.Debug(MigrationLogLocalization.MigrationExportCompleted, 
                migrationApiExportConfiguration.ListUrl, 
                manifestReader.Total, 
                manifestReader.Files, 
                manifestReader.Folders, 
                manifestReader.Lists, 
                manifestReader.ListItems, 
                manifestReader.DocumentLibrary, 
                sw.Elapsed);
        }

        /// <summary>
        /// Container and queue must exist before their SAS URLs are taken. Both tokens are valid
        /// from one day before to seven days after the current UTC time; the queue token allows
        /// read and add, the container token read and write.
        /// </summary>
        public void CreateQueueContainers()
        {
            container = CreateContainer(claimsUserConfigContainerName);
            queue = CreateQueue(claimsUserConfigQueueMessageName);
            claimsUserConfigQueueSasKey = GetQueuePostSasKey(queue, SharedAccessQueuePermissions.Read | SharedAccessQueuePermissions.Add);
            claimsUserConfigContainerSasKey = GetContainerSasKey(container, SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write);
        }

        public void DeleteQueueContainers()
        {
            // Each delete reports whether something was removed, so the log records only actual
            // deletions.
            if (DeleteContainer(claimsUserConfigContainerName))
            {
                Log.Debug("Container deleted: {0}", claimsUserConfigContainerName);
            }

            if (DeleteQueue(claimsUserConfigQueueMessageName))
            {
                Log.Debug("Queue deleted: {0}", claimsUserConfigQueueMessageName);
            }
        }

        /// <summary>
        /// Builds the job table from per-folder file counts keyed by server relative folder path.
        /// If the whole set fits in MaxItemsPerBatch, one job covers it with all descendants.
        /// Otherwise folders within the limit get their own full job, and larger folders get a
        /// direct-children-only job plus a recursive split. With a limit of 1000 and counts A 400
        /// and B 1500, the list gets a direct-only job, A a full job, B a direct-only job, and B's
        /// subfolders are split again.
        /// </summary>
        private void QueueSpAsyncReadJobs(string webServerRelativeUrl, Guid listId, bool isSubFolder)
        {
            var smFileCount =
                sharePoint.GetSmTotalFileCounts(migrationApiExportConfiguration.SiteUrl, webServerRelativeUrl, listId);

            // No counts means no job is queued, so Process returns without waiting.
            if (!smFileCount.Any()) return;

            if (smFileCount.Sum(on => on.Value) <= migrationApiExportConfiguration.MaxItemsPerBatch)
            {
                // At a nested level the folder already has a direct-only job from the caller, so
                // its subfolders are read together in one multi-URL job with descendants.
                if (isSubFolder)
                {
                    // Each entry starts as false, meaning not finished; TryAdd ignores a job id
                    // that is already present.
                    asyncReadJobs.TryAdd(CreateSpMultiUrlReadJob(smFileCount.Keys.Select(GetAbsoluteUrl).ToArray(), true, null, null), false);
                    return;
                }

                asyncReadJobs.TryAdd(CreateSpReadJob(GetHostFromSpSiteUrl() + webServerRelativeUrl, true, null, null), false);
                return;
            }

            // Only at the top level, a direct-only job picks up the items at the root of the list;
            // nested levels received this job from the caller.
            if (!isSubFolder)
            {
                asyncReadJobs.TryAdd(CreateSpReadJob(GetHostFromSpSiteUrl() + webServerRelativeUrl, false, null, null), false);
            }

            foreach (var folderCount in smFileCount)
            {
                if (folderCount.Value <= migrationApiExportConfiguration.MaxItemsPerBatch)
                {
                    asyncReadJobs.TryAdd(CreateSpReadJob(GetHostFromSpSiteUrl() + folderCount.Key, true, null, null), false);
                }
                else
                {
                    asyncReadJobs.TryAdd(CreateSpReadJob(GetHostFromSpSiteUrl() + folderCount.Key, false, null, null), false);
                    // Recurses with isSubFolder true, so this folder's children are split by the
                    // same rule without another root job.
                    QueueSpAsyncReadJobs(folderCount.Key, migrationApiExportConfiguration.ListId, true);
                }
            }
        }

        /// <summary>
        /// A null options argument falls back to the shared readOptions, which is then changed in
        /// place; includeDescendants false maps to IncludeDirectDescendantsOnly true. A change
        /// token is written only when non-empty. Returns the job id that queue messages are matched
        /// against.
        /// </summary>
        private Guid CreateSpReadJob(string url, bool includeDescendants, string startChangeToken, AsyncReadOptionsCsom options)
        {
            if (options == null)
            {
                options = readOptions;
            }

            options.IncludeDirectDescendantsOnly = !includeDescendants;
            if (!string.IsNullOrEmpty(startChangeToken))
            {
                options.StartChangeToken = startChangeToken;
            }

            return sharePoint.CreateSpReadJobStartChangeToken(migrationApiExportConfiguration.SiteUrl, url, options, claimsUserConfigContainerSasKey, claimsUserConfigQueueSasKey,
                aes256CbcKey);
        }

        /// <summary>
        /// Same option handling as CreateSpReadJob, but submits one job for several absolute URLs.
        /// </summary>
        private Guid CreateSpMultiUrlReadJob(string[] urls, bool includeDescendants, string startChangeToken, AsyncReadOptionsCsom options)
        {
            if (options == null)
            {
                options = readOptions;
            }

            options.IncludeDirectDescendantsOnly = !includeDescendants;
            if (!string.IsNullOrEmpty(startChangeToken))
            {
                options.StartChangeToken = startChangeToken;
            }

            return sharePoint.CreateSpAsyncReadJobWithMultiUrl(migrationApiExportConfiguration.SiteUrl, urls, options, claimsUserConfigContainerSasKey, claimsUserConfigQueueSasKey,
                aes256CbcKey);
        }

        /// <summary>
        /// Polls the queue until every job in asyncReadJobs is marked finished, then sets
        /// MaxListItemId and returns; apart from an exception, it has no other exit.
        /// </summary>
        private void FetchQueueMessages(IUserStatistics userStatistics)
        {
            // Becomes true once a JobQueued message for a known job arrives, switching the idle
            // status text from queued to processing with a timestamp.
            var statusUpdatedMessage = false;
            var stopWatch = Stopwatch.StartNew();
            while (true)
            {
                var messages = queue.GetMessages().ToList();
                if (messages.Count == 0)
                {
                    // An empty poll waits 10 seconds. Once 180 seconds have passed since the loop
                    // started or since the last idle status, an empty poll sends a status update
                    // and the timer restarts.
                    Thread.Sleep(10000);
                    //every 3m let's let the user know we are still getting messages
                    if (stopWatch.ElapsedMilliseconds < 180000) continue;


                    userStatistics?.UpdateStatus(statusUpdatedMessage ? $"{MigrationLogLocalization.MigrationJobProcessing} {DateTime.Now}" : MigrationLogLocalization.MigrationJobQueued);

                    stopWatch.Reset();
                    stopWatch.Start();

                    continue;
                }


                foreach (var cloudQueueMessage in messages)
                {

                    MigrationApiMessage message;
                    // With a key set, each message is an envelope holding an iv and the
                    // ciphertext; a missing iv throws and ends the export.
                    if (!string.IsNullOrEmpty(this.aes256CbcKey))
                    {
                        var encryptedMessage = JsonConvert.DeserializeObject<MigrationApiMessageEncrypted>(cloudQueueMessage.AsString);
                        if (string.IsNullOrEmpty(encryptedMessage.Iv))
                        {
                            throw new SharePointMigrationException(MigrationLogLocalization.MigrationMessageMissingInitializationVector);
                        }

                        message = AzureMessageFileHelper.DecryptMessage(this.aes256CbcKey, encryptedMessage.Iv, encryptedMessage.Content);
                    }
                    else
                    {
                        message = JsonConvert.DeserializeObject<MigrationApiMessage>(cloudQueueMessage.AsString);
                    }


                    Log.Trace("SP Message: migrationApiMessage: {0}", message);
                    // Deleted as soon as it is read, before the job id check, so messages for
                    // unknown jobs are consumed and discarded as well.
                    queue.DeleteMessage(cloudQueueMessage);

                    // A message that deserializes to null, or whose job id is not in this run's
                    // table, is skipped.
                    if (message == null ||
                        !asyncReadJobs.ContainsKey(message.JobId)) continue;

                    switch (message.Event)
                    {
                        case MigrationStatus.JobQueued:
                            statusUpdatedMessage = true;
                            userStatistics?.UpdateStatus(string.Format(MigrationLogLocalization.MigrationJobQueuedTextFormat, message.JobId));
                            break;
                        case MigrationStatus.JobStart:
                            userStatistics?.UpdateStatus(string.Format(MigrationLogLocalization.MigrationJobStartTextFormat, message.JobId));
                            break;
                        case MigrationStatus.JobCancelled:
                            userStatistics?.UpdateStatus(string.Format(MigrationLogLocalization.MigrationJobCancelledTextFormat, message.JobId));
                            break;
                        case MigrationStatus.JobEnd:

                            Log.Debug("Export Job has been finished successfully: {0} - {1} - {2}", message.JobId, message.FilesCreated, message.TotalErrors);

                            // Marks this job finished; while other jobs are still open, the
                            // continue moves on to the next message.
                            asyncReadJobs[message.JobId] = true;
                            if (!asyncReadJobs.All(on => on.Value)) continue;

                            // Read only after the last job ends, when its manifests have been
                            // handed to the reader.
                            MaxListItemId = manifestReader.GetMaxListItemId();
                            return;
                        // Errors are only logged and do not mark the job finished, so the wait
                        // goes on until a JobEnd arrives for that job.
                        case MigrationStatus.JobError:
                        case MigrationStatus.JobFatalError:
                            Log.Error("Error in JobId {0}, Error: {1}", message.JobId, message.Message);
                            break;
                        case MigrationStatus.FinishManifestFileUpload:
                            Log.Debug("SpoMessage: ManifestFileUpload for jobId {0}: {1}", message.JobId, message.ManifestFileName);

                            if (string.IsNullOrEmpty(message.ManifestFileName))
                            {
                                throw new SharePointMigrationException(MigrationLogLocalization.MigrationMessageMissingManifestFileName);
                            }

                            // Matching uses the lower-cased file name without its path; a name
                            // matching neither pattern is ignored.
                            var manifestBlobFileName = Path.GetFileName(message.ManifestFileName);
                            if ( Regex.IsMatch(manifestBlobFileName.ToLower(), SiteConstants.UserManifestFileRegEx))
                            {
                                userStatistics?.UpdateStatus(MigrationLogLocalization.MigrationPortUsersAndGroupsFolderPrefix + 
                                    message.ManifestFileName + 
                                    MigrationLogLocalization.MigrationPortUsersAndGroupsFolderPostfix);
                                LoadUserInformationList(message.ManifestFileName);
                            }
                            else if (Regex.IsMatch(manifestBlobFileName.ToLower(), SiteConstants.ArchiveJsonFileRegEx))
                            {
                                userStatistics?.UpdateStatus(MigrationLogLocalization.MigrationArchiveJsonFileDetected + 
                                    message.ManifestFileName);
                                FetchManifestAndSaveToManifestReader(message.ManifestFileName);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Set by FetchQueueMessages only after every job has ended; before that it keeps its
        /// previous value.
        /// </summary>
        public int MaxListItemId { get => maxListItemId; set => maxListItemId = value; }

        /// <summary>
        /// Downloads the user manifest blob into a temp .gz file and decrypts it when a key is set
        /// and the blob carries iv metadata. It then passes the file to SaveDeploymentUserGroupMap,
        /// whose user and group maps replace Users and Groups.
        /// </summary>
        private void LoadUserInformationList(string fileName)
        {
            var blobFileName = fileName;
            ThrowIf.Argument.IsEmpty(blobFileName, "blobFileName");
            var tempFileName = configuration.StorageContext.GetTempFileName(configuration.ApplicationName) + ".gz";
            try
            {
                ICloudBlobItem cloudBlob = null;

                // FetchAttributes loads the blob metadata that holds the iv checked below;
                // reference and fetch are retried together through retryExecuter.
                retryExecuter.Execute(() =>
                {
                    cloudBlob = container.GetBlockBlobReference(blobFileName);
                    cloudBlob.FetchAttributes();
                }, "Container.GetBlockBlobReference-" + blobFileName, false);

                if (cloudBlob == null) throw new SharePointMigrationException(MigrationLogLocalization.MigrationExceptionBlobNotFound + blobFileName);

                using (var outputFileStream = File.Create(tempFileName))
                {
                    cloudBlob.DownloadToStream(outputFileStream);
                }

                if (!string.IsNullOrEmpty(aes256CbcKey) && cloudBlob.Metadata.ContainsKey(@"iv")) {
                    var iv = cloudBlob.Metadata[@"iv"];

                    var decryptedFileName = AzureMessageFileHelper.DecryptFile(configuration, tempFileName, aes256CbcKey, iv, ".gz.enc" );
                    // The encrypted download is removed at once, and tempFileName now names the
                    // decrypted file, so the finally block deletes that one.
                    SafeFileUtils.RemoveFileSafe(tempFileName);

                    tempFileName = decryptedFileName;
                }

                var (user, group) = manifestReader.SaveDeploymentUserGroupMap(tempFileName);

                SetUsers(user);
                SetGroups(group);
            }
            finally
            {
                // Removes the working file whether the steps above succeeded or threw.
                SafeFileUtils.RemoveFileSafe(tempFileName);
            }
        }

        /// <summary>
        /// Both maps stay null until a user manifest has been processed; each later user manifest
        /// replaces them.
        /// </summary>
        public Dictionary<string, int> Groups => groups;

        private void SetGroups(Dictionary<string, int> groups)
        {
            this.groups = groups;
        }

        public Dictionary<string, int> Users => users;

        private void SetUsers(Dictionary<string, int> users)
        {
            this.users = users;
        }

        private string GetAbsoluteUrl(string serverRelativeUrl)
        {
            return GetHostFromSpSiteUrl() + serverRelativeUrl;
        }


        /// <summary>
        /// Same download and optional decryption as LoadUserInformationList, but the file goes to
        /// SaveManifest together with the list and scan settings from the export configuration.
        /// </summary>
        private void FetchManifestAndSaveToManifestReader(string fileName)
        {
            var blobFileName = fileName;
            ThrowIf.Argument.IsEmpty(blobFileName, "blobFileName");

            ICloudBlobItem cloudBlob = null;

            retryExecuter.Execute(() =>
            {
                cloudBlob = container.GetBlockBlobReference(blobFileName);
                cloudBlob.FetchAttributes();
            }, "Container.GetBlockBlobReference-" + blobFileName, false);

            if (cloudBlob == null) throw new SharePointMigrationException(MigrationLogLocalization.MigrationExceptionBlobNotFound + blobFileName);

            var tempFileName = configuration.StorageContext.GetTempFileName(configuration.ApplicationName) + ".gz.enc";
            using (var outputFileStream = File.Create(tempFileName))
            {
                cloudBlob.DownloadToStream(outputFileStream);
                outputFileStream.Position = 0;
            }

            var decryptedFileName = tempFileName;
            if (!string.IsNullOrEmpty(aes256CbcKey) && cloudBlob.Metadata.ContainsKey(@"iv"))
            {
                var iv = cloudBlob.Metadata[@"iv"];

                var fileName2 = AzureMessageFileHelper.DecryptFile(configuration, tempFileName, aes256CbcKey, iv, ".gz.enc");
                SafeFileUtils.RemoveFileSafe(tempFileName);

                decryptedFileName = fileName2;
            }

            var exportOptions = new ManifestReaderExportOptions
            {
                ManifestPath = decryptedFileName,
                SiteUrl = migrationApiExportConfiguration.SiteUrl,
                ListId = migrationApiExportConfiguration.ListId,
                IsEnvironmentScan = migrationApiExportConfiguration.IsEnvironmentScan,
                ProcessItem = migrationApiExportConfiguration.ProcessItem,
                SharePointUserContext = migrationApiExportConfiguration.SharePointUserContext,
                IsGoogleSharedDrive = migrationApiExportConfiguration.IsGoogleSharedDrive
            };

            manifestReader.SaveManifest(exportOptions);
        }

        /// <summary>
        /// Creates the container if absent; on a 409 from storage it waits 10 seconds and tries
        /// again, returning the container from that attempt.
        /// </summary>
        private ICloudContainerWrapper CreateContainer(string containerName)
        {
            ICloudContainerWrapper containerInstance;

            try
            {
                containerInstance = azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(containerName);

                containerInstance.CreateIfNotExistsAsync().Wait();
            }
            catch (Exception ex)
            {
                // Only a StorageException carries the HTTP status; any other exception, and any
                // status other than 409, is rethrown unchanged.
                var requestInformation = ex as StorageException;
                if (requestInformation != null)
                {
                    Log.Debug("Error creating container: {0} - Http Status Code: {1}", containerName,
                        requestInformation.RequestInformation.HttpStatusCode);
                    //Conflict detected.... container already exists
                    if (requestInformation.RequestInformation.HttpStatusCode == 409)
                    {
                        Thread.Sleep(10000);
                        // Each further 409 repeats the wait, so this keeps retrying for as long as
                        // storage reports a conflict.
                        return CreateContainer(containerName);
                    }
                }

                throw;
            }

            return containerInstance;
        }

        /// <summary>
        /// Creates the queue if absent, then empties it. It repeats until the approximate message
        /// count reads zero or the pass where count equals 10 is reached, which allows at most
        /// eleven passes.
        /// </summary>
        private ICloudQueueWrapper CreateQueue(string queueName)
        {
            var isCreationPending = true;
            var max = 10;
            var count = 0;
            var queueInstance = azureServiceWrapper.CloudQueueClientWrapper.GetQueueReference(queueName);

            while (isCreationPending)
            {
                Log.Debug("Adding queue: {1} for {0}", SiteConstants.SpoExportQueueName, queueName);
                Log.Debug(queueInstance.CreateIfNotExistsAsync().GetAwaiter().GetResult()
                    ? $"Queue created: {queueName}"
                    : $"Queue found: {queueName}");

                if (queueInstance is null) throw new SharePointMigrationException($"{queueName} failed to create.");

                queueInstance.FetchAttributes();
                // The count is read after FetchAttributes; a non-zero count clears the queue and
                // loops to check it again.
                var cnt = queueInstance.ApproximateMessageCount;

                Log.Debug("{0}: {1}, {2}: {3}", SiteConstants.SpoExportQueueName, queueName, "ApproximateMessageCount", queueInstance.ApproximateMessageCount);
                if (cnt > 0)
                {
                    queueInstance.Clear();
                }
                else
                {
                    isCreationPending = false;
                }

                if (count >= max)
                {
                    Log.Debug("Exceeded Max: {0} creates", "SiteConstants.SpoExportQueueName");
                    isCreationPending = false;
                }

                count++;
            }

            return queueInstance;
        }

        private bool DeleteContainer(string containerName)
        {
            var containerInstance = azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(containerName);
            return containerInstance.DeleteIfExists();
        }

        private bool DeleteQueue(string queueName)
        {
            var queueInstance = azureServiceWrapper.CloudQueueClientWrapper.GetQueueReference(queueName);
            return queueInstance.DeleteIfExists();
        }

        /// <summary>
        /// Returns the queue's primary URI with the SAS token appended, which is the form a read
        /// job receives for posting status messages.
        /// </summary>
        private string GetQueuePostSasKey(ICloudQueueWrapper queue,
            SharedAccessQueuePermissions sharedAccessQueuePermissions)
        {
            var sasAccessToken = queue.GetSharedAccessSignature(new SharedAccessQueuePolicy
            {
                Permissions = sharedAccessQueuePermissions,
                SharedAccessStartTime = DateTime.UtcNow.AddDays(-1),
                SharedAccessExpiryTime = DateTime.UtcNow.AddDays(7)
            });
            return queue.StorageUri.PrimaryUri + sasAccessToken;
        }

        /// <summary>
        /// Same shape as the queue key: the container's primary URI followed by the token.
        /// </summary>
        private string GetContainerSasKey(ICloudContainerWrapper container,
            SharedAccessBlobPermissions sharedAccessBlobPermissions)
        {
            var sasAccessToken = container.GetSharedAccessSignature(new SharedAccessBlobPolicy
            {
                Permissions = sharedAccessBlobPermissions,
                SharedAccessStartTime = DateTime.UtcNow.AddDays(-1),
                SharedAccessExpiryTime = DateTime.UtcNow.AddDays(7)
            });
            return container.StorageUri.PrimaryUri + sasAccessToken;
        }
    }
}
