/*
 * Describes the account and storage details for a Google Cloud Storage import connection. These
 * are an admin and test username, a domain, a bucket, and service-account credentials given either
 * as an email and private key file or as a JSON key file. GoogleAuthenticationMethod decides which
 * credential properties are required: each RequiredIf attribute names that property by string
 * together with the method value that makes its own property mandatory. Each property carries
 * localization keys, a settings section and connection config map keys. The two key-path
 * properties also carry File attributes that give separate export and import setting keys.
 */
using System;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections {
    [Serializable]
    public class ConnectionDetailsGoogleCloudStorageImportModel : ConnectionsDetailsBase {
        [LocalizedRequired]
        [LocalizedRegularExpression(
            "^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_AdminUsername_Name",
            "Configuration.Import_GoogleApps_AdminUsername_Description")]
        [IsHashed]
        [SettingsSection("AccountDetails")]
        [ConnectionConfigMap("GoogleExportAdminName", PlatformConnectionType.GoogleExport)]
        [ConnectionConfigMap("GMailAdminName", PlatformConnectionType.GmailImport)]
        public string AdminUsername { get; set; }

        /// <summary>
        /// The test username is optional and has no format check, unlike the admin username above.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_TestUsername_Name",
            "Configuration.Import_GoogleApps_TestUsername_Description")]
        [SettingsSection("AccountDetails")]
        [ConnectionConfigMap("GoogleExportTestName", PlatformConnectionType.GoogleExport)]
        [ConnectionConfigMap("GMailTestName", PlatformConnectionType.GmailImport)]
        public string TestUsername { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleApps_DomainName_Name",
            "Configuration.Export_GoogleApps_DomainName_Description")]
        [LocalizedRegularExpression(
            "^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [SettingsSection("AccountDetails")]
        [ConnectionConfigMap("GoogleCloudStorageDomainNameImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string DomainName { get; set; }

        /// <summary>
        /// The pattern accepts letters, digits, dots, underscores and hyphens, and because it uses
        /// "*" it also accepts an empty string, so only the required attribute makes the bucket
        /// name mandatory.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Google_Cloud_Storage_Bucket_Name",
            "Configuration.Settings_Google_Cloud_Storage_Bucket_Name_Description")]
        [LocalizedRegularExpression("^[a-zA-Z0-9._-]*$")]
        [IsHashed(true)]
        [SettingsSection("GoogleCloudStorageDetails")]
        [ConnectionConfigMap("GoogleCloudStorageBucketNameImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string BucketName { get; set; }

        /// <summary>
        /// Required only when GoogleAuthenticationMethod is ServiceAccount; the string must stay
        /// equal to the property name declared at the end of the class, since a rename would not
        /// update it.
        /// </summary>
        [LocalizedRegularExpression(
            "^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Name",
            "Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Description")]
        [IsHashed]
        [RequiredIf("GoogleAuthenticationMethod", GoogleAuthenticationMethod.ServiceAccount)]
        [SettingsSection("ServiceAccountDetails")]
        [ConnectionConfigMap("GoogleCloudStorageServiceAccountEmailImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string ServiceAccountEmailAddress { get; set; }

        /// <summary>
        /// Like the service account email, the private key path is required only under
        /// ServiceAccount; its two File attributes pair one setting key with the Export settings
        /// type and one with the Import type, and share one API description key.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_PrivateKeyPath_Name",
            "Configuration.Import_GoogleApps_PrivateKeyPath_Description")]
        [RequiredIf("GoogleAuthenticationMethod", GoogleAuthenticationMethod.ServiceAccount)]
        [SettingsSection("ServiceAccountDetails")]
        [File("ExportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.Export,
            "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [File("ImportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.Import,
            "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [ConnectionConfigMap("GoogleCloudStoragePrivateKeyPathImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string PrivateKeyPath { get; set; }

        /// <summary>
        /// The JSON key path is required only when the method is JsonKey, so in any one
        /// configuration either this path or the private key path with the email is needed.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_JsonKeyPath_Name",
            "Configuration.Import_GoogleApps_JsonKeyPath_Description")]
        [RequiredIf("GoogleAuthenticationMethod", GoogleAuthenticationMethod.JsonKey)]
        [SettingsSection("ServiceAccountDetails")]
        [File("ExportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.Export,
            "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [File("ImportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.Import,
            "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [ConnectionConfigMap("GoogleCloudStorageJsonKeyPathImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string JsonKeyPath { get; set; }

        /// <summary>
        /// This required value is the one that the three RequiredIf attributes above check, so
        /// adding a method means deciding which credential properties it should make mandatory.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name",
            "Configuration.GoogleApps_AuthenticationMethod_Desc")]
        [SettingsSection("ServiceAccountDetails")]
        [ConnectionConfigMap("GoogleCloudStorageAuthenticationMethodImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    }
}
