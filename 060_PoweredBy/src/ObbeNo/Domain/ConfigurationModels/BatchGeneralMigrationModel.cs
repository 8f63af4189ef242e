/*
 * Holds the general settings for one migration batch. These are four date windows (email,
 * appointments/tasks, documents, chat messages), a list of address domain replacement pairs and
 * two feature flags. The constructor seeds every window to the two years ending today, and the
 * accessors store and return values unchanged. Each From property carries LocalizedDateRange,
 * which names its To partner as a string.
 */
using System;
using System.Collections.Generic;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using mireza.Common;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class BatchGeneralMigrationModel
    {
        /// <summary>
        /// The date comes from DateTime.Now, the local clock. It is rebuilt at midnight and tagged
        /// DateTimeKind.Utc without conversion, so the result is the local calendar date labelled
        /// as UTC. Just after local midnight in a zone ahead of UTC, this gives a date one day
        /// later than the UTC date.
        /// </summary>
        public BatchGeneralMigrationModel()
        {
            DateTime now = DateTime.Now;

            var today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0, DateTimeKind.Utc);

            // A chained assignment evaluates from right to left and gives all four From properties
            // the same value through their setters. AddYears(-2) on 29 February yields 28
            // February.
            AppointmentsFrom = ChatMessagesFromDate = EmailFrom = DocumentsFromDate = today.AddYears(-2);
            AppointmentsTo = ChatMessagesToDate = EmailTo = DocumentsToDate = today;
        }

        /// <summary>
        /// LocalizedDateRange refers to EmailTo by a string literal rather than nameof. Renaming
        /// EmailTo means updating this argument too, and the same holds for the other three From/To
        /// pairs.
        /// </summary>
        private DateTime _emailFrom;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_EmailFrom_Name", "Configuration.GeneralMigration_EmailFrom_Description")]
        [LocalizedDateRange("EmailTo")]
        [SettingsSection("EmailDates")]
        public DateTime EmailFrom
        {
            get
            {
                return _emailFrom;
            }
            set
            {
                _emailFrom = value;
            }
        }

        private DateTime _emailTo;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_EmailTo_Name", "Configuration.GeneralMigration_EmailTo_Description")]
        [SettingsSection("EmailDates")]
        public DateTime EmailTo
        {
            get
            {
                return _emailTo;
            }
            set
            {
                _emailTo = value;
            }
        }
        /// <summary>
        /// The appointment window is paired with AppointmentsTo, and both sit in the
        /// AppointmentTaskDates section.
        /// </summary>
        private DateTime _appointmentsFrom;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_AppointmentsFrom_Name", "Configuration.GeneralMigration_AppointmentsFrom_Description")]
        [LocalizedDateRange("AppointmentsTo")]
        [SettingsSection("AppointmentTaskDates")]
        public DateTime AppointmentsFrom
        {
            get
            {
                return _appointmentsFrom;
            }
            set
            {
                _appointmentsFrom = value;
            }
        }

        private DateTime _appointmentsTo;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_AppointmentsTo_Name", "Configuration.GeneralMigration_AppointmentsTo_Description")]
        [SettingsSection("AppointmentTaskDates")]
        public DateTime AppointmentsTo
        {
            get
            {
                return _appointmentsTo;
            }
            set
            {
                _appointmentsTo = value;
            }
        }


        /// <summary>
        /// The documents window is paired by name with DocumentsToDate in the FileDates section.
        /// </summary>
        private DateTime _documentsFromDate;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_DocumentsFromDate_Name", "Configuration.GeneralMigration_DocumentsFromDate_Description")]
        [LocalizedDateRange("DocumentsToDate")]
        [SettingsSection("FileDates")]
        public DateTime DocumentsFromDate
        {
            get
            {
                return _documentsFromDate;
            }
            set
            {
                _documentsFromDate = value;
            }
        }

        private DateTime _documentsToDate;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_DocumentsToDate_Name", "Configuration.GeneralMigration_DocumentsToDate_Description")]
        [SettingsSection("FileDates")]
        public DateTime DocumentsToDate
        {
            get
            {
                return _documentsToDate;
            }
            set
            {
                _documentsToDate = value;
            }
        }
        /// <summary>
        /// The localization keys use the singular ChatMessage form, while the properties are named
        /// ChatMessages.
        /// </summary>
        private DateTime _chatMessagesFromDate;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_ChatMessageFromDate_Name", "Configuration.GeneralMigration_ChatMessageFromDate_Description")]
        [LocalizedDateRange("ChatMessagesToDate")]
        [SettingsSection("ChatMessageDates")]
        public DateTime ChatMessagesFromDate
        {
            get
            {
                return _chatMessagesFromDate;
            }
            set
            {
                _chatMessagesFromDate = value;
            }
        }

        private DateTime _chatMessagesToDate;
        [LocalizedRequired()]
        [LocalizationAttribute("Configuration.GeneralMigration_ChatMessageToDate_Name", "Configuration.GeneralMigration_ChatMessageToDate_Description")]
        [SettingsSection("ChatMessageDates")]
        public DateTime ChatMessagesToDate
        {
            get
            {
                return _chatMessagesToDate;
            }
            set
            {
                _chatMessagesToDate = value;
            }
        }


        /// <summary>
        /// The constructor does not initialize this list, so it stays null until a caller assigns
        /// one.
        /// </summary>
        private List<NameValueStringPair> _addressDomainReplacements;
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Name", "Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Description")]
        [SettingsSection("DomainNames")]
        public List<NameValueStringPair> AddressDomainReplacements
        {
            get
            {
                return _addressDomainReplacements;
            }
            set
            {
                _addressDomainReplacements = value;
            }
        }

        /// <summary>
        /// This flag and FeatureFailureItemsRetryEnabled carry no localization or SettingsSection
        /// attributes, unlike every other property here. Both default to false.
        /// </summary>
        private bool _migrateChats;
        public bool MigrateChats
        {
            get
            {
                return _migrateChats;
            }

            set
            {
                _migrateChats = value;
            }
        }

        /// <summary>
        /// The backing field, _retryFailureItems, is named differently from the property it serves.
        /// </summary>
        private bool _retryFailureItems;
        public bool FeatureFailureItemsRetryEnabled
        {
            get
            {
                return _retryFailureItems;
            }

            set
            {
                _retryFailureItems = value;
            }
        }
    }
}
