using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Schema;
using mireza.Common;
using mireza.Common.MigrationReadiness;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        #region Office Groups Team Site
        /// <summary>
        /// SharePoint Online Generic Document library name for the Office 365 Group
        /// </summary>
        [MigrationReadiness("Settings_Office365GroupDocumentLibraryName", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Channel Message Library Name", "Destination Platform Migration Settings", 86)]
        public string Office365GroupDocumentLibraryName { get => ccl; set => ccl = value; }

        /// <summary>
        ///     App ID client certificate Path.
        /// </summary>
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("PFX Certificate Path", "Destination Platform Server Settings", 86f)]
        [PersistedFile]
        public string MicrosoftGraphPfxCertificatePath { get => ccm; set => ccm = value; }

        /// <summary>
        ///     App ID client certificate password.
        /// </summary>
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("PFX Certificate Password", "Destination Platform Server Settings", 86f)]
        public string MicrosoftGraphPfxCertificatePassword { get => ccn; set => ccn = value; }

        /// <summary>
        /// New Office 365 Group Email. If the group exists already, specify this email adress in the account mapping and the existing group will be updated.
        /// </summary>
        [MigrationReadiness("Settings_Office365GroupEmail", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Office 365 Group Email", "Destination Platform Server Settings", 86f)]
        public string Office365GroupEmail { get => cco; set => cco = value; }

        /// <summary>
        ///     Microsoft Graph: Specify the number of notifications per client request.
        /// </summary>
        [MigrationReadiness("Settings_MicrosoftGraphPageSize", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Maximum Results Per Request", "Destination Platform Server Settings", 86f)]
        public int MicrosoftGraphPageSize { get => ccp; set => ccp = value; }

        /// <summary>
        /// The connection timeout (in seconds) for requests to the Graph API.
        /// </summary>
        [MigrationReadiness("Settings_MicrosoftGraphTimeout", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Timeout", "Destination Platform Server Settings", 86f)]
        public int MicrosoftGraphTimeout { get => _graphTimeout; set => _graphTimeout = value; }

        /// <summary>
        /// Microsoft Graph: The rate at which Microsoft Graph is retried.
        /// </summary>
        [MigrationReadiness("Settings_MicrosoftGraphRetryCount", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting]
        [ReportingLayout("Retry Count", "Destination Platform Server Settings", 86f)]
        public int MicrosoftGraphRetryCount { get => ccr; set => ccr = value; }
        #endregion        
        #region Exchange Platforms Authentication
        /// <summary>
        ///     Migration Destination migration API test user to be used during migration.
        /// </summary>
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Exchange Test UserName", "Destination Platform Server Settings", 86.1f)]
        public string ExchangeWsTestUserName { get => ccs; set => ccs = value; }

        /// <summary>
        /// This is the retry count for destination mail web-service calls. It is separate from the
        /// Graph and SharePoint retry counts, which share the same report label.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Retry Count", "Destination Platform Server Settings", 95f)]
        public int ExchangeWsRetryCount { get => _exchangeWsMaximumRetries; set => _exchangeWsMaximumRetries = value; }

        /// <summary>
        /// This is a long, unlike the int timeout below, so it can hold larger wait values.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsMaxWaitTime", "Settings_Prefix_Transfer")]
        [ExchangeWsSetting]
        [ReportingLayout("Max Wait Time", "Destination Platform Server Settings", 95.1f)]
        public long ExchangeWsMaxWaitTime { get => ccu; set => ccu = value; }

        /// <summary>
        /// This timeout is independent of the Graph and SharePoint timeouts, so each service is
        /// tuned separately.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsTimeout", "Settings_Prefix_Transfer")]
        [ExchangeWsSetting]
        [ReportingLayout("Timeout", "Destination Platform Server Settings", 96f)]
        public int ExchangeWsTimeout { get => _exchangeWsTimeout; set => _exchangeWsTimeout = value; }

        /// <summary>
        /// The readiness key and report entry describe the effective value returned by the getter,
        /// not necessarily the stored one.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsCredentialMethod", "Settings_Prefix_Authentication")]
        [ExchangeWsSetting]
        [ReportingLayout("Credential Method", "Destination Platform Server Settings", 92f)]
        public ExchangeCredentialMethod ExchangeWsCredentialMethod
        {
            get
            {
                // The stored value is overridden here. With Modern authentication and an Office
                // 365 or Exchange Online Archive import, this getter always returns Impersonation,
                // so whatever was assigned has no effect for those targets. The check reads the
                // ExchangeWsAuthenticationMethod getter, not the backing field, so it also applies
                // when that getter forces Modern.
                if (ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern &&
                    (MigrationPlatformImport == MigrationPlatformImport.Office365 || MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive))
                    return ExchangeCredentialMethod.Impersonation;
                // For every other combination, the value last assigned is returned unchanged.
                return cls;
            }
            set
            {
                // The setter always stores the value, even while the getter overrides it. The
                // stored choice comes back into effect as soon as the platform or authentication
                // method no longer triggers the override.
                cls = value;
            }
        }

        /// <summary>
        /// Reports show the effective value, which may be Modern even if another method was
        /// configured.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsAuthenticationMethod", "Settings_Prefix_Authentication")]
        [ExchangeWsSetting]
        [ReportingLayout("Authentication Method", "Destination Platform Server Settings", 91f)]
        public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethod
        {
            get
            {
                // For the platforms this helper accepts, Modern authentication is forced whatever
                // was assigned. ExchangeWsCredentialMethod depends on this result, so changing
                // this rule also changes which credential method is reported.
                if (PlatformHelper.IsOffice365ExchangeOnlineArchiveImport(MigrationPlatformImport))
                    return ExchangeWSAuthenticationMethod.Modern;
                return clu;
            }
            set
            {
                // The stored value is kept but not returned while the import platform forces
                // Modern authentication.
                clu = value;
            }
        }

        /// <summary>
        /// This is reported next to the authentication method, with a layout order of 91.1 against
        /// 91.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsUseLoggedInCredentials", "Settings_Prefix_Authentication")]
        [ExchangeWsSetting]
        [ReportingLayout("Use Workstation Credentials", "Destination Platform Server Settings", 91.1f)]
        public bool ExchangeWsUseLoggedInCredentials { get => ccw; set => ccw = value; }
        #endregion
        #region Direct EWS URL
        /// <summary>
        /// The URL is sanitized because it may identify the destination server.
        /// </summary>
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Direct Exchange EWS URL", "Destination Platform Server Settings", 90.1f)]
        public string ExchangeWsDirectEWSUrl { get => ccx; set => ccx = value; }
        #endregion
        #region Include Public Folders in User List
        [ExchangeWsSetting]
        [ReportingLayout("Include Public Folders In User List", "Destination Platform Server Settings", 93.1f)]
        public bool ExchangeWsIncludePublicFoldersList { get => ccy; set => ccy = value; }
        #endregion
        #region SharePoint Document Migration
        /// <summary>
        /// The admin URL is marked Sanitize like the other server addresses.
        /// </summary>
        [MigrationReadiness("Settings_SharePointAdminUrl", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("SharePoint Admin Url", "Destination Platform Server Settings", 98f)]
        public string SharePointAdminUrl { get => ccz; set => ccz = value; }

        [MigrationReadiness("Settings_SharePointAdminUrl", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Cloud Deployment", "Destination Platform Server Settings", 98f)]
        public AzureEnvironment AzureEnvironment { get => cda; set => cda = value; }

        [MigrationReadiness("Settings_SharePointHybrid", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Hybrid", "Destination Platform Server Settings", 98f)]
        public bool SharePointHybrid { get => cdb; set => cdb = value; }

        /// <summary>
        /// The version option is stored separately from the on/off switch below. Both are reported.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Previous Document Versions", "Destination Platform Server Settings", 98f)]
        public mireza.Common.DocumentVersions PreviousDocumentVersions { get => _documentVersions; set => _documentVersions = value; }

        [ExchangeWsSetting]
        [ReportingLayout("Document Versions Enabled", "Destination Platform Server Settings", 98f)]
        public bool PreviousDocumentVersionsEnabled { get => cdd; set => cdd = value; }

        [MigrationReadiness("Settings_SharePointOnlineMigrationApi", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Migration Api", "Destination Platform Migration Settings", 98f)]
        public bool SharePointOnlineMigrationApi { get => cde; set => cde = value; }
        /// <summary>
        /// This property has no attributes, so any processing driven by the setting, readiness or
        /// reporting attributes does not see it.
        /// </summary>
        public int SharePointOnlineMigrationApiMaxPackageItems { get => cdf; set => cdf = value; }
        /// <summary>
        /// This is a long, so package sizes above Int32.MaxValue can be held. It carries no
        /// attributes either.
        /// </summary>
        public long SharePointOnlineMigrationApiMaxPackageSize { get => cdg; set => cdg = value; }

        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorage", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage", "Destination Platform Server Settings", 98f)]
        public mireza.Common.SharePointMigrationApiStorage SharePointOnlineMigrationApiStorage { get => cdh; set => cdh = value; }

        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountName", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Storage Account Name", "Destination Platform Server Settings", 98f)]
        public string SharePointOnlineMigrationApiStorageAccountName { get => cdi; set => cdi = value; }

        /// <summary>
        /// The storage account key is marked Encrypt and Sanitize so it is not kept or shown in
        /// plain form.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountKey", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Storage Account Key", "Destination Platform Server Settings", 98f)]
        public string SharePointOnlineMigrationApiStorageAccountKey { get => cdj; set => cdj = value; }

        /// <summary>
        /// This is the backoff, in seconds, between Azure Storage retries for import packages. It
        /// works with the retry count below.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryBackoffSeconds", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Backoff", "Destination Platform Server Settings", 98f)]
        public int SharePointOnlineMigrationApiStorageRetryBackoffSeconds { get => cdk; set => cdk = value; }

        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryCount", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Count", "Destination Platform Server Settings", 98f)]
        public int SharePointOnlineMigrationApiStorageRetryCount { get => cdl; set => cdl = value; }

        /// <summary>
        /// This switch is for export, independent of SharePointOnlineMigrationApi for import. Both
        /// share the report label "Migration Api".
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Migration Api", "Destination Platform Migration Settings", 98f)]
        public bool SharePointOnlineMigrationApiExport { get => cdm; set => cdm = value; }

        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountNameExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Account Name", "Destination Platform Server Settings", 98f)]
        public string SharePointOnlineMigrationApiStorageAccountNameExport { get => cdn; set => cdn = value; }

        /// <summary>
        /// This is the export-side storage key, handled the same way as the import key.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountKeyExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Azure Storage Account Key", "Destination Platform Server Settings", 98f)]
        public string SharePointOnlineMigrationApiStorageAccountKeyExport { get => cdo; set => cdo = value; }

        /// <summary>
        /// This is the export-side counterpart of the import backoff setting, stored separately.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Backoff", "Destination Platform Server Settings", 98f)]
        public int SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport { get => cdp; set => cdp = value; }

        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryCountExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Count", "Destination Platform Server Settings", 98f)]
        public int SharePointOnlineMigrationApiStorageRetryCountExport { get => cdq; set => cdq = value; }

        [MigrationReadiness("Settings_SharePointRetryCount", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("SharePoint Retry Count", "Destination Platform Server Settings", 99f)]
        public int SharePointRetryCount { get => _sharePointRetryCount; set => _sharePointRetryCount = value; }

        [MigrationReadiness("Settings_SharePointTimeout", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("SharePoint Timeout", "Destination Platform Server Settings", 100f)]
        public int SharePointTimeout { get => cds; set => cds = value; }

        [MigrationReadiness("Settings_SharePointProvisionOneDriveSite", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Provision Sites", "Destination Platform Migration Settings", 225f)]
        public bool SharePointProvisionOneDriveSite { get => cdt; set => cdt = value; }


        /// <summary>
        /// This is an int interval used while checking site provisioning. The unit is not given
        /// here.
        /// </summary>
        [MigrationReadiness("Settings_SharePointProvisionSitesTimeoutCheck", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Provision Sites Timeout Check", "Destination Platform Migration Settings", 226f)]
        public int SharePointProvisionSitesTimeoutCheck { get => cdu; set => cdu = value; }

        [ExchangeWsSetting]
        [ReportingLayout("SharePoint Education License", "Destination Platform Migration Settings", 228.2f)]
        public bool SharePointEducationLicense { get => cdv; set => cdv = value; }


        [MigrationReadiness("Settings_SharePointTeamSiteUrl", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Team Sites Url", "Destination Platform Migration Settings", 227f)]
        public string SharePointTeamSiteUrl { get => clq; set => clq = value?.Trim('/'); }        

        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("My Sites Url", "Destination Platform Migration Settings", 227f)]
        public string SharePointMySitesUrlExport { get => cdw; set => cdw = value; }


        [MigrationReadiness("Settings_SharePointTruncateFolder", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Truncate Folders and Files", "Destination Platform Migration Settings", 222f)]
        public bool SharePointTruncateFolder { get => cdx; set => cdx = value; }

        /// <summary>
        ///     Defines (for imports and hybrid target) if permissions are reset on Replace Mode Folders.
        /// </summary>
        [MigrationReadiness("Settings_SharePointPatchPermissions", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Patch Permissions", "Destination Platform Migration Settings", 222f)]
        public bool SharePointPatchPermissions { get => cdy; set => cdy = value; }

        /// <summary>
        ///     Defines if metadata should be imported with documents (update).
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Document Metadata", "Destination Platform Migration Settings", 222f)]
        public bool SharePointDocumentMetadata { get => cdz; set => cdz = value; }

        [MigrationReadiness("Settings_SharePointPreserveFileCreatedModifiedDates", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Preserve File Created and Modified Dates", "Destination Platform Migration Settings", 223f)]
        public bool SharePointPreserveFileCreatedModifiedDates { get => cea; set => cea = value; }

        /// <summary>
        /// This is a GlobalSetting, unlike the web-service settings around it, and it is grouped
        /// under Document Options in reports.
        /// </summary>
        [MigrationReadiness("Settings_SharePointTopLevelFolder", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Top Level Folder", "Document Options", 223.05f)]
        public string SharePointTopLevelFolder { get => ceb; set => ceb = value; }

        /// <summary>
        /// This is also a GlobalSetting, reported under Document Options next to the top level
        /// folder.
        /// </summary>
        [MigrationReadiness("Settings_OrphanedItemsFolder", "Settings_Prefix_Sharepoint")]
        [GlobalSetting]
        [ReportingLayout("Orphan Folder", "Document Options", 223.05f)]
        public string OrphanedItemsFolder { get => cec; set => cec = value; }

        /// <summary>
        /// This controls whether the X-AnchorMailbox header is used on destination mail requests.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsAnchorMailbox", "Settings_Prefix_Transfer")]
        [ExchangeWsSetting]
        [ReportingLayout("Use X-AnchorMailbox Header", "Destination Platform Server Settings", 223.1f)]
        public bool ExchangeWsAnchorMailbox { get => ced; set => ced = value; }
        #endregion 
        /// <summary>
        /// This has a layout order of 0, so it sorts ahead of the other destination migration
        /// settings in reports.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Office Appointment Body Type", "Destination Platform Migration Settings", 0f)]
        public mireza.Common.OfficeAppointmentBodyType OfficeAppointmentBodyType { get => cee; set => cee = value; }
        #region Exchange Export Settings
        /// <summary>
        /// This property has no setting or reporting attributes, so attribute-driven handling does
        /// not include it.
        /// </summary>
        public O365Plan Office365PlanOptionExport { get => cef; set => cef = value; }

        /// <summary>
        /// This has no ReportingLayout, so the export request version takes part in readiness
        /// checks but not in reports.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsRequestVersionExport", "Settings_Prefix_Authentication")]
        [ExchangeWsExportSetting]
        public mireza.Common.ExchangeVersion ExchangeWsRequestVersionExport { get => _exchangeWsVersionExport; set => _exchangeWsVersionExport = value; }

        /// <summary>
        /// This source address is sanitized like the destination URLs.
        /// </summary>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Auto Discovery URL", "Source Platform Server Settings", 31f)]
        public string ExchangeWsAutoDiscoveryUrlExport { get => _exchangeWsAutodiscoverUrlExport; set => _exchangeWsAutodiscoverUrlExport = value; }

        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Admin Name", "Source Platform Server Settings", 29f)]
        public string ExchangeWsAdminNameExport { get => cei; set => cei = value; }

        /// <summary>
        /// The password is marked for encryption and sanitizing. It has no ReportingLayout, so it
        /// does not appear in reports.
        /// </summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAdminPasswordExport { get => cej; set => cej = value; }

        [ExchangeWsExportSetting]
        [ReportingLayout("Client ID", "Source Platform Server Settings", 86f)]
        public string MicrosoftGraphClientIdExport { get => cek; set => cek = value; }

        /// <summary>
        /// The client secret is encrypted and sanitized like the password above. It also has no
        /// ReportingLayout, so it is kept out of reports.
        /// </summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string MicrosoftGraphClientSecretExport { get => cel; set => cel = value; }

        [ExchangeWsSetting]
        [ReportingLayout("Default SharePoint Document Library Name", "Source Platform Server Settings", 86f)]
        public string SharePointDefaultDocumentLibraryNameExport { get => cem; set => cem = value; }

        /// <summary>
        /// This is marked PersistedFile, as is the destination certificate path, so the file path
        /// is treated as a stored file reference.
        /// </summary>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("PFX Certificate Path", "Source Platform Server Settings", 86f)]
        [PersistedFile]
        public string MicrosoftGraphPfxCertificatePathExport { get => cen; set => cen = value; }

        /// <summary>
        /// The source certificate password is encrypted and sanitized like the destination one.
        /// </summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("PFX Certificate Password", "Source Platform Server Settings", 86f)]
        public string MicrosoftGraphPfxCertificatePasswordExport { get => ceo; set => ceo = value; }

        [MigrationReadiness("Settings_Office365GroupEmailExport", "Settings_Prefix_Office_Groups")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Office 365 Group Email", "Source Platform Server Settings", 86f)]
        public string Office365GroupEmailExport { get => cep; set => cep = value; }

        [MigrationReadiness("Settings_MicrosoftGraphPageSizeExport")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Maximum Results Per Request", "Source Platform Server Settings", 86f)]
        public int MicrosoftGraphPageSizeExport { get => ceq; set => ceq = value; }

        [MigrationReadiness("Settings_MicrosoftGraphTimeoutExport", "Settings_Prefix_Office_Groups")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Timeout", "Source Platform Server Settings", 86f)]
        public int MicrosoftGraphTimeoutExport { get => cer; set => cer = value; }

        [MigrationReadiness("Settings_MicrosoftGraphRetryCountExport", "Settings_Prefix_Office_Groups")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Retry Count", "Source Platform Server Settings", 86f)]
        public int MicrosoftGraphRetryCountExport { get => ces; set => ces = value; }
        #endregion
        #region ExchangeWsDomainName
        /// <summary>
        /// This is reported with the source admin settings, ordered just ahead of the admin name at
        /// 28 against 29.
        /// </summary>
        [ExchangeWsExportSetting]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 28f)]
        public string ExchangeWsDomainNameExport { get => _exchangeWsDomainNameExport; set => _exchangeWsDomainNameExport = value; }
        #endregion
    }
}
