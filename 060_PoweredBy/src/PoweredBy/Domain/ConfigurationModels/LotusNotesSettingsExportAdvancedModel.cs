/*
 * Holds the optional Lotus Notes export settings that sit beside the required connection and login
 * fields of LotusNotesSettingsExportModel, which exposes an instance through AdvancedSettings and
 * names this type as its IConfigurationModel type argument. Each property carries a
 * LocalizationAttribute pair of resource keys for its label and help text, plus a SettingsSection
 * name that groups it. The grouping comes from that attribute, not from declaration order:
 * ServerToIPMapping sits among message settings but belongs to "OtherSettings". No property here
 * has a required or pattern attribute, so every value may be left empty.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Nothing runs when values are set or read, and there is no constructor, so a new instance
    /// holds null for every string and list, false for every bool, and the zero value for each
    /// enum. Code that reads the lists, such as MailFormTypes or ServerToIPMapping, must handle
    /// null as well as empty. AccountProcessing uses the same ArchiveMigration enum as
    /// AccountArchiveProcessing on the GroupWise settings, but it has no LocalizedRequired
    /// attribute, so leaving it unset keeps the zero value.
    /// </summary>
    public class LotusNotesSettingsExportAdvancedModel
    {
        /// <summary>
        /// Gets or sets the resource database filter to apply to find resource databases.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ResourceDatabase_Name",
            "Configuration.Export_LotusNotes_ResourceDatabase_Description")]
        [SettingsSection("ResourceDatabaseDetails")]
        public string ResourceDatabase { get; set; }

        /// <summary>
        /// Gets or sets the resource name attribute.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ResourceViews_Name",
            "Configuration.Export_LotusNotes_ResourceViews_Description")]
        [SettingsSection("ResourceDatabaseDetails")]
        public List<string> ResourceViews { get; set; }

        /// <summary>
        /// Gets or sets the path to the Notes user database.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_UserDatabase_Name",
            "Configuration.Export_LotusNotes_UserDatabase_Description")]
        [SettingsSection("UserDatabaseDetails")]
        public string UserDatabase { get; set; }

        /// <summary>
        /// Gets or sets the view in the Notes user database in view.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_UserView_Name",
            "Configuration.Export_LotusNotes_UserView_Description")]
        [SettingsSection("UserDatabaseDetails")]
        public string UserView { get; set; }

        /// <summary>
        /// Gets or sets the name of the attribute to be imported.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ImportNameAttribute_Name",
            "Configuration.Export_LotusNotes_ImportNameAttribute_Description")]
        [SettingsSection("UserDatabaseDetails")]
        public string ImportNameAttribute { get; set; }

        /// <summary>
        /// Gets or sets the account processing.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_AccountProcessing_Name",
            "Configuration.Export_LotusNotes_AccountProcessing_Description")]
        [SettingsSection("AccountArchiveSettings")]
        public ArchiveMigration AccountProcessing { get; set; }
        /// <summary>
        /// Gets or sets the appointment name resolution.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_AppointmentNameResolution_Name",
            "Configuration.Export_LotusNotes_AppointmentNameResolution_Description")]
        [SettingsSection("AppointmentSettings")]
        public NotesNameResolution AppointmentNameResolution { get; set; }

        /// <summary>
        /// Gets or sets the name of the resource appointments view.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ResourceAppointmentsViewName_Name",
            "Configuration.Export_LotusNotes_ResourceAppointmentsViewName_Description")]
        [SettingsSection("AppointmentSettings")]
        public string ResourceAppointmentsViewName { get; set; }

        /// <summary>
        /// Gets or sets the ignore unresolvable appointment owners.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_IgnoreUnresolvableAppointmentOwners_Name",
            "Configuration.Export_LotusNotes_IgnoreUnresolvableAppointmentOwners_Description")]
        [SettingsSection("AppointmentSettings")]
        public bool IgnoreUnresolvableAppointmentOwners { get; set; }

        /// <summary>
        /// Gets or sets the address book processing.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_AddressBookProcessing_Name",
            "Configuration.Export_LotusNotes_AddressBookProcessing_Description")]
        [SettingsSection("ContactSettings")]
        public AddressBookMigration AddressBookProcessing { get; set; }

        /// <summary>
        /// Gets or sets the contact name resolution.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ContactNameResolution_Name",
            "Configuration.Export_LotusNotes_ContactNameResolution_Description")]
        [SettingsSection("ContactSettings")]
        public NotesNameResolution ContactNameResolution { get; set; }

        /// <summary>
        /// Gets or sets the migrate all group members.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_MigrateAllGroupMembers_Name",
            "Configuration.Export_LotusNotes_MigrateAllGroupMembers_Description")]
        [SettingsSection("ContactSettings")]
        public bool MigrateAllGroupMembers { get; set; }

        /// <summary>
        /// Gets or sets the name of the people view.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_PeopleViewName_Name",
            "Configuration.Export_LotusNotes_PeopleViewName_Description")]
        [SettingsSection("ContactSettings")]
        public string PeopleViewName { get; set; }

        /// <summary>
        /// Gets or sets the name of the groups view.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_GroupsViewName_Name",
            "Configuration.Export_LotusNotes_GroupsViewName_Description")]
        [SettingsSection("ContactSettings")]
        public string GroupsViewName { get; set; }

        /// <summary>
        /// Gets or sets the mail form types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_MailFormTypes_Name",
            "Configuration.Export_LotusNotes_MailFormTypes_Description")]
        [SettingsSection("FormTypes")]
        public List<string> MailFormTypes { get; set; }

        /// <summary>
        /// Gets or sets the appointment form types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_AppointmentFormTypes_Name",
            "Configuration.Export_LotusNotes_AppointmentFormTypes_Description")]
        [SettingsSection("FormTypes")]
        public List<string> AppointmentFormTypes { get; set; }

        /// <summary>
        /// Gets or sets the group form types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_GroupFormTypes_Name",
            "Configuration.Export_LotusNotes_GroupFormTypes_Description")]
        [SettingsSection("FormTypes")]
        public List<string> GroupFormTypes { get; set; }

        /// <summary>
        /// Gets or sets the contact form types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ContactFormTypes_Name",
            "Configuration.Export_LotusNotes_ContactFormTypes_Description")]
        [SettingsSection("FormTypes")]
        public List<string> ContactFormTypes { get; set; }

        /// <summary>
        /// Gets or sets the resource appointment form types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ResourceAppointmentFormTypes_Name",
            "Configuration.Export_LotusNotes_ResourceAppointmentFormTypes_Description")]
        [SettingsSection("FormTypes")]
        public List<string> ResourceAppointmentFormTypes { get; set; }

        /// <summary>
        /// Gets or sets the message name resolution.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_MessageNameResolution_Name",
            "Configuration.Export_LotusNotes_MessageNameResolution_Description")]
        [SettingsSection("MessageSettings")]
        public NotesNameResolution MessageNameResolution { get; set; }

        /// <summary>
        /// Gets or sets the sent items destination.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_SentItemsDestination_Name",
            "Configuration.Export_LotusNotes_SentItemsDestination_Description")]
        [SettingsSection("MessageSettings")]
        public NotesSentItemsDestination SentItemsDestination { get; set; }

        /// <summary>
        /// Gets or sets the migrate non standard views.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_MigrateNonStandardViews_Name",
            "Configuration.Export_LotusNotes_MigrateNonStandardViews_Description")]
        [SettingsSection("MessageSettings")]
        public List<NameValueStringPair> MigrateNonStandardViews { get; set; }

        /// <summary>
        /// Gets or sets a Server to IP Mapping list.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ServerToIPMapping_Name",
            "Configuration.Export_LotusNotes_ServerToIPMapping_Description")]
        [SettingsSection("OtherSettings")]
        public List<NameValueStringPair> ServerToIPMapping { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to remove x headers from messages or not.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_RemoveXHeaders_Name",
            "Configuration.Export_LotusNotes_RemoveXHeaders_Description")]
        [SettingsSection("MessageSettings")]
        public bool RemoveXHeaders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to convert the body of messages to MIME from RTF or not.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_ConvertRtfToMime_Name",
            "Configuration.Export_LotusNotes_ConvertRtfToMime_Description")]
        [SettingsSection("MessageSettings")]
        public bool ConvertRtfToMime { get; set; }

        /// <summary>
        /// Gets or sets the setting to replace the lotus notes domain name with supplied domain name.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_LotusNotes_DomainReplacement_Name",
            "Configuration.Export_LotusNotes_DomainReplacement_Description")]
        [SettingsSection("OtherSettings")]
        public string DomainReplacement { get; set; }
    }
}
