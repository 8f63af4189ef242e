/*
 * Holds the settings of a cloud storage bucket: a service account email, a project id, a bucket
 * name and a P12 certificate as Base64 text. Instances come either from code or from
 * GetConfiguration, and every property starts as an empty string.
 */
namespace PoweredBy.Domain.CloudStorageLogs
{
    public class CloudStorageConfiguration
    {
        private string serviceAccountEmail = string.Empty;
        private string projectId = string.Empty;
        private string bucketName = string.Empty;
        private string p12CertificateInBase64 = string.Empty;

        public CloudStorageConfiguration()
        {
        }

        public string ServiceAccountEmail
        {
            get { return this.serviceAccountEmail; }
            set { this.serviceAccountEmail = value; }
        }


        public string ProjectId
        {
            get { return this.projectId; }
            set { this.projectId = value; }
        }
        

        public string BucketName
        {
            get { return this.bucketName; }
            set { this.bucketName = value; }
        }
        
        public string P12CertificateInBase64
        {
            get { return this.p12CertificateInBase64; }
            set { this.p12CertificateInBase64 = value; }
        }

        /// <summary>
        /// The bucket settings of the "cloudStorage" section of the application configuration
        /// (keys ServiceAccountEmail, ProjectId, BucketName, P12CertificateInBase64); null when the
        /// section is missing.
        /// </summary>
        public static CloudStorageConfiguration GetConfiguration()
        {
            // The as-cast yields null both when the section is missing and when it is declared
            // with a handler that does not produce a NameValueCollection. Both cases therefore
            // return null.
            var section = System.Configuration.ConfigurationManager.GetSection("cloudStorage") as System.Collections.Specialized.NameValueCollection;
            if (section == null)
            {
                return null;
            }

            // A key that is missing from the section becomes an empty string, which matches the
            // field defaults, so no property read on this path is null.
            return new CloudStorageConfiguration
            {
                ServiceAccountEmail = section["ServiceAccountEmail"] ?? string.Empty,
                ProjectId = section["ProjectId"] ?? string.Empty,
                BucketName = section["BucketName"] ?? string.Empty,
                P12CertificateInBase64 = section["P12CertificateInBase64"] ?? string.Empty
            };
        }
    }
}
