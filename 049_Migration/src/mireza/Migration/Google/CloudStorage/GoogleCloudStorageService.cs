/*
 * Implements the CloudStorageService contract against a Cloud Storage bucket through a
 * StorageClient, taking the export or import bucket, key file path and KMS key from the
 * configuration in the constructor. Init must run before any storage call: it loads and checks the
 * optional base64 key, validates the bucket name and builds the client, once per instance under a
 * lock. Uploads pass through the compressor, then a resumable upload with optional
 * customer-supplied or KMS encryption and, in deprovisioning mode, an MD5 check that deletes the
 * object on mismatch. Downloads, listings, deletes and partial migration wrap their calls in retry
 * executors, and downloads compare the stored CRC32C with the stream's hash. Metadata values are
 * URL-encoded on write and URL-decoded, with key prefixes stripped, on read.
 */
using Google;
using Google.Apis.Download;
using Google.Apis.Storage.v1;
using Google.Apis.Storage.v1.Data;
using Google.Apis.Upload;
using Google.Cloud.Storage.V1;
using mireza.Common;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Storage;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Google.CloudStorage
{
    /// <summary>
    /// CloudStorageService implementation for Google Cloud Storage
    /// </summary>
    public class GoogleCloudStorageService : CloudStorageService
    {
        /// <summary>
        /// One shared logger for every instance; all entries go under the "GoogleCloudStorage"
        /// logger name.
        /// </summary>
        private static readonly NLog.Logger s_log = NLog.LogManager.GetLogger("GoogleCloudStorage");

        /// <summary>
        /// Set only after Init has fully succeeded, so a failed Init leaves it false and the next
        /// call to Init tries the whole sequence again. Read and written only inside the lock on
        /// _threadLock.
        /// </summary>
        private bool _initDone = false;
        /// <summary>
        /// Base64 text of the customer-supplied key read in Init from _uploadEncryptionKeyPath;
        /// stays null when no path is configured. The same key is used to encrypt on upload and to
        /// decrypt on download.
        /// </summary>
        private string _decryptionKeyBase64String = null;


        /// <summary>
        /// Guards Init so that concurrent callers cannot create the storage client or load the key
        /// twice.
        /// </summary>
        private readonly object _threadLock = new object();

        /// <summary>
        /// Always empty for an export instance, so KMS encryption can only take effect on import,
        /// both in UploadObject2 and in the connection test.
        /// </summary>
        private readonly string _kmsKeyId;
        /// <summary>
        /// Path of the key file loaded in Init; an empty value means no customer-supplied key is
        /// used.
        /// </summary>
        private readonly string _uploadEncryptionKeyPath;
        /// <summary>
        /// Null until Init succeeds; every storage call below relies on Init having been called
        /// first.
        /// </summary>
        private StorageClient _storageClient;

        /// <summary>
        /// Creates a new instance for this cloud storage service
        /// </summary>
        /// <param name="configuration">Configuration for the export</param>
        /// <param name="isExport">Is this object used for export</param>
        /// <param name="userConfiguration">Optional user configuration which might be required for user export or federated export</param>
        /// <param name="objectTypes">Which content types need to be initialized</param>
        public GoogleCloudStorageService(Configuration configuration, bool isExport, UserConfiguration userConfiguration = null, params StorageObjectType[] objectTypes) :
                    base(configuration, isExport, configuration.GoogleCloudStorageExportPageSize, userConfiguration, objectTypes)
        {
            // Set the bucketnames
            _bucketName = isExport ? configuration.GoogleCloudStorageBucketNameExport : configuration.GoogleCloudStorageBucketNameImport;

            // set the encryption setting
            _kmsKeyId = isExport ? string.Empty : configuration.GoogleCloudStorageKMSKeyFullNameImport;
            // Export instances read the decryption key path and import instances the encryption
            // key path, but both end up in the same field and are handled the same way by Init.
            _uploadEncryptionKeyPath = isExport ? configuration.GoogleCloudStorageDecryptionKeyPathExport : configuration.GoogleCloudStorageEncryptionKeyPathImport;
        }

        /// <summary>
        /// Prefix for metadata
        /// </summary>
        public override string MetaDataPrefix => string.Empty; // Cloud Storage keeps custom metadata in the object's own map, so keys need no header prefix

        /// <summary>
        /// initializes the CloudStorageService
        /// </summary>
        public override void Init()
        {
            // The whole check-and-initialize sequence runs under the lock, so a second thread
            // waits and then sees _initDone as true instead of creating another client.
            lock (_threadLock)
            {
                if (!_initDone)
                {
                    try
                    {
                        // Debug entry marking the start of the one-time initialization.
                        s_log.Debug("Init called", _uploadEncryptionKeyPath);
                        // Load the encryption key if it is present
                        if (!string.IsNullOrEmpty(_uploadEncryptionKeyPath))
                        {
                            try
                            {
                                // The key file's bytes are read through CertificateHelper and
                                // treated as UTF-8 text holding the base64 form of the key, not as
                                // raw key bytes.
                                _decryptionKeyBase64String = Encoding.UTF8.GetString(CertificateHelper.GetFileData(Configuration, _uploadEncryptionKeyPath));

                                // Validate the key format. Will throw a FormatException if the format is invalid
                                Convert.FromBase64String(_decryptionKeyBase64String);
                            }
                            catch (Exception ex)
                            {
                                // Any failure in reading or decoding the key, including a
                                // FormatException from the base64 check, is logged and rethrown as
                                // InvalidKeyFileException with the original as inner exception.
                                s_log.Error(ex, "Invalid encryption key.");
                                throw new InvalidKeyFileException("Invalid encryption key.", ex);
                            }
                        }

                        // Validates the bucket name
                        ValidateBucketName(_bucketName);
                        // The client is built only after the key and bucket name have passed their
                        // checks, so an invalid configuration never creates a client.
                        _storageClient = CreateStorageClientFactory(Configuration, UserConfiguration, IsExport);
                        // The base initialization runs after _storageClient is assigned, so
                        // anything it does can already use the client.
                        base.Init();
                        // Marked done last; if any earlier step throws, the flag stays false.
                        _initDone = true;
                        return;
                    }
                    catch (Exception ex)
                    {
                        s_log.Error(ex, "Cannot initialize GoogleCloudStorageService");
                        // Rethrows unchanged after logging, so callers see the original exception
                        // type, such as InvalidKeyFileException or InvalidDataValueException.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gets if encryption is enables
        /// </summary>
        /// <returns>True if encryption is enabled</returns>
        public override bool EncryptObjects()
        {
            // True when either encryption source is available: a KMS key name (import only) or a
            // customer-supplied key loaded by Init. Before Init the key field is still null, so
            // only the KMS key can count.
            return !string.IsNullOrEmpty(_kmsKeyId) || !string.IsNullOrEmpty(_decryptionKeyBase64String);
        }

        /// <summary>
        /// Returns the fully qualifies URL to the Google Cloud Storage service ressource
        /// </summary>
        /// <param name="objectName">Name (or ID) of the object</param>
        /// <returns>Full URL</returns>
        public override string GetCloudStorageContentUrl(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            // Joins the fixed Cloud Storage host, the bucket and the object name with slashes; the
            // object name is inserted as given, without URL escaping, so "a/b.txt" in bucket "bkt"
            // yields the host followed by "/bkt/a/b.txt".
            return string.Format(@"https://storage.cloud.google.com/{0}/{1}", _bucketName, objectName);
        }

        /// <summary>
        /// Uploads a content to the cloud storage service
        /// </summary>
        /// <param name="reference">Content reference</param>
        /// <param name="content">Array of Bytes with the content data</param>
        /// <param name="requireEncryption">Should the content be encrypted on the storage service (default: true)</param>
        public override void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            // Wraps the byte array in a MemoryStream and delegates to the stream overload, passing
            // requireEncryption through; note this overload defaults it to true while the stream
            // overload defaults it to false.
            using (var stream = new MemoryStream(content))
            {
                UploadObject(reference, stream, requireEncryption, null);
            }
        }

        /// <summary>
        /// Uploads a content to the cloud storage service
        /// </summary>
        /// <param name="reference">Content reference</param>
        /// <param name="content">Stream with the content data</param>
        /// <param name="requireEncryption">Should the content be encrypted on the storage service (default: false)</param>
        /// <param name="md5hash">Published MD5-hash of the object</param>
        public override void UploadObject(CloudStorageContentReference reference, Stream content, bool requireEncryption = false, string md5hash = null)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));
            try
            {
                // The compressor decides whether to compress; the result is disposed once
                // UploadObject2 returns or throws.
                using (var newContent = Compressor.CompressContentIfRequired(reference, content))
                {
                    if (newContent.IsCompressed)
                    {
                        // When the content was compressed, the caller's source hash no longer
                        // describes the bytes being sent, so the compressor's hash replaces it; an
                        // empty compressor hash becomes null, which turns the later MD5 check off.
                        md5hash = string.IsNullOrEmpty(newContent.Hash) ? null : newContent.Hash;
                    }
                    UploadObject2(reference, newContent, requireEncryption, md5hash);
                }
            }
            catch (Exception ex)
            {
                // Logs with the object name and rethrows, so retry and validation failures from
                // UploadObject2 reach the caller unchanged.
                s_log.Error(ex, "Cannot upload {0}", reference.ObjectName);
                throw;
            }
        }

        /// <summary>
        /// Uploads the object to cloud storage
        /// </summary>
        /// <param name="reference">The reference to the storage object</param>
        /// <param name="content">The content to be stored</param>
        /// <param name="requireEncryption">Are we enforcing encryption at rest for this object</param>
        /// <param name="md5hash">MD5 Hash from source to verify file against</param>
        private void UploadObject2(CloudStorageContentReference reference, CloudStorageContent content, bool requireEncryption, string md5hash)
        {
            // Builds the request object in the configured bucket with the reference's name;
            // content type and extra metadata are added to it before the uploader is created.
            s_log.Trace("Creating object {0} in bucket {1}", reference.ObjectName, _bucketName);
            var googleObject = new global::Google.Apis.Storage.v1.Data.Object()
            {
                Bucket = _bucketName,
                Name = reference.ObjectName
            };

            // set the metadata for content type
            SetMetaData(reference, googleObject);
            // Extra metadata is applied after the content type; it only writes the object's
            // Metadata map and never the ContentType.
            SetAdditionalMetadata(reference, googleObject);
            // 256 KiB chunks; resumable uploads in the Cloud Storage client expect chunk sizes in
            // multiples of 256 KiB.
            var uploadOptions = new UploadObjectOptions
            {
                ChunkSize = 262144   // 256 * 1024
            };

            // Encryption needs both the caller's request and a configured key. A customer-supplied
            // key wins over the KMS key name when both are present, and the encrypted flag is
            // written to metadata in either case.
            if (requireEncryption && EncryptObjects())
            {
                // add metadata for encrypted = true
                SetMetaDataFlagEncrypted(googleObject);

                if (!string.IsNullOrEmpty(_decryptionKeyBase64String))
                {
                    // The stored base64 text is decoded back to raw key bytes each time; Init has
                    // already proved it decodes.
                    uploadOptions.EncryptionKey = EncryptionKey.Create(Convert.FromBase64String(_decryptionKeyBase64String));
                    s_log.Trace("Using key decryption");
                }
                else
                {
                    uploadOptions.KmsKeyName = _kmsKeyId;
                    s_log.Trace("Using KMS key id {0} for encryption", _kmsKeyId);
                }
            }

            // The uploader is created once, outside the retry block, so every attempt calls
            // ResumeAsync on the same upload instead of starting a new one.
            var uploader = _storageClient.CreateObjectUploader(googleObject, content.ContentAsStream, uploadOptions);

            s_log.Trace("Upload started for object: {0}", reference.ObjectName);

            // A retry executor with its own configuration for this upload; it is reused below for
            // the MD5 validation lookup.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(3, 1000, 10000));
            retryExecuter.Execute(() =>
            {
                s_log.Trace("Uploading object : {0} ", reference.ObjectName);
                // Blocks the current thread until the asynchronous resume finishes and returns its
                // progress result.
                var result = mireza.Migration.Core.TaskHelper.ExecuteSyncTask(() => uploader.ResumeAsync());
                s_log.Trace($"UploadObjectResult object {reference.ObjectName}, status {result.Status}, transfered bytes: {result.BytesSent}");

                // ResumeAsync reports failure through its result rather than by throwing, so a
                // Failed status is turned into an exception here to end the attempt.
                if (result.Status == UploadStatus.Failed)
                {
                    s_log.Warn(result.Exception, "Uploads failed " + reference.ObjectName);

                    // A 404 from the upload means the bucket is missing or not accessible, and it
                    // is rethrown as NonRetryableException with a message naming the bucket; every
                    // other failure rethrows the uploader's own exception.
                    if (result.Exception is GoogleApiException gException && gException.HttpStatusCode == HttpStatusCode.NotFound)
                    {
                        Exception exception = new NonRetryableException("The Bucket Does not Exist " + _bucketName + " Or User has No Permissions For it");

                        throw exception;
                    }
                    else
                    {
                        throw result.Exception;
                    }
                }
            }, "UploadObjectResult object");

            // Reached only after an attempt finished without the Failed status.
            s_log.Trace($"UploadObjectResult completed {reference.ObjectName} in bucket {_bucketName}");

            // Validate the reported MD5 hash against the published source hash.
            if (Configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(md5hash))
            {
                // Reads the stored object back to get the MD5 that Cloud Storage computed for it;
                // a null result is treated as a validation failure.
                var result = retryExecuter.Execute(() => _storageClient.GetObject(_bucketName, reference.ObjectName), "Validate GCS CRC");
                if (result == null)
                {
                    throw new GoogleCloudStorageImporterException("Failed to validate CRC on GCS");
                }
                // Md5Hash comes back as base64; it is decoded to bytes and rendered with
                // StringUtil.ByteArrayToString, so md5hash must use that same rendering. The
                // comparison with != is ordinal, so a difference in letter case alone counts as a
                // mismatch.
                string crc = StringUtil.ByteArrayToString(Base64.Decode(result.Md5Hash));
                if (md5hash != crc)
                {
                    s_log.Warn("Source CRC doesn't match destination CRC. Destination {0}. Source {1}. Object {2}", crc, md5hash, googleObject.Name);
                    // On mismatch the just-uploaded object is removed before throwing, so no
                    // unverified copy stays in the bucket; DeleteObject treats an already missing
                    // object as success.
                    DeleteObject(reference.ObjectName);
                    throw new GoogleCloudStorageImporterException("CRC mismatch between source and destination");
                }
                else
                {
                    s_log.Trace("CRC matched between source and destination. Hash {0}. Object {1}", crc, googleObject.Name);
                }
            }
        }

        /// <summary>
        /// Get the content from cloud storage by name
        /// </summary>
        /// <param name="objectName">The object name</param>
        /// <param name="streamType">Type of the stream to create</param>
        /// <param name="tempFile">Temporary file name</param>
        /// <returns>The object stream</returns>
        public override IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.MemoryStream, string tempFile = null)
        {
            // Each attempt below fetches the object's metadata, prepares fresh target streams and
            // downloads the whole object again.
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            s_log.Trace("Downloading object {0} from bucket {1}", objectName, _bucketName);
            try
            {
                // Its own retry executor for downloads, separate from the one used by uploads.
                var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));
                var hashedStream = retryExecuter.Execute(() =>
                {
                    (IHashedStream memoryStream, bool isEncrypted) streamTuple = (null, false);
                    (IHashedStream memoryStream, bool isEncrypted) decryptTuble = (null, false);
                    try
                    {
                        // Fetches the object's current metadata on each attempt; a missing object
                        // surfaces as an exception from GetObject and goes through the retry
                        // executor like any other failure.
                        var googleObject = _storageClient.GetObject(_bucketName, objectName);

                        GetMetaData(googleObject, out bool isEncrypted, out string hash);

                        var downloadOptions = new DownloadObjectOptions()
                        {
                            ChunkSize = 2048000     // ChunkSize greater than 40mb seems to cause us to loose connections
                        };

                        // The customer-supplied key is attached only when the raw metadata carries
                        // the encrypted flag and a key was loaded; objects without the flag are
                        // downloaded without a key.
                        if (IsMetaDataFlagEncrypted(googleObject) && !string.IsNullOrEmpty(_decryptionKeyBase64String))
                        {
                            downloadOptions.EncryptionKey = EncryptionKey.Create(Convert.FromBase64String(_decryptionKeyBase64String));
                        }
                        streamTuple = isEncrypted ? CreateStream(streamType, null) : CreateStream(streamType, tempFile);

                        s_log.Trace("Downloading Object  {0} ", objectName);
                        // In this migration mode the download goes through DownloadObjectProg,
                        // which watches for stalls; otherwise the blocking client call runs
                        // without any stall detection.
                        if (MigrationModeResolver.IsMaasMigrationMode)
                        {
                            this.DownloadObjectProg(streamTuple, googleObject, downloadOptions);
                        }
                        else
                        {
                            _storageClient.DownloadObject(googleObject, streamTuple.memoryStream.Stream, downloadOptions);
                        }

                        // CreateStream reports through the tuple whether it returned an encrypting
                        // stream; such a stream is cast to Rfc822CryptoStream and CompleteWrite is
                        // called before its hash is read.
                        if (streamTuple.isEncrypted)
                        {
                            ((Rfc822CryptoStream)streamTuple.memoryStream.Stream).CompleteWrite();
                        }

                        string contentCrc = string.IsNullOrEmpty(googleObject.Crc32c) ? null : StringUtil.ByteArrayToString(Base64.Decode(googleObject.Crc32c)); // the streams hash Cloud Storage content as CRC32C (FileHashUtils)

                        // Objects without a CRC32C value skip the check entirely. Export instances
                        // compare against the stream's source hash and import instances against
                        // its destination hash; a mismatch throws inside the attempt, so the retry
                        // executor may download again.
                        if (!string.IsNullOrEmpty(contentCrc))
                        {
                            if (!((IsExport) ? streamTuple.memoryStream.SourceHash : streamTuple.memoryStream.DestinationHash).Equals(contentCrc))
                            {
                                throw new GoogleCloudStorageExporterException("DownloadObject - Validation of hash number failed");
                            }
                            else
                            {
                                s_log.Trace("Hash validated against Known CRC: {0}", contentCrc);
                            }
                        }
                        if (isEncrypted)
                        {
                            decryptTuble = CreateStream(streamType, tempFile);
                            Compressor.DecompressContent(objectName, streamTuple.memoryStream.Stream, decryptTuble.memoryStream.Stream);
                            if (decryptTuble.isEncrypted)
                            {
                                ((Rfc822CryptoStream)decryptTuble.memoryStream.Stream).CompleteWrite();
                            }

                            decryptTuble.memoryStream.Stream.Seek(0, SeekOrigin.Begin);
                            return decryptTuble.memoryStream;
                        }
                        return streamTuple.memoryStream;
                    }
                    catch
                    {
                        streamTuple.memoryStream?.Stream?.Dispose();
                        decryptTuble.memoryStream?.Stream?.Dispose();
                        throw;
                    }
                }, nameof(DownloadObject));
                // Rewound once more after the retry block, so the caller always receives a stream
                // positioned at its first byte.
                hashedStream.Stream.Seek(0, SeekOrigin.Begin);
                return hashedStream;
            }
            catch (Exception ex)
            {
                // Logged with the object name and rethrown unchanged, so the last exception from
                // the retry executor reaches the caller.
                s_log.Error(ex, "Error downloading object {0}", objectName);
                throw;
            }
        }

        /// <summary>
        /// Downloads the object while watching its progress and cancels the download when it stalls
        /// </summary>
        /// <param name="streamTuple">The target stream</param>
        /// <param name="googleObject">The object to download</param>
        /// <param name="downloadOptions">The download options</param>
        private void DownloadObjectProg((IHashedStream memoryStream, bool isEncrypted) streamTuple, global::Google.Apis.Storage.v1.Data.Object googleObject, DownloadObjectOptions downloadOptions)
        {
            // Only used to tag progress log lines, so parallel downloads can be told apart in the
            // log.
            int threadId = Environment.CurrentManagedThreadId;
            // Captured by the progress callback and by the wait loop below; the callback moves it
            // forward each time the client reports progress.
            DateTime lastProgressTime = DateTime.UtcNow;
            // Every progress report, including ones carrying an exception, refreshes the timestamp
            // and is logged; errors inside the callback are logged rather than allowed to escape
            // into the download.
            var progress = new Progress<IDownloadProgress>(downloadProgress =>
            {
                try
                {
                    lastProgressTime = DateTime.UtcNow;
                    string message = string.Format("Download progress on thread {0}: {1} bytes, status {2}", threadId, downloadProgress.BytesDownloaded, downloadProgress.Status);
                    if (downloadProgress.Exception != null)
                    {
                        message += string.Format(", exception: {0}", downloadProgress.Exception);
                    }
                    s_log.Debug(message);
                }
                catch (Exception ex)
                {
                    s_log.Error(ex, "Error reporting download progress");
                }
            });
            // Two sources are kept apart: one cancels the download itself when it stalls, the
            // other only ends the current ten-minute wait early.
            var downloadCancelSource = new CancellationTokenSource();
            var waitCancelSource = new CancellationTokenSource();
            // The continuation cancels the wait source when the download task ends in any state,
            // so the loop wakes up at once instead of sleeping out the rest of its ten minutes.
            Task downloadTask = _storageClient.DownloadObjectAsync(googleObject, streamTuple.memoryStream.Stream, downloadOptions, downloadCancelSource.Token, progress)
                .ContinueWith(task => waitCancelSource.Cancel());
            do
            {
                try
                {
                    // Sleeps up to ten minutes, waking early when the download ends. Cancellation
                    // of this delay may arrive as an AggregateException or an
                    // OperationCanceledException, and both are caught below.
                    mireza.Migration.Core.TaskHelper.ExecuteSyncTask(() => Task.Delay(TimeSpan.FromMinutes(10), waitCancelSource.Token));
                    s_log.Debug("Last download progress at {0}", lastProgressTime);
                    // Stall rule: the download is cancelled when the last progress report is more
                    // than three hours old. With progress last seen at 00:00 and checks every ten
                    // minutes, the first check after 03:00 cancels it and throws.
                    if (lastProgressTime < DateTime.UtcNow.AddHours(-3))
                    {
                        downloadCancelSource.Cancel();
                        throw new GoogleCloudStorageExporterException(string.Format("Download made no progress since {0}", lastProgressTime));
                    }
                }
                catch (AggregateException aggregateException)
                {
                    try
                    {
                        // Handle accepts the cancellation exceptions; if any inner exception is of
                        // another kind it throws again, and that is logged below without leaving
                        // the loop.
                        aggregateException.Handle(inner => inner is OperationCanceledException);
                        s_log.Trace("Download wait cancelled");
                    }
                    catch (Exception ex)
                    {
                        s_log.Error(ex, "Error while waiting for download");
                    }
                }
                catch (OperationCanceledException)
                {
                    s_log.Trace("Download wait cancelled");
                }
                catch (GoogleCloudStorageExporterException)
                {
                    // The stall exception is the only one that leaves the loop early; it
                    // propagates to DownloadObject, whose catch disposes the streams and lets the
                    // retry executor decide.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other errors while waiting are logged and the loop continues until the
                    // download task has completed.
                    s_log.Error(ex, "Error while waiting for download");
                }
            } while (!downloadTask.IsCompleted);
        }

        /// <summary>
        /// Get the content from cloud storage by name as bytes
        /// </summary>
        /// <param name="objectName">The object name</param>
        /// <returns>The object content</returns>
        public override byte[] DownloadObjectBytes(string objectName)
        {
            // Downloads into a file-backed stream and copies its whole content into a byte array;
            // the stream is disposed when the using block ends.
            using (var stream = DownloadObject(objectName, StreamType.FileStream, null).Stream)
            {
                return StreamExtensions.CopyAsByteArray(stream, true);
            }
        }

        /// <summary>
        /// Gets an object from the cloud storage service
        /// </summary>
        /// <param name="objectName">The name of the object</param>
        /// <returns>The object or null if it was not found</returns>
        public override InternalCloudStorageObject GetCloudStorageObject(string objectName)
        {
            // Unlike DownloadObject, this lookup has no retry executor around it.
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            try
            {
                // Returns the mapped object when GetObject returns one; every other path falls
                // through to null.
                var googleObject = _storageClient.GetObject(_bucketName, objectName);
                if (googleObject != null)
                {
                    return ToCloudStorageObject(googleObject);
                }
            }
            catch (Exception ex)
            {
                // A 404 returns null without logging. Any other error is logged and also ends in
                // null, so a caller cannot tell a missing object from a failed lookup by the
                // return value.
                if (ex is GoogleApiException gException && gException.HttpStatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                s_log.Error(ex, "Cannot get object {0}", objectName);
            }
            return null;
        }

        /// <summary>
        /// Lists all objects with the given prefix
        /// </summary>
        /// <param name="prefix">The prefix of the objects</param>
        /// <param name="itemsWithMetadataOnly">Only return items which have metadata</param>
        /// <returns>The objects</returns>
        public override IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            // Gathers every page delivered by the paged overload into one list, so all matches are
            // held in memory at once.
            var objects = new List<InternalCloudStorageObject>();
            ListObjects(prefix, page => objects.AddRange(page), itemsWithMetadataOnly);
            return objects;
        }

        /// <summary>
        /// Lists all objects with the given prefix page by page
        /// </summary>
        /// <param name="prefix">The prefix of the objects</param>
        /// <param name="action">The action to execute for each page</param>
        /// <param name="itemsWithMetadataOnly">Only return items which have metadata</param>
        public override void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            ThrowIf.Argument.IsNull(action, nameof(action));
            try
            {
                // Counts pages only for the log lines.
                int pageNumber = 1;
                // Created outside the retry lambda, so the page token stored in it survives a
                // failed attempt.
                var listOptions = new ListObjectsOptions { PageSize = PageSize };
                // One retry executor covers the whole page loop, not each page on its own.
                var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));
                retryExecuter.Execute(() =>
                {
                    do
                    {
                        s_log.Trace("Listing objects with prefix {0}, page {1}", prefix, pageNumber);
                        // Reads at most PageSize items for the current token; the first call has
                        // no token and starts from the beginning of the prefix.
                        var page = _storageClient.ListObjects(_bucketName, prefix, listOptions).ReadPage(PageSize);
                        // The next token is stored before the page is processed, so when
                        // processing or a later request fails, the retried attempt continues from
                        // the stored token rather than starting from the first page again.
                        listOptions.PageToken = page.NextPageToken;
                        var objects = new List<InternalCloudStorageObject>();
                        foreach (var googleObject in page)
                        {
                            objects.Add(ToCloudStorageObject(googleObject));
                        }
                        // Filtering by itemsWithMetadataOnly and calling the action happen in the
                        // base helper, once per page.
                        ProcessCloudStorageObjects(action, objects, itemsWithMetadataOnly);
                        // The loop ends when the service returns an empty or missing next token,
                        // which marks the last page.
                        pageNumber++;
                    } while (!string.IsNullOrEmpty(listOptions.PageToken));
                }, "ListObjects");
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Cannot list objects with prefix {0}", prefix);
                throw;
            }
        }

        /// <summary>
        /// Checks whether objects with the given prefix exist
        /// </summary>
        /// <param name="prefix">The prefix of the objects</param>
        /// <returns>True if at least one object exists</returns>
        public override bool HasItems(string prefix)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            try
            {
                // Any() stops at the first object returned, so only the first page of results is
                // requested; an empty prefix match gives false.
                return _storageClient.ListObjects(_bucketName, prefix, new ListObjectsOptions { PageSize = PageSize }).Any();
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Cannot check for objects with prefix {0}", prefix);
                throw;
            }
        }

        /// <summary>
        /// Validates the format of a bucket name
        /// </summary>
        /// <param name="bucketName">The bucket name</param>
        public override void ValidateBucketName(string bucketName)
        {
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));
            // The regex allows only lowercase letters, digits, dots, underscores and hyphens, and
            // requires a letter or digit at both ends, which also means at least two characters.
            // "My-Bucket" fails on the capitals; "b-" fails on the trailing hyphen.
            if (!Regex.IsMatch(bucketName, @"^[a-z0-9][a-z0-9._-]*[a-z0-9]$"))
            {
                throw new InvalidDataValueException("The bucket name contains invalid characters");
            }
            // Dotted names return from this block, so they are held only to the 222-character
            // total and 63 characters per dot-separated part, not to the 3 to 63 rule below. For
            // example, "a.b" passes with three characters and two one-character parts.
            if (bucketName.Contains("."))
            {
                if (bucketName.Length > 222)
                {
                    throw new InvalidDataValueException("The bucket name must not be longer than 222 characters");
                }
                foreach (var namePart in bucketName.Split('.'))
                {
                    if (namePart.Length > 63)
                    {
                        throw new InvalidDataValueException("Each part of the bucket name must not be longer than 63 characters");
                    }
                }
                return;
            }
            // Names without dots must be 3 to 63 characters long; "ab" passes the regex but fails
            // here with the minimum-length message.
            if (bucketName.Length < 3 || bucketName.Length > 63)
            {
                if (bucketName.Length < 3)
                {
                    throw new InvalidDataValueException("The bucket name must be at least 3 characters long");
                }
                if (bucketName.Length > 63)
                {
                    throw new InvalidDataValueException("The bucket name must not be longer than 63 characters");
                }
            }
        }

        /// <summary>
        /// Checks whether a file size is supported
        /// </summary>
        /// <param name="fileSize">The file size</param>
        /// <returns>True if the file size is supported</returns>
        public override bool IsValidFileSize(long fileSize)
        {
            // Negative sizes throw. A size exactly equal to the configured maximum is still
            // accepted; only larger sizes return false.
            ThrowIf.Argument.IsNegative(fileSize, nameof(fileSize));
            if (fileSize > Configuration.GoogleCloudStorageMaxFileSizeImport)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the connection to the bucket
        /// </summary>
        /// <returns>True if the connection works</returns>
        public override bool CheckStorageConnection()
        {
            try
            {
                // Init runs first, so the connection test also checks the key file and bucket
                // name, and it throws if they are invalid.
                Init();
                // Reads at most the first object of the bucket to prove listing works; an empty
                // bucket also passes.
                _storageClient.ListObjects(_bucketName, null, null).FirstOrDefault();
                // On import with a KMS key, the key is tested by really writing a small object
                // under a GUID-based name and deleting it again; export instances never write
                // during the test.
                if (!IsExport && !string.IsNullOrEmpty(_kmsKeyId))
                {
                    using (var testContent = new MemoryStream(Encoding.ASCII.GetBytes("Connection test")))
                    {
                        var testObject = new global::Google.Apis.Storage.v1.Data.Object()
                        {
                            Bucket = _bucketName,
                            Name = string.Format("connectiontest_{0}", Guid.NewGuid())
                        };
                        var uploadOptions = new UploadObjectOptions
                        {
                            ChunkSize = 262144,
                            KmsKeyName = _kmsKeyId
                        };
                        _storageClient.UploadObject(testObject, testContent, uploadOptions, null);
                        // Deletes the test object right after upload; if the upload throws,
                        // nothing was created and the delete never runs.
                        _storageClient.DeleteObject(testObject.Bucket, testObject.Name);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // A 404 means the bucket is missing or not accessible and becomes
                // GoogleCloudStorageImporterException, keeping the original as inner exception.
                if (ex is GoogleApiException gException && gException.HttpStatusCode == HttpStatusCode.NotFound)
                {
                    s_log.Error(ex, "Bucket {0} not found", _bucketName);
                    throw new GoogleCloudStorageImporterException("The bucket " + _bucketName + " does not exist or cannot be accessed", ex);
                }
                s_log.Error(ex, "Cannot connect to bucket {0}", _bucketName);
                // An AggregateException holding exactly one inner exception is unwrapped and that
                // inner exception is thrown instead; any other exception, or an aggregate with
                // several inner exceptions, is rethrown as it is.
                if (ex is AggregateException aggregateException && aggregateException.InnerExceptions != null && aggregateException.InnerExceptions.Count == 1)
                {
                    throw ex.InnerException;
                }
                throw;
            }
        }

        /// <summary>
        /// Delete an object from the the cloud storage service
        /// </summary>
        /// <param name="objectName">The name of the object</param>
        public override void DeleteObject(string objectName)
        {
            // Deletion is idempotent: a 404 counts as success, so deleting an object that is
            // already gone does not throw.
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            s_log.Trace("Deleting object {0} from bucket {1}", objectName, _bucketName);

            // Its own retry executor with a separate configuration for deletes.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 5000, 10000));

            retryExecuter.Execute(() =>
                                {
                                    try
                                    {
                                        // Only errors other than 404 are logged and rethrown,
                                        // which leaves them to the retry executor.
                                        _storageClient.DeleteObject(_bucketName, objectName);
                                        s_log.Trace("Delete object {0} from bucket {1} complete", objectName, _bucketName);
                                    }
                                    catch (Exception ex)
                                    {
                                        // If object inexsistant return with OK-result
                                        if (ex is GoogleApiException gException && gException.HttpStatusCode == HttpStatusCode.NotFound)
                                        {
                                            // Logged at trace level only; the lambda then returns
                                            // normally, so this attempt counts as a success.
                                            s_log.Trace(ex, "Object {0} not found in bucket during deletion.", objectName);
                                        }
                                        else
                                        {
                                            s_log.Error(ex, "Error deleting object {0}", objectName);
                                            throw;
                                        }
                                    }
                                },
                                "DeleteObject");
        }

        /// <summary>
        /// Start a partial export based on the object ids
        /// </summary>
        /// <param name="objectIds">The list of object ids</param>
        /// <param name="action">The action to excute for each object</param>
        /// <param name="exportItemFailureAction">The action to execute for each object that failed</param>
        public override void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction)
        {
            // objectIds must be non-null and non-empty; exportItemFailureAction is called for
            // failed objects without a check of its own.
            ThrowIf.Argument.IsNull(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsEmpty(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsNull(action, nameof(action));

            // A single retry executor instance is shared by all parallel iterations below.
            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));
            // At most 50 object ids are handled at the same time.
            var po = new ParallelOptions
            {
                MaxDegreeOfParallelism = 50
            };
            Parallel.ForEach(objectIds, po, (objectId) =>
            {
                try
                {
                    // The action runs inside the retried block, so if the action itself throws,
                    // the object is fetched again and the action may be called again for the same
                    // id.
                    retryExecuter.Execute(() =>
                    {
                        try
                        {
                            s_log.Trace("Retrieving object '{0}'", objectId);
                            var googleObject = _storageClient.GetObject(_bucketName, objectId);

                            var serviceObject = ToCloudStorageObject(googleObject);
                            action(serviceObject);
                        }
                        catch (GoogleApiException gException)
                        {
                            if (gException.HttpStatusCode == HttpStatusCode.NotFound)
                            {
                                // A missing object is rethrown as NonRetryableException with a
                                // message naming the id; other API errors rethrow unchanged.
                                throw new NonRetryableException("Object '" + objectId + "' was not found");
                            }
                            throw;
                        }
                    }, $"Extract object '{objectId}'");
                }
                catch (Exception ex)
                {
                    // Failures are reported per object through exportItemFailureAction, so one
                    // failing id does not stop the other iterations.
                    s_log.Error(ex, "Failed to export object '{0}'", objectId);
                    exportItemFailureAction(ex, objectId);
                }
            });
        }

        /// <summary>
        /// Builds one user configuration per distinct account folder found under the takeout
        /// prefix, using the account string as both export and import name.
        /// </summary>
        public List<UserConfiguration> GetAllTakeoutUsers()
        {
            var users = new List<UserConfiguration>();
            IEnumerable<string> takeoutAccounts;
            // Lists with itemsWithMetadataOnly set to false, so objects without metadata are still
            // counted when finding accounts.
            var objects = ListObjects(Configuration.GoogleTakeoutBucketPrefixExport, false);
            {
                // The names come from a HashSet, so each account appears at most once however many
                // files it has.
                takeoutAccounts = GetTakeoutAccountNames(objects);
                if (!takeoutAccounts.Any())
                {
                    return users;
                }

                foreach (var account in takeoutAccounts)
                {
                    // The display name is derived from the account's email name part; when no
                    // parts are returned, the given and family names both fall back to the full
                    // account string.
                    var names = GetDisplayName(StringUtil.GetEmailNamePart(account));
                    // GetTakeoutUsername yields an empty string for ids with fewer than two path
                    // parts; such entries are skipped here.
                    if (!string.IsNullOrEmpty(account))
                    {
                        var sourceUser = account;
                        DomainReplacer.ReplaceDomainAddreses(ref sourceUser, DomainReplacementType.EmailAddress, Configuration);
                        UserConfiguration userConfiguration = new UserConfiguration(Configuration)
                        {
                            ExportName = account,
                            ImportName = account,
                            GivenName = names?.Forename ?? account,
                            FamilyName = names?.Surname ?? account,
                            ObjectType = UserType.ExportedUser,
                            ExportObjectType = UserType.ExportedUser,
                            ProcessDocuments = true
                        };
                        users.Add(userConfiguration);
                    }
                }
            }
            return users;
        }
        #region Helper functions

        //Add Addtional Metadata 
        private void SetAdditionalMetadata(CloudStorageContentReference reference, global::Google.Apis.Storage.v1.Data.Object storageObject)
        {

            // Entries with an empty value are skipped. Keys get the prefix and values are
            // URL-encoded, and ConvertMetaDataKeys reverses both on read. A key already in the map
            // has its value overwritten.
            if (reference.MetaData != null)
            {
                foreach (var key in reference.MetaData.Keys)
                {
                    // Google doensn't take key with empty strings
                    if (!string.IsNullOrEmpty(reference.MetaData[key]))
                    {
                        var keyName = this.AddMetaDataKeyNamePrefix(key);
                        if (storageObject.Metadata == null)
                        {
                            storageObject.Metadata = new Dictionary<string, string>();
                        }
                        if (storageObject.Metadata.ContainsKey(keyName))
                        {
                            storageObject.Metadata[keyName] = WebUtility.UrlEncode(reference.MetaData[key]);
                        }
                        else
                        {
                            storageObject.Metadata.Add(keyName, WebUtility.UrlEncode(reference.MetaData[key]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the encrypted flag with the value "True", creating the metadata map if needed; an
        /// existing flag is left unchanged.
        /// </summary>
        private void SetMetaDataFlagEncrypted(global::Google.Apis.Storage.v1.Data.Object storageObject)
        {
            if (storageObject.Metadata == null)
            {
                storageObject.Metadata = new Dictionary<string, string>();
            }

            var keyName = this.AddMetaDataKeyNamePrefix(Constants.MetaDataKeyIsEncrypted);
            if (!storageObject.Metadata.ContainsKey(keyName))
            {
                storageObject.Metadata.Add(this.AddMetaDataKeyNamePrefix(keyName), true.ToString());
            }
        }

        /// <summary>
        /// Only the presence of the flag in the raw metadata counts; its value is not read. A null
        /// object or null metadata gives false.
        /// </summary>
        private bool IsMetaDataFlagEncrypted(global::Google.Apis.Storage.v1.Data.Object storageObject)
        {
            var keyName = this.AddMetaDataKeyNamePrefix(Constants.MetaDataKeyIsEncrypted);
            return storageObject?.Metadata != null && storageObject.Metadata.ContainsKey(keyName);
        }

        /// <summary>
        /// Sets the Content Mime Type
        /// </summary>
        /// <param name="reference">The content reference</param>
        /// <param name="googleObject">The Google Storage Object</param>
        private void SetMetaData(CloudStorageContentReference reference, global::Google.Apis.Storage.v1.Data.Object googleObject)
        {
            // Only the content type is copied here; custom metadata is added separately by
            // SetAdditionalMetadata.
            googleObject.ContentType = reference.ContentType;
        }

        /// <summary>
        /// Gets the information from the meta data
        /// </summary>
        /// <param name="googleObject">Google Object to extract the information from</param>
        /// <param name="isEncrypted">Is the content encrypted</param>
        /// <param name="hash">The hash stored in the meta data</param>
        private void GetMetaData(global::Google.Apis.Storage.v1.Data.Object googleObject, out bool isEncrypted, out string hash)
        {
            // Defaults for objects without metadata: not encrypted and no hash.
            isEncrypted = false;
            hash = null;
            if (googleObject.Metadata != null)
            {
                var metaData = ConvertMetaDataKeys(googleObject.Metadata);
                if (metaData.ContainsKey(Constants.MetaDataKeyIsEncrypted))
                {
                    isEncrypted = bool.Parse(metaData[Constants.MetaDataKeyIsEncrypted]);
                }

                // The hash is read from the converted metadata, so its key is matched without the
                // prefix and without regard to letter case.
                if (metaData.ContainsKey(Constants.MetaDataKeyCRC))
                {
                    hash = metaData[Constants.MetaDataKeyCRC];
                }
            }
        }

        /// <summary>
        /// Gets the information from the meta data for decompression
        /// </summary>
        /// <param name="googleObject">Google Object to extract the information from</param>
        private bool GetMetaDataIsCompressed(global::Google.Apis.Storage.v1.Data.Object googleObject)
        {
            // Defaults to false when there is no metadata or no compression flag. bool.Parse
            // accepts only "true" or "false" in any case and throws FormatException for anything
            // else, such as "yes".
            bool isCompressed = false;
            if (googleObject.Metadata != null)
            {
                var metaData = ConvertMetaDataKeys(googleObject.Metadata);
                if (metaData.ContainsKey(Constants.MetaDataKeyIsCompressed))
                {
                    isCompressed = bool.Parse(metaData[Constants.MetaDataKeyIsCompressed]);
                }
            }
            return isCompressed;
        }

        /// <summary>
        /// Converts the metadata to a CloudStorageObject
        /// </summary>
        /// <param name="googleObject">The Google Storage Object</param>
        /// <returns>A CloudStorageObject</returns>
        private InternalCloudStorageObject ToCloudStorageObject(global::Google.Apis.Storage.v1.Data.Object googleObject)
        {
            // The import name of the user configuration, when present, is passed to the new
            // object; without a user configuration null is passed.
            var serviceObject = new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
            {
                // The resource name to retrieve this cloud storage object
                Id = googleObject.Name,

                // A url-endpoint to retrieve the object or its content (depending on the cloud storage service)
                Url = googleObject.SelfLink,
                ContentType = googleObject.ContentType,
                Length = (long)(googleObject.Size ?? 0),
                Metadata = ConvertMetaDataKeys(googleObject.Metadata)
            };

            // A missing size maps to a length of 0, and metadata is returned with prefixes
            // stripped and values URL-decoded.
            return serviceObject;
        }

        private Dictionary<string, string> ConvertMetaDataKeys(IDictionary<string, string> googleMetadata)
        {
            // Null metadata gives an empty dictionary, so callers can test keys without a null
            // check.
            if (googleMetadata == null)
            {
                return new Dictionary<string, string>();
            }
            // The key lookup ignores case. If two stored keys become equal once the prefix is
            // stripped and case is ignored, ToDictionary throws ArgumentException.
            var returnMetaData = googleMetadata.ToDictionary(kp => StripMetaDataKeyNamePrefix(kp.Key), kp => WebUtility.UrlDecode(kp.Value), StringComparer.InvariantCultureIgnoreCase);
            // The encrypted flag is removed from the returned map, so callers of
            // ToCloudStorageObject never see it among the object's metadata.
            if (returnMetaData.ContainsKey(Constants.MetaDataKeyIsEncrypted))
            {
                returnMetaData.Remove(Constants.MetaDataKeyIsEncrypted);
            }
            return returnMetaData;
        }

        /// <summary>
        /// Keeps only objects whose id contains one of TakeoutWantedFileTypes and collects the
        /// account part of each path; the HashSet drops duplicates.
        /// </summary>
        private IEnumerable<string> GetTakeoutAccountNames(IEnumerable<InternalCloudStorageObject> objects)
        {
            var accounts = new HashSet<string>();

            foreach (var cloudObject in objects.Where(isValidTakeoutObject))
            {
                var result = GetTakeoutUsername(cloudObject.Id);
                accounts.Add(result);
            }
            return accounts;
        }

        /// <summary>
        ///  Gets the second to last part of the object path
        /// </summary>
        /// <param name="objectId">ObjectId e.g. 'Takeout/accountname@domain_com/Drive/file/d.csv'</param>
        /// <returns>The second to last path part or an empty string</returns>
        private string GetTakeoutUsername(string objectId)
        {
            // Empty parts from leading, trailing or doubled slashes are dropped before counting.
            // "Takeout/acct/x.csv" gives "acct"; "x.csv" alone has one part and gives an empty
            // string.
            var accountParts = objectId.Split(new[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);

            if (accountParts.Length >= 2)
            {
                return accountParts[accountParts.Length - 2];
            }

            return string.Empty;
        }

        private NameParts GetDisplayName(string name)
        {
            // The true flag is passed to NameHelper.GetNameParts as is; GetAllTakeoutUsers copes
            // with a null result.
            return NameHelper.GetNameParts(name, true);
        }

        private StorageClientImpl CreateStorageClientFactory(Configuration configuration, UserConfiguration userConfiguration, bool isExport)
        {
            // The project id comes from the user configuration's export or import name according
            // to direction; it is null when no user configuration was given.
            string projectId = isExport ? userConfiguration?.ExportName : userConfiguration?.ImportName;
            var serviceFactory = new GoogleServiceFactory(configuration);
            // The service built by the factory for this project and direction is wrapped in the
            // concrete StorageClientImpl, which Init stores as the instance's client.
            return new StorageClientImpl(serviceFactory.GoogleCloudStorage(projectId, isExport));
        }

        /// <summary>
        /// Check for whether it is a valid object
        /// </summary>
        /// <param name="cloudObject">The object to check</param>
        /// <returns>True if the object is one of the wanted file types</returns>
        private bool isValidTakeoutObject(InternalCloudStorageObject cloudObject)
        {
            // An object is wanted when its id contains any entry of TakeoutWantedFileTypes as a
            // substring anywhere in the path, not only at the end.
            return TakeoutWantedFileTypes.Any(cloudObject.Id.Contains);
        }

        #endregion
    }
}
