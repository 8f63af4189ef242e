/*
 * Holds From/To date pairs for email, appointments, documents and chat messages, each end a
 * nullable DateTime. Every property carries a pair of localization keys (name and description), a
 * ConfigurationMap key and a SettingsSection name. Both ends of a pair share the same section
 * name, which keeps the two together under one section.
 */
using System;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using LocalizationResource = PoweredBy.Localization.Resources;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class GeneralMigration
    {

        /// <summary>
        /// The two bounds are nullable and set independently, so a pair can hold only a start, only
        /// an end, or neither.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigration_EmailFrom_Name", "Configuration.GeneralMigration_EmailFrom_Description")]
        [ConfigurationMap("EmailFromDate")]
        [SettingsSection("EmailDates")]
        public DateTime? EmailFrom { get; set; }

        [LocalizationAttribute("Configuration.GeneralMigration_EmailTo_Name", "Configuration.GeneralMigration_EmailTo_Description")]
        [ConfigurationMap("EmailToDate")]
        [SettingsSection("EmailDates")]
        public DateTime? EmailTo { get; set; }

        /// <summary>
        /// The section name for appointments is AppointmentTaskDates, although this type has no
        /// task date properties.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigration_AppointmentsFrom_Name", "Configuration.GeneralMigration_AppointmentsFrom_Description")]
        [ConfigurationMap("AppointmentsFromDate")]
        [SettingsSection("AppointmentTaskDates")]
        public DateTime? AppointmentsFrom { get; set; }

        [LocalizationAttribute("Configuration.GeneralMigration_AppointmentsTo_Name", "Configuration.GeneralMigration_AppointmentsTo_Description")]
        [ConfigurationMap("AppointmentsToDate")]
        [SettingsSection("AppointmentTaskDates")]
        public DateTime? AppointmentsTo { get; set; }

        /// <summary>
        /// The document properties keep a Date suffix in both the property name and the
        /// ConfigurationMap key, while the email and appointment keys add Date only to the key.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigration_DocumentsFromDate_Name", "Configuration.GeneralMigration_DocumentsFromDate_Description")]
        [ConfigurationMap("DocumentsFromDate")]
        [SettingsSection("FileDates")]
        public DateTime? DocumentsFromDate { get; set; }

        [LocalizationAttribute("Configuration.GeneralMigration_DocumentsToDate_Name", "Configuration.GeneralMigration_DocumentsToDate_Description")]
        [ConfigurationMap("DocumentsToDate")]
        [SettingsSection("FileDates")]
        public DateTime? DocumentsToDate { get; set; }

        /// <summary>
        /// The property name and the ConfigurationMap key use the plural ChatMessages, but the
        /// localization keys use the singular ChatMessage.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigration_ChatMessageFromDate_Name", "Configuration.GeneralMigration_ChatMessageFromDate_Description")]
        [ConfigurationMap("ChatMessagesFromDate")]
        [SettingsSection("ChatMessageDates")]
        public DateTime? ChatMessagesFromDate { get; set; }


        [LocalizationAttribute("Configuration.GeneralMigration_ChatMessageToDate_Name", "Configuration.GeneralMigration_ChatMessageToDate_Description")]
        [ConfigurationMap("ChatMessagesToDate")]
        [SettingsSection("ChatMessageDates")]
        public DateTime? ChatMessagesToDate { get; set; }

    }


}
