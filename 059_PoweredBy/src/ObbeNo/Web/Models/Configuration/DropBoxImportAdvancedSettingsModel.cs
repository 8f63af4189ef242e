/*
 * Holds the advanced Dropbox import settings that DropBoxImportSettingsModel exposes through its
 * AdvancedSettings property. Each property pairs a localized name key and description key with
 * validation attributes, so the limits a user may enter are declared here rather than checked in
 * code.
 */
using System.ComponentModel.DataAnnotations;
using PoweredBy.Localization.Attributes;


namespace PoweredBy.Web.Models.Configuration
{
    public class DropBoxImportAdvancedSettingsModel
    {
        #region Public Properties

        /// <summary>
        /// Accepted values lie within the bounds 100 and 3000 given to LocalizedRange, while the
        /// file batch size and results per request below use 100 and 1000.
        /// </summary>
        [Localization
            (
               "Configuration.DropboxCreateFolderBatchSize_Name",
                "Configuration.DropboxCreateFolderBatchSize_Description"
            )
            
        ]
        [IntegerOnly]
        [LocalizedRange(100, 3000)]
        [LocalizedRequired]
        public int FolderBatchSize { get; set; }

        [Localization
           (
              "Configuration.DropboxFileBatchSize_Name",
               "Configuration.DropboxFileBatchSize_Description"
           )
        ]
        [IntegerOnly]
        [LocalizedRange(100, 1000)]
        [LocalizedRequired]
        public int FileBatchSize { get; set; }

        [Localization
          (
             "Configuration.DropboxMaximumResultsPerRequest_Name",
              "Configuration.DropboxMaximumResultsPerRequest_Description"
          )
       ]
        [LocalizedRange(100, 1000)]
        [IntegerOnly]
        [LocalizedRequired]
        public int MaximumResultsPerRequest { get; set; }

        /// <summary>
        /// Unlike the three batch and request sizes above, this property has only a range
        /// attribute, with no IntegerOnly or LocalizedRequired.
        /// </summary>
        [Localization
        (
           "Configuration.DropboxBatchTimeoutCheck_Name",
            "Configuration.DropboxBatchTimeoutCheck_Description"
        )
     ]
        [LocalizedRange(900000, 7200000)]
        public int BatchTimeoutCheck { get; set; }


        [Localization
          (
             "Configuration.DropboxSendEmailNotification_Name",
              "Configuration.DropboxSendEmailNotification_Description"
          )
       ]
        public bool SendEmailNotification { get; set; }




        #endregion

        #region CTORS

        public DropBoxImportAdvancedSettingsModel() { }

        #endregion
    }
}
