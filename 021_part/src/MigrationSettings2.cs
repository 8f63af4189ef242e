using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;

/// <summary>
/// The settings associated with a migration.
/// </summary>
internal sealed class MigrationSettings2
{
    /// <summary>
    /// The callback is invoked on every set of ExchangeWsIncludeRecoverableMailItems, including
    /// values applied by a property grid or deserializer, so it must not be null.
    /// </summary>
    public MigrationSettings2(Action<RecoverableItemsMigration> enableRecoverableOption)
    {
        EnableRecoverableOption = enableRecoverableOption;
    }

    /// <summary>
    /// Specifies whether account delegates will be migrated.
    /// </summary>
    [DisplayName("Migrate Account Delegates")]
    [Category("Other Options")]
    [Description("Migrate user account delegation")]
    [DefaultValue(true)]
    public bool ExchangeWsDelegates
    {
        get => m_ExchangeWs_Delegates;
        set => m_ExchangeWs_Delegates = value;
    }

    /// <summary>
    /// Specifies whether signatures will be migrated.
    /// </summary>
    [Description("Migrate user signature settings")]
    [DefaultValue(true)]
    [DisplayName("Migrate Signature")]
    [Category("Other Options")]
    public bool ExchangeWsSignatures
    {
        get => m_ExchangeWs_Signatures;
        set => m_ExchangeWs_Signatures = value;
    }

    /// <summary>
    /// Specifies whether out of office settings will be migrated.
    /// </summary>
    [DisplayName("Migrate Out Of Office")]
    [Category("Other Options")]
    [Description("Migrate user Out Of Office settings")]
    [DefaultValue(true)]
    public bool ExchangeWsOutOfOffice
    {
        get => m_ExchangeWs_OutOfOffice;
        set => m_ExchangeWs_OutOfOffice = value;
    }

    /// <summary>
    /// The user-defined substitution variables for PowerShell scripts.
    /// </summary>
    [Category("PowerShell")]
    [Editor(typeof(PropertyEditor<NameValuePairListProperty, CustomNameValuePairForm, List<NameValueStringPair>>), typeof(System.Drawing.Design.UITypeEditor))]
    [DisplayName("PowerShell Variables")]
    [Description("The collection of user-defined substitution variables that can be used in PowerShell scripts.")]
    [TypeConverter(typeof(StringListTypeConverter))]
    public List<NameValueStringPair> PowershellVariablesExport
    {
        get => m_powershell_variables;
        set => m_powershell_variables = value;
    }

    /// <summary>
    /// The PowerShell script run to obtain the user list.
    /// </summary>
    [DisplayName("PowerShell Get User Init Script")]
    [Description("The PowerShell script that will be ran to obtain the user list.")]
    [Category("PowerShell")]
    [TypeConverter(typeof(StringTypeConverter))]
    [Editor(typeof(PropertyEditor<StringProperty, CustomStringForm, string>), typeof(System.Drawing.Design.UITypeEditor))]
    [DefaultValue("# Set this so that errors are thrown from Cmdlets\r\n$ErrorActionPreference = 'Stop'\r\n# Open the connection\r\ntry\r\n{\r\n$sesh = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri [!ps-url] -credential (New-object -TypeName System.Management.Automation.PSCredential -argumentlist '[!admin-email]',(ConvertTo-SecureString '[!admin-password]' -AsPlainText -Force)) -Authentication Basic -AllowRedirection\r\n# Import the session\r\n$imp = Import-PSSession -Session $sesh -AllowClobber\r\nreturn 'exchange powershell session established'\r\n}\r\ncatch\r\n{\r\nreturn $_.Exception.Message\r\n}")]
    public string PowershellGetUserInitScript
    {
        get => m_powershell_get_user_init_script;
        set => m_powershell_get_user_init_script = value;
    }

    /// <summary>
    /// The default timezone for appointments exported from Exchange 2007.
    /// </summary>
    [DisplayName("Exchange 2007 Calendar Timezone")]
    [Category("Calendar Timezone")]
    [TypeConverter(typeof(TimezoneStringConverterExchangeWs))]
    [Description("The default timezone to use with appointments when migrating from Exchange 2007 when the timezone is not identified by other means.")]
    [DefaultValue("GMT Standard Time")]
    public string Exchange2007WsExportTimeZone
    {
        get => m_exchange2007_export_timezone;
        set => m_exchange2007_export_timezone = value;
    }

