/*
 * Wraps a CloudBlobClient. It hands out container wrappers and passes listing calls through with
 * the stored blob request options.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.SharePoint.MigrationApi.AzureServiceWrapper
{
    public class CloudBlobClientWrapper : ICloudBlobClientWrapper
    {
        private readonly CloudBlobClient _cloudBlobClient;
        private readonly BlobRequestOptions _blobRequestOptions;
        private readonly OperationContext _operationContext;

        public CloudBlobClientWrapper(CloudBlobClient cloudBlobClient, BlobRequestOptions blobRequestOptions, OperationContext operationContext)
        {
            _cloudBlobClient = cloudBlobClient;
            _blobRequestOptions = blobRequestOptions;
            _operationContext = operationContext;
        }

        public ICloudContainerWrapper GetContainerReference(string containerName)
        {
            // Containers made here are tagged AzureOffice365, so they and their blobs can be
            // deleted through the wrappers.
            return new CloudContainerWrapper(_cloudBlobClient.GetContainerReference(containerName), _blobRequestOptions, _operationContext, SharePointMigrationApiStorage.AzureOffice365);
        }

        public IEnumerable<IListBlobItem> ListBlobs(string prefix, bool useFlatBlobListing, BlobListingDetails blobListingDetails)
        {
            // Only the request options are passed on here. No operation context is supplied to
            // this listing call.
            return _cloudBlobClient.ListBlobs(prefix, useFlatBlobListing, blobListingDetails, _blobRequestOptions);
        }

        public ContainerResultSegment ListContainersSegmented(string prefix, ContainerListingDetails detailsIncluded, int? maxResults, BlobContinuationToken currentToken)
        {
            // Returns one page of containers. The caller passes the previous page's continuation
            // token, or null for the first page, and stops when the token comes back null.
            return _cloudBlobClient.ListContainersSegmented(prefix, detailsIncluded, maxResults, currentToken, _blobRequestOptions);
        }
    }
}
