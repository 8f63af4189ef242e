/*
 * Base settings for the Google domain models, inherited by GoogleAppsImportModel. The admin
 * username is marked required without condition and must match an email pattern, while the test
 * username has no checks. The authentication method picks the credential set: Certificate marks
 * the service-account email and private key path required, and ApplicationDefault marks the JSON
 * key path required. Both key paths are registered twice through File attributes, an
 * Export-prefixed key with SettingsType.In and an Import-prefixed key with SettingsType.Out.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using mireza.Migration.Core;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleSettingsModel
    {
        private string adminUsername;
        private string testUsername;
        private string serviceAccountEmailAddress;
        private string privateKeyPath;
        private string jsonKeyPath;
        private GoogleAuthenticationMethod googleAuthenticationMethod;

        public GoogleSettingsModel() { }

        /// <summary>
        /// Uses the same email pattern as the service-account address: runs without dots joined by
        /// single dots before the "@", then dot-ended labels and a last label of at least two
        /// characters. A leading, trailing or doubled dot in the local part fails, and so does a
        /// bare user name with no domain.
        /// </summary>
        [LocalizedRequired]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_AdminUsername_Name", "Configuration.Import_GoogleApps_AdminUsername_Description")]
        [SettingsSection("AccountDetails")]
        public string AdminUsername
        {
            get
            {
                return this.adminUsername;
            }

            set
            {
                this.adminUsername = value;
            }
        }

        /// <summary>
        /// Has no required or pattern attribute, unlike AdminUsername, so it may be null or any
        /// text.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_TestUsername_Name", "Configuration.Import_GoogleApps_TestUsername_Description")]
        [SettingsSection("AccountDetails")]
        public string TestUsername
        {
            get
            {
                return this.testUsername;
            }

            set
            {
                this.testUsername = value;
            }
        }

        /// <summary>
        /// The pattern checks any value that is given, but RequiredIf marks the address as needed
        /// only under Certificate authentication; it sits in ServiceAccountDetails, whereas the
        /// Cloud Storage model puts its service-account email in AccountDetails.
        /// </summary>
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Name", "Configuration.Import_GoogleApps_ServiceAccountEmailAddress_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.Certificate)]
        [SettingsSection("ServiceAccountDetails")]
        public string ServiceAccountEmailAddress
        {
            get
            {
                return this.serviceAccountEmailAddress;
            }

            set
            {
                this.serviceAccountEmailAddress = value;
            }
        }

        /// <summary>
        /// The File keys here, ExportGoogleCertificatePath and ImportGoogleCertificatePath, differ
        /// from the Cloud Storage model's keys, so the two models register their key paths
        /// separately even though the property names match.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_PrivateKeyPath_Name", "Configuration.Import_GoogleApps_PrivateKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.Certificate)]
        [SettingsSection("ServiceAccountDetails")]
        [File("ExportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.In, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        [File("ImportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.Out, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
        public string PrivateKeyPath
        {
            get
            {
                return this.privateKeyPath;
            }

            set
            {
                this.privateKeyPath = value;
            }
        }

        /// <summary>
        /// Under ApplicationDefault this is the required credential, and its File keys
        /// (ExportGoogleJsonPath, ImportGoogleJsonPath) are separate from the Cloud Storage model's
        /// JSON key registrations.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_JsonKeyPath_Name", "Configuration.Import_GoogleApps_JsonKeyPath_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.ApplicationDefault)]
        [SettingsSection("ServiceAccountDetails")]
        [File("ExportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.In, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        [File("ImportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.Out, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
        public string JsonKeyPath
        {
            get
            {
                return this.jsonKeyPath;
            }

            set
            {
                this.jsonKeyPath = value;
            }
        }

        /// <summary>
        /// Uses the same localization keys as
        /// GoogleCloudStorageSettingsModel.GoogleAuthenticationMethod; the field starts at the
        /// enum's zero value until set.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.GoogleApps_AuthenticationMethod_Desc")]
        [SettingsSection("ServiceAccountDetails")]
        public GoogleAuthenticationMethod GoogleAuthenticationMethod
        {
            get
            {
                return googleAuthenticationMethod;
            }

            set
            {
                googleAuthenticationMethod = value;
            }
        }
    }
}
