namespace mireza.Migration.Azure
{
    using mireza.Common;
    using mireza.Common.DI;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Storage;
    using Microsoft.Azure.KeyVault;
    using Microsoft.Azure.KeyVault.Core;
    using Microsoft.Azure.Storage;
    using Microsoft.Azure.Storage.Blob;
    using Microsoft.Azure.Storage.RetryPolicies;
    using Microsoft.IdentityModel.Clients.ActiveDirectory;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Implements an Azure Cloud Storage Service for Cloud Storage Migrations
    /// </summary>
    public class AzureCloudStorageService : CloudStorageService
    {
        private static NLog.Logger logger = NLog.LogManager.GetLogger("AzureCloudStorageService");

        // The flag that CloudStorageCompressor sets on compressed content, and the hash of the compressed bytes.
        private const string CompressedMetaDataKey = CloudStorageMetadataKeys.CompressedContent;
        private const string CompressedMD5HashMetaDataKey = "CompressedMD5Hash";

        private readonly string _azureStorageAccountName;

        private readonly string _azureStorageEncryptionKeyUrl;

        private readonly string _azureStorageEncryptionClientId;

        private readonly string _azureStorageEncryptionKeyPath;

        private ExponentialRetry _blobRetry;

        private BlobEncryptionPolicy _blobEncryptionPolicy;

        private bool _isInitialized;

        private CloudBlobContainer _azureContainer;

        private IAzureStorageBlobContainerProvider _azureContainerProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureCloudStorageService"/> class using the specified models
        /// </summary>
        /// <param name="configuration">Loaded configuration</param>
        /// <param name="isExport">Identifies if is used for Export or Import</param>
        /// <param name="userConfiguration">User configuration</param>
        /// <param name="objectType">Specifies whether to filter the container to just look for the specific ObjectType.</param>
        public AzureCloudStorageService(
            Configuration configuration,
            bool isExport,
            UserConfiguration userConfiguration = null,
            StorageObjectType objectType = StorageObjectType.None)
            : base(configuration, isExport, configuration.AzureStorageExportPageSize, userConfiguration, objectType)
        {
            // set instance config for use throughout instance lifetime
            this._azureStorageAccountName = isExport ? configuration.AzureStorageAccountNameExport : configuration.AzureStorageAccountNameImport;
            this._bucketName = isExport ? configuration.AzureStorageContainerNameExport : configuration.AzureStorageContainerNameImport;
            this._azureStorageEncryptionKeyUrl = isExport ? configuration.AzureStorageEncryptionKeyUrlExport : configuration.AzureStorageEncryptionKeyUrlImport;
            this._azureStorageEncryptionClientId = isExport ? configuration.AzureStorageEncryptionClientIdExport : configuration.AzureStorageEncryptionClientIdImport;
            this._azureStorageEncryptionKeyPath = isExport ? configuration.AzureCloudStorageDecryptionKeyPathExport : configuration.AzureCloudStorageEncryptionKeyPathImport;
        }

        /// <summary>
        /// Gets the meta data prefix required by Azure cloud storage when setting metadata values.
        /// </summary>
        public override string MetaDataPrefix
        {
            get { return "x-ms-meta-"; }
        }

