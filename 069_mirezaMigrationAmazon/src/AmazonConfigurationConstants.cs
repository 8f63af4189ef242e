using System;
using System.Configuration;

namespace mireza.Migration.Amazon
{
    /// <summary>
    /// Fixed names of the S3 storage and the setting that points it at another S3 endpoint.
    /// </summary>
    public static class AmazonConfigurationConstants
    {
        /// <summary>
        /// Metadata flag (under the S3 user-metadata prefix) set on objects that S3 encrypts with
        /// the configured KMS key.
        /// </summary>
        public const string FileAutoEncrypted = "file-auto-encrypted";

        /// <summary>
        /// An S3-compatible endpoint to use instead of AWS (for example http://127.0.0.1:9000),
        /// from the appSettings key "AmazonStorageServiceUrl" or the environment variable
        /// AMAZON_STORAGE_SERVICE_URL; null when neither is set.
        /// </summary>
        public static string ServiceUrl
        {
            get
            {
                var url = ConfigurationManager.AppSettings["AmazonStorageServiceUrl"];
                if (string.IsNullOrWhiteSpace(url))
                {
                    url = Environment.GetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL");
                }

                return string.IsNullOrWhiteSpace(url) ? null : url.Trim();
            }
        }

        /// <summary>
        /// Address of an object: {0} the bucket, {1} the region's system name, {2} the object key.
        /// With ServiceUrl set, the path-style address on that endpoint.
        /// </summary>
        public static string S3UrlTemplateWithCaps
        {
            get
            {
                var serviceUrl = ServiceUrl;
                return serviceUrl == null
                    ? "https://{0}.s3.{1}.amazonaws.com/{2}"
                    : serviceUrl.TrimEnd('/') + "/{0}/{2}";
            }
        }
    }
}