    /// <summary>
    /// The collection of item classes to be processed as part of a migration.
    /// </summary>
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("Specify the list of item classes that will be processed as part of a migration. Wildcard matches can be used.")]
    [Category("Message Options")]
    [DisplayName("Included Item Classes")]
    public List<string> ExchangeWsIncludedItemTypes
    {
        get => m_ExchangeWs_IncludedItemTypes;
        set => m_ExchangeWs_IncludedItemTypes = value;
    }

    /// <summary>
    /// Specifies whether items from the recoverable items folder will migrated.
    /// </summary>
    [DisplayName("Include Recoverable Mail Items")]
    [Category("Message Options")]
    [Description("Include mail items from the recoverable items folder.")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(RecoverableItemsMigration.None)]
    public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems
    {
        get => m_ExchangeWs_IncludeRecoverableMailItems;
        set
        {
            m_ExchangeWs_IncludeRecoverableMailItems = value;
            EnableRecoverableOption(value);
        }
    }

    /// <summary>
    /// If this options is set to true, all recoverable items
    /// will have this label so that they can be identified.
    /// </summary>
    [DefaultValue("Recoverable Items")]
    [Category("Message Options")]
    [DisplayName("Recoverable Mail Items Label/Folder")]
    [Description("Apply the specified label/folder to items migrated from within the Recoverable Items folder.")]
    public string ExchangeWsRecoverableMailItemsLabel
    {
        get => m_ExchangeWs_RecoverableMailItemsLabel;
        set => m_ExchangeWs_RecoverableMailItemsLabel = value;
    }

    /// <summary>
    /// The collection of item classes that will not be processed as part of a migration.
    /// </summary>
    [DisplayName("Excluded Item Classes")]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(System.Drawing.Design.UITypeEditor))]
    [Category("Message Options")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [Description("Specify the list of item classes that will not be processed as part of a migration. Exact matches are made on the value specified here.")]
    public List<string> ExchangeWsExcludedItemTypes
    {
        get => m_ExchangeWs_ExcludedItemTypes;
        set => m_ExchangeWs_ExcludedItemTypes = value;
    }

    /// <summary>
    /// Specifies whether result logs will contain excluded items.
    /// </summary>
    [DisplayName("Log Excluded Items")]
    [Category("Message Options")]
    [DefaultValue(false)]
    [Description("Include excluded mail items in the migration reports. May produce large reports where many items are not migrated due to matching rules.")]
    public bool ExchangeWsLogExcludedItems
    {
        get => m_ExchangeWs_LogExcludedItems;
        set => m_ExchangeWs_LogExcludedItems = value;
    }

    /// <summary>
    /// Specifies whether SMIME messages will be unmodified if possible.
    /// </summary>
    [DisplayName("Migrate SMIME Signed Messages Without Modification")]
    [Description("When migrating SMIME signed messages, perform no modification of the messages. This could mean some other features of ZenroVo may not be executed, such as moving attachments to Drive or ensuring the sent address is correct. It will ensure however that the digital signature verifies.")]
    [DefaultValue(true)]
    [Category("Message Options")]
    public bool ExchangeWsMigrateSmimeUnmodified
    {
        get => m_ExchangeWs_MigrateSmimeUnmodified;
        set => m_ExchangeWs_MigrateSmimeUnmodified = value;
    }

    /// <summary>
    /// Team Site Url field passed in by the User  
    /// </summary>
    [DisplayName("Team Sites Url")]
    [Category("OneDrive for Business/SharePoint")]
    [Description("The Url for Team Sites to be created.eg https://tenant.sharepoint.com")]
    public string SharePointTeamSiteUrlExport
    {
        get => m_sharepoint_team_site_url;
        set => m_sharepoint_team_site_url = value;
    }

    /// <summary>
    /// My Site Url field passed in by the User to specify where OneDrive for Business users exist
    /// </summary>
    [Category("OneDrive for Business/SharePoint")]
    [Description("My Sites Url for OneDrive users, the following setting is only available when 'Hybrid' is set to 'True'")]
    [DisplayName("My Sites Url")]
    public string SharePointMySitesUrlExport
    {
        get => m_sharepoint_mysites_url;
        set => m_sharepoint_mysites_url = value;
    }

    /// <summary>
    /// Whether Team Sites should be included when getting the Team Site Data
    /// </summary>
    [Category("OneDrive for Business/SharePoint")]
    [Description("Specifies whether Team Sites will be obtained when getting a user list.")]
    [DefaultValue(false)]
    [DisplayName("Include Team Sites in User List")]
    public bool SharePointIncludeTeamSitesUserListExport
    {
        get => m_sharepoint_include_groups_usergrab_export;
        set => m_sharepoint_include_groups_usergrab_export = value;
    }

    /// <summary>
    /// Whether OneDrive users Team Sites should be included when getting a user list
    /// </summary>
    [Category("OneDrive for Business/SharePoint")]
    [Description("Specifies whether OneDrive Users Team Sites will be obtained when getting a user list. This operation could take time as each users OneDrive space is checked.")]
    [DefaultValue(false)]
    [DisplayName("Include OneDrive Users Team Sites in User List")]
    public bool SharePointIncludeOneDriveTeamSitesUserListExport
    {
        get => m_sharepoint_include_site_collection_admins_usergrab_export;
        set => m_sharepoint_include_site_collection_admins_usergrab_export = value;
    }

    /// <summary>
    /// Whether documents will be shared using a link or added as a file
    /// </summary>
    [Category("OneDrive for Business/SharePoint")]
    [DisplayName("Document Sharing")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(DocumentEmailSharingType.Link)]
    public DocumentEmailSharingType SharePointDocumentSharingType
    {
        get => m_sharepoint_sharing_email_type;
        set => m_sharepoint_sharing_email_type = value;
    }

    /// <summary>
    /// Batch Size for Items returned from OneDrive
    /// </summary>
    [Category("OneDrive for Business/SharePoint")]
    [DisplayName("Export Batch Size")]
    [Description("The maximum number of items to return per a OneDrive batch file/folder request.")]
    [DefaultValue(500)]
    public int SharePointBatchSizeExport
    {
        get => m_sharepoint_request_size;
        // Values outside 100 to 5000 are rejected with a message and the previous value is kept;
        // no exception is thrown, so callers cannot tell the set was refused.
        set
        {
            if (value < 100 || value > 5000)
            {
                MessageBoxEx.Show(Languages.CurrentStrings.SettingSharePointInvalidRequestSizeMessage, Utility.GetMessageBoxCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_sharepoint_request_size = value;
        }
    }

    /// <summary>
    /// Option to migrate attendee statuses when the migrating user is not the organizer
    /// </summary>
    [DisplayName("Migrate Non-Organizer Attendee Statuses")]
    [DefaultValue(false)]
    [Description("Attempt to migrate attendee statuses for appointments where the migrating user is not the owner (when the owner is being migrated attendee statuses are always preserved). Due to API limitations, for any appointments from outside of the domain and from any accounts that no longer exist the attendee status will always not be migrated.")]
    [Category("Calendar Options")]
    public bool ExchangeWsMigrateNonOrganizerAttendeeStatus
    {
        get => m_ExchangeWs_Migrate_Non_organizer_attendee_status;
        set => m_ExchangeWs_Migrate_Non_organizer_attendee_status = value;
    }

    /// <summary>
    /// The collection of custom extended properties to include during a migration.
    /// </summary>
    [DisplayName("Extended Mapi Properties")]
    [Category("Mapi Properties Options")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<ExtendedMapiPropertyListProperty, CustomMapiPropertyForm, List<ExtendedMapiPropertyName>>), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("Specify the list of custom Mapi properties to migrate (valid when migrating to Exchange/Office 365 only).")]
    public List<ExtendedMapiPropertyName> ExtendedMapiProperties
    {
        get => m_properties;
        set => m_properties = value;
    }

    /// <summary>
    /// The specifies the archive type
    /// </summary>
    [DisplayName("Archive Type")]
    [Category("Archive2Anywhere")]
    [Description("The type of the archive that will be processed from Archive2Anywhere.")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(StubArchiveType.ZL)]
    public StubArchiveType ExchangeWsArchive2AnywhereType
    {
        get => m_archive_type;
        set => m_archive_type = value;
    }

    /// <summary>
    /// The specifies the Archive2Anywhere URL the user can pass in as a settings parameter and that can be called to retrive Stub data.
    /// </summary>
    [DisplayName("Server URL")]
    [Category("Archive2Anywhere")]
    [DefaultValue("")]
    [Description("The URL that will be used to make requests to re-hydrate email stubs from Archive2Anywhere.")]
    public string ExchangeWsArchive2AnywhereUri
    {
        get => m_archive_uri;
        set => m_archive_uri = value;
    }

    /// <summary>
    /// The API key associated with the Archive2Anywhere (stubby)
    /// </summary>
    [DefaultValue("")]
    [Category("Archive2Anywhere")]
    [Description("The API key required for calling the Archive2Anywhere endpoint.")]
    [DisplayName("API Key")]
    public string ExchangeWsArchive2AnywhereApiKey
    {
        get => m_archive_key;
        set => m_archive_key = value;
    }

    /// <summary>
    /// The value for the number of times to attempt to rehydrate a stub.
    /// </summary>
    [DisplayName("Retry Count")]
    [Category("Archive2Anywhere")]
    [DefaultValue(3)]
    [Description("The number of times to retry rehydrating a stub before failing.")]
    public int ExchangeWsArchive2AnywhereRetry
    {
        get => m_archive_retry_count;
        set => m_archive_retry_count = value;
    }

    /// <summary>
    /// The number of milliseconds till the request to make a stub rehydrate should time out.
    /// </summary>
    [DisplayName("Timeout")]
    [Category("Archive2Anywhere")]
    [DefaultValue(120000)]
    [Description("The time (in milliseconds) before a connection will fail.")]
    public int ExchangeWsArchive2AnywhereTimeout
    {
        get => m_archive_timeout_ms;
        set => m_archive_timeout_ms = value;
    }

    /// <summary>
    /// The option which controls which value source is used when resolving email contacts, either SMTP or SIP.
    /// </summary>
    [DisplayName("Primary Contact Type")]
    [Description("Choose either SMTP or SIP address when resolving contact email addresses")]
    [DefaultValue(PrimaryContactType.SMTP)]
    [Category("Contact Options")]
    public PrimaryContactType ExchangeWsPrimaryContactType
    {
        get => m_ExchangeWs_DefaultEmailAddress;
        set => m_ExchangeWs_DefaultEmailAddress = value;
    }

    /// <summary>
    /// Exclude group contacts aliases
    /// </summary>
    [DisplayName("Exclude Group GAL Contact Aliases")]
    [Category("Contact Options")]
    [DefaultValue(false)]
    [Description("Exclude additional email addresses (aliases) when resolving a Group GAL contact")]
    public bool ExcludeGroupGALContactAliases
    {
        get => m_exclude_group_gal_contact_aliases;
        set => m_exclude_group_gal_contact_aliases = value;
    }

    /// <summary>
    /// Specifies the export behaviour for Channel messages. <see cref="ExportChatMessage"/> for options.
    /// </summary>
    [DisplayName("Export Channel Message Type")]
    [Category("Office 365 Groups")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Description("Export Channel messages as either an email thread, single document or both (see documentation).")]
    [DefaultValue(ExportChatMessage.ThreadedEmail)]
    public ExportChatMessage ExportChannelMessageType
    {
        get => m_export_channel_message_type;
        set => m_export_channel_message_type = value;
    }

    /// <summary>
    /// Specifies page size
    /// </summary>
    [DisplayName("Maximum Results Per Request")]
    [Category("Office 365 Groups")]
    [Description("The maximum number of results to return for individual queries")]
    [DefaultValue(999)]
    public int MicrosoftGraphPageSizeExport
    {
        get => m_microsoft_graph_page_size_export;
        // Accepts 1 to 999; zero, negatives and anything above 999 show a message and keep the
        // previous value.
        set
        {
            if (value <= 0 || value > 999)
            {
                MessageBoxEx.Show(Languages.CurrentStrings.SettingInvalidPageSizeMessage, Utility.GetMessageBoxCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            m_microsoft_graph_page_size_export = value;
        }
    }

    /// <summary>
    /// Set once in the constructor and called from the recoverable items setter.
    /// </summary>
    private readonly Action<RecoverableItemsMigration> EnableRecoverableOption;
    private RecoverableItemsMigration m_ExchangeWs_IncludeRecoverableMailItems;
    private string m_ExchangeWs_RecoverableMailItemsLabel = "Recoverable Items";
    private bool m_ExchangeWs_LogExcludedItems = false;
    private bool m_sharepoint_include_groups_usergrab_export = false;
    private bool m_sharepoint_include_site_collection_admins_usergrab_export = false;
    private bool m_ExchangeWs_Migrate_Non_organizer_attendee_status = false;
    private StubArchiveType m_archive_type = StubArchiveType.ZL;
    /// <summary>
    /// No initializer, so this takes the enum's zero member, which may differ from the declared
    /// default of SMTP.
    /// </summary>
    private PrimaryContactType m_ExchangeWs_DefaultEmailAddress;
    private bool m_exclude_group_gal_contact_aliases = false;
    private int m_sharepoint_request_size = 500;
    private int m_microsoft_graph_page_size_export = 999;
    private bool m_ExchangeWs_Delegates = true;
    private bool m_ExchangeWs_Signatures = true;
    private bool m_ExchangeWs_OutOfOffice = true;
    /// <summary>
    /// Two blank pairs give the editor empty rows; entries with empty names are kept as they are.
    /// </summary>
    private List<NameValueStringPair> m_powershell_variables = new List<NameValueStringPair>
    {
        new NameValueStringPair { Name = "", Value = "" },
        new NameValueStringPair { Name = "", Value = "" }
    };
    private string m_powershell_get_user_init_script = "# Set this so that errors are thrown from Cmdlets\r\n$ErrorActionPreference = 'Stop'\r\n# Open the connection\r\ntry\r\n{\r\n$sesh = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri [!ps-url] -credential (New-object -TypeName System.Management.Automation.PSCredential -argumentlist '[!admin-email]',(ConvertTo-SecureString '[!admin-password]' -AsPlainText -Force)) -Authentication Basic -AllowRedirection\r\n# Import the session\r\n$imp = Import-PSSession -Session $sesh -AllowClobber\r\nreturn 'exchange powershell session established'\r\n}\r\ncatch\r\n{\r\nreturn $_.Exception.Message\r\n}";
    private string m_exchange2007_export_timezone = "GMT Standard Time";
    private List<string> m_ExchangeWs_IncludedItemTypes = new List<string> { "", "" };
    private List<string> m_ExchangeWs_ExcludedItemTypes = new List<string>();
    private bool m_ExchangeWs_MigrateSmimeUnmodified = true;
    private string m_sharepoint_team_site_url = string.Empty;
    private string m_sharepoint_mysites_url = string.Empty;
    private DocumentEmailSharingType m_sharepoint_sharing_email_type = DocumentEmailSharingType.Link;
    /// <summary>
    /// Filled from the shared definitions when the settings object is built, so each instance
    /// starts with the standard property set.
    /// </summary>
    private List<ExtendedMapiPropertyName> m_properties = ExtendedMapiPropertyDefinitions.GetDefaultExtendedMapiPropertyNames();
    private string m_archive_uri = string.Empty;
    private string m_archive_key = string.Empty;
    private int m_archive_retry_count = 3;
    /// <summary>
    /// 120000 ms is 120 s, matching the declared [DefaultValue(120000)].
    /// </summary>
    private int m_archive_timeout_ms = 120000; //2 minutes default
    private ExportChatMessage m_export_channel_message_type = ExportChatMessage.ThreadedEmail;
}
