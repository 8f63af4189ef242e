/*
 * Holds the optional export settings for the Oracle Communications target, reached through the
 * AdvancedSettings property of OracleCommunicationsExportModel. Every property carries a
 * LocalizationAttribute with a name key and a description key, plus a SettingsSection string;
 * properties that share a section string, such as the "MessageOptions" ones, fall under one group.
 * Only TestName and TestPassword are marked LocalizedRequired. Only TestName and the two endpoint
 * strings carry a pattern check.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class OracleCommunicationsExportAdvancedModel
    {
        [LocalizationAttribute("Configuration.Export_OracleCommunications_StartTls_Name", "Configuration.Export_OracleCommunications_StartTls_Description")]
        [SettingsSection("ServerDetails")]
        public bool StartTls { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_AuthenticationType_Name", "Configuration.Export_OracleCommunications_AuthenticationType_Description")]
        [SettingsSection("ServerDetails")]
        public ImapAuthentication AuthenticationType { get; set; }

        /// <summary>
        /// The pattern accepts either a full address or a bare dotted local part with no @. A full
        /// address is a dotted local part, an @, and one or more dotted domain labels. AdminName in
        /// OracleCommunicationsExportModel uses the identical pattern, so change both together.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OracleCommunications_TestName_Name", "Configuration.Export_OracleCommunications_TestName_Description")]
        [LocalizedRegularExpression(@"(^[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+)*)$)")]
        [SettingsSection("TestDetails")]
        public string TestName { get; set; }

        /// <summary>
        /// Required like TestName, so the test account needs both a name and a password; no pattern
        /// limits the password's characters.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OracleCommunications_TestPassword_Name", "Configuration.Export_OracleCommunications_TestPassword_Description")]
        [SettingsSection("TestDetails")]
        public string TestPassword { get; set; }

        /// <summary>
        /// There is no initializer, so this list stays null until assigned, and code reading it has
        /// to handle null as well as empty.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_SpecialFolderNames_Name", "Configuration.Export_OracleCommunications_SpecialFolderNames_Description")]
        [SettingsSection("MessageOptions")]
        public List<NameValueStringPair> SpecialFolderNames { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_AutoGenerateMessageIDs_Name", "Configuration.Export_OracleCommunications_AutoGenerateMessageIDs_Description")]
        [SettingsSection("MessageOptions")]
        public bool AutoMessageIDs { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_RemoveLabelPrefix_Name", "Configuration.Export_OracleCommunications_RemoveLabelPrefix_Description")]
        [SettingsSection("MessageOptions")]
        public string RemoveLabelPrefix { get; set; }

        /// <summary>
        /// Same NameValueStringPair list type as SpecialFolderNames, and likewise null unless set.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_ReplaceFolderStrings_Name", "Configuration.Export_OracleCommunications_ReplaceFolderStrings_Description")]
        [SettingsSection("MessageOptions")]
        public List<NameValueStringPair> ReplaceFolderStrings { get; set; }

        /// <summary>
        /// Both timeouts use the section string "Timeout Options", spaced unlike "ServerDetails"
        /// and "MessageOptions". No range or unit attribute is attached, so the model itself
        /// accepts zero or negative values.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_ConnectTimeout_Name", "Configuration.Export_OracleCommunications_ConnectTimeout_Description")]
        [SettingsSection("Timeout Options")]
        public int ServerConnectTimeout { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_ReadTimeout_Name", "Configuration.Export_OracleCommunications_ReadTimeout_Description")]
        [SettingsSection("Timeout Options")]
        public int ServerReadTimeout { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_IgnoreSearchDateRange_Name", "Configuration.Export_OracleCommunications_IgnoreSearchDateRange_Description")]
        [SettingsSection("MessageOptions")]
        public bool IgnoreSearchDateRange { get; set; }

        /// <summary>
        /// The pattern takes an optional http, https or ftp scheme in any letter case and an
        /// optional "://". Then comes a host of letters, digits, hyphens and dots followed by a dot
        /// and two or three letters, an optional colon and port, and finally path characters.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_ContactsRestEndpoint_Name", "Configuration.Export_OracleCommunications_ContactsRestEndpoint_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [SettingsSection("Contact Options")]
        public string ContactsRestEndpoint { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_ContactsUsername_Name", "Configuration.Export_OracleCommunications_ContactsUsername_Description")]
        [SettingsSection("Contact Options")]
        public string ContactsUsername { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_ContactsPassword_Name", "Configuration.Export_OracleCommunications_ContactsPassword_Description")]
        [SettingsSection("Contact Options")]
        public string ContactsPassword { get; set; }

        /// <summary>
        /// Unlike the Pst retry and timeout values, no LocalizedRange or IntegerOnly attribute is
        /// set here, so the int default of 0 remains a possible value.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_ContactsBatchSize_Name", "Configuration.Export_OracleCommunications_ContactsBatchSize_Description")]
        [SettingsSection("Contact Options")]
        public int ContactsBatchSize { get; set; }

        /// <summary>
        /// Same URL pattern as ContactsRestEndpoint; keep the copies alike when editing either one.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_CalendarEndpoint_Name", "Configuration.Export_OracleCommunications_CalendarEndpoint_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [SettingsSection("Calendar Options")]
        public string CalendarEndpoint { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_CalendarUsername_Name", "Configuration.Export_OracleCommunications_CalendarUsername_Description")]
        [SettingsSection("Calendar Options")]
        public string CalendarUsername { get; set; }

        [LocalizationAttribute("Configuration.Export_OracleCommunications_CalendarPassword_Name", "Configuration.Export_OracleCommunications_CalendarPassword_Description")]
        [SettingsSection("Calendar Options")]
        public string CalendarPassword { get; set; }

        /// <summary>
        /// Plain string list, null unless assigned, with no pattern check on its entries.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OracleCommunications_CalendarExclusions_Name", "Configuration.Export_OracleCommunications_CalendarExclusions_Description")]
        [SettingsSection("Calendar Options")]
        public List<string> CalendarExclusions { get; set; }
        }
}
