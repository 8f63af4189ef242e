/*
 * Base settings shared by the Google Cloud Storage import and export models and the Takeout export
 * model. The authentication method picks which credentials apply: under Certificate the
 * service-account email and private key path are marked required, under ApplicationDefault the
 * JSON key path is, and the bucket name is marked required in every case. Each key path carries
 * two File attributes, an Export-named key with SettingsType.In and an Import-named key with
 * SettingsType.Out, so one property serves both directions.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using mireza.Migration.Core;
    using PoweredBy.Common.Enums;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleCloudStorageSettingsModel
    {
        private string serviceAccountEmail;
        private string privateKeyPath;
        private GoogleAuthenticationMethod googleAuthenticationMethod;
        private string jsonKeyPath;
        private string bucketName;

        public GoogleCloudStorageSettingsModel() { }

        /// <summary>
        /// The pattern needs a local part of letters, digits and the listed symbols with single
        /// dots between runs, then an "@", one or more dot-ended labels, and a last label of at
        /// least two characters; a domain with no dot after the "@" fails.
        /// </summary>
        [Localization("Configuration.Settings_Google_Cloud_Storage_Service_Account_Email", "Configuration.Settings_Google_Cloud_Storage_Service_Account_Email_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.Certificate)]
        [SettingsSection("AccountDetails")]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        public string ServiceAccountEmail
        {
            get
            {
                return serviceAccountEmail;
            }

            set
            {
                serviceAccountEmail = value;
            }
        }

        [Localization("Configuration.Settings_Google_Cloud_Storage_Private_Key_Path", "Configuration.Settings_Google_Cloud_Storage_Private_Key_Path_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.Certificate)]
        [SettingsSection("AccountDetails")]
        [File("GoogleCloudStoragePrivateKeyPathExport", SettingsType.In, "Configuration.Settings_Google_Cloud_Storage_Private_Key_Path_Description_API", false)]
        [File("GoogleCloudStoragePrivateKeyPathImport", SettingsType.Out, "Configuration.Settings_Google_Cloud_Storage_Private_Key_Path_Description_API", false)]
        public string PrivateKeyPath
        {
            get
            {
                return privateKeyPath;
            }

            set
            {
                privateKeyPath = value;
            }
        }

        /// <summary>
        /// As an enum value type this is never null; a newly built model keeps the enum's zero
        /// value until it is set, and the RequiredIf attributes on the credential properties are
        /// keyed to this value.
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

        [Localization("Configuration.Settings_Google_Cloud_Storage_JSON_Key_Path", "Configuration.Settings_Google_Cloud_Storage_Json_Key_Path_Description")]
        [RequiredIf(nameof(GoogleAuthenticationMethod), GoogleAuthenticationMethod.ApplicationDefault)]
        [SettingsSection("ServiceAccountDetails")]
        [File("GoogleCloudStorageJsonKeyPathExport", SettingsType.In, "Configuration.Settings_Google_Cloud_Storage_Json_Key_Path_Description_API", false)]
        [File("GoogleCloudStorageJsonKeyPathImport", SettingsType.Out, "Configuration.Settings_Google_Cloud_Storage_Json_Key_Path_Description_API", false)]
        public string JsonKeyPath
        {
            get
            {
                return jsonKeyPath;
            }

            set
            {
                jsonKeyPath = value;
            }
        }

        /// <summary>
        /// The character class allows letters, digits, dots, underscores and hyphens, and the *
        /// quantifier also matches an empty string, so only LocalizedRequired catches an empty
        /// name; "my-bucket_1.data" matches, while a name with a space or slash fails.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Google_Cloud_Storage_Bucket_Name", "Configuration.Settings_Google_Cloud_Storage_Bucket_Name_Description")]
        [SettingsSection("GoogleCloudStorageDetails")]
        [LocalizedRegularExpression("^[a-zA-Z0-9._-]*$")]
        public string BucketName
        {
            get
            {
                return this.bucketName;
            }

            set
            {
                this.bucketName = value;
            }
        }
    }
}
