/*
 * Wraps a single blob: its metadata dictionary and properties, snapshot creation,
 * delete-if-exists, an existence check, attribute fetching, and upload and download through
 * streams supplied by the caller.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudBlobItem
    {
        IDictionary<string, string> Metadata { get; }
        BlobProperties BlobProperties { get; }

        void CreateSnapshot();
        void DeleteIfExists();
        void DownloadToStream(Stream memoryStream);
        void UploadFromStream(Stream msEncrypt);
        void FetchAttributes();
        bool Exists();
    }
}
