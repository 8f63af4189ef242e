/*
 * Holds the date windows for a general migration's email, appointments, documents and chat
 * messages, plus its advanced settings. The constructor sets each window to run from two years
 * before the current local day up to that day, both ends at midnight. Each start date names its
 * end property in a range attribute, and AdvancedSettings stays null until a caller assigns it.
 */
using System;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class GeneralMigrationModel : IConfigurationModel<GeneralMigrationAdvancedModel>
    {
        public GeneralMigrationModel()
        {
            var today = DateTime.Now;
            // Rebuilding the value from year, month and day drops the time of day, so a model
            // created at 15:30 still gets midnight; this DateTime constructor leaves Kind as
            // Unspecified.
            var date = new DateTime(today.Year, today.Month, today.Day);

            // On a leap day, AddYears(-2) lands on the last day of February.
            this.AppointmentsFrom = this.ChatMessagesFromDate = date.AddYears(-2);
            // This line must follow the one above because it reads AppointmentsFrom; DateTime is a
            // value type, so later changing one start date leaves the others unchanged.
            this.EmailFrom = this.DocumentsFromDate = this.AppointmentsFrom;
            this.AppointmentsTo = this.ChatMessagesToDate = date;
            this.EmailTo = this.DocumentsToDate = this.AppointmentsTo;
        }

        /// <summary>
        /// The range attribute takes the end property's name as a string, so renaming EmailTo means
        /// updating this argument as well; each later start date is paired with its end date the
        /// same way.
        /// </summary>
        [LocalizedRequired]
        [LocalizedDateRange("EmailTo")]
        [Localization("Configuration.GeneralMigration_EmailFrom_Name", "Configuration.GeneralMigration_EmailFrom_Description")]
        public DateTime EmailFrom { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.GeneralMigration_EmailTo_Name", "Configuration.GeneralMigration_EmailTo_Description")]
        public DateTime EmailTo { get; set; }

        [Localization
            ("Configuration.GeneralMigration_AppointmentsFrom_Name",
                "Configuration.GeneralMigration_AppointmentsFrom_Description")]
        [LocalizedRequired]
        [LocalizedDateRange("AppointmentsTo")]
        public DateTime AppointmentsFrom { get; set; }

        [LocalizedRequired]
        [Localization
            ("Configuration.GeneralMigration_AppointmentsTo_Name",
                "Configuration.GeneralMigration_AppointmentsTo_Description")]
        public DateTime AppointmentsTo { get; set; }

        [LocalizedRequired]
        [LocalizedDateRange("DocumentsToDate")]
        [Localization
            ("Configuration.GeneralMigration_DocumentsFromDate_Name",
                "Configuration.GeneralMigration_DocumentsFromDate_Description")]
        public DateTime DocumentsFromDate { get; set; }

        [LocalizedRequired]
        [Localization
            ("Configuration.GeneralMigration_DocumentsToDate_Name",
                "Configuration.GeneralMigration_DocumentsToDate_Description")]
        public DateTime DocumentsToDate { get; set; }

        [LocalizedRequired]
        [LocalizedDateRange("ChatMessagesToDate")]
        [Localization
            ("Configuration.GeneralMigration_ChatMessageFromDate_Name",
                "Configuration.GeneralMigration_ChatMessageFromDate_Description")]
        public DateTime ChatMessagesFromDate { get; set; }

        [LocalizedRequired]
        [Localization
            ("Configuration.GeneralMigration_ChatMessageToDate_Name",
                "Configuration.GeneralMigration_ChatMessageToDate_Description")]
        public DateTime ChatMessagesToDate { get; set; }

        public GeneralMigrationAdvancedModel AdvancedSettings { get; set; }
    }
}