        /// <summary>
        /// Perform any required initialization specific to Azure Cloud Storage
        /// </summary>
        public override void Init()
        {
            // Init is idempotent. The flag is set only after every step succeeds, so a failed Init
            // runs again in full on the next call.
            if (this._isInitialized)
            {
                return;
            }

            try
            {
                // Azure storage container naming convention validation
                ValidateBucketName(this._bucketName);

                // set up the retry policy for azure storage
                this._blobRetry = new ExponentialRetry(this._retryBackoff, 10);

                // Get the azure storage container provider
                this._azureContainerProvider = this.GetAzureContainerProvider();
                
                // Use the azure cloud storage provider to create a valid, accessible container
                this._azureContainer = this._azureContainerProvider.CreateContainer();

                // if customer has elected to encrypt, attempt setup...
                if (this.EncryptObjects())
                {
                    logger.Debug("Encryption requested, securing exported content");

                    try
                    {
                        IKeyResolver keyResolver = null;
                        IKey cmk = null;

                        // try to load a key from a key file
                        if (!String.IsNullOrEmpty(this._azureStorageEncryptionKeyPath))
                        {
                            var fileData = Encoding.UTF8.GetString(CertificateHelper.GetFileData(this.Configuration, this._azureStorageEncryptionKeyPath));
                            if (string.IsNullOrEmpty(fileData))
                            {
                                throw new Exception("Error getting master key from file" + this._azureStorageEncryptionKeyPath);
                            }

                            // The key file must hold base64 text. Its decoded bytes become the
                            // symmetric key, and malformed base64 throws here, which aborts Init.
                            cmk = new SymmetricKey("key1", Convert.FromBase64String(fileData));
                        } else {
                            keyResolver = new KeyVaultKeyResolver(this.GetTokenFromCertificateAsync);
                            // Key resolution is blocked on synchronously because Init is not
                            // async. GetTokenFromCertificateAsync supplies the access token.
                            cmk = keyResolver.ResolveKeyAsync(this._azureStorageEncryptionKeyUrl, CancellationToken.None).GetAwaiter().GetResult();
                        }

                        if (cmk != null)
                        {
                            logger.Debug("CMK loaded, configuring encryption policy");

                            // For certificate based key sources (e.g., via the keyResolver), we do not want to pass a cmk when doing downloads as it 
                            // causes Azure Storage Client to attempt to use KeyVault Wrap/Unwrap operations.  If we don't specify either key 
                            // (e.g., cmk, keyResolver) when doing a Download operation the Azure Storage Client will properly decrypt the file
                            if (this.IsExport && keyResolver != null)
                            {
                                this._blobEncryptionPolicy = new BlobEncryptionPolicy(null, keyResolver);
                            }
                            else
                            {
                                this._blobEncryptionPolicy = new BlobEncryptionPolicy(cmk, null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Encryption requested, but error configuring key references, aborting");
                        // Rethrowing aborts Init, so the service never runs with encryption
                        // requested but no policy configured.
                        throw;
                    }
                }

                // always call base.Init to create required directory, etc
                base.Init();
                logger.Debug("Init complete");

                this._isInitialized = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error during Init");
                throw;
            }
        }

        /// <summary>
        /// Creates the request options used for blob operations
        /// </summary>
        /// <param name="disableContentMd5Validation">whether to disable content MD5 validation</param>
        /// <param name="useEncryption">whether to apply the configured encryption policy</param>
        private BlobRequestOptions CreateBlobRequestOptions(bool disableContentMd5Validation, bool useEncryption)
        {
            // When no encryption key was configured, _blobEncryptionPolicy is null, so
            // useEncryption then has no effect.
            return new BlobRequestOptions()
            {
                RetryPolicy = this._blobRetry,
                DisableContentMD5Validation = disableContentMd5Validation,
                EncryptionPolicy = useEncryption ? this._blobEncryptionPolicy : null
            };
        }

        /// <summary>
        /// Check if objects should be encrypted during export and decrypted during import
        /// </summary>
        /// <returns>True if client, key and keyUrl are provided, otherwise false</returns>
        public override bool EncryptObjects()
        {
            // && binds tighter than ||, so encryption is on in two cases. The first is when key
            // URL, client id and client secret are all present. The second is when a key file path
            // is set, whatever the other three values are. This reads _azureContainerProvider, so
            // it must run only after Init has assigned the provider.
            if (!string.IsNullOrWhiteSpace(this._azureStorageEncryptionKeyUrl) &&
                !string.IsNullOrWhiteSpace(this._azureStorageEncryptionClientId) &&
                !string.IsNullOrWhiteSpace(_azureContainerProvider.EncryptionClientSecret) || 
                !string.IsNullOrEmpty(this._azureStorageEncryptionKeyPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine the full cloud storage resource url for the specified object
        /// </summary>
        /// <param name="objectName">the name of object in bucket</param>
        public override string GetCloudStorageContentUrl(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            var endpoint = AzureStorageEndpoint.BlobEndpoint;
            return endpoint == null
                ? string.Format("https://{0}.blob.core.windows.net/{1}/{2}", this._azureStorageAccountName, this._bucketName, objectName)
                : string.Format("{0}/{1}/{2}", endpoint.AbsoluteUri.TrimEnd('/'), this._bucketName, objectName);
        }

        /// <summary>
        /// Check if the connection/auth to Azure Storage is valid, and if the container is accessable
        /// </summary>
        /// <returns>bool indicating whether connection has succeeded</returns>
        public override bool CheckStorageConnection()
        {
            try
            {
                // Init runs here so the check also validates the container name, the encryption
                // key setup and container creation.
                this.Init();

                // Can we see it...
                if (!this._azureContainer.Exists())
                {
                    throw new Exception("Azure Storage Container: " + this._bucketName + " does not exist or is not authorized");
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error checking Azure storage connection using container {0}", this._bucketName);

                // An AggregateException with exactly one inner exception is unwrapped, so callers
                // see the underlying error.
                if (ex is AggregateException &&
                    ((AggregateException)ex)?.InnerExceptions != null &&
                    ((AggregateException)ex).InnerExceptions.Count == 1)
                {
                    throw ex.InnerException;
                }

                throw;
            }
        }

        /// <summary>
        /// Check if the specified prefix has items using an efficient query
        /// </summary>
        /// <param name="prefix">the prefix to use to check if there are related objects</param>
        /// <returns>bool indicating if prefix in container exists</returns>
        public override bool HasItems(string prefix)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            try
            {
                // Listing is pinned to the primary location so results never come from a secondary
                // replica.
                var blobList = this._azureContainer.ListBlobsSegmented(
                    prefix: prefix,
                    useFlatBlobListing: true,
                    blobListingDetails: BlobListingDetails.None,
                    maxResults: PageSize,
                    currentToken: null,
                    options: new BlobRequestOptions()
                    {
                        LocationMode = Microsoft.Azure.Storage.RetryPolicies.LocationMode.PrimaryOnly,
                        RetryPolicy = this._blobRetry
                    },
                    operationContext: null);

                // Only the first page is inspected, with no metadata, which is enough to answer
                // whether anything exists. Entries that are not block blobs do not count.
                return blobList.Results.OfType<CloudBlockBlob>().Any();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error confirming that container object exists for {0}", prefix);
                throw;
            }
        }

        /// <summary>
        /// Returns a list of objects matching an object prefix filter.
        /// </summary>
        /// <param name="prefix">the prefix to use to get objects</param>
        /// <returns>the list of storage objects</returns>
        public override IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));

            List<InternalCloudStorageObject> items = new List<InternalCloudStorageObject>();

            // All pages are accumulated into one list before returning, so memory grows with the
            // number of matching objects.
            this.ListObjects(prefix, cloudStorageObjects => items.AddRange(cloudStorageObjects));

            return items;
        }

        /// <summary>
        /// List the objects from cloud storage matching a specified prefix. Invokes the specified action with batches of found objects.
        /// </summary>
        /// <param name="prefix">Object prefix</param>
        /// <param name="action">The action to perform on each found batch of objects</param>
        public override void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true)
        {
            ThrowIf.Argument.IsEmpty(prefix, nameof(prefix));
            ThrowIf.Argument.IsNull(action, nameof(action));

            try
            {
                int page = 1;

                BlobContinuationToken continuationToken = null;
                do
                {
                    logger.Debug("Listing object metadata with prefix '{0}' and page {1}", prefix, page);

                    // Each page asks for metadata so the decoded dictionary can be filled without
                    // a separate request per blob.
                    BlobResultSegment blobList = this._azureContainer.ListBlobsSegmented(
                        prefix: prefix,
                        useFlatBlobListing: true,
                        blobListingDetails: BlobListingDetails.Metadata,
                        maxResults: PageSize,
                        currentToken: continuationToken,
                        options: new BlobRequestOptions()
                        {
                            LocationMode = Microsoft.Azure.Storage.RetryPolicies.LocationMode.PrimaryOnly,
                            RetryPolicy = this._blobRetry
                        },
                        operationContext: null);

                    // The token is taken before processing the page. A null token ends the loop
                    // after the current page has been handed to the action.
                    continuationToken = blobList.ContinuationToken;

                    List<InternalCloudStorageObject> results = new List<InternalCloudStorageObject>();
                    foreach (var item in blobList.Results.OfType<CloudBlockBlob>())
                    {
                        var resultEntry = new InternalCloudStorageObject(this.Configuration, this.UserConfiguration?.ImportName)
                        {
                            Id = item.Name,
                            Url = item.Uri.ToString(),
                            ContentType = item.Properties.ContentType,
                            Length = item.Properties.Length,
                            Metadata = this.DecodeMetaDataDictionary(item.Metadata),
                        };

                        results.Add(resultEntry);
                    }

                    // The action is invoked once per page, including a page with no block blobs.
                    this.ProcessCloudStorageObjects(action, results, true);
                    page++;

                    // If we got a response and the continuation token is not null, we have additional records to fetch
                } while (continuationToken != null);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error listing objects from container with prefix of {0}", prefix);
                throw;
            }
        }

        /// <summary>
        /// Returns a storage object for the supplied object name
        /// </summary>
        /// <param name="objectName">the storage object to retrieve</param>
        /// <returns>storage object or null if nothing</returns>
        public override InternalCloudStorageObject GetCloudStorageObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            try
            {
                var blobResult = this._azureContainer.GetBlockBlobReference(objectName);

                // Ensure attributes are set so we can determine meta data after check exists
                // https://docs.microsoft.com/en-us/dotnet/api/microsoft.windowsazure.storage.blob.cloudblob.fetchattributes?view=azurestorage-8.1.3
                blobResult.FetchAttributes();

                // if blob is found
                if (blobResult.Exists())
                {
                    var resultEntry = new InternalCloudStorageObject(this.Configuration, this.UserConfiguration?.ImportName)
                    {
                        Id = blobResult.Name,
                        Url = blobResult.Uri.ToString(),
                        ContentType = blobResult.Properties.ContentType,
                        Length = blobResult.Properties.Length,
                        Metadata = this.DecodeMetaDataDictionary(blobResult.Metadata),
                    };

                    return resultEntry;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here. The caller sees only null, whether the
                // object is missing or the call failed.
                logger.Error(ex, "Error getting storage object {0}", objectName);
            }

            return null;
        }

        /// <summary>
        /// Read the Object from Azure Cloud Storage and return it as a Stream
        /// </summary>
        /// <param name="objectName">the name of the object in storage to download</param>
        /// <param name="streamType">The type of stream to create</param>
        /// <param name="tempFile">The temp file name/path when creating files for MemoryFile</param>
        public override IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.MemoryFile, string tempFile = null)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            logger.Trace("Downloading from container {1} object {0}", objectName, this._bucketName);

            (IHashedStream Stream, bool NeedsDecryption) stream = (null, false);
            (IHashedStream Stream, bool NeedsDecryption) compressedStream = (null, false);

            try
            {
                var blobResult = this._azureContainer.GetBlockBlobReference(objectName);

                // Ensure attributes are set so we can determine meta data below
                blobResult.FetchAttributes();

                // decryptionKey is read but not used further in this method. Only isCompressed
                // affects the download path.
                GetEncryptionMetaData(blobResult, out var isCompressed, out var decryptionKey);

                // A compressed blob is first downloaded into a stream without the temp file. The
                // temp file is kept for the decompressed output created below, so the two streams
                // never share one file.
                stream = isCompressed ? this.CreateStream(streamType, null) : this.CreateStream(streamType, tempFile);

                blobResult.DownloadToStream(
                    target: stream.Stream.Stream,
                    accessCondition: null,
                    options: this.CreateBlobRequestOptions(disableContentMd5Validation: streamType != StreamType.MemoryFile, useEncryption: true),
                    operationContext: null);

                if (stream.NeedsDecryption)
                {
                    // prevents closure of MemoryStream upon decryption
                    ((Rfc822CryptoStream)stream.Stream.Stream).CompleteWrite();
                }

                // Decompress if needed
                if (isCompressed)
                {
                    compressedStream = this.CreateStream(streamType, tempFile);
                    // Decompression reads the downloaded stream and writes into the second stream.
                    // That second stream is what gets returned.
                    Compressor.DecompressContent(objectName, stream.Stream.Stream, compressedStream.Stream.Stream);

                    if (compressedStream.NeedsDecryption)
                    {
                        ((Rfc822CryptoStream)compressedStream.Stream.Stream).CompleteWrite();
                    }

                    // The returned stream is rewound to the start because callers read it from the
                    // beginning.
                    compressedStream.Stream.Stream.Seek(0, SeekOrigin.Begin);

                    return compressedStream.Stream;
                }
                else
                {
                    stream.Stream.Stream.Seek(0, SeekOrigin.Begin);

                    return stream.Stream;
                }
            }
            catch (Exception ex)
            {
                // clean up stream as it won't be returned
                stream.Stream?.Stream?.Dispose();
                compressedStream.Stream?.Stream?.Dispose();

                logger.Error(ex, "Error downloading container object: {0}", objectName);
                throw;
            }
        }

