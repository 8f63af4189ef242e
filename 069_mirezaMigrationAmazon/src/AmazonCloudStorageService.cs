using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Storage;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace mireza.Migration.Amazon
{
    /// <summary>
    /// Storage service backed by one S3 bucket. Every setting (access key, region, bucket and KMS
    /// key) is picked once in the constructor from either the export or the import configuration,
    /// so a single instance serves only one direction.
    /// </summary>
    public sealed class AmazonCloudStorageService : CloudStorageService
    {
        #region fields

        /// <summary>
        /// One logger is shared by all instances, so log lines do not say which bucket or direction
        /// they came from unless the message includes the bucket name.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(nameof(AmazonCloudStorageService));

        /// <summary>
        /// User defined metadata that we do not need when copying objects between users.
        /// </summary>
        private static readonly List<string> _mUserDefinedMetaDataIgnoreList = new List<string> {
            MetaDataReservedNames.StorageUrl,
            MetaDataReservedNames.StorageContentType,
            MetaDataReservedNames.StorageImportSourceId
        };

        private readonly string _accessKeyId;
        private readonly string _encryptionKeyId;
        private readonly RegionEndpoint _regionEndpoint;

        private IAmazonS3 _client;
        private bool _initialized;
        private readonly object _lock = new object();

        #endregion fields

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="AmazonCloudStorageService"/> class.
        /// </summary>
        /// <param name="configuration">The deployment configuration object.</param>
        /// <param name="isExport">if set to <c>true</c> [is export].</param>
        /// <param name="userConfiguration">User configuration. This is required for Export operations</param>
        /// <param name="objectType">StorageObject this instance will be responsible for.</param>
        public AmazonCloudStorageService(Configuration configuration, bool isExport, UserConfiguration userConfiguration = null, StorageObjectType objectType = StorageObjectType.Users) : base(configuration, isExport, configuration.AmazonStorageExportPageSize, userConfiguration, new[] { objectType })
        {
            // The export and import settings are separate, so the same class can read from one
            // account and write to another.
            _accessKeyId = isExport ? configuration.AmazonStorageAccessKeyExport : configuration.AmazonStorageAccessKeyImport;

            var bucketRegion = isExport ? configuration.AmazonStorageBucketRegionExport : configuration.AmazonStorageBucketRegionImport;
            // An unrecognised region name does not throw here. Init detects it later by its
            // "Unknown" display name.
            _regionEndpoint = RegionEndpoint.GetBySystemName(bucketRegion);

            _bucketName = isExport ? configuration.AmazonStorageBucketNameExport : configuration.AmazonStorageBucketNameImport;
            _encryptionKeyId = isExport ? configuration.AmazonStorageEncryptionKeyExport : configuration.AmazonStorageEncryptionKeyImport;
        }

        #endregion ctor

        #region properties

        /// <summary>
        /// Gets the meta data prefix.
        /// </summary>
        /// <value>
        /// The meta data prefix.
        /// </value>
        public override string MetaDataPrefix => @"x-amz-meta-"; // the SDK's MetadataCollection keys are lower-case, and stripping compares case-sensitively

        #endregion properties

        #region methods

        /// <summary>
        /// Initialize the underlying client library for the implementation. Only to be called where required.
        /// </summary>
        /// <exception cref="AmazonException"></exception>
        /// <exception cref="ValueException"></exception>
        /// <exception cref="Exception"></exception>
        public override void Init()
        {
            // The lock and the _initialized flag make Init run its setup once per instance, even
            // when several threads call it. A failed attempt leaves the flag false, so the next
            // call tries again from scratch.
            lock (_lock)
            {
                if (!_initialized)
                {
                    try
                    {
                        // The secret is resolved on every initialisation attempt rather than in
                        // the constructor, so a missing secret only surfaces when the service is
                        // first used.
                        var secretKey = DIProvider.Resolve<IAmazonSecretsProvider>().GetSecretModel(Configuration, IsExport);

                        if (secretKey == null || string.IsNullOrWhiteSpace(secretKey.SecretKey))
                        {
                            throw new AmazonException("AWS secret key not found. Check if it's configured in either AWS Secrets Manager or Configuration.AmazonStorageSecretKeyExport/Import.");
                        }

                        // GetBySystemName returns a placeholder endpoint for names it does not
                        // know instead of failing, and this check turns that placeholder into an
                        // error.
                        if (_regionEndpoint.DisplayName.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new AmazonException("The bucket region name is unknown.Please check the supported regions");
                        }

                        ValidateBucketName(_bucketName);

                        // The SDK retries up to 10 times with adaptive back-off. The outer
                        // RetryExecuterBase loops elsewhere in this class multiply on top of that,
                        // so their counts are kept small.
                        var s3Config = new AmazonS3Config
                        {
                            RetryMode = RequestRetryMode.Adaptive,
                            MaxErrorRetry = 10,
                            RegionEndpoint = _regionEndpoint
                        };
                        // An S3-compatible endpoint set in the settings replaces AWS; its objects
                        // are addressed by path, and requests are still signed for the region.
                        if (AmazonConfigurationConstants.ServiceUrl != null)
                        {
                            s3Config.ServiceURL = AmazonConfigurationConstants.ServiceUrl;
                            s3Config.ForcePathStyle = true;
                            s3Config.AuthenticationRegion = _regionEndpoint.SystemName;
                        }

                        _client = new AmazonS3Client(credentials: new BasicAWSCredentials(_accessKeyId, secretKey.SecretKey), s3Config);

                        if (EncryptObjects())
                        {
                            _logger.Debug("Encryption has been enabled");
                        }

                        // InitialiseBucket logs and swallows its own errors, so Init can still
                        // succeed when the bucket is missing and cannot be created.
                        // CheckStorageConnection is what reports a missing bucket.
                        InitialiseBucket();

                        base.Init();

                        _logger.Trace("Initialise of Calnetec Am client completed");
                        // The flag is set last, so an exception in any earlier step lets a later
                        // call retry the whole setup.
                        _initialized = true;
                    }
                    catch (Exception eInit)
                    {
                        _logger.Error(eInit, "Failed to initialise");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance should encrypt objects.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is encrypt objects; otherwise, <c>false</c>.
        /// </returns>
        public override bool EncryptObjects() => !string.IsNullOrWhiteSpace(_encryptionKeyId);

        /// <summary>
        /// Gets the cloud storage content URL for the object name.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <returns>a valid URL that can be used to access the object.</returns>
        public override string GetCloudStorageContentUrl(string objectName)
        {
            // The URL is built from a template and is not checked against S3, so it is returned
            // even for keys that do not exist.
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            return string.Format(format: AmazonConfigurationConstants.S3UrlTemplateWithCaps, _bucketName, _regionEndpoint.SystemName, objectName);
        }

        /// <summary>
        /// Uploads the object to cloud storage.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="content">The content.</param>
        /// <param name="requireEncryption">if set to <c>true</c> then object encryption is enforced otherwise the initialised setting is used.</param>
        public override void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            // This overload passes no hash, so the checksum verification below never runs for
            // byte-array uploads. Its requireEncryption default is true, while the stream overload
            // defaults to false.
            using var stream = new System.IO.MemoryStream(content);

            UploadObject(reference, stream, requireEncryption, null);
        }

        /// <summary>
        /// Uploads the object to cloud storage.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="content">The content.</param>
        /// <param name="requireEncryption">if set to <c>true</c> then object encryption is enforced otherwise the initialised setting is used.</param>
        /// <param name="hash">The stream's hash</param>
        public override void UploadObject(CloudStorageContentReference reference, System.IO.Stream content, bool requireEncryption = false, string hash = null)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            _logger.Trace("Uploading object: \"{0}\" to \"{1}\"", reference.ObjectName, _bucketName);

            try
            {
                using CloudStorageContent uploading = Compressor.CompressContentIfRequired(reference, content);

                // Once the content is compressed, the caller's hash describes bytes that are no
                // longer being sent. It is replaced with the hash of the compressed content, or
                // cleared if none was produced, which then skips verification.
                if (uploading.IsCompressed)
                {
                    //If content is compressed the hash of the compressed content is compared.
                    hash = string.IsNullOrEmpty(uploading.Hash) ? null : uploading.Hash;
                }

                PutObjectRequest putRequest = new()
                {
                    BucketName = _bucketName,
                    Key = reference.ObjectName,
                    ContentType = reference.ContentType,
                    InputStream = uploading.ContentAsStream,
                    // S3-compatible endpoints (ServiceUrl) do not all decode aws-chunked bodies, so
                    // the body goes to them whole; AWS itself keeps the chunked upload.
                    UseChunkEncoding = AmazonConfigurationConstants.ServiceUrl == null
                };

                // S3 computes a SHA1 checksum only when it is asked for one. The check after the
                // upload depends on this, and both places use the same condition.
                if (Configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(hash))
                {
                    //The hash is only validated in deprovisioning mode.
                    putRequest.ChecksumAlgorithm = ChecksumAlgorithm.SHA1;//Only SHA1 is supported
                }

                SetMetaData(reference, putRequest);

                // Encryption needs both the caller's request and a configured key id. With no key
                // id configured, requireEncryption true still uploads unencrypted.
                if (requireEncryption && EncryptObjects())
                {
                    putRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AWSKMS;
                    putRequest.ServerSideEncryptionKeyManagementServiceKeyId = _encryptionKeyId;
                    SetEncryptionMetaData(putRequest);
                }

                var response = TaskHelper.ExecuteSyncTask(() => _client.PutObjectAsync(putRequest));

                _logger.Trace("Uploaded object: \"{0}\" to \"{1}\"", reference.ObjectName, _bucketName);

                // If S3 returns no SHA1, s3hash stays empty, the comparison fails, and the object
                // is deleted. The comparison is ordinal and case-sensitive, so the caller's hash
                // must be in the same text form StringUtil.ByteArrayToString produces.
                if (response != null && Configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(hash))
                {
                    //Note: ETag is not recommended to use as MD5 hash due to MultiPart uploads.Use content hash instead.
                    var s3hash = string.Empty;
                    if (!string.IsNullOrEmpty(response.ChecksumSHA1))
                    {
                        s3hash = StringUtil.ByteArrayToString(Base64.Decode(response.ChecksumSHA1));
                    }

                    if (!hash.Equals(s3hash))
                    {
                        _logger.Warn("AWS hash mismatch.Hash in AWS:'{0}' Hash expected in user config:'{1}'. Fileshare:'{2}' ", s3hash, hash, reference.ObjectName);

                        // The object is removed before throwing, so a bad upload never remains in
                        // the bucket looking like good data.
                        DeleteObject(reference.ObjectName);

                        throw new AmazonException("AWS hash mismatch.Uploaded file has been deleted.");
                    }
                    _logger.Trace("AWS hash '{0}' and checksum match for {1}.", s3hash, reference.ObjectName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Object upload failed:\"{0}\".", reference.ObjectName);
                throw;
            }
        }

        /// <summary>
        /// Downloads an object from cloud storage
        /// </summary>
        /// <param name="objectName">Name of the object to download.</param>
        /// <param name="streamType">specify whether to store the stream in memory or on disk</param>
        /// <param name="tempFile">if disk storage is used, then this file is used as underlying temp storage</param>
        /// <returns>
        /// Stream containing the content
        /// </returns>
        public override IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.Memory, string tempFile = null)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            _logger.Trace("Downloading object: \"{0}\" from \"{1}\"", objectName, _bucketName);

            // The whole sequence runs inside one retry scope: metadata, get, copy, hash check and
            // decompression. A checksum mismatch therefore downloads the object again.
            var downloaded = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
             {
                 (IHashedStream Result, bool UidPresent) decompressed = (null, false);
                 (IHashedStream Result, bool UidPresent) compressed = (null, false);

                 try
                 {
                     GetObjectMetadataRequest metaRequest = new()
                     {
                         BucketName = _bucketName,
                         Key = objectName
                     };

                     var metaResult = TaskHelper.ExecuteSyncTask(() => _client.GetObjectMetadataAsync(metaRequest));

                     if (metaResult != null)
                     {
                         // The compression flag is read from a separate metadata request before
                         // the body is fetched, because it decides how the buffer stream is
                         // created.
                         GetMetaData(metaResult, out var compressedObject, out _);

                         GetObjectRequest request = new()
                         {
                             BucketName = _bucketName,
                             Key = objectName
                         };

                         using var response = TaskHelper.ExecuteSyncTask(() => _client.GetObjectAsync(request));

                         if (response != null && response.HttpStatusCode == HttpStatusCode.OK)
                         {
                             //if we metadata flagged the object as compressed then decompress it, otherwise just return the compressed stream.
                             compressed = compressedObject ? CreateStream(streamType) : CreateStream(streamType, tempFile);

                             response.ResponseStream.CopyTo(compressed.Result.Stream);

                             // For an Rfc822CryptoStream, CompleteWrite must run before its hashes
                             // are read and before seeking, otherwise the write is left
                             // incomplete.
                             if (compressed.UidPresent)
                             {
                                 ((Rfc822CryptoStream)compressed.Result.Stream).CompleteWrite();
                             }

                             var s3hash = string.IsNullOrEmpty(response.ChecksumSHA1) ? null : StringUtil.ByteArrayToString(Base64.Decode(response.ChecksumSHA1));

                             if (!string.IsNullOrEmpty(s3hash))
                             {
                                 // The hash is checked on the stored bytes, which are compressed
                                 // when compression was used. An export compares the source hash
                                 // and an import compares the destination hash. If S3 returned no
                                 // checksum, the check is skipped.
                                 if (!(IsExport ? compressed.Result.SourceHash : compressed.Result.DestinationHash).Equals(s3hash))
                                 {
                                     throw new HashMismatchException("Checksum mismatch");
                                 }
                                 _logger.Trace("AWS hash '{0}' matches destination hash. Object is safe and not corrupted.", s3hash);
                             }

                             if (compressedObject)
                             {
                                 decompressed = CreateStream(streamType, tempFile);

                                 Compressor.DecompressContent(objectName, compressed.Result.Stream, decompressed.Result.Stream);

                                 if (decompressed.UidPresent)
                                 {
                                     ((Rfc822CryptoStream)decompressed.Result.Stream).CompleteWrite();
                                 }

                                 // Both returned streams are rewound here, and the caller-facing
                                 // stream is rewound again after the retry, so callers always read
                                 // from position 0.
                                 decompressed.Result.Stream.Seek(0, System.IO.SeekOrigin.Begin);

                                 return decompressed.Result;
                             }
                             else
                             {
                                 compressed.Result.Stream.Seek(0, System.IO.SeekOrigin.Begin);
                                 return compressed.Result;
                             }
                         }
                     }

                     // When the metadata response is null or the get is not OK, an empty in-memory
                     // stream is returned instead of an error. Callers cannot tell this apart from
                     // an empty object.
                     return CreateStream(StreamType.Memory).Item1;
                 }
                 catch (Exception e)
                 {
                     // On any failure both intermediate streams are disposed before the retry, so
                     // each attempt starts with fresh buffers and no temp-file handle stays open.
                     decompressed.Result?.Stream?.Dispose();
                     compressed.Result?.Stream?.Dispose();
                     _logger.Error(e, "Error downloading file:{0}", objectName);
                     throw;
                 }
             }, actionInfo: "Downloading object"); //Amazon has built in retry mechanisms. Therefore keep inner retries to minimum level.

            downloaded.Stream.Seek(0, System.IO.SeekOrigin.Begin);

            return downloaded;
        }

        /// <summary>
        /// Downloads an object from cloud storage
        /// </summary>
        /// <param name="objectName">Name of the object to download.</param>
        /// <returns>
        /// Byte array containing the object content
        /// </returns>
        public override byte[] DownloadObjectBytes(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            // File-backed streams are used so that large objects are not held twice in memory
            // while they are converted to a byte array.
            using var content = this.DownloadObject(objectName, StreamType.File, null).Stream;

            return content.CopyAsByteArray(true);
        }

        /// <summary>
        /// Gets the cloud storage object.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <returns>
        /// Information about the storage object or null if the object is not found
        /// </returns>
        public override InternalCloudStorageObject? GetCloudStorageObject(string objectName)
        {
            // Every failure is logged and turned into null, including not-found, access-denied and
            // network errors. Callers treat all of them as "no object".
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            try
            {
                GetObjectMetadataRequest request = new()
                {
                    BucketName = _bucketName,
                    Key = objectName
                };

                var response = TaskHelper.ExecuteSyncTask(() => _client.GetObjectMetadataAsync(request));

                if (response != null && response.HttpStatusCode == HttpStatusCode.OK)
                {
                    return new InternalCloudStorageObject(Configuration, UserConfiguration?.ImportName)
                    {
                        Id = request.Key,
                        Url = GetCloudStorageContentUrl(request.Key),
                        ContentType = response.Headers.ContentType,
                        Length = response.ContentLength,
                        Metadata = GetMetaDataCollection(response.Metadata)
                    };
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Getting object: \"{0}\" meta data", objectName);
            }
            return null;
        }

        /// <summary>
        /// Lists the objects in the storage service.
        /// </summary>
        /// <param name="prefix">The object Prefix/Keys to list.</param>
        /// <param name="itemsWithMetadataOnly">List objects with metadata items only.</param>
        /// <returns>
        /// Collection of objects matching the selection criteria
        /// </returns>
        public override IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true)
        {
            // Collects every page into one list, so the memory used grows with the number of keys
            // under the prefix.
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            var objects = new List<InternalCloudStorageObject>();

            void action(List<InternalCloudStorageObject> l) => objects.AddRange(l);

            ListObjects(prefix, action, itemsWithMetadataOnly);

            return objects;
        }

        /// <summary>
        /// Lists the objects in the storage service. This method is used only when 100% parity is required during the export
        /// </summary>
        /// <param name="prefix">The object Prefix/Keys to list.</param>
        /// <param name="action">Action to invoke with the internal storage object list</param>
        /// <param name="itemsWithMetadataOnly">List objects with metadata items only.</param>
        public override void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            ThrowIf.Argument.IsNull(action, nameof(action));

            try
            {
                // The page counter and continuation token sit outside the retry lambda. A retry
                // therefore carries on from the last token received instead of restarting at page
                // 1.
                var pageCounter = 1;
                string nextToken = null;

                new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000)).Execute(() =>
                {
                    ListObjectsV2Response response = null;
                    do
                    {
                        _logger.Debug("Retrieving Keys with Prefix: '{0}' Page: {1}.", prefix, pageCounter);

                        ListObjectsV2Request request = new()
                        {
                            BucketName = _bucketName,
                            MaxKeys = PageSize,
                            Prefix = prefix,
                            ContinuationToken = nextToken
                        };
                        response = TaskHelper.ExecuteSyncTask(() => _client.ListObjectsV2Async(request));

                        nextToken = response.NextContinuationToken;

                        List<InternalCloudStorageObject> pageObjects = new();

                        foreach (var item in response.S3Objects)
                        {
                            // This is one metadata request per key. GetCloudStorageObject returns
                            // null on error, so the page list can contain null entries when it is
                            // passed to ProcessCloudStorageObjects.
                            InternalCloudStorageObject? information = GetCloudStorageObject(item.Key);

                            pageObjects.Add(information);
                        }

                        ProcessCloudStorageObjects(action, pageObjects, itemsWithMetadataOnly);

                        pageCounter++;
                    } while (response.IsTruncated && nextToken != null);
                }, actionInfo: "Listing objects");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error listing prefix: '{0}'.", prefix);
                throw;
            }
        }

        /// <summary>
        /// Determines whether there are any items for the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns>
        ///   <c>true</c> if any items found; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasItems(string prefix)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            try
            {
                ListObjectsV2Request request = new()
                {
                    BucketName = _bucketName,
                    MaxKeys = PageSize,
                    Prefix = prefix,
                };

                // Only the first page is requested, because one key is enough to answer the
                // question.
                ListObjectsV2Response response = TaskHelper.ExecuteSyncTask(() => _client.ListObjectsV2Async(request));

                return EnumerableHelper.HasAny(response.S3Objects);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error checking existence of objects with prefix: '{0}'.", prefix);
                throw;
            }
        }

        /// <summary>
        /// Checks the S3 naming rules before any request is made. The name may contain only
        /// lower-case letters, digits, dots and dashes, must start and end with a letter or digit,
        /// and must be 3 to 63 characters long.
        /// </summary>
        public override void ValidateBucketName(string bucketName)
        {
            ThrowIf.Argument.IsEmpty(bucketName, nameof(bucketName));

            var validator = @"^[a-z0-9]([a-z0-9\.\-]*[a-z0-9])?$";
            if (!Regex.IsMatch(bucketName, validator))
            {
                throw new AmazonException(@"Bucket name is invalid. It should only have lower case letters,dash and dots.'n'-'m'.'o'");
            }

            //Name size checks as per https://docs.aws.amazon.com/AmazonS3/latest/userguide/BucketRestrictions.html
            if (bucketName.Length < 3)
            {
                throw new AmazonException("Bucket name should have minimum 3 characters");
            }

            if (bucketName.Length > 63)
            {
                throw new AmazonException("Bucket name should have maximum 63 characters");
            }
        }

        /// <summary>
        /// Determines whether object size is valid for the caller (ex: file based limits etc). This is required for importts only. 
        /// </summary>
        /// <param name="fileSize">Size of the file.</param>
        /// <returns>
        ///   <c>true</c> if is valid file size for the specified file size; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValidFileSize(long fileSize)
        {
            ThrowIf.Argument.IsNegative(fileSize, nameof(fileSize));

            // A file exactly at the configured maximum is still valid, and only larger files are
            // rejected.
            if (fileSize > Configuration.AmazonStorageMaxFileSizeImport)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the connectivity with this storage service and throws exception in case of errors.
        /// </summary>
        public override bool CheckStorageConnection()
        {
            try
            {
                // Init is called first, so this also checks the secret, region and bucket name,
                // and creates the bucket if needed.
                Init();

                var exists = TaskHelper.ExecuteSyncTask(() => CheckIfBucketExistsAsync());

                if (!exists)
                {
                    throw new AmazonException("Bucket " + _bucketName + " has not been found or does not have access, please check if the bucket exists and the permissions have been assigned.");
                }

                // The encryption probe runs only for imports, because only imports write with the
                // KMS key.
                if (!IsExport)
                {
                    if (EncryptObjects())
                    {
                        //Check if the assigned key has access to encrypt.
                        //GCP requires at least EncryptDecrypt and GetPublicKey. https://cloud.google.com/security-key-management
                        //AWS requires at least Encrypt,Generate Key and Get Public key.
                        //https://docs.aws.amazon.com/kms/latest/developerguide/customer-managed-policies.html#key-policy-default-allow-administrators

                        var testString = "This is test string for encryption";
                        using var ms = new System.IO.MemoryStream(Encoding.ASCII.GetBytes(testString));

                        var putRequest = new PutObjectRequest()
                        {
                            BucketName = _bucketName,
                            Key = string.Format("CHECK_ENCRYPTION{0}", System.Guid.NewGuid()),
                            ContentType = "application/txt",
                            InputStream = ms,
                            ServerSideEncryptionMethod = ServerSideEncryptionMethod.AWSKMS,
                            ServerSideEncryptionKeyManagementServiceKeyId = _encryptionKeyId
                        };

                        // Without encryption the probe is skipped, so this method does not prove
                        // that writes are permitted. If the delete fails after a successful put,
                        // the probe object stays in the bucket and the check is reported as
                        // failed.
                        TaskHelper.ExecuteSyncTask(() => _client.PutObjectAsync(putRequest));

                        TaskHelper.ExecuteSyncTask(() => _client.DeleteObjectAsync(putRequest.BucketName, putRequest.Key));
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error checking usability of Amazon bucket:{0}", _bucketName);

                // Only a single wrapped exception is unwrapped. An AggregateException holding
                // several exceptions is rethrown as it is.
                if (e is AggregateException ge && ge.InnerExceptions != null && ge.InnerExceptions.Count == 1)
                {
                    /*Inner exception is more informative so throw it instead.The outer exception has no relevant information*/
                    throw e.InnerException!;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the cloud storage object.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <returns></returns>
        public override void DeleteObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            _logger.Trace("Deleting object: \"{0}\" from \"{1}\"", objectName, _bucketName);
            try
            {
                var deleteRequest = new DeleteObjectRequest
                {
                    BucketName = _bucketName,
                    Key = objectName
                };
                TaskHelper.ExecuteSyncTask(() => _client.DeleteObjectAsync(deleteRequest));
                _logger.Trace("Deleted object: \"{0}\" from \"{1}\"", objectName, _bucketName);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error deleting object{0}", objectName);
                throw;
            }
        }

        /// <summary>
        /// Performs a partial migration only if the data does not match with ObjectId.
        /// </summary>
        /// <param name="objectIds">The object ids.</param>
        /// <param name="action">Method to be executed per each cloud storage object downloaded.</param>
        /// <param name="exportItemFailureAction">Required for throttling to avoid locking.</param>
        /// <exception cref="System.ArgumentNullException">
        /// objectIds
        /// or
        /// action
        /// </exception>
        public override void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction)
        {
            // exportItemFailureAction is not checked here, and it is the only way a per-object
            // failure reaches the caller.
            ThrowIf.Argument.IsNull(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsNull(action, nameof(action));

            RetryExecuterBase retry = new(new RetryExecuterManualConfiguration(6, 1000, 10000));
            // Up to 50 objects are processed at once. Both action and exportItemFailureAction are
            // called from several threads at the same time and must handle that.
            ParallelOptions opt = new() { MaxDegreeOfParallelism = 50 }; //Amazon S3 client is thread safe. https://docs.aws.amazon.com/sdk-for-java/v2/developer-guide/basics-thread-safety.html
            System.Threading.Tasks.Parallel.ForEach(objectIds, opt, (objectName) =>
            {
                try
                {
                    // The retry is inside the per-object body, so one object's failure never stops
                    // the others. A failure thrown by the caller's action also triggers a retry
                    // and can call action again for the same object.
                    retry.Execute(() =>
                    {
                        _logger.Trace("Retrieving Object with Key:'{0}'.", objectName);

                        GetObjectMetadataRequest request = new()
                        {
                            BucketName = _bucketName,
                            Key = objectName
                        };
                        var response = TaskHelper.ExecuteSyncTask(() => _client.GetObjectMetadataAsync(request));

                        if (response != null)
                        {
                            if (response.HttpStatusCode == HttpStatusCode.OK)
                            {
                                InternalCloudStorageObject? cloudStorageObject = new(Configuration, UserConfiguration?.ImportName)
                                {
                                    Id = request.Key,
                                    Url = GetCloudStorageContentUrl(request.Key),
                                    ContentType = response.Headers.ContentType,
                                    Length = response.ContentLength,
                                    Metadata = GetMetaDataCollection(response.Metadata)
                                };

                                action(cloudStorageObject);
                            }
                            else if (response.HttpStatusCode == HttpStatusCode.NotFound)
                            {
                                //The file was found listing the files. If missing it should not be stop evaluating the rest of files
                                //The file will be reported to the user at the end anyway.
                                throw new NonRetryableException($"File '{objectName}' not found, skipping and failing checksum.");
                            }
                            else
                            {
                                throw new AmazonException(string.Format("Error downloading object:{0}. Received HTTP-{1}", objectName, response.HttpStatusCode));
                            }
                        }
                        else
                        {
                            throw new AmazonException($"File '{objectName}' could not be downloaded.");//Note: Fail fast. It's less expensive to upload a file again if it has an issue, rather than failing
                        }
                    }, actionInfo: $"Partial {objectName}");//Amazon has built in retry mechanisms. Therefore keep inner retries to minimum level.
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Error partially migrating file:{0}", objectName);
                    exportItemFailureAction(e, objectName);
                }
            });
        }

        /// <summary>
        /// Initialises the bucket.
        /// </summary>
        private void InitialiseBucket()
        {
            try
            {
                //Note:This service uses hierarchical structure. Bucket name IS the file share name
                if (!TaskHelper.ExecuteSyncTask(() => DoesBucketExistAsync()))
                {
                    PutBucketRequest putRequest = new()
                    {
                        BucketName = _bucketName,
                        UseClientRegion = true
                    };
                    TaskHelper.ExecuteSyncTask(() => _client.PutBucketAsync(putRequest));
                }
            }
            catch (AmazonS3Exception s3E)
            {
                _logger.Error("S3 error saving file.", s3E.Message);
            }
            catch (Exception e)
            {
                _logger.Error("Error occurred.", e.Message);
            }
        }

        private void SetMetaData(CloudStorageContentReference reference, PutObjectRequest request)
        {
            if (reference.MetaData != null)
            {
                foreach (var key in reference.MetaData.Keys)
                {
                    // Entries with null or empty values are never written, so they come back as
                    // missing keys on read.
                    if (!string.IsNullOrEmpty(reference.MetaData[key]))
                    {
                        var awsKey = AddMetaDataKeyNamePrefix(key);
                        // Values are URL-encoded because S3 metadata headers accept only a limited
                        // character set. GetMetaDataCollection decodes them on read, and both
                        // sides must stay symmetric.
                        request.Metadata.Add(awsKey, System.Net.WebUtility.UrlEncode(reference.MetaData[key]));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the meta data.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="compressed">if set to <c>true</c> [compressed].</param>
        /// <param name="userIds">The user ids.</param>
        private void GetMetaData(GetObjectMetadataResponse response, out bool compressed, out string userIds)
        {
            compressed = false;
            userIds = null;

            if (response.Metadata != null)
            {
                var metaData = GetMetaDataCollection(response.Metadata);

                if (metaData.ContainsKey(CommonMetadataNames.FileCompression))
                {
                    // bool.Parse throws on anything other than true or false, so a malformed flag
                    // fails the download attempt.
                    compressed = bool.Parse(metaData[CommonMetadataNames.FileCompression]);
                }

                if (metaData.ContainsKey(MetaDataReservedNames.StorageUserId))
                {
                    userIds = metaData[MetaDataReservedNames.StorageUserId];
                }
            }
        }

        /// <summary>
        /// Gets the meta data collection.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns></returns>
        private Dictionary<string, string> GetMetaDataCollection(MetadataCollection metadata)
        {
            // Keys are compared case-insensitively because header casing can differ between write
            // and read. Two keys that differ only in case make Add throw.
            var filteredMetaData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var key in metadata.Keys)
            {
                filteredMetaData.Add(StripMetaDataKeyNamePrefix(key), System.Net.WebUtility.UrlDecode(metadata[key]));
            }

            // The reserved keys are removed after the prefix is stripped, so they are matched on
            // their bare names.
            foreach (var key in _mUserDefinedMetaDataIgnoreList.Where(filteredMetaData.ContainsKey))
            {
                filteredMetaData.Remove(key);
            }

            return filteredMetaData;
        }

        /// <summary>
        /// Sets the Encryption meta data.
        /// </summary>
        /// <param name="request">The request.</param>
        private void SetEncryptionMetaData(PutObjectRequest request)
        {
            var autoEncryptionKey = AddMetaDataKeyNamePrefix(AmazonConfigurationConstants.FileAutoEncrypted);

            // An existing flag from the caller's metadata is kept rather than overwritten, since
            // adding a duplicate key would fail.
            if (!request.Metadata.Keys.Any(k => k.Equals(autoEncryptionKey, StringComparison.OrdinalIgnoreCase)))
            {
                request.Metadata.Add(autoEncryptionKey, true.ToString());
            }
        }

        /// <summary>
        /// Checks if bucket exists asynchronous.
        /// </summary>
        /// <returns></returns>
        private Task<bool> CheckIfBucketExistsAsync()
        {
            return AmazonS3Util.DoesS3BucketExistV2Async(_client, this._bucketName);
        }

        private Task<bool> DoesBucketExistAsync()
        {
            return AmazonS3Util.DoesS3BucketExistV2Async(_client, this._bucketName);
        }

        #endregion methods
    }
}
