using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Google.LargeFileUpload
{
    /// <summary>
    /// Bucket storage of uploaded large files (060 LargeFileUploadProcessor/Manager).
    /// </summary>
    public interface ILargeFileStorageService
    {
        bool UploadFile(string objectName, string contentType, Stream stream);

        Task<string> GenerateSignedUrl(string objectName, TimeSpan expiry);

        Task DeleteFile(string objectName);
    }

    public class LargeFileStorageService : GoogleBucketStorageService, ILargeFileStorageService
    {
        public LargeFileStorageService(Configuration configuration, IRetryExecuter retryExecuter)
            : base(configuration, retryExecuter)
        {
        }
    }
}

namespace mireza.Migration.Google.LargeFileUpload
{
    /// <summary>
    /// A large file could not be stored in the bucket (060 LargeFileUploadProcessor).
    /// </summary>
    [Serializable]
    public class LargeFileUploadException : Exception
    {
        public LargeFileUploadException()
        {
        }

        public LargeFileUploadException(string message) : base(message)
        {
        }

        public LargeFileUploadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
