/*
 * Moves migration files between local temp files and Azure blob storage, and polls a migration
 * queue for messages. There are two upload paths. The encrypted path AES-encrypts the source into
 * a temp file, stores the random IV in blob metadata under
 * AzureMessageFileHelper.INITIALIZATION_VECTOR, uploads the file and compares the service's MD5
 * with the file's hash. The plain path uploads the stream directly. Downloads write a blob to a
 * temp file and, when decryption is needed, wait until the IV metadata appears. Subclasses record
 * _queueUri and QueueExpiryDateTime when they provision a queue; ShouldRenewCreateQueue reads that
 * expiry, and SetCurrentSite supplies the site that subclass provisioning reads.
 */
using mireza.Common;
using Microsoft.Azure.Storage.Queue;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.MigrationApi.Models;
using DisposableStreamGetter = mireza.Migration.Core.Interfaces.DisposableStreamGetter;
using File = System.IO.File;  // Pri.LongPath stand-in hands File to System.IO (see stubs/Pri.LongPath)

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class AzureContainerQueueManager
    {
        /// <summary>
        /// Injected executer used for blob downloads and for the wait on IV metadata; queue polling
        /// uses _queueRetryExecuter instead.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter;
        protected readonly Core.Configuration Configuration;
        private static readonly Logger Logger = LogManager.GetLogger(LoggerNames.MigrationApi);
        /// <summary>
        /// Fixed policy for queue polling, built in the constructor with retryCount 10, sleepTime
        /// 250 and maxSleep 10000, independent of the injected executer.
        /// </summary>
        private readonly IRetryExecuter _queueRetryExecuter;
        /// <summary>
        /// Protected so a subclass can record the provisioned queue URI and read the current site;
        /// both stay null until set.
        /// </summary>
        protected string _queueUri;
        protected string _siteUrl;

        public AzureContainerQueueManager(Core.Configuration configuration, IRetryExecuter retryExecuter)
        {
            Configuration = configuration;
            _retryExecuter = retryExecuter;
            _queueRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 10, sleepTime: 250, maxSleep: 10*1000));
        }

        /// <summary>
        /// Expiry of the current queue's access; null until a subclass provisions a queue, and
        /// ShouldRenewCreateQueue throws while it is null.
        /// </summary>
        public DateTime? QueueExpiryDateTime { get; set; }

        public string GetCurrentQueueUri()
        {
            return _queueUri;
        }

        /// <summary>
        /// Returns the local temp file path and the blob's metadata; the file is left on disk for
        /// the caller to remove.
        /// </summary>
        public (string, IDictionary<string, string>) DownloadFileWithMetadata(ICloudContainerWrapper cloudContainerWrapper, string blobName, bool ivRequired, bool deleteCloudBlockBlob = false)
        {
            return DownloadFileWithMetadataInternal(cloudContainerWrapper, blobName, ivRequired, deleteCloudBlockBlob);
        }

        /// <summary>
        /// Returns a readable path: the raw download when encryptionKey is empty, otherwise a
        /// decrypted copy.
        /// </summary>
        public string DownloadLogFile(ICloudContainerWrapper cloudContainerWrapper, string encryptionKey, bool deleteCloudBlockBlob, string blobName)
        {
            return DownloadLogFileInternal(cloudContainerWrapper, encryptionKey, deleteCloudBlockBlob, blobName);
        }

        /// <summary>
        /// Rejects null; the stored URL is the site that subclass provisioning calls pass on.
        /// </summary>
        public void SetCurrentSite(string siteUrl)
        {
            ThrowIf.Argument.IsNull(siteUrl, nameof(siteUrl));
            _siteUrl = siteUrl;
        }

        public bool ShouldRenewCreateQueue()
        {
            return InternalShouldRenewCreateQueue();
        }

        /// <summary>
        /// Blocks the calling thread until cancellation or an unrecoverable error; processMessages
        /// receives each non-empty batch as a list of message strings.
        /// </summary>
        public void CreateMonitorMigrationQueue(Action<List<string>> processMessages, CancellationToken cancellationToken, ICloudQueueWrapper cloudQueueWrapper)
        {
            Logger.Debug("Starting MonitorMigrationQueue at {0} for queue {1}", DateTime.UtcNow, cloudQueueWrapper.Name);
            InternalMonitorMigrationQueue(cloudQueueWrapper, processMessages, cancellationToken);
        }

        /// <summary>
        /// Uploads content to a Cloud storage container
        /// </summary>
        /// <param name="cloudBlobItem">Cloud Storage Blob reference to upload</param>
        /// <param name="content">Content stream</param>
        /// <param name="encryptionKey">Base64 UFT-8</param>
        /// <param name="fileId">File Id</param>
        /// <param name="destinationContentHash">Hex string of destination content hash</param>
        /// <returns>Base64 UFT-8 string of initialization vector of encryption</returns>
        public string UploadObject(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId, string destinationContentHash = null, string testFilePath = null)
        {
            // Returns null when encryptionKey is empty, since only the encrypted path generates an
            // IV; a given testFilePath is used as the encrypted temp file and is kept afterwards.
            return UploadObjectInternal(cloudBlobItem, content, encryptionKey, fileId, destinationContentHash, testFilePath);
        }

        public void UploadFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, string encryptionKey, InternalDocument document, string testFilePath = null)
        {
            // Any non-empty key selects the encrypted path, which is also the only path that sets
            // document.InitializationVector.
            if (!string.IsNullOrEmpty(encryptionKey))
            {
                EncryptStreamAndUploadFromFile(cloudBlobItem, streamGetter, document, encryptionKey, testFilePath);
                return;
            }

            UploadFileWithoutEncryption(cloudBlobItem, streamGetter, document);
        }

        private string DownloadLogFileInternal(ICloudContainerWrapper cloudContainerWrapper, string encryptionKey, bool deleteCloudBlockBlob, string blobName)
        {
            // The IV is demanded only when a key is present, so the download waits for metadata
            // only for encrypted logs.
            var (fileName, metadata) = DownloadFileWithMetadata(cloudContainerWrapper, blobName, !string.IsNullOrEmpty(encryptionKey), deleteCloudBlockBlob);
            if (string.IsNullOrEmpty(encryptionKey))
            {
                return fileName;
            }

            // An encrypted log cannot be decrypted without the IV that the uploader stored in
            // metadata.
            if (!metadata.ContainsKey(AzureMessageFileHelper.INITIALIZATION_VECTOR))
            {
                throw new SharePointMigrationException("Encrypted blob is missing initialization vector");
            }

            var filePath = AzureMessageFileHelper.DecryptFile(Configuration, fileName, encryptionKey, metadata[AzureMessageFileHelper.INITIALIZATION_VECTOR], "Log");
            // The encrypted download is removed once the decrypted copy exists, so only the
            // decrypted path reaches the caller.
            SafeFileUtils.RemoveFileSafe(fileName);

            return filePath;
        }

        private (string, IDictionary<string, string>) DownloadFileWithMetadataInternal(ICloudContainerWrapper cloudContainerWrapper, string blobName, bool ivRequired, bool deleteCloudBlockBlob = false)
        {
            Logger.Debug("Downloading file from Azure {0}, filename {1}, container {2}", DateTime.UtcNow, blobName, cloudContainerWrapper.Name);
            ThrowIf.Argument.IsNull(cloudContainerWrapper, nameof(cloudContainerWrapper));
            ThrowIf.Argument.IsEmpty(blobName, nameof(blobName));

            ICloudBlobItem cloudBlockBlob = null;
            string fileName = null;

            // Reference lookup and attribute fetch run under their own policy of 5 retries with
            // sleepTime 60000 and maxSleep 360000, which allows a blob that is not yet readable to
            // be retried over a long window.
            new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 5, sleepTime: 60*1000, maxSleep: 6*60*1000)).Execute(() => 
                {
                    cloudBlockBlob = cloudContainerWrapper.GetBlockBlobReference(blobName);
                    cloudBlockBlob.FetchAttributes();
                    }, $"Error fetching block blob reference {blobName} from {cloudContainerWrapper.Name} reference {cloudContainerWrapper.StorageUri} at {DateTime.UtcNow}", false, false);
 
            // Guards the case where the executer returns without the lambda ever assigning the
            // reference.
            if (cloudBlockBlob == null)
            {
                throw new SharePointMigrationException("Failed to get blob reference for " + blobName);
            }

            // Each download gets a fresh temp name with a .tmp suffix under the configured storage
            // context.
            fileName = Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".tmp";

            _retryExecuter.Execute(() =>
                {
                    // File.Create truncates, so a retry after a partial download starts again from
                    // an empty file.
                    using (var fileStream = File.Create(fileName))
                    {
                        cloudBlockBlob.DownloadToStream(fileStream);
                        // download could complete succesfully when stream length = 0
                        fileStream.Seek(0, SeekOrigin.Begin);
                    }
                }, $"Error downloading blob {blobName}", false, false);

            // Attributes fetched before the download may lack the IV; a second wait starts only
            // when an IV is required and still absent.
            if (ShouldVerifyMetadata(ivRequired, cloudBlockBlob))
            {
                _retryExecuter.Execute(() => 
                {
                    cloudBlockBlob.FetchAttributes();

                    // Throwing inside the lambda makes _retryExecuter treat the attempt as failed
                    // and fetch the attributes again.
                    if (!IsCloudBlobReadyForEncryption(cloudBlockBlob))
                    {
                        throw new SharePointMigrationException($"blockblob attempted to download but metadata was not found for {blobName}");
                    }
                }   , $"Error fetching block blob reference {blobName} metadata {AzureMessageFileHelper.INITIALIZATION_VECTOR} from {cloudContainerWrapper.Name} reference {cloudContainerWrapper.StorageUri} at {DateTime.UtcNow}", false, false);
            }

            if (deleteCloudBlockBlob)
            {
                // Deletion comes after the download and the metadata checks, so a failed download
                // leaves the blob in place.
                cloudBlockBlob.DeleteIfExists();
            }

            // The metadata returned is whatever the last FetchAttributes call loaded.
            return (fileName, cloudBlockBlob.Metadata);
        }

        /// <summary>
        /// True only when an IV is required and not yet present; for example, ivRequired false
        /// gives false whatever the metadata holds.
        /// </summary>
        private static bool ShouldVerifyMetadata(bool ivRequired, ICloudBlobItem cloudBlockBlob)
        {
            return ivRequired && !IsCloudBlobReadyForEncryption(cloudBlockBlob);
        }

        private static bool IsCloudBlobReadyForEncryption(ICloudBlobItem cloudBlockBlob)
        {
            return cloudBlockBlob.Metadata != null && cloudBlockBlob.Metadata.ContainsKey(AzureMessageFileHelper.INITIALIZATION_VECTOR);
        }

        /// <summary>
        /// Polls until cancelled. A non-empty batch is removed from the queue and handed to
        /// processMessages, and polling resumes at once. An empty poll sleeps attempt seconds,
        /// where attempt rises by one per empty poll up to 10 and resets to 0 when messages arrive,
        /// giving sleeps of 1, 2, ... 10, 10 seconds.
        /// </summary>
        private void InternalMonitorMigrationQueue(ICloudQueueWrapper cloudQueueWrapper, Action<List<string>> processMessages, CancellationToken cancellationToken)
        {
            try
            {
                ThrowIf.Argument.IsNull(cloudQueueWrapper, nameof(cloudQueueWrapper));
                ThrowIf.Argument.IsNull(processMessages, nameof(processMessages));
                ThrowIf.Argument.IsNull(cancellationToken, nameof(cancellationToken));

                var attempt = 0;

                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    try
                    {
                        List<CloudQueueMessage> messages = null;
                        _queueRetryExecuter.Execute(() =>
                        {
                            // Requests a batch with a TimeSpan of 1.5 * 60 = 90 seconds; a null
                            // result leaves messages null, and the poll counts as empty.
                            var message = TaskHelper.ExecuteSyncTask(() => cloudQueueWrapper.GetMessagesAsync(TimeSpan.FromSeconds(1.5 * 60)));
                            messages = message?.ToList();
                        }, "Error receiving peek message", false, false);

                        if (messages != null && messages.Any())
                        {
                            var messageList = new List<string>();
                            foreach (var message in messages)
                            {
                                attempt = 0;
                                messageList.Add(message.AsString);

                                // Each message is deleted right after its text is captured and
                                // before processMessages runs, so an exception in the callback
                                // does not put the batch back on the queue.
                                cloudQueueWrapper.DeleteMessage(message);
                            }

                            processMessages(messageList);
                            // Skips the backoff, so a busy queue is read again without delay.
                            continue;
                        }

                        if (attempt < 10)
                        {
                            attempt++;
                        }

                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("Sleeping empty CloudQueue {0} for {1} seconds", cloudQueueWrapper.Name, attempt);
                        }

                        // The delay observes the token, so cancellation interrupts a sleep instead
                        // of waiting it out.
                        Task.Delay(TimeSpan.FromSeconds(attempt), cancellationToken).Wait(cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation inside the loop is only logged; the next iteration sees the
                        // token and throws, and the outer handler turns that into a normal exit.
                        Logger.Debug("Control+C pressed skipping dequeue...");
                    }
                    catch (Exception e)
                    {
                        // Any other error is logged and rethrown, which ends the loop and reaches
                        // the outer handler.
                        Logger.Error(e, "Error processing queue request: {0}", e.Message);
                        throw;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("OperationCanceledException");
            }
            catch (Exception ex)
            {
                // Errors other than cancellation end monitoring here and are passed to
                // ExceptionHelper.LogThrowException.
                ExceptionHelper.LogThrowException(ex, "Error in MonitorMigrationQueue Task while loop.");
            }
            finally
            {
                // Runs on every exit, cancellation included.
                Logger.Debug($"Done monitoring {cloudQueueWrapper.Name} for messages.");
            }
        }

        private bool InternalShouldRenewCreateQueue()
        {
            // if queue is valid for 48 hours we should renew
            if (!QueueExpiryDateTime.HasValue)
            {
                throw new SharePointMigrationException("Queue URI not found to renew expired queue.");
            }

            // Abs makes the hour count positive on either side of the expiry, and the second test
            // catches any past expiry. Examples: 30 hours ahead gives 30, so renew; 72 hours ahead
            // gives 72, so keep; 100 hours past gives 100, but expiry <= now, so renew.
            var hoursLeftOnQueue = Math.Abs(QueueExpiryDateTime.Value.Subtract(DateTime.UtcNow).TotalHours);
            if (hoursLeftOnQueue <= 48 || QueueExpiryDateTime.Value <= DateTime.UtcNow)
            {
                return true;
            }

            return false;
        }

        private string UploadObjectInternal(ICloudBlobItem cloudBlobItem, Stream content, string encryptionKey, string fileId, string destinationContentHash = null, string testFilePath = null)
        {
            // A supplied testFilePath becomes the encrypted file and is exempt from the cleanup in
            // finally.
            var encryptedFile = testFilePath;
            string initializationVector = null;
            try
            {
                if (!string.IsNullOrEmpty(encryptionKey))
                {
                    encryptedFile = encryptedFile ?? Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".ntmp";
                    using (var cipher = new AesManaged())
                    {
                        cipher.Key = Convert.FromBase64String(encryptionKey);
                        // Each upload gets a new random IV; it is returned and written to blob
                        // metadata because decryption needs the same IV.
                        cipher.GenerateIV();

                        using (var fileStream = File.Open(encryptedFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                        {
                            using (var encryptor = cipher.CreateEncryptor(cipher.Key, cipher.IV))
                            using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                            {
                                content.CopyTo(cryptoStream);
                                // FlushFinalBlock writes the padded last block, so the file holds
                                // the complete ciphertext before it is hashed and uploaded.
                                cryptoStream.FlushFinalBlock();

                                fileStream.Seek(0, SeekOrigin.Begin);

                                using (var md5 = MD5.Create())
                                {
                                    // The checksum is the hex MD5 of the encrypted bytes, which
                                    // EnsureDestinationContent compares with the blob's
                                    // ContentMD5.
                                    var md5Checksum = StringUtil.ByteArrayToString(md5.ComputeHash(fileStream));
                                    initializationVector = Convert.ToBase64String(cipher.IV);
                                    cloudBlobItem.Metadata.Add(AzureMessageFileHelper.INITIALIZATION_VECTOR, initializationVector);

                                    // reset stream postion for upload
                                    fileStream.Seek(0, SeekOrigin.Begin);
                                    cloudBlobItem.UploadFromStream(fileStream);

                                    EnsureDestinationContent(cloudBlobItem, md5Checksum);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Plain uploads are verified only when the caller supplies
                    // destinationContentHash; a null hash skips the check.
                    cloudBlobItem.UploadFromStream(content);
                    EnsureDestinationContent(cloudBlobItem, destinationContentHash);
                }

                // The snapshot is taken after either path succeeds and is skipped if the upload or
                // the verification throws.
                cloudBlobItem.CreateSnapshot();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error in UploadObject. File ID {0}, Error: {1}", fileId, ex.Message);
                throw;
            }
            finally
            {
                // Only a generated temp file is deleted; on the plain path encryptedFile is null
                // unless testFilePath was given, so nothing is removed.
                if (!string.IsNullOrEmpty(encryptedFile) && string.IsNullOrEmpty(testFilePath))
                {
                    SafeFileUtils.RemoveFileSafe(encryptedFile);
                }
            }

            return initializationVector;
        }

        /// <summary>
        /// Uses the same encrypt-to-temp-file scheme as UploadObjectInternal, but reads the source
        /// through the stream getter and also records the IV on the document. The hash comes from
        /// HashedFileStream while writing, rather than from a second pass over the file.
        /// </summary>
        private void EncryptStreamAndUploadFromFile(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document, string encryptionKey, string testFilePath = null)
        {
            var encryptedFile = testFilePath;
            try
            {
                string md5;
                using (var stream = streamGetter(null)) 
                {
                    // The length argument is document.FileSize for Item documents and 0 for every
                    // other stream type.
                    using (var getFileStream = stream.Stream(document, 0, (document.StreamType == DocumentLocationType.Item) ? document.FileSize : 0))
                    {
                        getFileStream.Seek(0, SeekOrigin.Begin);

                        encryptedFile = encryptedFile ?? Configuration.StorageContext.GetTempFileName(Configuration.ApplicationName) + ".antmp";

                        using (var cipher = new AesManaged())
                        {
                            cipher.Key = Convert.FromBase64String(encryptionKey);
                            cipher.GenerateIV();

                            using (var hashedFileStream = new HashedFileStream(encryptedFile, FileHashType.Hex) as Stream)
                            using (var encryptor = cipher.CreateEncryptor(cipher.Key, cipher.IV))
                            using (var cryptoStream = new CryptoStream(hashedFileStream, encryptor, CryptoStreamMode.Write))
                            {
                                getFileStream.CopyTo(cryptoStream);
                                cryptoStream.FlushFinalBlock();

                                document.InitializationVector = Convert.ToBase64String(cipher.IV);
                                cloudBlobItem.Metadata.Add(AzureMessageFileHelper.INITIALIZATION_VECTOR, document.InitializationVector);

                                // The hash is read while the streams are still open, after the
                                // final block has been written through.
                                md5 = (hashedFileStream as HashedFileStream)?.GetHash();
                            }
                        }
                    }
                }

                // The file is reopened for upload only after the writing streams above are
                // disposed and the file is closed.
                using (var fileStream = File.Open(encryptedFile, FileMode.Open))
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                    cloudBlobItem.UploadFromStream(fileStream);
                    EnsureDestinationContent(cloudBlobItem, md5);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "UploadAsync: Error uploading encrypted file to blob item. File Id {0}, Error {1}", document.Id, ex.Message);
                throw;
            }
            finally 
            {
                if (!string.IsNullOrEmpty(encryptedFile) && string.IsNullOrEmpty(testFilePath))
                {
                    SafeFileUtils.RemoveFileSafe(encryptedFile);
                }
            }
        }

        /// <summary>
        /// Uploads the source stream unchanged; verification happens only when
        /// document.DestinationContentHash is set.
        /// </summary>
        private void UploadFileWithoutEncryption(ICloudBlobItem cloudBlobItem, DisposableStreamGetter streamGetter, InternalDocument document)
        {
            using (var stream = streamGetter(null))
            {
                using (var getFileStream = stream.Stream(document, 0, (document.StreamType == DocumentLocationType.Item) ? document.FileSize : 0))
                {
                    // Rewind the read access stream
                    getFileStream.Seek(0, SeekOrigin.Begin);
                    cloudBlobItem.UploadFromStream(getFileStream);
                    EnsureDestinationContent(cloudBlobItem, document.DestinationContentHash);
                }
            }
        }

        /// <summary>
        /// Skips verification when either hash is missing. Otherwise it decodes the Base64
        /// ContentMD5 into lowercase hex without dashes and compares it with the expected value
        /// lowercased, so "AB01" and "ab01" match.
        /// </summary>
        private static void EnsureDestinationContent(ICloudBlobItem cloudBlobItem, string expectedMd5Checksum)
        {
            if (!string.IsNullOrEmpty(expectedMd5Checksum))
            {
                if (!string.IsNullOrEmpty(cloudBlobItem.BlobProperties?.ContentMD5))
                {
                    var actualMd5Checksum = BitConverter.ToString(Convert.FromBase64String(cloudBlobItem.BlobProperties.ContentMD5)).Replace("-", string.Empty).ToLower();
                    if (!string.IsNullOrEmpty(actualMd5Checksum) && expectedMd5Checksum.ToLower() != actualMd5Checksum)
                    {
                        throw new SharePointMigrationException("EnsureDestinationContent: Verification of checksum failed. cloudStorageCSum: " + actualMd5Checksum + ", destinationContentHash: " + expectedMd5Checksum);
                    }
                }
            }
        }
    }
}
