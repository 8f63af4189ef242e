/*
 * Wraps a Google Cloud Storage client to create buckets and to move single objects up and down.
 * The constructor builds a GoogleServiceFactory, takes either a Takeout or a regular Storage API
 * client depending on the migration platform, and wraps it in the one StorageClientImpl that all
 * methods share. Uploads and downloads run inside RetryExecuterBase with the same retry settings.
 * A failed upload is logged and reported as false, while a failed download is logged and rethrown.
 * UploadFile disposes the stream it is given; the download methods leave the caller's stream open.
 */
using Google;
using Google.Apis.Download;
using Google.Apis.Upload;
using Google.Cloud.Storage.V1;
using mireza.Migration.Core;
using NLog;
using System;
using System.IO;
using mireza.Common;
using Google.Apis.Storage.v1;
using mireza.Migration.Core.MaaS;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Abstraction for the Service to handle Google Cloud Storage tasks like, storing progress.
    /// </summary>
    public class GoogleStorageService : IGoogleStorageService
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(GoogleStorageService));
        /// <summary>
        /// Built once in the constructor and used by every method.
        /// </summary>
        private readonly StorageClient storageClient;

        /// <summary>
        /// Creates a new <see cref="IGoogleStorageService"/> Instance.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceAccountEmail">Service Account Email for Credential to use</param>
        /// <param name="isExport">Is Export Migration</param>
        /// <param name="userId">Takeout UserId</param>
        public GoogleStorageService(Configuration configuration, string serviceAccountEmail, bool isExport, string userId=null)
        {
            // Both argument checks run even on the Takeout path, where serviceAccountEmail is not
            // handed to the factory.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(serviceAccountEmail, nameof(serviceAccountEmail));
            // A new factory for each instance, so its client cache is not shared with other
            // GoogleStorageService objects.
            var googleServices = new GoogleServiceFactory(configuration);
            StorageService storageService;
            // With the Takeout platform, the Takeout user id is the account the client acts as.
            // The factory then uses the Cloud Storage service account settings and the
            // cloud-platform scope.
            if(configuration.MigrationPlatform == MigrationPlatformExport.GoogleTakeout) {
                // TakeoutStorage caches under the "TakeoutStorage" prefix plus the user id and the
                // direction.
                storageService = googleServices.TakeoutStorage(userId, isExport);
            }
            else
            {
                 // Otherwise the service account email itself is passed as the user to act as.
                 // Storage then uses the general service account and the read/write storage scope.
                 storageService = googleServices.Storage(serviceAccountEmail, isExport);
            }
            this.storageClient = new StorageClientImpl(storageService);// no encryption key
        }

        /// <summary>
        /// Creates a Google Storage Bucket
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="bucketName"></param>
        /// <returns>true if the bucket was created or already exists</returns>
        public bool CreateBucket(string projectId, string bucketName)
        {
            // Empty arguments still throw; only failures from the API call are turned into a
            // return value.
            ThrowIf.Argument.IsEmpty(projectId, nameof(projectId));
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));

            bool result = false;
            // Outcomes: success gives true; an API error with code 409 (Conflict) also gives true;
            // any other exception is logged as a warning and gives false, so callers never see an
            // exception from the create call itself.
            try
            {
                this.storageClient.CreateBucket(projectId, bucketName);
                result = true;
            }
            catch (GoogleApiException apiEx) when ((apiEx.Error.Code == 409))
            {
                return true; // exists
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to create Google Bucket {0}", bucketName);
            }

            return result;
        }

        /// <summary>
        /// Upload File to Google Storage
        /// </summary>
        /// <param name="bucketName">Bucket to Upload</param>
        /// <param name="bucketFileName">Filename</param>
        /// <param name="contentType">HTTP Content Type</param>
        /// <param name="stream">Sequential or Seekable Stream with content</param>
        /// <returns></returns>
        public bool UploadFile(string bucketName, string bucketFileName, string contentType, Stream stream)
        {
            // All four arguments are checked before anything is sent.
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));
            ThrowIf.Argument.IsEmpty(bucketFileName, nameof(bucketFileName));
            ThrowIf.Argument.IsEmpty(contentType, nameof(contentType));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            logger.Debug("Uploading {0} to Bucket {1}", bucketFileName, bucketName);
            // The uploader is created once, before the retry loop, so each retry calls Resume on
            // the same upload object instead of building a new one. Using
            // UploadObjectOptions.MinimumChunkSize sends the content in the smallest chunks the
            // library accepts.
            ResumableUpload uploader = this.storageClient.CreateObjectUploader(
                bucketName, bucketFileName, contentType,
                stream,
                 new UploadObjectOptions
                 {
                     ChunkSize = UploadObjectOptions.MinimumChunkSize
                 });

            bool result = false;
            try
            {
                // Resume reports failure through the progress status instead of throwing. The
                // lambda rethrows the stored exception so that RetryExecuterBase sees the failure
                // and can try again.
                new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
                 {
                     IUploadProgress uploadProgress = uploader.Resume();
                     if (uploadProgress.Status == UploadStatus.Failed)
                     {
                         throw uploadProgress.Exception;
                     }
                 }, "UploadFile",false, false);

                // Set only when Execute returns without an exception.
                result = true;
                logger.Debug("Uploaded {0} to Bucket {1}", bucketFileName, bucketName);
            }
            catch (Exception ex)
            {
                // A failure left after the retries ends here: it is logged and reported as false,
                // not rethrown.
                logger.Warn(ex, "Failed to Upload {0} @ {1}", bucketFileName, bucketName);
            }
            finally
            {
                // The stream is disposed whether or not the upload worked, so callers must not use
                // it afterwards. Setting the parameter to null only changes this method's local
                // copy.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads a Gooogle Cloud Storage File to a Stream.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <param name="stream"></param>
        public void DownloadFile(string bucketName, string objectName, Stream stream)
        {
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            try
            {
                // The position is captured once, before any attempt; a non-seekable stream records
                // 0 and is never repositioned.
                long startPosition = stream.CanSeek ? stream.Position : 0;
                new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
                {
                    logger.Trace("DownloadFile {0} from {1}", bucketName, objectName);
                    // Rewinding a seekable stream before each attempt makes a retry write over the
                    // partial data of a failed attempt instead of after it.
                    if (stream.CanSeek)
                    {
                        stream.Position = startPosition;
                    }
                    // The download writes into the caller's stream, which stays open afterwards.
                    this.storageClient.DownloadObject(bucketName, objectName, stream);
                }, "DownloadFile", false, false);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to Download {0} from {1}", objectName, bucketName);
                // Unlike UploadFile, the exception is rethrown after logging, so callers must
                // handle download failures themselves.
                throw;
            }
        }

        /// <summary>
        /// Downloads a Gooogle Cloud Storage File to a Stream with Progress Logging.
        /// this will consume more resources as <see cref="StorageClient.DownloadObject(string, string, Stream, DownloadObjectOptions, IProgress{IDownloadProgress})"/> uses chunked download.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <param name="stream"></param>
        public void DownloadFileAndLogProgress(string bucketName, string objectName, Stream stream)
        {
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            try
            {
                // Same start-position capture as DownloadFile, so each retry restarts at the same
                // offset of a seekable stream.
                long startPosition = stream.CanSeek ? stream.Position : 0;
                new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
                {
                    logger.Trace("DownloadFile {0} from {1}", bucketName, objectName);
                    if (stream.CanSeek)
                    {
                        stream.Position = startPosition;
                    }

                    // A new Progress reporter is made for each attempt and logs bytes downloaded
                    // and status at Trace level. Progress<T> posts its callbacks to the captured
                    // synchronization context or to the thread pool, so these log lines may appear
                    // after the download call has returned.
                    var progress = new Progress<IDownloadProgress>(x => logger.Trace(
                    "DownloadFile {0} from {1}: BytesDownloaded={2}:Status={3}", bucketName, objectName, x.BytesDownloaded, x.Status));

                    // progress is passed by name, so DownloadObjectOptions stays at its default.
                    this.storageClient.DownloadObject(bucketName, objectName, stream, progress: progress);
                }, "DownloadFile", false, false);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to Download {0} from {1}", objectName, bucketName);
                // Rethrown after logging, matching DownloadFile.
                throw;
            }
        }
    }

}
