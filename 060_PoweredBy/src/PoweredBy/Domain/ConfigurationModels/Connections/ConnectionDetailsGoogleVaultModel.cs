/*
 * Holds the settings for a Google Vault connection in both directions: every property maps to one
 * Export and one Import configuration key. None of these keys are the GoogleCloudStorage names the
 * storage models use. There is no bucket, but it adds GoogleMailLimitedScopes. As in the other
 * Google models, RequiredIf ties the service account address and the key paths to
 * GoogleAuthenticationMethod.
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
    public class ConnectionDetailsGoogleVaultModel : ConnectionsDetailsBase, PoweredBy.Domain.Connections.IConnectionDetailsGoogleModel
    {
        public ConnectionDetailsGoogleVaultModel()
        {
        }

        [LocalizedRequired]
        [Localization("Configuration.Export_GoogleApps_DomainName_Name", "Configuration.Export_GoogleApps_DomainName_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [ConnectionConfigMap("GoogleExportDomain", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GMailDomain", PlatformConnectionType.Import)]
        public string DomainName { get; set; }

        /// <summary>
        /// Uses the same Export and Import key names as the Cloud Storage model's AdminUsername.
        /// </summary>
        [LocalizedRequired]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_AdminUsername_Name", "Configuration.Import_GoogleApps_AdminUsername_Description")]
        [IsHashed]
        [ConnectionConfigMap("GoogleExportAdminName", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GMailAdminName", PlatformConnectionType.Import)]
        public string AdminUsername { get; set; }

        /// <summary>
        /// Optional, with the same IgnoreForPlatform platforms and
        /// GoogleExportTestName/GMailTestName keys as the Cloud Storage model.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_TestUsername_Name", "Configuration.Import_GoogleApps_TestUsername_Description")]
        [IgnoreForPlatform(MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.GoogleApps)]
        [ConnectionConfigMap("GoogleExportTestName", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GMailTestName", PlatformConnectionType.Import)]
        public string TestUsername { get; set; }

        /// <summary>
        /// Maps to ExportGoogleServiceAccountEmail and ImportGoogleServiceAccountEmail, and is
        /// required through RequiredIf only when the method is CertificateAuthentication.
        /// </summary>
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Name", "Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Description")]
        [IsHashed]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.CertificateAuthentication)]
        [ConnectionConfigMap("ExportGoogleServiceAccountEmail", PlatformConnectionType.Export)]
        [ConnectionConfigMap("ImportGoogleServiceAccountEmail", PlatformConnectionType.Import)]
        public string ServiceAccountEmailAddress { get; set; }

        /// <summary>
        /// Here the ConnectionConfigMap keys are the same names the File attributes use,
        /// ExportGoogleCertificatePath and ImportGoogleCertificatePath, which is not the case in
        /// the storage models.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_PrivateKeyPath_Name", "Configuration.Import_GoogleApps_PrivateKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.CertificateAuthentication)]
        [File("ExportGoogleCertificatePath", SettingsType.Export, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [File("ImportGoogleCertificatePath", SettingsType.Import, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [ConnectionConfigMap("ExportGoogleCertificatePath", PlatformConnectionType.Export)]
        [ConnectionConfigMap("ImportGoogleCertificatePath", PlatformConnectionType.Import)]
        public string PrivateKeyPath { get; set; }

        /// <summary>
        /// Likewise mapped to ExportGoogleJsonPath and ImportGoogleJsonPath, the File attribute
        /// names, and conditioned on JsonAuthentication.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_JsonKeyPath_Name", "Configuration.Import_GoogleApps_JsonKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.JsonAuthentication)]
        [File("ExportGoogleJsonPath", SettingsType.Export, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [File("ImportGoogleJsonPath", SettingsType.Import, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [ConnectionConfigMap("ExportGoogleJsonPath", PlatformConnectionType.Export)]
        [ConnectionConfigMap("ImportGoogleJsonPath", PlatformConnectionType.Import)]
        public string JsonKeyPath { get; set; }

        /// <summary>
        /// Maps to GoogleExportAuthenticationMethod and GoogleImportAuthenticationMethod; because
        /// the property is named like its enum, nameof in the RequiredIf attributes yields this
        /// property's name.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.GoogleApps_AuthenticationMethod_Desc")]
        [ConnectionConfigMap("GoogleExportAuthenticationMethod", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleImportAuthenticationMethod", PlatformConnectionType.Import)]
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

        /// <summary>
        /// Unlike the other Google models, this is a bool setting, mapped to
        /// GoogleExportMailLimitedScopes and GoogleImportMailLimitedScopes; it is false on a newly
        /// constructed model until set.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Google_Use_Limited_Scopes_Name", "Configuration.Google_Use_Limited_Scopes_Export_Desc")]
        [ConnectionConfigMap("GoogleExportMailLimitedScopes", PlatformConnectionType.Export)]
        [ConnectionConfigMap("GoogleImportMailLimitedScopes", PlatformConnectionType.Import)]
        public bool GoogleMailLimitedScopes { get; set; }
    }
}
