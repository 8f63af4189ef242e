/*
 * Defines the general migration settings: date windows for email, appointments, documents and chat
 * messages, two feature flags, and an advanced model that extends a shared base with
 * domain-replacement pairs. The constructor is the only code with behavior; it sets every window
 * to run from two years before today up to today. Each From property names its matching To
 * property in a LocalizedDateRange attribute, and each From and To pair shares one settings
 * section, so validation and grouping both work on the pairs. All other members are field-backed
 * properties with no logic.
 */
using mireza.Common;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Adds one option to the base advanced model; its constructor does not create the replacement
    /// list, so it stays null until assigned.
    /// </summary>
    public class GeneralMigrationAdvancedModel : BaseGeneralMigrationAdvancedModel
    {
        private List<NameValueStringPair> addressDomainReplacements;

        public GeneralMigrationAdvancedModel()
        {
        }

        [LocalizationAttribute(
            "Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Name",
            "Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Description")]
        [SettingsSection("DomainNames")]
        public List<NameValueStringPair> AddressDomainReplacements
        {
            get { return addressDomainReplacements; }
            set { addressDomainReplacements = value; }
        }
    }

    public class GeneralMigrationModel : IConfigurationModel<GeneralMigrationAdvancedModel>
    {
        private DateTime emailFrom;
        private DateTime emailTo;
        private DateTime appointmentsFrom;
        private DateTime appointmentsTo;
        private DateTime documentsFromDate;
        private DateTime documentsToDate;
        private DateTime chatMessagesFromDate;
        private DateTime chatMessagesToDate;
        private GeneralMigrationAdvancedModel advancedSettings;
        private bool migrateChats;
        private bool _failureItemsRetryEnabled;

        public GeneralMigrationModel()
        {
            // Takes local time and rebuilds it from year, month and day alone, which drops the
            // time of day; the result has DateTimeKind Unspecified because that constructor sets
            // no kind.
            var dtNow = DateTime.Now;
            var currentDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day);
            // The chained assignment first gives all eight dates the same value two years back,
            // and the next line then overwrites the four end dates, so each window becomes a
            // two-year span. For example, a call at 15:30 on day D gives From equal to D minus two
            // years at midnight and To equal to D at midnight; on a leap day AddYears lands on the
            // last day of February.
            EmailFrom = EmailTo = DocumentsFromDate = DocumentsToDate = AppointmentsFrom = AppointmentsTo = ChatMessagesFromDate = ChatMessagesToDate = currentDate.AddYears(-2);
            EmailTo = DocumentsToDate = AppointmentsTo = ChatMessagesToDate = currentDate;
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_EmailFrom_Name", "Configuration.GeneralMigration_EmailFrom_Description")]
        [LocalizedDateRange("EmailTo")]
        [SettingsSection("EmailDates")]
        public DateTime EmailFrom
        {
            get { return emailFrom; }
            set { emailFrom = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_EmailTo_Name", "Configuration.GeneralMigration_EmailTo_Description")]
        [SettingsSection("EmailDates")]
        public DateTime EmailTo
        {
            get { return emailTo; }
            set { emailTo = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_AppointmentsFrom_Name", "Configuration.GeneralMigration_AppointmentsFrom_Description")]
        [LocalizedDateRange("AppointmentsTo")]
        [SettingsSection("AppointmentTaskDates")]
        public DateTime AppointmentsFrom
        {
            get { return appointmentsFrom; }
            set { appointmentsFrom = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_AppointmentsTo_Name", "Configuration.GeneralMigration_AppointmentsTo_Description")]
        [SettingsSection("AppointmentTaskDates")]
        public DateTime AppointmentsTo
        {
            get { return appointmentsTo; }
            set { appointmentsTo = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_DocumentsFromDate_Name", "Configuration.GeneralMigration_DocumentsFromDate_Description")]
        [LocalizedDateRange("DocumentsToDate")]
        [SettingsSection("FileDates")]
        public DateTime DocumentsFromDate
        {
            get { return documentsFromDate; }
            set { documentsFromDate = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_DocumentsToDate_Name", "Configuration.GeneralMigration_DocumentsToDate_Description")]
        [SettingsSection("FileDates")]
        public DateTime DocumentsToDate
        {
            get { return documentsToDate; }
            set { documentsToDate = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_ChatMessageFromDate_Name", "Configuration.GeneralMigration_ChatMessageFromDate_Description")]
        [LocalizedDateRange("ChatMessagesToDate")]
        [SettingsSection("ChatMessageDates")]
        public DateTime ChatMessagesFromDate
        {
            get { return chatMessagesFromDate; }
            set { chatMessagesFromDate = value; }
        }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigration_ChatMessageToDate_Name", "Configuration.GeneralMigration_ChatMessageToDate_Description")]
        [SettingsSection("ChatMessageDates")]
        public DateTime ChatMessagesToDate
        {
            get { return chatMessagesToDate; }
            set { chatMessagesToDate = value; }
        }

        /// <summary>
        /// Not set by the constructor, so it is null on a new instance.
        /// </summary>
        public GeneralMigrationAdvancedModel AdvancedSettings
        {
            get { return advancedSettings; }
            set { advancedSettings = value; }
        }

        /// <summary>
        /// Neither this flag nor the next has attributes or a settings section, and both start
        /// false.
        /// </summary>
        public bool MigrateChats
        {
            get { return migrateChats; }
            set { migrateChats = value; }
        }

        /// <summary>
        /// The property name adds a Feature prefix that the backing field lacks, so anything bound
        /// by property name sees FeatureFailureItemsRetryEnabled.
        /// </summary>
        public bool FeatureFailureItemsRetryEnabled
        {
            get { return _failureItemsRetryEnabled; }
            set { _failureItemsRetryEnabled = value; }
        }
    }
}
