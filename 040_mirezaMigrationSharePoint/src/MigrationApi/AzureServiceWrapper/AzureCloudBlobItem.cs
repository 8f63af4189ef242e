/*
 * Wraps one Azure block blob so that every call uses the request options and operation context
 * given at construction. Local copies of metadata and properties are refreshed after fetch,
 * download and upload. Deleting the blob is allowed only when the storage kind is AzureOffice365.
 * For any other kind, the delete call just logs and returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class AzureCloudBlobItem : ICloudBlobItem
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(AzureCloudBlobItem));
        private readonly BlobRequestOptions _blobRequestOptions;
        private readonly CloudBlockBlob _cloudBlobItem;
        private readonly OperationContext _operationContext;
        private readonly SharePointMigrationApiStorage _sharePointMigrationApiStorage;
        /// <summary>
        /// Starts as an empty dictionary. FetchAttributes and DownloadToStream replace it with the
        /// blob's metadata.
        /// </summary>
        private IDictionary<string, string> _metadata = new Dictionary<string, string>();
        /// <summary>
        /// Holds a blank BlobProperties until an upload sets it from the blob.
        /// </summary>
        private BlobProperties _blobProperties = new BlobProperties();

        /// <summary>
        /// Create AzureCloudBlobItem
        /// </summary>
        /// <param name="cloudBlobItem"></param>
        /// <param name="blobRequestOptions"></param>
        /// <param name="operationContext"></param>
        /// <param name="sharePointMigrationApiStorage">Save gaurd Temp files from being removed/deleted from Azure Storage</param>
        public AzureCloudBlobItem(CloudBlockBlob cloudBlobItem, BlobRequestOptions blobRequestOptions, OperationContext operationContext, SharePointMigrationApiStorage sharePointMigrationApiStorage)
        {
            _cloudBlobItem = cloudBlobItem;
            _blobRequestOptions = blobRequestOptions;
            _operationContext = operationContext;
            _sharePointMigrationApiStorage = sharePointMigrationApiStorage;
        }

        /// <summary>
        /// Callers can add entries here before UploadFromStream, which merges them into the blob's
        /// metadata.
        /// </summary>
        public IDictionary<string, string> Metadata => _metadata;
        private void SetMetadata(IDictionary<string, string> metadata)
        {
            _metadata = metadata;
        }
        public BlobProperties BlobProperties => _blobProperties;

        private void SetBlobProperties(BlobProperties blobProperties)
        {
            _blobProperties = blobProperties;
        }

        /// <summary>
        /// Fetches the blob's attributes and metadata from azure storage
        /// </summary>
        public void FetchAttributes()
        {
            // The null access condition means the fetch is unconditional. Metadata is refreshed
            // only after the fetch returns.
            _cloudBlobItem.FetchAttributes(null, options: _blobRequestOptions, operationContext: _operationContext);
            SetMetadata(_cloudBlobItem.Metadata);
        }

        /// <summary>
        /// Checks if blob exists on azure blob storage.
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            return _cloudBlobItem.Exists(_blobRequestOptions, _operationContext);
        }

        public void CreateSnapshot()
        {
           // Takes an unconditional snapshot with no extra metadata. The snapshot reference is not
           // kept or returned.
           _cloudBlobItem.CreateSnapshot(null, null, _blobRequestOptions, _operationContext);
        }

        public void DeleteIfExists()
        {
            // This gate keeps blobs of any other storage kind, such as those built with None, from
            // being deleted. It logs instead of deleting.
            if (_sharePointMigrationApiStorage != SharePointMigrationApiStorage.AzureOffice365)
            {
                Log.Debug("{0} - SkipCheck", nameof(_sharePointMigrationApiStorage));
                return;
            }
            _cloudBlobItem.DeleteIfExists();
        }

        /// <summary>
        /// Downloads blob from blob storage.
        /// </summary>
        /// <param name="memoryStream"></param> 
        public void DownloadToStream(Stream memoryStream)
        {
            _cloudBlobItem.DownloadToStream(memoryStream, null, _blobRequestOptions, _operationContext);
            // Metadata is refreshed once the download completes, so it matches the content just
            // read.
            SetMetadata(_cloudBlobItem.Metadata);
        }

        /// <summary>
        /// Uploads memorystream to blob storage.
        /// </summary>
        /// <param name="msEncrypt"></param>

        public void UploadFromStream(Stream msEncrypt)
        {
            // Only keys the blob does not already have are added, and existing blob values win.
            // For example, local {a:1, b:2} and blob {a:9} upload with a:9 and b:2.
            if (Metadata != null && Metadata.Keys.Any())
            {
                foreach (var metaData in Metadata)
                {
                    if (!_cloudBlobItem.Metadata.ContainsKey(metaData.Key))
                    {
                        _cloudBlobItem.Metadata.Add(metaData.Key, metaData.Value);
                    }
                }
            }

            _cloudBlobItem.UploadFromStream(msEncrypt, null, _blobRequestOptions, _operationContext);
            // Properties are captured after the upload, so BlobProperties reflects the stored
            // blob.
            SetBlobProperties(_cloudBlobItem.Properties);
        }
    }
}
