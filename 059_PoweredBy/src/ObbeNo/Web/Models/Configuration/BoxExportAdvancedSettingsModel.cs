/*
 * Advanced Box export options, holding only the document sharing type as a
 * DocumentEmailSharingType value with no validation beyond its type.
 */
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class BoxExportAdvancedSettingsModel
    {
        public BoxExportAdvancedSettingsModel()
        {
        }

        [LocalizationAttribute("Configuration.Export_Box_Advanced_SharingType_Name",
            "Configuration.Export_Box_Advanced_SharingType_Description")]
        public DocumentEmailSharingType SharingType { get; set; }
    }
}
