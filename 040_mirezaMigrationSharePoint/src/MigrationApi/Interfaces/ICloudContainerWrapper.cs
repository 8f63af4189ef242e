/*
 * Wraps a blob container: its name and storage URI, synchronous and asynchronous
 * create-if-missing, delete-if-exists, and signing access with a blob policy.
 */
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using System.Threading.Tasks;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudContainerWrapper
    {
        string Name { get; }

        StorageUri StorageUri { get; }
        
        bool CreateIfNotExists();
        
        Task<bool> CreateIfNotExistsAsync();
        
        bool DeleteIfExists();

        /// <summary>
        /// Returns this program's blob item interface rather than an SDK blob type.
        /// </summary>
        ICloudBlobItem GetBlockBlobReference(string name);

        string GetSharedAccessSignature(SharedAccessBlobPolicy sharedAccessBlobPolicy);
    }
}
