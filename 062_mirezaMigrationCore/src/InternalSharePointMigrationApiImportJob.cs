/*
 * Import-job settings built on InternalBase that hold a configuration id, a queue type, a queue
 * URI and an encryption key as plain strings, with no checks on any of them.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSharePointMigrationApiImportJob : InternalBase
    {
        /// <summary>
        /// Builds an instance without a Configuration or user id; the other constructor passes both
        /// on to InternalBase.
        /// </summary>
        public InternalSharePointMigrationApiImportJob() : base()
        {

        }

        public InternalSharePointMigrationApiImportJob(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// Starts null, while the queue and key fields start as empty strings.
        /// </summary>
        private string configurationId;
        public string ConfigurationId
        {
            get { return configurationId; }
            set { configurationId = value; }
        }

        private string queueType = string.Empty;
        public string QueueType
        {
            get { return queueType; }
            set { queueType = value; }
        }

        private string queueUri = string.Empty;
        public string QueueUri
        {
            get { return queueUri; }
            set { queueUri = value; }
        }

        private string encryptionKey = string.Empty;
        public string EncryptionKey
        {
            get { return encryptionKey; }
            set { encryptionKey = value; }
        }

    }
}