        /// <summary>
        /// Read the Object from Azure Cloud Storage and return it as a byte array
        /// </summary>
        /// <param name="objectName">the name of the object in storage to download</param>
        public override byte[] DownloadObjectBytes(string objectName)
        {
            using (var stream = this.DownloadObject(objectName, StreamType.MemoryStream).Stream)
            {
                return stream.CopyAsByteArray(true);
            }
        }

        /// <summary>
        /// Upload the object to the Azure Cloud Storage
        /// </summary>
        /// <param name="reference">The reference containing metadata pertaining to the object upload</param>
        /// <param name="content">content to upload</param>
        /// <param name="requireEncryption">if true, object will be encrypted, if false it will be encrypted based on configuration</param>
        /// <param name="md5hash">Optional precalculated value to avoid or defer MD5 calculation by this method</param>
        public override void UploadObject(CloudStorageContentReference reference, Stream content, bool requireEncryption = false, string md5hash = null)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            logger.Trace("Uploading to cloud storage {0}/{1}", this._bucketName, reference.ObjectName);

            try
            {
                var blockBlob = this._azureContainer.GetBlockBlobReference(reference.ObjectName);

                // Compression may wrap the content. The blob receives compressed.ContentAsStream,
                // not the caller's original stream.
                using (var compressed = Compressor.CompressContentIfRequired(reference, content))
                { 
                    this.SetFileType(reference, blockBlob);
                    // Content type and metadata must be set on the blob reference before
                    // UploadFromStream, because the upload sends them with the content.
                    this.SetFileMetadata(reference, blockBlob);
    
                    blockBlob.UploadFromStream(
                        source: compressed.ContentAsStream,
                        accessCondition: null,
                        options: this.CreateBlobRequestOptions(compressed.ContentAsStream is ResettableCryptoStream, requireEncryption),
                        operationContext: null);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error uploading container object: {0}", reference.ObjectName);
                throw;
            }
        }

