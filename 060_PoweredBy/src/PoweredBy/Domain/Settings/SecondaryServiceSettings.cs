using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain.Settings
{
    /// <summary>
    /// Settings shared by every service; the primary extends them.
    /// </summary>
    public class SecondaryServiceSettings : IServiceSettings
    {
        public SecondaryServiceSettings()
        {

        }

        /// <summary>
        /// on/off verification of ssl certs (for dev, trust local certs)
        /// </summary>
        private bool _validateSslCerts = false;
        public bool ValidateSslCerts { get => _validateSslCerts; set => _validateSslCerts = value; }

        /// <summary>
        /// max batches grpc will allow to run on the service. 0 for unlimited
        /// </summary>
        private uint _maxMigrationProcessesPerService = 0;

        /// <summary>
        /// Zero means no limit on processes per service.
        /// </summary>
        public uint MaxMigrationProcessesPerService { get => _maxMigrationProcessesPerService; set => _maxMigrationProcessesPerService = value; }
    }
}
