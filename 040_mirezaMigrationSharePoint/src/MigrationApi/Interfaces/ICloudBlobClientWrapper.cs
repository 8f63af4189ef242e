/*
 * Wraps a blob service client: container references by name, blob listing under a prefix, and
 * paged container listing.
 */
using System.Collections.Generic;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudBlobClientWrapper
    {
        ICloudContainerWrapper GetContainerReference(string containerName);
        IEnumerable<IListBlobItem> ListBlobs(string prefix, bool useFlatBlobListing, BlobListingDetails blobListingDetails);
        /// <summary>
        /// maxResults may be null; passing back the token from the returned segment requests the
        /// next page.
        /// </summary>
        ContainerResultSegment ListContainersSegmented(string prefix, ContainerListingDetails detailsIncluded, int? maxResults, BlobContinuationToken currentToken);
    }
}
