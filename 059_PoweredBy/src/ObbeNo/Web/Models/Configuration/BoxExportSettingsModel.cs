/*
 * Form model for Box export settings, pairing itself with BoxExportAdvancedSettingsModel through
 * IConfigurationModel and exposing that model as AdvancedSettings. Most fields are required, and
 * the email, redirect URI, retry and timeout fields add pattern or range checks. The application
 * flag and the JWT file carry no validation attributes.
 */
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class BoxExportSettingsModel : IConfigurationModel<BoxExportAdvancedSettingsModel>
    {
        public BoxExportSettingsModel()
        {
        }

        [LocalizationAttribute("Configuration.Export_Box_ClientId_Name",
            "Configuration.Export_Box_ClientId_Description")]
        [LocalizedRequired]
        public string ClientId { get; set; }

        [LocalizationAttribute("Configuration.Export_Box_ClientSecret_Name",
            "Configuration.Export_Box_ClientSecret_Description")]
        [LocalizedRequired]
        public string ClientSecret { get; set; }

        [LocalizationAttribute("Configuration.Export_Box_AdminEmail_Name",
            "Configuration.Export_Box_AdminEmail_Description")]
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$"
            )]
        public string AdminEmail { get; set; }

        /// <summary>
        /// A retry count of 0 is accepted, and negative values are rejected. Timeout below uses the
        /// same bounds.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Box_RetryCount_Name",
            "Configuration.Export_Box_RetryCount_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int RetryCount { get; set; }

        [LocalizationAttribute("Configuration.Export_Box_Timeout_Name", "Configuration.Export_Box_Timeout_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int Timeout { get; set; }

        [LocalizationAttribute("Configuration.Export_Box_RedirectUri_Name",
            "Configuration.Export_Box_RedirectUri_Description")]
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^https\:\/\/.+")]
        public string RedirectUri { get; set; }

        [LocalizationAttribute("Configuration.Export_Box_AuthorisationCode_Name",
            "Configuration.Export_Box_AuthorisationCode_Description")]
        [LocalizedRequired]
        public string AuthorisationCode { get; set; }

        [LocalizationAttribute("Configuration.Export_Box_TestUser_Name", "Configuration.Export_Box_TestUser_Description")]
        [LocalizedRequired]
        public string TestUserName { get; set; }

        public bool IsBoxCMGoApplication { get; set; }

        /// <summary>The uploaded Box JWT key file (BoxExportSettings.JWTConfigurationFile); Get returns its file name only.</summary>
        public string JWTConfigurationFile { get; set; }

        public BoxExportAdvancedSettingsModel AdvancedSettings { get; set; }
    }
}
