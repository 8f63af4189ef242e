/*
 * Wraps an Azure blob container. It caches the container's name and URI and builds blob wrappers
 * that inherit its options, operation context and storage kind. Deleting the container only
 * proceeds when the storage kind is AzureOffice365.
 */
using System;
using System.Threading.Tasks;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using mireza.Common;
using NLog;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    /// <summary>
    /// Represents an Azure Migration API Agent instance that wraps an Azure CloudBlobContainer.
    /// </summary>
    public class CloudContainerWrapper : ICloudContainerWrapper
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(CloudContainerWrapper));
        private readonly BlobRequestOptions _blobRequestOptions;
        private readonly CloudBlobContainer _cloudBlobContainer;
        private readonly OperationContext _operationContext;
        private readonly SharePointMigrationApiStorage _sharePointMigrationApiStorage;
        private readonly string _name;
        private readonly StorageUri _storageUri;

        /// <summary>
        /// Represents an Azure Migration API Agent instance that wraps an Azure CloudBlobContainer.
        /// </summary>
        /// <param name="cloudBlobContainer"></param>
        /// <param name="blobRequestOptions"></param>
        /// <param name="operationContext"></param>
        /// <param name="sharePointMigrationApiStorage">Save gaurd Temp files from being removed/deleted from Azure Storage</param>
        public CloudContainerWrapper(CloudBlobContainer cloudBlobContainer, BlobRequestOptions blobRequestOptions, OperationContext operationContext, SharePointMigrationApiStorage sharePointMigrationApiStorage)
        {
            _cloudBlobContainer = cloudBlobContainer;
            // Name and URI are read once here, and the properties return these cached values.
            _name=cloudBlobContainer.Name;
            _storageUri= _cloudBlobContainer.StorageUri;
            _blobRequestOptions = blobRequestOptions;
            _operationContext = operationContext;
            _sharePointMigrationApiStorage = sharePointMigrationApiStorage;
        }

        /// <summary>
        /// A container built from a URI alone has null options and context, which are passed as
        /// null to later SDK calls. Its storage kind stays at the enum's default value.
        /// </summary>
        public CloudContainerWrapper(Uri uri)
        {
            _cloudBlobContainer = new CloudBlobContainer(uri);
            _name = _cloudBlobContainer.Name;
            _storageUri = _cloudBlobContainer.StorageUri;
        }

        public string Name => _name;

        public StorageUri StorageUri => _storageUri;
        public bool CreateIfNotExists()
        {
            return _cloudBlobContainer.CreateIfNotExists(_blobRequestOptions, _operationContext);
        }

        public Task<bool> CreateIfNotExistsAsync()
        {
            // The async overload passes no options or context, unlike the synchronous one.
            return _cloudBlobContainer.CreateIfNotExistsAsync();
        }

        public bool DeleteIfExists()
        {
            // For any other storage kind, this returns false without calling the service. Callers
            // see the same result as when the container did not exist.
            if (_sharePointMigrationApiStorage != SharePointMigrationApiStorage.AzureOffice365)
            {
                Log.Debug("{0} - SkipCheck", nameof(_sharePointMigrationApiStorage));
                return false;
            }
            return _cloudBlobContainer.DeleteIfExists(null, _blobRequestOptions, _operationContext);
        }

        public ICloudBlobItem GetBlockBlobReference(string name)
        {

            // Each blob wrapper inherits this container's storage kind, so the blob's delete gate
            // matches the container's.
            return new AzureCloudBlobItem(_cloudBlobContainer.GetBlockBlobReference(name), _blobRequestOptions, _operationContext, _sharePointMigrationApiStorage);
        }

        public string GetSharedAccessSignature(SharedAccessBlobPolicy sharedAccessBlobPolicy)
        {
            // Returns a shared access signature token for this container, built from the given
            // policy.
            return _cloudBlobContainer.GetSharedAccessSignature(sharedAccessBlobPolicy);
        }


    }
}
