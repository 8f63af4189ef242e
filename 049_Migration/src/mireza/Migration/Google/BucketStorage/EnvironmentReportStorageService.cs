using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Google.EnvironmentScan
{
    /// <summary>
    /// Bucket storage of environment scan reports (060 EnvironmentScanReportProcessor/Manager).
    /// </summary>
    public interface IEnvironmentReportStorageService
    {
        bool UploadFile(string objectName, string contentType, Stream stream);

        Task<string> GenerateSignedUrl(string objectName, TimeSpan expiry);

        Task DeleteFile(string objectName);
    }

    public class EnvironmentReportStorageService : GoogleBucketStorageService, IEnvironmentReportStorageService
    {
        public EnvironmentReportStorageService(Configuration configuration, IRetryExecuter retryExecuter)
            : base(configuration, retryExecuter)
        {
        }
    }
}
