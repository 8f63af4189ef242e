/*
 * Declares the optional Zimbra export settings that sit beside the main connection settings as its
 * advanced part. Each property carries a localization key pair, the first ending in _Name or
 * _Desc(ription) for its name and the second for its description, plus a SettingsSection tag that
 * files it under calendar, task, contact, email or other options. Most options are switches that
 * stay false unless set. The only number is a required, non-negative integer.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ZimbraSettingsExportAdvancedModel
    {
        [LocalizationAttribute("Configuration.Export_Zimbra_IncomingAppointmentFolders_Name",
            "Configuration.Export_Zimbra_IncomingAppointmentFolders_Description")]
        [SettingsSection("CalendarOptions")]
        public bool IncomingAppointmentFolders { get; set; }
        
        [LocalizationAttribute("Configuration.Export_Zimbra_IncomingTaskFolders_Name",
            "Configuration.Export_Zimbra_IncomingTaskFolders_Description")]
        [SettingsSection("TaskOptions")]
        public bool IncomingTaskFolders { get; set; }

        /// <summary>
        /// Shares the ContactOptions section with IncomingContactFolders, so these two are the only
        /// contact switches.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_ExportAllGroupMembers_Name",
            "Configuration.Export_Zimbra_ExportAllGroupMembers_Description")]
        [SettingsSection("ContactOptions")]
        public bool ExportAllGroupMembers { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_IncomingContactFolders_Name",
            "Configuration.Export_Zimbra_IncomingContactFolders_Description")]
        [SettingsSection("ContactOptions")]
        public bool IncomingContactFolders { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_IncomingMailFolders_Name", "Configuration.Export_Zimbra_IncomingMailFolders_Description")]
        [SettingsSection("EmailOptions")]
        public bool IncomingMailFolders { get; set; }

        [LocalizationAttribute("Configuration.Zimbra_Allow_Duplicate_Messages_Name", "Configuration.Zimbra_Allow_Duplicate_Messages_Desc")]
        [SettingsSection("EmailOptions")]
        public bool ZimbraAllowDuplicateMessages { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_Categories_Name", "Configuration.Export_Zimbra_Categories_Description")]
        [SettingsSection("EmailOptions")]
        public bool Categories { get; set; }

        /// <summary>
        /// Must be present, must be a whole number and must not be negative. Zero passes the range
        /// check, and so does any value up to int.MaxValue.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_UnavailableWait_Name", "Configuration.Export_Zimbra_UnavailableWait_Description")]
        [LocalizedRangeAttribute(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("Other_Options")]
        public int UnavailableWait { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_UseSoapDate_Name", "Configuration.Export_Zimbra_UseSoapDate_Description")]
        [SettingsSection("EmailOptions")]
        public bool UseSoapDate { get; set; }
        
        /// <summary>
        /// Tagged for the same Other_Options section as UnavailableWait, so those two properties
        /// form that group.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_Direct_Mailbox_Connection", "Configuration.Export_Zimbra_Direct_Mailbox_Connection_Description")]
        [SettingsSection("Other_Options")]
        public bool ZimbraDirectMailboxConnection { get; set; }
    }
}
