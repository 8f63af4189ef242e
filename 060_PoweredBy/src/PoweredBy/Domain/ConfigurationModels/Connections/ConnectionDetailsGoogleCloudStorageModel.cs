/*
 * Holds the settings for a Google Cloud Storage connection as properties whose attributes carry
 * all the behaviour: localization keys for each label and description, accepted patterns, required
 * conditions and hashing markers. Each ConnectionConfigMap names the configuration key a property
 * maps to for one PlatformConnectionType. The bucket and credential properties also map Storage
 * onto their Import key name. RequiredIf makes the service account address and both key paths
 * depend on the value of GoogleAuthenticationMethod, so those four properties are read together.
 */
using System;
using mireza.Migration.Core;
using PoweredBy.Common;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsGoogleCloudStorageModel : ConnectionsDetailsBase, PoweredBy.Domain.Connections.IConnectionDetailsGoogleModel
    {
        public ConnectionDetailsGoogleCloudStorageModel()
        {
        }

        [LocalizedRequired]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_AdminUsername_Name", "Configuration.Import_GoogleApps_AdminUsername_Description")]
        [IsHashed]
        [ConnectionConfigMap("GoogleExportAdminName", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GMailAdminName", PlatformConnectionType.Import)]
        public string AdminUsername { get; set; }

        /// <summary>
        /// Unlike AdminUsername, it has no required marker and no pattern; IgnoreForPlatform names
        /// the GoogleAppsMigration export and GoogleApps import platforms.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_TestUsername_Name", "Configuration.Import_GoogleApps_TestUsername_Description")]
        [IgnoreForPlatform(MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps)]
        [ConnectionConfigMap("GoogleExportTestName", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GMailTestName", PlatformConnectionType.Import)]
        public string TestUsername { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleApps_DomainName_Name", "Configuration.Export_GoogleApps_DomainName_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [ConnectionConfigMap("GoogleCloudStorageDomainNameImport", PlatformConnectionType.Import)]
        [ConnectionConfigMap("GoogleCloudStorageDomainNameExport", PlatformConnectionType.Export)]
        public string DomainName { get; set; }

        /// <summary>
        /// Only letters, digits, dots, underscores and hyphens pass, so "my-bucket.v2" matches and
        /// "my bucket" fails on the space. IsHashed takes true here, unlike the parameterless form
        /// on the username and domain.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Google_Cloud_Storage_Bucket_Name", "Configuration.Settings_Google_Cloud_Storage_Bucket_Name_Description")]
        [LocalizedRegularExpression("^[a-zA-Z0-9._-]*$")]
        [IsHashed(true)]
        [ConnectionConfigMap("GoogleCloudStorageBucketNameExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleCloudStorageBucketNameImport", PlatformConnectionType.Import)]
        [ConnectionConfigMap("GoogleCloudStorageBucketNameImport", PlatformConnectionType.Storage)]
        public string BucketName { get; set; }

        /// <summary>
        /// Not marked LocalizedRequired; RequiredIf makes it depend on GoogleAuthenticationMethod
        /// being CertificateAuthentication, the same condition as PrivateKeyPath.
        /// </summary>
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Name", "Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Description")]
        [IsHashed]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.CertificateAuthentication)]
        [ConnectionConfigMap("GoogleCloudStorageServiceAccountEmailExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleCloudStorageServiceAccountEmailImport", PlatformConnectionType.Import)]
        [ConnectionConfigMap("GoogleCloudStorageServiceAccountEmailImport", PlatformConnectionType.Storage)]
        public string ServiceAccountEmailAddress { get; set; }

        /// <summary>
        /// The File attributes name ExportGoogleCertificatePath and ImportGoogleCertificatePath,
        /// which are different key names from the GoogleCloudStoragePrivateKeyPath keys in the
        /// ConnectionConfigMap entries.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_PrivateKeyPath_Name", "Configuration.Import_GoogleApps_PrivateKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.CertificateAuthentication)]
        [File("ExportGoogleCertificatePath", SettingsType.Export, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [File("ImportGoogleCertificatePath", SettingsType.Import, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [ConnectionConfigMap("GoogleCloudStoragePrivateKeyPathExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleCloudStoragePrivateKeyPathImport", PlatformConnectionType.Import)]
        [ConnectionConfigMap("GoogleCloudStoragePrivateKeyPathImport", PlatformConnectionType.Storage)]
        public string PrivateKeyPath { get; set; }

        /// <summary>
        /// This is the only RequiredIf here that names JsonAuthentication, so choosing that method
        /// moves the condition off the address and private key path and onto this path.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_JsonKeyPath_Name", "Configuration.Import_GoogleApps_JsonKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.JsonAuthentication)]
        [File("ExportGoogleJsonPath", SettingsType.Export, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [File("ImportGoogleJsonPath", SettingsType.Import, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [ConnectionConfigMap("GoogleCloudStorageJsonKeyPathExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleCloudStorageJsonKeyPathImport", PlatformConnectionType.Import)]
        [ConnectionConfigMap("GoogleCloudStorageJsonKeyPathImport", PlatformConnectionType.Storage)]
        public string JsonKeyPath { get; set; }

        /// <summary>
        /// The property has the same name as its enum type, so nameof(GoogleAuthenticationMethod)
        /// in the attributes above yields this property's name. If the property were renamed,
        /// nameof would still compile by binding to the enum type and would pass the type name to
        /// RequiredIf.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.GoogleApps_AuthenticationMethod_Desc")]
        [ConnectionConfigMap("GoogleCloudStorageAuthenticationMethodExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleCloudStorageAuthenticationMethodImport", PlatformConnectionType.Import)]
        [ConnectionConfigMap("GoogleCloudStorageAuthenticationMethodImport", PlatformConnectionType.Storage)]
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    }
}