        /// <summary>
        /// Upload the object to the Azure Cloud Storage
        /// </summary>
        /// <param name="reference">The reference containing metadata pertaining to the object upload</param>
        /// <param name="content">content to upload</param>
        /// <param name="requireEncryption">if true, object will be encrypted, if false it will be encrypted based on configuration</param>
        public override void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true)
        {
            ThrowIf.Argument.IsNull(reference, nameof(reference));
            ThrowIf.Argument.IsEmpty(reference.ObjectName, nameof(reference.ObjectName));
            ThrowIf.Argument.IsEmpty(reference.ContentType, nameof(reference.ContentType));
            ThrowIf.Argument.IsNull(content, nameof(content));

            using (var stream = new MemoryStream(content))
            {
                // This overload defaults requireEncryption to true, while the Stream overload
                // defaults to false. Callers that omit the argument get different behaviour
                // depending on the content type.
                this.UploadObject(reference, stream, requireEncryption);
            }
        }

        /// <summary>
        /// Perform Azure Cloud Storage container naming validation
        /// </summary>
        /// <param name="containerName">the name of the container to validate</param>
        public override void ValidateBucketName(string containerName)
        {
            ThrowIf.Argument.IsEmpty(containerName, nameof(containerName));

            // check against: https://msdn.microsoft.com/library/azure/dd135715.aspx
            // special parsing rules are listed here, but not enforced: https://msdn.microsoft.com/library/azure/dd905338.aspx
            // the rules are basically: a-z, 0-9, dash in between
            // Let's run a quick regex to make sure it contains only valid characters
            if (!Regex.IsMatch(containerName, @"^[a-z0-9](?:[a-z0-9]|(\-(?!\-))){1,61}[a-z0-9]$"))
            {
                throw new Exception("Azure storage container name can contain only lowercase letters, numbers, and dashses");
            }

            // Enforce additional length rules
            if (containerName.Length < 3)
            {
                throw new Exception("Azure storage container name must be at least 3 characters");
            }
            else if (containerName.Length > 63)
            {
                throw new Exception("Azure storage container name must not be more than 63 characters");
            }
        }

