/*
 * Holds Google account connection settings for either direction, since every property carries one
 * ConnectionConfigMap key for EXPORT and one for IMPORT. GoogleAuthenticationMethod drives
 * conditional validation: RequiredIf ties the service account email and the private key path to
 * ServiceAccount, and ties the JSON key path to ServiceAccountWithJson. Only AdminUsername and
 * ServiceAccountEmailAddress are marked IsHashed, so they are the only values of this model that
 * GetHash reads, lowercased.
 */
using System;

using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using PoweredBy.MigrationInterface;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionGoogleSettingsBaseModel : ConnectionsDetailsBase
    {
        #region Constructor

        public ConnectionGoogleSettingsBaseModel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The admin username is always required, must be email-shaped, and has both an export key
        /// and an import key.
        /// </summary>
        [LocalizedRequiredAttribute]
        [LocalizedRegularExpressionAttribute(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [LocalizationAttribute("Configuration.Import_GoogleApps_AdminUsername_Name", "Configuration.Import_GoogleApps_AdminUsername_Description")]
        [IsHashed]
        [ConnectionConfigMap("GoogleExportAdminName", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("GMailAdminName", PlatformConnectionType.IMPORT)]
        public string AdminUsername { get; set; }

        /// <summary>
        /// The test username has no validation or IsHashed attribute, so it is optional and
        /// changing it leaves GetHash unchanged.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_TestUsername_Name", "Configuration.Import_GoogleApps_TestUsername_Description")]
        [ConnectionConfigMap("GoogleExportTestName", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("GMailTestName", PlatformConnectionType.IMPORT)]
        public string TestUsername { get; set; }

        /// <summary>
        /// Required only when GoogleAuthenticationMethod is ServiceAccount. Because the field is
        /// hashed, switching to another service account changes GetHash.
        /// </summary>
        [LocalizedRegularExpressionAttribute(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [LocalizationAttribute("Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Name", "Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Description")]
        [IsHashed]
        [RequiredIf("GoogleAuthenticationMethod", GoogleAuthenticationMethod.ServiceAccount)]
        [ConnectionConfigMap("ExportGoogleServiceAccountEmail", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("ImportGoogleServiceAccountEmail", PlatformConnectionType.IMPORT)]
        public string ServiceAccountEmailAddress { get; set; }

        /// <summary>
        /// Required only for ServiceAccount. The two File attributes give a settings key for each
        /// SettingsType, match the ConnectionConfigMap keys below and share one description key.
        /// The path is not hashed, so pointing to another key file keeps the same hash.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_PrivateKeyPath_Name", "Configuration.Import_GoogleApps_PrivateKeyPath_Description")]
        [RequiredIf("GoogleAuthenticationMethod", GoogleAuthenticationMethod.ServiceAccount)]
        [File("ExportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.EXPORT, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API")]
        [File("ImportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.IMPORT, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API")]
        [ConnectionConfigMap("ExportGoogleCertificatePath", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("ImportGoogleCertificatePath", PlatformConnectionType.IMPORT)]
        public string PrivateKeyPath { get; set; }

        /// <summary>
        /// Same shape as PrivateKeyPath but required only for ServiceAccountWithJson. For any one
        /// method, at most one of the two key paths is required.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_JsonKeyPath_Name", "Configuration.Import_GoogleApps_JsonKeyPath_Description")]
        [RequiredIf("GoogleAuthenticationMethod", GoogleAuthenticationMethod.ServiceAccountWithJson)]
        [File("ExportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.EXPORT, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API")]
        [File("ImportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.IMPORT, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API")]
        [ConnectionConfigMap("ExportGoogleJsonPath", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("ImportGoogleJsonPath", PlatformConnectionType.IMPORT)]
        public string JsonKeyPath { get; set; }

        /// <summary>
        /// Always required. Its value is what the RequiredIf attributes above compare against, and
        /// it is not hashed.
        /// </summary>
        [LocalizedRequiredAttribute]
        [LocalizationAttribute("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.GoogleApps_AuthenticationMethod_Desc")]
        [ConnectionConfigMap("GoogleExportAuthenticationMethod", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("GoogleImportAuthenticationMethod", PlatformConnectionType.IMPORT)]
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

        /// <summary>
        /// A required flag mapped for both directions. It is also left out of the hash.
        /// </summary>
        [LocalizedRequiredAttribute]
        [LocalizationAttribute("Configuration.Google_Use_Limited_Scopes_Name", "Configuration.Google_Use_Limited_Scopes_Export_Desc")]
        [ConnectionConfigMap("GoogleExportMailLimitedScopes", PlatformConnectionType.EXPORT)]
        [ConnectionConfigMap("GoogleImportMailLimitedScopes", PlatformConnectionType.IMPORT)]
        public bool GoogleMailLimitedScopes { get; set; }
        #endregion
    }
}
