/*
 * Holds the basic Google import connection settings: domain, admin and test user names, service
 * account address, private key path and platform. They are keyed auto-properties whose strings
 * stay null until assigned. MigrationPlatform reads the same MigrationPlatformImport key as
 * GoogleImportAdvanced.MigrationPlatform.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.Attributes;

    public class GoogleAppsImport
    {
        #region auth and target
        [ConfigurationMap("GMailDomain")]
        public string DomainName { get; set; }

        [ConfigurationMap("GMailAdminName")]
        public string AdminUsername { get; set; }

        [ConfigurationMap("GMailTestName")]
        public string TestUsername { get; set; }

        [ConfigurationMap("ImportGoogleServiceAccountEmail")]
        public string ServiceAccountEmailAddress { get; set; }

        [ConfigurationMap("ImportGoogleCertificatePath")]
        public string PrivateKeyPath { get; set; }

        [ConfigurationMap("MigrationPlatformImport")]
        public mireza.Migration.Core.MigrationPlatformImport MigrationPlatform { get; set; }

        #endregion region
    }
}
