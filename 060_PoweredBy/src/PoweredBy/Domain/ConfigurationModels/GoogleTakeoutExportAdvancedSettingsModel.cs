/*
 * Holds the advanced options for a Google Takeout export: a temporary local storage location, a
 * list of included mbox files held as strings, and a flag for always processing the quarantine
 * mbox. None of the properties carries a required, range or pattern attribute, and each sits in
 * its own settings section.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using System.Collections.Generic;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleTakeoutExportAdvancedSettingsModel
    {
        private string temporaryLocalStorage;
        private List<string> includedMboxFiles;
        private bool alwaysProcessQuarantineMbox;

        public GoogleTakeoutExportAdvancedSettingsModel()
        {
        }

        [Localization("Configuration.Export_GoogleTakeout_TemporaryLocalStorage_Name", "Configuration.Export_GoogleTakeout_TemporaryLocalStorage_Desc")]
        [SettingsSection("TemporaryLocalStorage")]
        public string TemporaryLocalStorage
        {
            get
            {
                return this.temporaryLocalStorage;
            }

            set
            {
                this.temporaryLocalStorage = value;
            }
        }

        /// <summary>
        /// There is no initializer and the constructor body is empty, so the list is null until
        /// assigned; code reading it has to handle null as well as an empty list.
        /// </summary>
        [Localization("Configuration.Export_GoogleTakeout_Included_Mbox_Files_Name", "Configuration.Export_GoogleTakeout_Included_Mbox_Files_Desc")]
        [SettingsSection("IncludedMboxFiles")]
        public List<string> IncludedMboxFiles
        {
            get
            {
                return this.includedMboxFiles;
            }

            set
            {
                this.includedMboxFiles = value;
            }
        }

        /// <summary>
        /// Starts as false on a new model.
        /// </summary>
        [Localization("Configuration.Export_GoogleTakeout_Always_Process_Quarantine_Mbox_Name", "Configuration.Export_GoogleTakeout_Always_Process_Quarantine_Mbox_Desc")]
        [SettingsSection("AlwaysProcessQuarantineMbox")]
        public bool AlwaysProcessQuarantineMbox
        {
            get
            {
                return this.alwaysProcessQuarantineMbox;
            }

            set
            {
                this.alwaysProcessQuarantineMbox = value;
            }
        }
    }
}
