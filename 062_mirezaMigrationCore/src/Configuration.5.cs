using System;
using System.Collections.Generic;

using mireza.Common;
using mireza.Common.MigrationReadiness;


namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        #region Exchange WebServices

        /// <value>Gets or sets the export test email</value>
        /// <userdoc>
        /// <para>This is the email address used to test export mailbox access.</para>
        /// <para>It will also be used to test the impersonation access rights and rights to migrate messages of the account used to impersonate export mailboxes.</para>
        /// <para>The account used to impersonate the export mailboxes will always be authenticated first, regardless of the selected authentication method.</para></userdoc>
        [ExchangeWsExportSetting]
        [ReportingLayout("Test User Name", "Source Platform Server Settings", 28.1f)]
        public string ExchangeWsTestUserNameExport { get => ceu; set => ceu = value; }

        /// <summary>
        /// This property has no ReportingLayout-independent doc block. Its readiness entry is
        /// grouped under public folders rather than authentication, and its report order of 28.2
        /// places it directly after the test user name at 28.1.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsPublicFolderUserNameExport", "Settings_Prefix_Public_Folders")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Public Folder User Name", "Source Platform Server Settings", 28.2f)]
        public string ExchangeWsPublicFolderUserNameExport { get => cev; set => cev = value; }

        /// <value>Gets or sets retry count for the export EWS server requests</value>
        /// <userdoc>
        /// <para>This is the number of times the tool will attempt to connect and execute a request against the target mailbox server.</para>
        /// </userdoc>
        [MigrationReadiness("Settings_ExchangeWsRetryCountExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Retry Count", "Source Platform Server Settings", 36.0f)]
        public int ExchangeWsRetryCountExport { get => _exchangeWsMaximumRetriesExport; set => _exchangeWsMaximumRetriesExport = value; }

        /// <value>Gets or sets max wait time for the export EWS server back-off</value>
        /// <userdoc>
        /// <para>This is the maximum time in milliseconds the tool will wait when the server responds with a back-off command (too many requests detected).</para>
        /// <para>This value can never exceed 86400000 milliseconds (24 hours)</para>
        /// </userdoc>
        [MigrationReadiness("Settings_ExchangeWsMaxWaitTimeExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Max Wait Time", "Source Platform Server Settings", 36.1f)]
        public long  ExchangeWsMaxWaitTimeExport { get => cex; set => cex = value; }

        /// <value>Gets or sets timeout for the export EWS server requests</value>
        /// <userdoc>This is the maximum number of seconds before the export EWS server request is considered to have failed due to connectivity issues or the request being too big.</userdoc>
        [MigrationReadiness("Settings_ExchangeWsTimeoutExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Timeout", "Source Platform Server Settings", 37.0f)]
        public int ExchangeWsTimeoutExport { get => _exchangeWsTimeoutExport; set => _exchangeWsTimeoutExport = value; }

        /// <value>What credential method to send through for Exchange Web Service Export</value>
        /// <userdoc>
        /// <para>What method to use to authenticate when connecting to the export EWS server</para>
        /// <para>Impersonation, the credentials will be used to integrate with Microsoft's Impersonation service to obtain Domain credentials to the export mailboxes in the case or migrating from premise to SharePoint online</para>
        /// <para>Explicit, the credentials will be used directly to authenticate to the export Exchange Web Service</para>
        /// </userdoc>
        [MigrationReadiness("Settings_ExchangeWsCredentialMethodExport", "Settings_Prefix_Authentication")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Credential Method", "Source Platform Server Settings", 33.0f)]
        public ExchangeCredentialMethod ExchangeWsCredentialMethodExport
        {
            // The getter ignores the stored value when the migration platform is an Office 365
            // Exchange Online archive export and always reports Impersonation in that case.
            // Readiness checks, reports and connection code therefore see Impersonation for that
            // platform whatever the user picked. The stored field is still kept, so the override
            // applies only while the platform stays the same.
            get => PlatformHelper.IsOffice365ExchangeOnlineArchiveExport(MigrationPlatform) // O365
                ? ExchangeCredentialMethod.Impersonation : clr;
            // The setter always stores the value, even while the getter is overriding it. If the
            // platform later changes away from the Office 365 archive export, the value chosen
            // earlier comes back. Reading this property right after setting it can return a
            // different value than the one written.
            set => clr = value;
        }

        /// <value>Gets or sets the Authentication method used for the export EWS requests</value>
        /// <userdoc><para>This Is the authentication method used when connecting to an Exchange EWS endpoint. Only choose Modern authentication if your solution has been configured with a certificate for external access using this tool.</para>
        /// <para><b>Basic</b> authentication uses existing user name and password</para>
        /// <para><b>Modern</b> authentication uses tokens. This requires the solution to use your own Azure application</para></userdoc>
        [ExchangeWsExportSetting]
        [ReportingLayout("Authentication Method", "Source Platform Server Settings", 32.0f)]
        public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethodExport
        {
            // This works like the credential method above. For an Office 365 Exchange Online
            // archive export, the getter always reports Modern authentication and ignores the
            // stored value. Basic authentication is never reported for that platform, even if it
            // was saved.
            get => PlatformHelper.IsOffice365ExchangeOnlineArchiveExport(MigrationPlatform) // O365
                ? ExchangeWSAuthenticationMethod.Modern : clv;
            // The setter writes the field without checking the platform. A Basic value saved while
            // the override is active stays hidden until the platform changes, and then it takes
            // effect again.
            set => clv = value;
        }

        /// <value>Gets or sets whether or not the workstation credentials should be used when connecting to export EWS</value>
        /// <userdoc><para>If you select Modern authentication, you must enter a valid Azure user id and password registered within the Azure tennant where your application is registered.</para>
        /// <para>If your Azure tennant does not contain the Office 365 source tenant, you must enter both your Office 365 account in <b>Test User Name</b> and valid Azure user id and password <b>Test Password</b>.</para>
        /// <para>If you select Basic authentication, you must enter a user name containing valid export mailboxes and a password.</para>
        /// <para>If you select Local authentication, you must select to use your workstation's EWS credentials.</para></userdoc>
        [MigrationReadiness("Settings_ExchangeWsUseLoggedInCredentialsExport", "Settings_Prefix_Authentication")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Use Workstation Credentials", "Source Platform Server Settings", 32.1f)]
        public bool ExchangeWsUseLoggedInCredentialsExport { get => cez; set => cez = value; }

        /// <value>Gets or sets the direct EWS URL to the export EWS endpoint</value>
        /// <userdoc><para>This is the direct URL to Exchange export EWS endpoint.</para>
        /// <para>If this is provided, the tool will not perform auto-discovery to find it. Clear this to force the auto-discovery.</para></userdoc>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Direct Exchange EWS URL", "Source Platform Server Settings", 31.1f)]
        public string ExchangeWsDirectEWSUrlExport { get => cfa; set => cfa = value; }

        /// <value>Should the export include public folders as part of the mailbox list</value>
        /// <userdoc><para>This is flag indicating whether or not the tool should process and include public folders as a mailbox in its overall export.</para>
        /// <para>NOTE: this does not migrate public folders</para></userdoc>
        [MigrationReadiness("Settings_ExchangeWsIncludePublicFoldersListExport", "Settings_Prefix_Public_Folders")]
        [ExchangeWsSetting]
        [ReportingLayout("Include Public Folders List", "Source Platform Server Settings", 32.2f)]
        public bool ExchangeWsIncludePublicFoldersListExport { get => cfb; set => cfb = value; }

        /// <value>SharePoint Admin Url containing SharePoint export data</value>
        /// <userdoc><para>This is the URL the SharePoint administrators use to manage user's OneDrive mySites.</para>
        /// <para>Normally this would be (HTTPS requests will be preferred automatically):</para>
        /// <para>https://&lt;tenant&gt;-admin.sharepoint.com</para></userdoc>
        [MigrationReadiness("Settings_SharePointAdminUrlExport", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("SharePoint Admin Url", "Source Platform Server Settings", 38)]
        public string SharePointAdminUrlExport { get => cfc; set => cfc = value; }

        /// <value>What SharePoint azure deployment model to use to connect for exporting</value>
        /// <userdoc>
        /// <para>The SharePoint Azure deployment model to use to connect for export</para>
        /// <para>Some tenants are deployed using different layers of isolation.  These environments also known as containers.  In the context of SharePoint Online, the environment refers to a group (Global / Geo) or individual nations or governmental entities.</para>
        /// </userdoc>
        [MigrationReadiness("Settings_Cloud_Deployment_Export", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Cloud Deployment", "Source Platform Server Settings", 38)]
        public AzureEnvironment AzureEnvironmentExport
        {
            // This is a plain read with no platform override, unlike the credential and
            // authentication getters above. It shares orderOfAppearance 38 with the SharePoint
            // admin URL, so the two rows' relative order in a report depends on how equal keys are
            // sorted.
            get => cfd;
            // The value is stored as given, with no check that it matches the domain suffix of the
            // admin or My Sites URLs. Keeping the deployment model and those URLs consistent
            // depends on whoever sets them.
            set => cfd = value;
        }

        /// <value>Gets or sets whether or not the target SharePoint Online requires a hybrid setup only</value>
        /// <userdoc>For clients that have a hybrid setup, this needs to be set so that we import and publish to the modern team sites always.</userdoc>
        [MigrationReadiness("Settings_SharePointHybridExport", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Hybrid", "Destination Platform Server Settings", 98)]
        public bool SharePointHybridExport { get => cfe; set => cfe = value; }

        /// <value>Gets or sets retry count for the export SharePoint server requests</value>
        /// <userdoc>
        /// <para>This is the number of times the solution will attempt to return a failed CSOM Web API SharePoint server request.</para>
        /// <para>This will not include WebDAV content migration - only Web API requests</para>
        /// </userdoc>
        [MigrationReadiness("Settings_SharePointRetryCountExport", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("SharePoint Retry Count", "Source Platform Server Settings", 39.0f)]
        public int SharePointRetryCountExport { get => cff; set => cff = value; }

        /// <value>Gets or sets timeout for the export SharePoint server requests</value>
        /// <userdoc>This is the maximum number of seconds before the export SharePoint server request is considered to have failed due to connectivity issues or the request being too big.</userdoc>
        [MigrationReadiness("Settings_SharePointTimeoutExport", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("SharePoint Timeout", "Source Platform Server Settings", 40.0f)]
        public int SharePointTimeoutExport { get => cfg; set => cfg = value; }

        #region SharePoint Impersonation

        /// <value>The team site url to export</value>
        /// <userdoc>The team site url to export.</userdoc>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Team Sites Url", "Source Platform Migration Settings", 192)]
        public string SharePointTeamSiteUrlExport { get => clp; set => clp = value?.Trim('/'); }

        /// <value>The OneDrive My Sites url to export</value>
        /// <userdoc><para>The OneDrive My Sites url to export from - Normally this would be:</para>
        /// <para>uk - https://&lt;tenant&gt;-my.sharepoint.co.uk</para>
        /// <para>US and SL Government - https://&lt;tenant&gt;-my.sharepoint.us</para>
        /// <para>Germany - https://&lt;tenant&gt;-my.sharepoint.de</para>
        /// <para>China - https://&lt;tenant&gt;-my.sharepoint.cn</para>
        /// <para>Azure - https://&lt;tenant&gt;-my.sharepoint.com</para>
        /// </userdoc>
        [MigrationReadiness("Settings_SharePointMySitesUrl")]
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("My Sites Url", "Source Platform Migration Settings", 192)]
        public string SharePointMySitesUrl { get => cfh; set => cfh = value; }

        /// <value>The size of each batch to pull from SharePoint</value>
        /// <userdoc>This solution uses this value for sampling the SharePoint collections prior to performing the bulk of the exports.  With this many objects the solution migrates in batches.  Each batch will contain the specified number of objects.  The solution will process one batch at a time for each SharePoint objects.  In most cases the larger the number the faster the export.</userdoc>
        [ExchangeWsExportSetting]
        [ReportingLayout("Export Batch Size", "Source Platform Migration Settings", 195.5f)]
        public int SharePointBatchSizeExport { get => cfi; set => cfi = value; }

        /// <value>Should the tool use X-AnchorMailbox header on EWS requests</value>
        /// <userdoc>
        /// <para>This is the most effective way to impersonate a user and get to their mailbox.</para>
        /// <para>Set this to true as it results in increased throughout to the mailboxes</para></userdoc>
        [MigrationReadiness("Settings_ExchangeWsAnchorMailboxExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Use X-AnchorMailbox Header", "Source Platform Server Settings", 192.1f)]
        public bool ExchangeWsAnchorMailboxExport { get => cfj; set => cfj = value; }

        /// <value>What to do with Recoverable Items folder of the mailbox</value>
        /// <userdoc>
        /// <para>This determines how the tool will migrate the recoverable items of a user mailbox.</para>
        /// <para>Skip</para>
        /// <para>Label Folder: is to put recoverable items in a folder called "Recoverable Folder"</para>
        /// <para>Categorize Messages: is to place recoverable items directly into the account's messages with a specified "Recoverable Items Label"</para>
        /// </userdoc>
        [MigrationReadiness("Settings_ExchangeWsIncludeRecoverableMailItems", "Settings_Prefix_Email")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Include Recoverable Mail Items", "Source Platform Server Settings", 192.2f)]
        public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems { get => cfk; set => cfk = value; }

        /// <value>Optionally used classify the recoverable items that the tool will place inside target user accounts</value>
        /// <userdoc>
        /// <para>This is optional and is used when to decide where recoverable items are stored into the target.</para>
        /// <para>When specified as a folder, this is the target folder that recoverable items will be placed into.</para>
        /// <para>When specified as a category, this is the category used to decide where the recoverable items will be stored.</para>
        /// <para>When not specified, this defaults to "Recoverable Folder"</para>
        /// </userdoc>
        [MigrationReadiness("Settings_ExchangeWsRecoverableMailItemsLabel", "Settings_Prefix_Email")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Recoverable Mail Items Label/Category", "Source Platform Server Settings", 192.3f)]
        public string ExchangeWsRecoverableMailItemsLabel { get => cfl; set => cfl = value; }

        /// <value>Document Sharing mode for exported SharePoint Team Sites and OneDrive sites</value>
        /// <userdoc>This determines how the solution will handle document sharing, when shared with email addresses that do not exist in either Office 365 or Active Directory.
        /// <para><b>Share Orphan - Partial Support</b> These actions are skipped as no email addresses are valid.</para>
        /// <para><b>Share Orphan - Full Support</b> This will share with email addresses - not found in Office 365 - unrecognized (sADAccountNotFound) addresses.</para>
        /// <para><b>Notify Orphan -  Not Supported</b> When a user's email address is found in the list of orphaned email addresses, the solution sends a notification email to the document owner indicating the share-with-email address does not exist.</para>
        /// </userdoc>
        [MigrationReadiness("Settings_SharePointDocumentSharingType", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Document Sharing", "Source Platform Migration Settings", 195)]
        public DocumentEmailSharingType SharePointDocumentSharingType { get => cfm; set => cfm = value; }

        /// <value>Include Team Sites User List</value>
        /// <userdoc>Options to Include Team Sites User List.</userdoc>
        [MigrationReadiness("Settings_SharePointIncludeTeamSitesUserListExport", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Include Classic Team Sites User List Export", "Source Platform Migration Settings", 194)]
        public bool SharePointIncludeTeamSitesUserListExport { get => cfn; set => cfn = value; }


        #endregion
        #endregion

        #region IMAP

        /// <value>Identify the address to your IMAP export server</value>
        /// <userdoc>This is typical the http or https address of your IMAP server.  Do not enter a URL that your admin portal uses.</userdoc>
        [ImapSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 54)]
        public string ImapServerAddress { get => _imapServerAddress; set => _imapServerAddress = value; }

        /// <value>Identify your IMAP export server port</value>
        /// <userdoc>This is typically port 993 for SSL or 143 otherwise.  Do not enter a URL that your admin portal uses.</userdoc>
        [ImapSetting]
        [ReportingLayout("Server Port", "Source Platform Server Settings", 55)]
        public int ImapServerPort { get => _imapPort; set => _imapPort = value; }

        /// <value>The Administrator name that should be used to connect to the IMAP export server</value>
        /// <userdoc>This is the administrator-like user used to read all mailbox folders, contents, and identify the user's name.  Failure to have administrator rights will result in the migration not reading email, calendar, and source data.<para>Do not enter localhost or a URL that your admin portal uses.</para></userdoc>
        [ImapSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name", "Source Platform Server Settings", 57)]
        public string ImapAdminName { get => _imapAdminUser; set => _imapAdminUser = value; }

        /// <value>The Administrator password used to login into the admin name specified for export</value>
        /// <userdoc>The Administrator password used to login into the admin name specified for export</userdoc>
        [ImapSetting(Encrypt = true, Sanitize = true)]
        public string ImapAdminPassword { get => _imapAdminPassword; set => _imapAdminPassword = value; }

        /// <value>Gets or sets a flag indicating whether or not to use SSL connections</value>
        /// <userdoc>This indicates if you wish to connect to the IMAP server using SSL.</userdoc>
        [MigrationReadiness("Settings_ImapSSL", "Settings_Prefix_Server")]
        [ImapSetting]
        [ReportingLayout("Use SSL", "Source Platform Server Settings", 56)]
        public bool ImapSSL { get => cfs; set => cfs = value; }

        /// <value>Gets or sets the Authentication method used for IMAP requests</value>
        /// <userdoc><para>This Is the authentication method used when connecting with IMAP. <b>IMAP Basic</b> authentication uses existing user name and password</para>
        /// <para><b>Modern</b> is not supported</para>
        /// </userdoc>
		[MigrationReadiness("Settings_ImapAuthentication", "Settings_Prefix_Server")]
		[ImapSetting]
		[ReportingLayout("Authentication", "Source Platform Server Settings", 58)]
        public ImapAuthentication ImapAuthentication { get => _imapAuthentication; set => _imapAuthentication = value; }

        /// <value>The Impersonation Email address identifying the email address to test the impersonation rights</value>
        /// <userdoc>The Impersonation Email address identifying the email address to test the impersonation rights</userdoc>
		[MigrationReadiness("Settings_ImapTestName", "Settings_Prefix_Test")]
		[ImapSetting(Sanitize = true)]
		[ReportingLayout("Test User Name", "Source Platform Server Settings", 60)]
        public string ImapTestName { get => cfu; set => cfu = value; }

        /// <value>The Impersonation test user password used to login into the admin name specified for export</value>
        /// <userdoc>The Impersonation test user password used to login into the admin name specified for export</userdoc>
		[MigrationReadiness("Settings_ImapTestPassword", "Settings_Prefix_Test")]
		[ImapSetting(Encrypt = true, Sanitize = true)]
        public string ImapTestPassword { get => cfv; set => cfv = value; }

        /// <value>Gets or sets the connection timeout for IMAP server connections</value>
        /// <userdoc>This is the maximum number of seconds to establish a connection to the IMAP server before the migration registers a timeout and moves on.</userdoc>
		[MigrationReadiness("Settings_ImapServerConnectTimeout", "Settings_Prefix_Timeout")]
		[ImapSetting]
		[ReportingLayout("Connect Timeout", "Source Platform Server Settings", 60.1f)]
        public int ImapServerConnectTimeout { get => _imapConnectionTimeout; set => _imapConnectionTimeout = value; }

        /// <value>Gets or sets the Read timeout for IMAP server</value>
        /// <userdoc>This is the maximum number of seconds to read from an open connection to the IMAP server before the migration registers a timeout and moves on.</userdoc>
		[MigrationReadiness("Settings_ImapServerReadTimeout", "Settings_Prefix_Timeout")]
		[ImapSetting]
		[ReportingLayout("Read Timeout", "Source Platform Server Settings", 60.2f)]
        public int ImapServerReadTimeout { get => _imapCommandTimeout; set => _imapCommandTimeout = value; }

        #endregion

        #region Oracle Communications
        /// <value>Identify the export address of your server</value>
        /// <userdoc>This is typical the http or https address of your export server.  Do not enter a URL that your admin portal uses.</userdoc>
        [OracleCommunicationsSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 54)]
        public string OracleCommunicationsServerAddress { get => _oracleCommunicationsServerAddress; set => _oracleCommunicationsServerAddress = value; }

        /// <value>Identify the IMAP port used by your export server</value>
        /// <userdoc>This is typically port 143. Do not enter a URL that your admin portal uses.</userdoc>
        [OracleCommunicationsSetting]
        [ReportingLayout("Server Port", "Source Platform Server Settings", 55)]
        public int OracleCommunicationsServerPort { get => cfz; set => cfz = value; }

        /// <value>The Administrator name that should be used to connect to the server</value>
        /// <userdoc>This is the administrator-like user used to read all mailbox folders, contents, and identify the user's name.  Failure to have administrator rights will result in the migration not reading email, calendar, and source data.<para>Do not enter localhost or a URL that your admin portal uses.</para></userdoc>
        [OracleCommunicationsSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name", "Source Platform Server Settings", 57)]
        public string OracleCommunicationsAdminName { get => _oracleCommunicationsAdminUser; set => _oracleCommunicationsAdminUser = value; }

        /// <value>The Administrator password used to login into the admin name specified for export</value>
        /// <userdoc>The Administrator password used to login into the admin name specified for export</userdoc>
        [OracleCommunicationsSetting(Encrypt = true, Sanitize = true)]
        public string OracleCommunicationsAdminPassword { get => cgb; set => cgb = value; }

        /// <value>Gets or sets a flag indicating whether or not to use SSL connections</value>
        /// <userdoc>This indicates if you wish to connect to the IMAP export Server SSL Port 993 instead of the non-SSL Port 143.</userdoc>
        [MigrationReadiness("Settings_OracleCommunicationsSSL", "Settings_Prefix_Server")]
        [OracleCommunicationsSetting]
        [ReportingLayout("Use SSL", "Source Platform Server Settings", 56)]
        public bool OracleCommunicationsSSL { get => cgc; set => cgc = value; }

        /// <value>Gets or sets the Authentication method used for Oracle Communications admin rights</value>
        /// <userdoc><para>This Is the authentication method used when connecting with admin rights. <b>IMAP Basic</b> authentication uses existing user name and password</para></userdoc>
		[MigrationReadiness("Settings_OracleCommunicationsAuthentication", "Settings_Prefix_Server")]
		[OracleCommunicationsSetting]
		[ReportingLayout("Authentication", "Source Platform Server Settings", 58)]
        public ImapAuthentication OracleCommunicationsAuthentication { get => cgd; set => cgd = value; }

        /// <value>The Impersonation Email address identifying the email address to test the administrator rights</value>
        /// <userdoc>The Impersonation Email address identifying the email address to test the administrator rights</userdoc>
		[MigrationReadiness("Settings_OracleCommunicationsTestName", "Settings_Prefix_Test")]
		[OracleCommunicationsSetting(Sanitize = true)]
		[ReportingLayout("Test User Name", "Source Platform Server Settings", 60)]
        public string OracleCommunicationsTestName { get => cge; set => cge = value; }

        /// <value>The Impersonation test user password used to login into the admin name specified for export</value>
        /// <userdoc>The Impersonation test user password used to login into the admin name specified for export</userdoc>
		[MigrationReadiness("Settings_OracleCommunicationsTestPassword", "Settings_Prefix_Test")]
		[OracleCommunicationsSetting(Encrypt = true, Sanitize = true)]
        public string OracleCommunicationsTestPassword { get => cgf; set => cgf = value; }

        /// <value>Gets or sets the connection timeout for server connections</value>
        /// <userdoc>This is the maximum number of seconds to establish a connection to the server before the migration registers a timeout and moves on.</userdoc>
		[MigrationReadiness("Settings_OracleCommunicationsServerConnectTimeout", "Settings_Prefix_Timeout")]
		[OracleCommunicationsSetting]
		[ReportingLayout("Connect Timeout", "Source Platform Server Settings", 60.1f)]
        public int OracleCommunicationsServerConnectTimeout { get => cgg; set => cgg = value; }

        /// <value>Gets or sets the read timeout for server</value>
        /// <userdoc>This is the maximum number of seconds to read from an open connection to the server before the migration registers a timeout and moves on.</userdoc>
		[MigrationReadiness("Settings_OracleCommunicationsServerReadTimeout", "Settings_Prefix_Timeout")]
		[OracleCommunicationsSetting]
		[ReportingLayout("Read Timeout", "Source Platform Server Settings", 60.2f)]
        public int OracleCommunicationsServerReadTimeout { get => cgh; set => cgh = value; }

        /// <value>Gets or sets the REST URL address for server connections</value>
        /// <userdoc>This is the URL to the server that is used to read user contacts</userdoc>
        [OracleCommunicationsSetting(Sanitize = true)]
        [ReportingLayout("Contacts Server Rest Address", "Source Platform Server Settings", 54)]
        public string OracleCommunicationsContactsRestEndpoint { get => cgi; set => cgi = value; }

        /// <value>The User name that should be used to connect to the server for contact management</value>
        /// <userdoc>This is the user used to read all contact folders and contents.  Failure to have rights will result in the migration not reading email, calendar, and source data.</userdoc>
        [OracleCommunicationsSetting(Sanitize = true)]
        [ReportingLayout("Contacts server User Name", "Source Platform Server Settings", 57)]
        public string OracleCommunicationsContactsUsername { get => cgj; set => cgj = value; }

        /// <value>Gets or sets the Authentication password used for Oracle Communications contact rights</value>
        [OracleCommunicationsSetting(Encrypt = true, Sanitize = true)]
        public string OracleCommunicationsContactsPassword { get => cgk; set => cgk = value; }

        /// <value>Limit calls to the serverto this many contacts.  If extract times out reducing this value will improve results.</value>
        /// <userdoc>Oracle's native API dies with large data sets.  This tool has means of calling the native API limitimg the return results to a manageable number</userdoc>
        [OracleCommunicationsSetting]
        public int OracleCommunicationsContactsBatchSize { get => cgl; set => cgl = value; }

        /// <value>Gets or sets the REST URL address for calendar</value>
        /// <userdoc>This is the URL to the server that is used to read user calendar</userdoc>
        [OracleCommunicationsSetting(Sanitize = true)]
        [ReportingLayout("Calendar Server Address", "Source Platform Server Settings", 54)]
        public string OracleCommunicationsCalendarEndpoint { get => cgm; set => cgm = value; }

        /// <value>The User name that should be used to connect to the server for contact management</value>
        /// <userdoc>This is the user used to read all calendar items.  Failure to have rights will result in the migration not reading email, calendar, and source data.</userdoc>
        [OracleCommunicationsSetting(Sanitize = true)]
        [ReportingLayout("Calendar server User Name", "Source Platform Server Settings", 57)]
        public string OracleCommunicationsCalendarUsername { get => cgn; set => cgn = value; }

        /// <value>Gets or sets the Authentication password used for Oracle Communications calendar rights</value>
        [OracleCommunicationsSetting(Encrypt = true, Sanitize = true)]
        public string OracleCommunicationsCalendarPassword { get => cgo; set => cgo = value; }

        /// <value> Set of user name exclusions where appointment services may not be available due to revocation of service</value>
        [OracleCommunicationsSetting]
        [ReportingLayout("Calendar Exclusions", "Source Platform Server Settings", 57)]
        public List<string> OracleCommunicationsCalendarExclusions { get => cgp; set => cgp = value; }
        #endregion

        #region Zimbra

        /// <value>Identify the export address of your server</value>
        /// <userdoc>This is typical the http or https address of your export server.  Do not enter a URL that your admin portal uses.</userdoc>
        [ZimbraSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 47)]
        public string ZimbraServerAddress { get => _zimbraServerAddress; set => _zimbraServerAddress = value; }

        /// <value>Identify the export protocol that should be used when connecting to your server</value>
        /// <userdoc>This is typical the same protocol you use to access your source admin portal</userdoc>
        [ZimbraSetting]
        [ReportingLayout("REST Connection Protocol", "Source Platform Server Settings", 48)]
        public ConnectionProtocol ZimbraConnectionProtocol { get => _zimbraMailConnectionProtocol; set => _zimbraMailConnectionProtocol = value; }

        /// <value>Identify the export protocol that should be used when connecting to your server SOAP interface</value>
        /// <userdoc>This is typical the same protocol you use to access your source admin portal</userdoc>
        [ZimbraSetting]
        [ReportingLayout("SOAP Connection Protocol", "Source Platform Server Settings", 48)]
        public ConnectionProtocol ZimbraSoapConnectionProtocol { get => _zimbraAdminConnectionProtocol; set => _zimbraAdminConnectionProtocol = value; }

        /// <value>Identify the export port of your server</value>
        /// <userdoc>This is typical the same port you use to access your source admin portal</userdoc>
        [ZimbraSetting]
        [ReportingLayout("SOAP Port", "Source Platform Server Settings", 49)]
        public int ZimbraSOAPPort { get => _zimbraAdminPort; set => _zimbraAdminPort = value; }

        /// <value>Identify the export port of your server</value>
        /// <userdoc>This is typical the same port you use to access your source admin portal</userdoc>
        [ZimbraSetting]
        [ReportingLayout("REST Port", "Source Platform Server Settings", 50)]
        public int ZimbraRESTPort { get => _zimbraMailPort; set => _zimbraMailPort = value; }

        /// <value>The Administrator name that should be used to connect to the server</value>
        /// <userdoc>This is the administrator-like user used to read all mailbox folders, contents, and identify the user's name.  Failure to have administrator rights will result in the migration not reading email, calendar, and source data.<para>Do not enter localhost or a URL that your admin portal uses.</para></userdoc>
        [ZimbraSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name", "Source Platform Server Settings", 51)]
        public string ZimbraAdminName { get => _zimbraAdminUser; set => _zimbraAdminUser = value; }

        /// <value>The Administrator password used to login into the admin name specified for export</value>
        /// <userdoc>The Administrator password used to login into the admin name specified for export</userdoc>
        [ZimbraSetting(Encrypt = true, Sanitize = true)]
        public string ZimbraAdminPassword { get => _zimbraAdminPassword; set => _zimbraAdminPassword = value; }

        /// <summary>
        /// Unlike the Zimbra address, admin name and test user, the domain is marked without
        /// Sanitize. Its report order of 53 places it after the test email address at 52, even
        /// though it is declared first.
        /// </summary>
        [ZimbraSetting]
        [ReportingLayout("Domain", "Source Platform Server Settings", 53)]
        public string ZimbraDomain { get => _zimbraDomain; set => _zimbraDomain = value; }

        /// <value>The Impersonation Email address identifying the email address to test the impersonation rights</value>
        /// <userdoc>The Impersonation Email address identifying the email address to test the impersonation rights</userdoc>
        [ZimbraSetting(Sanitize = true)]
        [ReportingLayout("Test Email Address", "Source Platform Server Settings", 52)]
        public string ZimbraTestUserName { get => cgx; set => cgx = value; }
        #endregion



        #region Dropbox

        /// <value>Gets or sets timeout for the export Dropbox service requests</value>
        /// <userdoc>This is the maximum number of seconds before the Dropbox service request is considered to have failed due to connectivity issues or the request being too big.</userdoc>
        [DropboxExportSetting]
        [ReportingLayout("Timeout", "Source Platform Server Settings", 66)]
        public int DropboxTimeoutExport { get => cgz; set => cgz = value; }

        /// <value>Gets or sets a team member file access token</value>
        /// <userdoc><para>When Dropbox Team is specified, this is a dropbox issued access token</para>
        /// <para>To request this access generate a Dropbox issued token as outlined on their site.</para></userdoc>
        [DropboxExportSetting(Encrypt = true, Sanitize = true)]
        public string DropboxTeamMemberFileAccessTokenExport { get => cha; set => cha = value; }



        #region Obsolete

        /// <value>Gets or sets authorisation code for dropbox sign in permission</value>
        /// <userdoc><para>When Individual account is specified as the Account Type, this is a dropbox authorisation code</para>
        /// <para>To request this code do the following:</para>
        /// <para>1. In a browser paste and navigate to - https://accounts.dropbox.com/oauth2/authorize?client_id=&lt;client-id&gt;&response_type=code&force_reapprove=true&token_access_type=offline&force_reapprove=true&include_granted_scopes=user</para>
        /// <para>2. When asked to login and approve go to step 3; however; if the page simply goes away and has the word "None" you need to go to step 4</para>
        /// <para>3.  Click Allow, and then copy the dropbox supplied authentication token</para>
        /// <para>4. Copy the text from the browser to your cursor paste buffer.  On some browsers, it will appear as 'None'; however, it is still there; and rather than try and copy it from the browser, we have discovered pressing ctrl+c and ctrl+v is more reliable.</para></userdoc>
        [DropboxExportSetting(Encrypt = true, Sanitize = true)]
        public string DropboxAuthorisationCodeExport { get => chb; set => chb = value; }

        #endregion

        /// <value>Gets or sets the admin email address</value>
        /// <userdoc><para>This is the email address to establish rights to the Dropbox Team level.</para>
        /// <para>Although this is typically the admin account the tester uses, if an email address is specified, this email address is used.</para></userdoc>
        [DropboxExportSetting]
        [ReportingLayout("Admin Email", "Source Platform Server Settings", 64)]
        public string DropboxAdminEmailExport { get => chc; set => chc = value; }

        /// <value>Gets or sets retry count for the export Dropbox service requests</value>
        /// <userdoc>
        /// <para>This is the number of times the app will attempt to connect and execute a request against the target service.</para>
        /// </userdoc>
        [DropboxExportSetting]
        [ReportingLayout("Retry Count", "Source Platform Server Settings", 65)]
        public int DropboxRetryCountExport { get => chd; set => chd = value; }

        /// <value>Gets the test user name</value>
        /// <userdoc><para>This is the email address used to test export Dropbox service connectivity and rights.</para>
        /// <para>For Dropbox Teams, this is used to test export files and folders.</para></userdoc>
        [DropboxExportSetting(Sanitize = true)]
        [ReportingLayout("Test User Name", "Source Platform Server Settings", 64)]
        public string DropboxTestUserNameExport { get => che; set => che = value; }

        /// <value>Gets the test user name</value>
        /// <userdoc><para>This is the email address used to export Dropbox team folders.</para>
        /// <para>Team folders are not associated with a user.  This field should be populated with the email address of the assigned principal - otherwise where no user owns the team folder you can use the admin email name.</para></userdoc>
        [DropboxExportSetting(Sanitize = true)]
        [ReportingLayout("Team Folders Owner", "Source Platform Server Settings", 65)]
        public string DropboxTeamFolderOwnerExport { get => chf; set => chf = value; }

        /// <value>Gets or sets the maximum results per request</value>
        /// <userdoc><para>This is the maximum number of files, folders, or belonging users per request</para></userdoc>
		[MigrationReadiness("Settings_DropboxMaximumResultsPerRequestExport", "Settings_Prefix_Document")]
        [DropboxExportSetting]
        [ReportingLayout("Maximum Results Per Request", "Source Platform Server Settings", 65)]
        public int DropboxMaximumResultsPerRequestExport { get => chg; set => chg = value; }

        /// <value>Gets or sets the SharePoint domain name where root site collections will be created</value>
        [DropboxImportSetting]
        [ReportingLayout("Domain", "Destination Platform Migration Settings", 64)]
        public string DropboxDomain { get => chh; set => chh = value; }
        #endregion

        #region Box 

        /// <value>Gets or sets user developer client ID</value>
        /// <userdoc>This is the Box issued client ID used to call the Box export API.</userdoc>
        [BoxExportSetting]
        [ReportingLayout("Client Id", "Source Platform Server Settings", 67)]
        public string BoxClientIdExport { get => _boxClientId; set => _boxClientId = value; }

        /// <value>Gets or sets user developer client secret</value>
        /// <userdoc>This is the Box issued client secret used to call the Box export API.</userdoc>
        [BoxExportSetting(Encrypt = true, Sanitize = true)]
        public string BoxClientSecretExport { get => _boxClientSecret; set => _boxClientSecret = value; }


        /// <value>Gets or sets the admin email address</value>
        /// <userdoc><para>This is the email address of the admin.  This is used store export with an admin grant after they sign into the solution for export purposes.</para></userdoc>
        [BoxExportSetting(Sanitize = true)]
        [ReportingLayout("Admin Email", "Source Platform Server Settings", 69)]
        public string BoxAdminEmailExport { get => chj; set => chj = value; }
        #endregion
    }
}
