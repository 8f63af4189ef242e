/*
 * Holds the optional Oracle Communications export settings, grouped by SettingsSection into server
 * details, test details, message options, timeouts, contacts and calendar. Each property is a
 * plain get/set over its own private field. Each one carries a Localization key pair for its label
 * and description, plus a ConfigurationMap key. Value-type settings are nullable, so a setting
 * left unset reads as null rather than false or 0. The ServerDetails and TestDetails keys are the
 * ones ConnectionDetailsOracleCommunicationsModel also maps, while the other sections appear only
 * here among these models.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class OracleCommunicationsExportAdvanced
{
    // SETTINGS

    private bool? _startTls;
    /// <summary>
    /// The backing fields match the properties one to one. Reference-type fields stay null until
    /// their setter runs.
    /// </summary>
    private ImapAuthentication? _authenticationType;
    private string _testName;
    private string _testPassword;
    /// <summary>
    /// A null list means no value was supplied. An empty list is a separate state that the getter
    /// passes through unchanged.
    /// </summary>
    private List<string>? _specialFolderNames;
    private bool? _autoMessageIds;
    private bool? _ignoreSearchDateRange;
    private string _removeLabelPrefix;
    private List<NameValueStringPair>? _replaceFolderStrings;
    private int? _serverConnectTimeout;
    private int? _serverReadTimeout;
    private string _contactsRestEndpoint;
    private string _contactsUsername;
    private string _contactsPassword;
    private int? _contactsBatchSize;
    private string _calendarEndpoint;
    private string _calendarUsername;
    private string _calendarPassword;
    private List<string>? _calendarExclusions;

    /// <summary>
    /// This shares the key OracleCommunicationsSSL with the connection model's StartTls. Here it is
    /// nullable, while the connection model uses a plain bool.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_StartTls_Name",
        "Configuration.Export_OracleCommunications_StartTls_Description")]
    [SettingsSection("ServerDetails")]
    [ConfigurationMap("OracleCommunicationsSSL")]
    public bool? StartTls
    {
        get => _startTls;
        set => _startTls = value;
    }

    /// <summary>
    /// The key OracleCommunicationsAuthentication is shared with the connection model, where the
    /// same enum is non-nullable.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_AuthenticationType_Name",
        "Configuration.Export_OracleCommunications_AuthenticationType_Description")]
    [SettingsSection("ServerDetails")]
    [ConfigurationMap("OracleCommunicationsAuthentication")]
    public ImapAuthentication? AuthenticationType
    {
        get => _authenticationType;
        set => _authenticationType = value;
    }

    /// <summary>
    /// The connection model puts a required check and a pattern on this same key. This property
    /// carries neither attribute.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_TestName_Name",
        "Configuration.Export_OracleCommunications_TestName_Description")]
    [SettingsSection("TestDetails")]
    [ConfigurationMap("OracleCommunicationsTestName")]
    public string? TestName
    {
        get => _testName;
        set => _testName = value;
    }

    [Localization(
        "Configuration.Export_OracleCommunications_TestPassword_Name",
        "Configuration.Export_OracleCommunications_TestPassword_Description")]
    [SettingsSection("TestDetails")]
    [ConfigurationMap("OracleCommunicationsTestPassword")]
    public string? TestPassword
    {
        get => _testPassword;
        set => _testPassword = value;
    }

    /// <summary>
    /// The getter returns the same list object the setter received, so changes made to that list
    /// are seen through this property.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_SpecialFolderNames_Name",
        "Configuration.Export_OracleCommunications_SpecialFolderNames_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("OracleCommunicationsSpecialFolderNames")]
    public List<string>? SpecialFolderNames
    {
        get => _specialFolderNames;
        set => _specialFolderNames = value;
    }

    /// <summary>
    /// The property spells IDs in capitals, while the key ends in Ids. Lookups go by the
    /// ConfigurationMap string.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_AutoGenerateMessageIDs_Name",
        "Configuration.Export_OracleCommunications_AutoGenerateMessageIDs_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("OracleCommunicationsAutoMessageIds")]
    public bool? AutoMessageIDs
    {
        get => _autoMessageIds;
        set => _autoMessageIds = value;
    }

    [Localization(
        "Configuration.Export_OracleCommunications_IgnoreSearchDateRange_Name",
        "Configuration.Export_OracleCommunications_IgnoreSearchDateRange_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("OracleCommunicationsIgnoreSearchDateRange")]
    public bool? IgnoreSearchDateRange
    {
        get => _ignoreSearchDateRange;
        set => _ignoreSearchDateRange = value;
    }

    /// <summary>
    /// The key is OracleCommunicationsRemovePrefix, without the word Label, so searching by the
    /// property name will not find it.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_RemoveLabelPrefix_Name",
        "Configuration.Export_OracleCommunications_RemoveLabelPrefix_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("OracleCommunicationsRemovePrefix")]
    public string? RemoveLabelPrefix
    {
        get => _removeLabelPrefix;
        set => _removeLabelPrefix = value;
    }

    /// <summary>
    /// The key is OracleCommunicationsReplacementStrings rather than a form of the property name.
    /// Each entry is a NameValueStringPair from mireza.Common.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_ReplaceFolderStrings_Name",
        "Configuration.Export_OracleCommunications_ReplaceFolderStrings_Description")]
    [SettingsSection("MessageOptions")]
    [ConfigurationMap("OracleCommunicationsReplacementStrings")]
    public List<NameValueStringPair>? ReplaceFolderStrings
    {
        get => _replaceFolderStrings;
        set => _replaceFolderStrings = value;
    }

    /// <summary>
    /// The two TimeoutOptions settings have separate keys, so either one can be set while the other
    /// stays null.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_ConnectTimeout_Name",
        "Configuration.Export_OracleCommunications_ConnectTimeout_Description")]
    [SettingsSection("TimeoutOptions")]
    [ConfigurationMap("OracleCommunicationsServerConnectTimeout")]
    public int? ServerConnectTimeout
    {
        get => _serverConnectTimeout;
        set => _serverConnectTimeout = value;
    }

    [Localization(
        "Configuration.Export_OracleCommunications_ReadTimeout_Name",
        "Configuration.Export_OracleCommunications_ReadTimeout_Description")]
    [SettingsSection("TimeoutOptions")]
    [ConfigurationMap("OracleCommunicationsServerReadTimeout")]
    public int? ServerReadTimeout
    {
        get => _serverReadTimeout;
        set => _serverReadTimeout = value;
    }

    /// <summary>
    /// The ContactOptions settings carry their own endpoint and credentials, separate from
    /// AdminName and AdminPassword in OracleCommunicationsExport.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_ContactsRestEndpoint_Name",
        "Configuration.Export_OracleCommunications_ContactsRestEndpoint_Description")]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("OracleCommunicationsContactsRestEndpoint")]
    public string? ContactsRestEndpoint
    {
        get => _contactsRestEndpoint;
        set => _contactsRestEndpoint = value;
    }

    [Localization(
        "Configuration.Export_OracleCommunications_ContactsUsername_Name",
        "Configuration.Export_OracleCommunications_ContactsUsername_Description")]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("OracleCommunicationsContactsUsername")]
    public string? ContactsUsername
    {
        get => _contactsUsername;
        set => _contactsUsername = value;
    }

    /// <summary>
    /// No IsHashed attribute appears on this property or on CalendarPassword, unlike the password
    /// properties of the connection models.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_ContactsPassword_Name",
        "Configuration.Export_OracleCommunications_ContactsPassword_Description")]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("OracleCommunicationsContactsPassword")]
    public string? ContactsPassword
    {
        get => _contactsPassword;
        set => _contactsPassword = value;
    }

    /// <summary>
    /// The batch size is nullable, so null and 0 are different states for any code that reads it.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_ContactsBatchSize_Name",
        "Configuration.Export_OracleCommunications_ContactsBatchSize_Description")]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("OracleCommunicationsContactsBatchSize")]
    public int? ContactsBatchSize
    {
        get => _contactsBatchSize;
        set => _contactsBatchSize = value;
    }

    /// <summary>
    /// CalendarOptions follows the same shape as ContactOptions, with an endpoint and credentials,
    /// but ends with an exclusion list instead of a batch size.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_CalendarEndpoint_Name",
        "Configuration.Export_OracleCommunications_CalendarEndpoint_Description")]
    [SettingsSection("CalendarOptions")]
    [ConfigurationMap("OracleCommunicationsCalendarEndpoint")]
    public string? CalendarEndpoint
    {
        get => _calendarEndpoint;
        set => _calendarEndpoint = value;
    }

    [Localization(
        "Configuration.Export_OracleCommunications_CalendarUsername_Name",
        "Configuration.Export_OracleCommunications_CalendarUsername_Description")]
    [SettingsSection("CalendarOptions")]
    [ConfigurationMap("OracleCommunicationsCalendarUsername")]
    public string? CalendarUsername
    {
        get => _calendarUsername;
        set => _calendarUsername = value;
    }

    [Localization(
        "Configuration.Export_OracleCommunications_CalendarPassword_Name",
        "Configuration.Export_OracleCommunications_CalendarPassword_Description")]
    [SettingsSection("CalendarOptions")]
    [ConfigurationMap("OracleCommunicationsCalendarPassword")]
    public string? CalendarPassword
    {
        get => _calendarPassword;
        set => _calendarPassword = value;
    }

    /// <summary>
    /// Like SpecialFolderNames, this list is stored and returned by reference, and null stands for
    /// an unset value.
    /// </summary>
    [Localization(
        "Configuration.Export_OracleCommunications_CalendarExclusions_Name",
        "Configuration.Export_OracleCommunications_CalendarExclusions_Description")]
    [SettingsSection("CalendarOptions")]
    [ConfigurationMap("OracleCommunicationsCalendarExclusions")]
    public List<string>? CalendarExclusions
    {
        get => _calendarExclusions;
        set => _calendarExclusions = value;
    }
}
