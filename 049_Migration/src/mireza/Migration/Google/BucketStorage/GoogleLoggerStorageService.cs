using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Where the platform's trace/log files are sent (060 CloudStorageFilesDispatcher); the Google
    /// Cloud Storage one is GoogleLoggerStorageService, the Azure one lives with the Azure code.
    /// </summary>
    public interface ILoggingStorageService
    {
        bool UploadFile(string objectName, string contentType, Stream stream);

        /// <summary>
        /// Gives the platform's support account read access to the logging storage (centralised
        /// logging on) and returns the address support opens it with.
        /// </summary>
        string AddPolicy();

        /// <summary>
        /// Takes that access away again (centralised logging off).
        /// </summary>
        void RemoveSupportPolicy();
    }

    public class GoogleLoggerStorageService : GoogleBucketStorageService, ILoggingStorageService
    {
        public GoogleLoggerStorageService(Configuration configuration, IRetryExecuter retryExecuter)
            : base(configuration, retryExecuter)
        {
        }

        /// <summary>
        /// Read-only role on the bucket's objects that support is given.
        /// </summary>
        private const string SupportRole = "roles/storage.objectViewer";

        /// <summary>
        /// Binds the support service account (ServiceAccountEmail of the platform's "cloudStorage"
        /// configuration section) to the object-viewer role on the bucket and returns the bucket's
        /// page in the Cloud console.
        /// </summary>
        public string AddPolicy()
        {
            UpdateBucketIamBinding(SupportRole, GetSupportMember(), true);
            return $"https://console.cloud.google.com/storage/browser/{BucketName}";
        }

        public void RemoveSupportPolicy()
        {
            UpdateBucketIamBinding(SupportRole, GetSupportMember(), false);
        }

        private static string GetSupportMember()
        {
            string email = PoweredBy.Domain.CloudStorageLogs.CloudStorageConfiguration.GetConfiguration()?.ServiceAccountEmail;
            if (string.IsNullOrEmpty(email))
            {
                throw new InvalidOperationException("No support service account is configured (ServiceAccountEmail of the cloudStorage section).");
            }

            return "serviceAccount:" + email;
        }
    }
}
