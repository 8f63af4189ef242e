/*
 * Describes a Google Takeout connection with the same credential, domain and bucket properties as
 * the Cloud Storage model, plus TakeoutPrefix. Every ConnectionConfigMap here targets Export only,
 * although the File attributes on the key paths still name both Export and Import settings keys.
 * Validation, localization and hashing are declared through attributes, and RequiredIf ties the
 * service account address and the two key paths to GoogleAuthenticationMethod.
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
    public class ConnectionDetailsGoogleTakeoutModel : ConnectionsDetailsBase, PoweredBy.Domain.Connections.IConnectionDetailsGoogleModel
    {
        public ConnectionDetailsGoogleTakeoutModel()
        {
        }

        [LocalizedRequired]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_AdminUsername_Name", "Configuration.Import_GoogleApps_AdminUsername_Description")]
        [IsHashed]
        [ConnectionConfigMap("GoogleExportAdminName", PlatformConnectionType.Export)]
        public string AdminUsername { get; set; }

        /// <summary>
        /// Optional and unpatterned; IgnoreForPlatform names the GoogleAppsMigration export and
        /// GoogleApps import platforms.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_TestUsername_Name", "Configuration.Import_GoogleApps_TestUsername_Description")]
        [IgnoreForPlatform(MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps)]
        [ConnectionConfigMap("GoogleExportTestName", PlatformConnectionType.Export)]
        public string TestUsername { get; set; }

        /// <summary>
        /// Maps to the same key name, GoogleCloudStorageDomainNameExport, as the Cloud Storage
        /// model's export domain.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleApps_DomainName_Name", "Configuration.Export_GoogleApps_DomainName_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [ConnectionConfigMap("GoogleCloudStorageDomainNameExport", PlatformConnectionType.Export)]
        public string DomainName { get; set; }

        /// <summary>
        /// Maps to the Cloud Storage export bucket key and uses the same character rule, so
        /// "takeout_exports" passes and "takeout/exports" fails on the slash.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Google_Cloud_Storage_Bucket_Name", "Configuration.Settings_Google_Cloud_Storage_Bucket_Name_Description")]
        [LocalizedRegularExpression("^[a-zA-Z0-9._-]*$")]
        [IsHashed(true)]
        [ConnectionConfigMap("GoogleCloudStorageBucketNameExport", PlatformConnectionType.Export)]
        public string BucketName { get; set; }

        /// <summary>
        /// TakeoutPrefix is the one property the Cloud Storage model lacks. It is required and
        /// marked IsHashed(true) like BucketName, but no LocalizedRegularExpression constrains its
        /// characters.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleTakeout_TakeoutPrefix_Name", "Configuration.Export_GoogleTakeout_TakeoutPrefix_Desc")]
        [IsHashed(true)]
        [ConnectionConfigMap("GoogleTakeoutBucketPrefixExport", PlatformConnectionType.Export)]
        public string TakeoutPrefix { get; set; }

        /// <summary>
        /// This is required only through RequiredIf, when GoogleAuthenticationMethod is
        /// CertificateAuthentication.
        /// </summary>
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Name", "Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Description")]
        [IsHashed]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.CertificateAuthentication)]
        [ConnectionConfigMap("GoogleCloudStorageServiceAccountEmailExport", PlatformConnectionType.Export)]
        public string ServiceAccountEmailAddress { get; set; }

        /// <summary>
        /// It has the same CertificateAuthentication condition as the address, and the Import File
        /// attribute remains even though this model maps no Import key.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_PrivateKeyPath_Name", "Configuration.Import_GoogleApps_PrivateKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.CertificateAuthentication)]
        [File("ExportGoogleCertificatePath", SettingsType.Export, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [File("ImportGoogleCertificatePath", SettingsType.Import, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [ConnectionConfigMap("GoogleCloudStoragePrivateKeyPathExport", PlatformConnectionType.Export)]
        public string PrivateKeyPath { get; set; }

        /// <summary>
        /// This path is tied to JsonAuthentication instead, so of the two key paths, exactly one
        /// path's condition holds for either method.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_JsonKeyPath_Name", "Configuration.Import_GoogleApps_JsonKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.JsonAuthentication)]
        [File("ExportGoogleJsonPath", SettingsType.Export, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [File("ImportGoogleJsonPath", SettingsType.Import, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [ConnectionConfigMap("GoogleCloudStorageJsonKeyPathExport", PlatformConnectionType.Export)]
        public string JsonKeyPath { get; set; }

        /// <summary>
        /// The property is named like its enum type, so nameof in the RequiredIf attributes
        /// resolves to this property; keep the names aligned when renaming.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.GoogleApps_AuthenticationMethod_Desc")]
        [ConnectionConfigMap("GoogleCloudStorageAuthenticationMethodExport", PlatformConnectionType.Export)]
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    }
}
