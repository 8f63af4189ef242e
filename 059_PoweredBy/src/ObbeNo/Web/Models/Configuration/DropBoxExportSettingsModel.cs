/*
 * Form model for Dropbox export settings, pairing itself with DropBoxExportAdvancedSettingsModel
 * through IConfigurationModel. The token and test user are required, and retry and timeout are
 * whole numbers from zero up. The two email fields are checked differently from each other.
 */
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class DropBoxExportSettingsModel : IConfigurationModel<DropBoxExportAdvancedSettingsModel>
    {
        public DropBoxExportSettingsModel()
        {
        }

        [LocalizationAttribute("Configuration.Export_Dropbox_FileAccessToken_Name",
            "Configuration.Export_Dropbox_FileAccessToken_Description")]
        [LocalizedRequired]
        public string FileAccessToken { get; set; }

        [LocalizationAttribute("Configuration.Export_Dropbox_TestUserName_Name",
            "Configuration.Export_Dropbox_TestUserName_Description")]
        [LocalizedRequired]
        public string TestUserName { get; set; }

        /// <summary>
        /// Zero retries pass and negatives are rejected, and Timeout below uses the same bounds.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Dropbox_RetryCount_Name",
            "Configuration.Export_Dropbox_RetryCount_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int RetryCount { get; set; }

        [LocalizationAttribute("Configuration.Export_Dropbox_Timeout_Name",
            "Configuration.Export_Dropbox_Timeout_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int Timeout { get; set; }

        /// <summary>
        /// The owner is checked against the email pattern but, unlike the fields above it, is not
        /// marked required.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Dropbox_TeamFolderOwner_Name",
            "Configuration.Export_Dropbox_TeamFolderOwner_Description")]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        public string TeamFolderOwner { get; set; }

        /// <summary>The Dropbox team admin whose PKCE data is kept (DropBoxExportSettings.AdminEmail).</summary>
        public string AdminEmail { get; set; }

        /// <summary>
        /// Holds the advanced options, and no attribute here requires it to be present.
        /// </summary>
        public DropBoxExportAdvancedSettingsModel AdvancedSettings { get; set; }
    }
}
