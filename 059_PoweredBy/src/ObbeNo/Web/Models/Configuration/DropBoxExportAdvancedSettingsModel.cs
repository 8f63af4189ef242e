/*
 * Advanced Dropbox export options: the document sharing type and how many results each request
 * asks for.
 */
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class DropBoxExportAdvancedSettingsModel
    {
         public DropBoxExportAdvancedSettingsModel()
        {
        }


        [LocalizationAttribute("Configuration.Export_Dropbox_Advanced_SharingType_Name",
            "Configuration.Export_Dropbox_Advanced_SharingType_Description")]
        public DocumentEmailSharingType SharingType { set; get; }

        /// <summary>
        /// The value is required and must be a whole number from 100 to 2000, so 100 and 2000 pass
        /// while 99 or 2001 is rejected.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Dropbox_Advanced_DropboxBatchSizeExport_Name",
            "Configuration.Export_Dropbox_Advanced_DropboxBatchSizeExport_Description")]
        [LocalizedRequired]
        [IntegerOnly]
        [LocalizedRange(100, 2000)]
        public int DropboxMaximumResultsPerRequest { get; set; }
    }
}
