/*
 * Storage bucket contract: create a bucket, upload from a caller-supplied stream and download into
 * one; bucket creation and upload return a bool, and both downloads return nothing.
 */
using System.IO;

namespace mireza.Migration.Google
{
    public interface IGoogleStorageService
    {
        bool CreateBucket(string projectId, string bucketName);
        void DownloadFile(string bucketName, string objectName, Stream stream);
        void DownloadFileAndLogProgress(string bucketName, string objectName, Stream stream);

        bool UploadFile(string bucketName, string bucketFileName, string contentType, Stream stream);
    }
}