        /// <summary>
        /// Validate file size for import
        /// </summary>
        public override bool IsValidFileSize(long fileSize)
        {
            ThrowIf.Argument.IsNegative(fileSize, nameof(fileSize));

            // A size equal to the configured maximum is still valid. Only larger sizes are
            // rejected.
            if (fileSize > this.Configuration.AzureStorageMaxFileSizeImport)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delete the specified object
        /// </summary>
        /// <param name="objectName">The name or ID of the object to delete, including any prefix</param>
        public override void DeleteObject(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            logger.Trace("Deleting object {0} from container: {1}", objectName, this._bucketName);

            try
            {
                CloudBlockBlob blob = this._azureContainer.GetBlockBlobReference(objectName);

                if (blob != null)
                {
                    // Deleting a blob that does not exist is not an error.
                    blob.DeleteIfExists();

                    logger.Trace("Successfully deleted: {0} from container: {1}", objectName, this._bucketName);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error deleting object {0} from container: {1}", objectName, this._bucketName);
                throw;
            }
        }

        /// <summary>
        /// Sets the specified metadata in the reference object on the cloud storage object
        /// </summary>
        /// <param name="reference">The reference containing metadata pertaining to the object upload</param>
        /// <param name="cloudStorageObject">the cloud storage object reference</param>
        private void SetFileMetadata(CloudStorageContentReference reference, CloudBlockBlob cloudStorageObject)
        {
            if (reference.MetaData != null)
            {
                foreach (var key in reference.MetaData.Keys)
                {
                    // Null or empty values are skipped rather than sent. Values are URL-encoded so
                    // any characters survive, and DecodeMetaDataDictionary reverses this on read.
                    if (!string.IsNullOrEmpty(reference.MetaData[key]))
                    {
                        // The SDK sends each entry under the "x-ms-meta-" header itself; the service
                        // takes only bare names (C# identifiers) and rejects "x-ms-meta-name".
                        var encodedKey = key;

                        // azure storage setting an empty string meta data is bugged/not working throws exception later
                        cloudStorageObject.Metadata[encodedKey] = WebUtility.UrlEncode(reference.MetaData[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets required file type/content type string value for the object
        /// </summary>
        /// <param name="cloudStorageObject">the cloud storage object reference</param>
        /// <param name="reference">The reference containing metadata pertaining to the object upload</param>
        private void SetFileType(CloudStorageContentReference reference, CloudBlockBlob cloudStorageObject)
        {
            // always set content type
            cloudStorageObject.Properties.ContentType = reference.ContentType;
        }

        /// <summary>
        /// Gets the metadata from the cloud storage object indicating whether the content was compressed
        /// Returns false if metadata does not exist or is not accessible
        /// </summary>
        /// <param name="blobResult">The Azure Cloud Storage object</param>
        /// <param name="isCompressed">assigned value either indicating content is compressed or cannot be determined</param>
        /// <param name="decryptionKey">the optional metadata value stored with the object, otherwise null.</param>
        private void GetEncryptionMetaData(CloudBlockBlob blobResult, out bool isCompressed, out string decryptionKey)
        {
            isCompressed = false;
            decryptionKey = null;

            if (blobResult.Metadata != null)
            {
                var metaData = this.DecodeMetaDataDictionary(blobResult.Metadata);

                if (metaData.ContainsKey(CompressedMetaDataKey))
                {
                    // bool.Parse accepts only "True" or "False", ignoring case. Any other stored
                    // value throws, which fails the whole download.
                    isCompressed = bool.Parse(metaData[CompressedMetaDataKey]);
                }

                if (metaData.ContainsKey(CompressedMD5HashMetaDataKey))
                {
                    // The value stored under the compressed MD5 hash key is returned as
                    // decryptionKey.
                    decryptionKey = metaData[CompressedMD5HashMetaDataKey];
                }
            }
        }

        /// <summary>
        /// Helper method to decode the url-encoded metadata returned by azure back into its original form
        /// </summary>
        /// <param name="metaData">The cloud storage object metadata</param>
        private Dictionary<string, string> DecodeMetaDataDictionary(IDictionary<string, string> metaData)
        {
            // remove the cloud storage key maps back to just key
            Dictionary<string, string> result = metaData.ToDictionary(key => this.StripMetaDataKeyNamePrefix(key.Key), value => WebUtility.UrlDecode(value.Value), StringComparer.InvariantCultureIgnoreCase);

            // remove the internal encryption indicator key
            if (result.ContainsKey("clouddownloadutilencryption"))
            {
                // This internal marker key is removed, so callers never see it in an object's
                // metadata.
                result.Remove("clouddownloadutilencryption");
            }

            return result;
        }

        /// <summary>
        /// Retrieve an authentication token used to connect to the Azure Key Vault Service
        /// </summary>
        /// <param name="authority">The authority to authenticate against</param>
        /// <param name="resource">The resource the token is requested for</param>
        /// <param name="scope">The requested scope</param>
        /// <returns>The access token</returns>
        private async Task<string> GetTokenFromCertificateAsync(string authority, string resource, string scope)
        {
            string accessToken = null;
            try
            {
                AuthenticationContext authenticationContext = new AuthenticationContext(authority);
                // The client id and secret here are the same values EncryptObjects checks before
                // choosing the Key Vault path.
                var clientCredential = new ClientCredential(this._azureStorageEncryptionClientId, this._azureContainerProvider.EncryptionClientSecret);
                var authResult = await authenticationContext.AcquireTokenAsync(resource, clientCredential);

                // A null result is turned into an exception so the key resolver never receives a
                // null token.
                if (authResult == null)
                {
                    throw new InvalidOperationException("Could not acquire authentication result from Azure AD");
                }

                accessToken = authResult.AccessToken;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error acquiring Azure AD token for key vault service credentials");
                throw;
            }

            return accessToken;
        }

        /// <summary>
        /// Implements abstract method for performing efficient partial migration operations from Azure Cloud Storage
        /// </summary>
        /// <param name="objectIds">the object id or path to the object in the bucket to fetch</param>
        /// <param name="action">The action to perform for each found batch of objects</param>
        /// <param name="exportItemFailureAction">The action to perform if an error occurs</param>
        public override void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction)
        {
            ThrowIf.Argument.IsNull(objectIds, nameof(objectIds));
            ThrowIf.Argument.IsNull(action, nameof(action));

            // One executer is shared by all parallel iterations. Each object gets its own retry
            // sequence through Execute.
            var executer = new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, 10000));

            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 50
            };
            // Up to 50 objects are fetched at once. The action may therefore run concurrently from
            // several threads and must tolerate that.
            Parallel.ForEach(objectIds, options, (objectId) =>
            {
                try
                {
                    executer.Execute(() =>
                    {
                        logger.Trace("Getting Object {0}", objectId);

                        var blobResult = this._azureContainer.GetBlockBlobReference(objectId);
                        // Attributes are fetched before Exists so name, properties and metadata
                        // are available for the result entry.
                        blobResult.FetchAttributes();

                        if (blobResult.Exists())
                        {
                            var resultEntry = new InternalCloudStorageObject(this.Configuration, this.UserConfiguration?.ImportName)
                            {
                                Id = blobResult.Name,
                                Url = blobResult.Uri.ToString(),
                                ContentType = blobResult.Properties.ContentType,
                                Length = blobResult.Properties.Length,
                                Metadata = this.DecodeMetaDataDictionary(blobResult.Metadata),
                            };

                            action(resultEntry);
                        }
                        else
                        {
                            // A missing blob throws a NonRetryableException.
                            throw new NonRetryableException("Object was not found in Azure Storage even though it supposedly exists, this causes a retry operation" + objectId + " in Container: " + this._bucketName);
                        }
                    }, "Getting Object " + objectId);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to retrieve Object {0} in Container: {1} - even though it supposedly exists", objectId, this._bucketName);
                    // A failure is reported per object and does not stop the remaining objects in
                    // the loop.
                    exportItemFailureAction(ex, objectId);
                }
            });
        }

        /// <summary>
        /// Helper method to obtain the azure storage container provider
        /// </summary>
        /// <returns>The container provider</returns>
        private IAzureStorageBlobContainerProvider GetAzureContainerProvider()
        {
            var providerFactory = DIProvider.Resolve<IAzureStorageBlobContainerProviderFactory>();
            // Init calls this before the encryption policy is assigned, so these options carry the
            // retry policy but a null EncryptionPolicy. The provider never receives the encryption
            // settings. Keep the call after the retry setup in Init, or the retry policy will be
            // null as well.
            return providerFactory.GetStorageBlobContainerProvider(this.Configuration, IsExport, this.CreateBlobRequestOptions(disableContentMd5Validation: false, useEncryption: true));
        }
    }
}
