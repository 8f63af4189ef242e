/*
 * Wraps Cloud Storage bucket creation, uploads of a stream as a named object with a content type,
 * and downloads into a caller-supplied stream; one download variant logs progress.
 */
using Google.Apis.Storage.v1.Data;

namespace mireza.Migration.Google
{
  public interface IGoogleStorageService
  {
    bool CreateBucket(string projectId, string bucketName);

    bool UploadFile(string bucketName, string bucketFileName, string contentType, System.IO.Stream stream);

    void DownloadFile(string bucketName, string objectName, System.IO.Stream stream);

    void DownloadFileAndLogProgress(string bucketName, string objectName, System.IO.Stream stream);
  }
}
