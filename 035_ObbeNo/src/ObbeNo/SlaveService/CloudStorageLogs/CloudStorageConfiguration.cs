/*
 * Binds the "cloudStorage" configuration section to typed string settings for the service account,
 * project, bucket and a Base64 P12 key. It exposes one instance, loaded once per process, through
 * GetConfiguration.
 */
using System.Configuration;

namespace PoweredBy.SlaveService.CloudStorageLogs
{
    // Configuration section that sets up the cloud storage bucket service.
    public class CloudStorageConfiguration : ConfigurationSection
    {
        private static readonly CloudStorageConfiguration SCloudStorageConfiguration;

        /// <summary>
        /// Runs once before first use. The "as" cast leaves the cached value null when the section
        /// is missing or has another type, so every caller of GetConfiguration can receive null.
        /// </summary>
        static CloudStorageConfiguration() {
            SCloudStorageConfiguration =
                ConfigurationManager.GetSection("cloudStorage") as CloudStorageConfiguration;
        }

        public CloudStorageConfiguration() {
        }

        [ConfigurationProperty("ServiceAccountEmail")]
        public string ServiceAccountEmail {
            get { return (string)this["ServiceAccountEmail"]; }
            set { this["ServiceAccountEmail"] = value; }
        }

        [ConfigurationProperty("ProjectId")]
        public string ProjectId {
            get { return (string)this["ProjectId"]; }
            set { this["ProjectId"] = value; }
        }

        [ConfigurationProperty("BucketName")]
        public string BucketName {
            get { return (string)this["BucketName"]; }
            set { this["BucketName"] = value; }
        }

        /// <summary>
        /// Holds the P12 key as Base64 text; the dispatcher decodes it and writes it to disk before
        /// each upload.
        /// </summary>
        [ConfigurationProperty("P12CertificateInBase64")]
        public string P12CertificateInBase64 {
            get { return (string)this["P12CertificateInBase64"]; }
            set { this["P12CertificateInBase64"] = value; }
        }

        public static CloudStorageConfiguration GetConfiguration() => SCloudStorageConfiguration;
    }
}
