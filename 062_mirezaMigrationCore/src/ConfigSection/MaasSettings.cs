/*
 * Holds the settings of a migration job. These are the endpoints that supply export and import
 * access tokens for Google Apps, Google Cloud Storage and Microsoft; key endpoints with separate
 * import and export secret ids for Azure and Amazon storage; the job type; export and import item
 * types; the Google Vault account identity; and the team drive organizer and permissions. Every
 * property carries MaasSettingsAttribute and is a plain get/set with no checks. Only
 * TeamDrivePermissions sets SerializeAsJson.
 */
using System.Collections.Generic;

using mireza.Migration.Core.MaaS.Models;
using mireza.Migration.Core.RestoreBackup;

namespace mireza.Migration.Core.ConfigSection
{
    public class MaasSettings
    {
        /// <summary>
        /// All string settings start null, so a missing endpoint or secret id shows up as null, not
        /// as an empty string.
        /// </summary>
        private string _googleAppsExportAccessTokenObtainEndpoint;

        private string _googleAppsImportAccessTokenObtainEndpoint;

        private string _googleCloudStorageExportAccessTokenObtainEndpoint;

        private string _googleCloudStorageImportAccessTokenObtainEndpoint;

        /// <summary>
        /// Azure and Amazon each pair one key endpoint with separate import and export secret ids,
        /// whereas the Google and Microsoft entries are only export/import endpoint pairs.
        /// </summary>
        private string _azureStorageKeyObtainEndpoint;

        private string _azureStorageImportSecretId;

        private string _azureStorageExportSecretId;

        private string _microsoftExportAccessTokenObtainEndpoint;

        private string _microsoftImportAccessTokenObtainEndpoint;

        /// <summary>
        /// Enum fields such as _jobType, _exportItemType and _importItemType hold the value 0 of
        /// their enum type until assigned, so there is no separate unset state to test for.
        /// </summary>
        private MigrationJobType _jobType;

        /// <summary>
        /// False until a caller sets it.
        /// </summary>
        private bool _authBasedOnCertificate;

        private string _googleVaultAccountIdentity;

        /// <summary>
        /// Each direction has its own item type, so the export side and the import side can be set
        /// independently.
        /// </summary>
        private UserType _exportItemType;

        private UserType _importItemType;

        /// <summary>
        /// The organizer id and email are stored independently; nothing in this class keeps them
        /// consistent with each other.
        /// </summary>
        private string _teamDriveOrganizerId;

        private string _teamDriveOrganizerEmail;

        /// <summary>
        /// Starts as an empty list, unlike the string settings, which start null, so a reader can
        /// enumerate it without a null check unless a caller assigns null.
        /// </summary>
        private List<Permission> _teamDrivePermissions = new List<Permission>();

        private string _amazonStorageKeyObtainEndpoint;

        private string _amazonStorageImportSecretId;

        private string _amazonStorageExportSecretId;

        public MaasSettings()
        {

        }

        [MaasSettingsAttribute]
        public string GoogleAppsExportAccessTokenObtainEndpoint
        {
            get => this._googleAppsExportAccessTokenObtainEndpoint;
            set => this._googleAppsExportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string GoogleAppsImportAccessTokenObtainEndpoint
        {
            get => this._googleAppsImportAccessTokenObtainEndpoint;
            set => this._googleAppsImportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string GoogleCloudStorageExportAccessTokenObtainEndpoint
        {
            get => this._googleCloudStorageExportAccessTokenObtainEndpoint;
            set => this._googleCloudStorageExportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string GoogleCloudStorageImportAccessTokenObtainEndpoint
        {
            get => this._googleCloudStorageImportAccessTokenObtainEndpoint;
            set => this._googleCloudStorageImportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string AzureStorageKeyObtainEndpoint
        {
            get => this._azureStorageKeyObtainEndpoint;
            set => this._azureStorageKeyObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string AzureStorageImportSecretId
        {
            get => this._azureStorageImportSecretId;
            set => this._azureStorageImportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string AzureStorageExportSecretId
        {
            get => this._azureStorageExportSecretId;
            set => this._azureStorageExportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string MicrosoftExportAccessTokenObtainEndpoint
        {
            get => this._microsoftExportAccessTokenObtainEndpoint;
            set => this._microsoftExportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string MicrosoftImportAccessTokenObtainEndpoint
        {
            get => this._microsoftImportAccessTokenObtainEndpoint;
            set => this._microsoftImportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public MigrationJobType JobType
        {
            get => this._jobType;
            set => this._jobType = value;
        }

        [MaasSettingsAttribute]
        public bool AuthBasedOnCertificate
        {
            get => this._authBasedOnCertificate;
            set => this._authBasedOnCertificate = value;
        }

        [MaasSettingsAttribute]
        public string GoogleVaultAccountIdentity
        {
            get => this._googleVaultAccountIdentity;
            set => this._googleVaultAccountIdentity = value;
        }

        [MaasSettingsAttribute]
        public UserType ExportItemType
        {
            get => this._exportItemType;
            set => this._exportItemType = value;
        }

        [MaasSettingsAttribute]
        public UserType ImportItemType
        {
            get => this._importItemType;
            set => this._importItemType = value;
        }

        [MaasSettingsAttribute]
        public string TeamDriveOrganizerId
        {
            get => this._teamDriveOrganizerId;
            set => this._teamDriveOrganizerId = value;
        }

        [MaasSettingsAttribute]
        public string TeamDriveOrganizerEmail
        {
            get => this._teamDriveOrganizerEmail;
            set => this._teamDriveOrganizerEmail = value;
        }

        /// <summary>
        /// The only setting flagged SerializeAsJson = true, and the only list among these settings;
        /// the setter keeps the caller's list by reference.
        /// </summary>
        [MaasSettingsAttribute(SerializeAsJson = true)]
        public List<Permission> TeamDrivePermissions
        {
            get => this._teamDrivePermissions;
            set => this._teamDrivePermissions = value;
        }

        [MaasSettingsAttribute]
        public string AmazonStorageKeyObtainEndpoint
        {
            get => this._amazonStorageKeyObtainEndpoint;
            set => this._amazonStorageKeyObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string AmazonStorageImportSecretId
        {
            get => this._amazonStorageImportSecretId;
            set => this._amazonStorageImportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string AmazonStorageExportSecretId
        {
            get => this._amazonStorageExportSecretId;
            set => this._amazonStorageExportSecretId = value;
        }
    }
}
