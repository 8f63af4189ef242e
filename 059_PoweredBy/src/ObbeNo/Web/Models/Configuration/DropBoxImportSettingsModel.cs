/*
 * Gathers the main Dropbox import settings: authorisation code, test user name, test team folder,
 * retry count, domain name and admin email, each with localized name and description keys and
 * validation attributes. It implements IConfigurationModel with DropBoxImportAdvancedSettingsModel
 * as the advanced type and nests one instance of that type in AdvancedSettings.
 */
using PoweredBy.Localization.Attributes;

using PoweredBy.Domain.Attributes;

using System.ComponentModel.DataAnnotations;


namespace PoweredBy.Web.Models.Configuration
{
    public class DropBoxImportSettingsModel : IConfigurationModel<DropBoxImportAdvancedSettingsModel>
    {
        #region Public Properties

        [Localization
            (
               "Configuration.DropboxAuthorisationCode_Name",
                "Configuration.DropboxAuthorisationCode_Description"
            )
            
        ]
        [LocalizedRequired]
        public string AuthorisationCode
        {
            get;
            set;
        }


        [LocalizedRequired]
        [Localization
           (
              "Configuration.Export_Dropbox_TestUserName_Name",
               "Configuration.Export_Dropbox_TestUserName_Description"
           )

        ]
        public string TestUserName
        {
            get;
            set;
        }


        [Localization
            (
               "Configuration.Dropbox_Test_Team_Folder_Name",
                "Configuration.Dropbox_Test_Team_Folder_Description"
            )

        ]
        [LocalizedRequired]
        public string TestTeamFolder
        {
            get;
            set;
        }

        /// <summary>
        /// The lower bound of 0 lets zero retries through, and the upper bound of int.MaxValue
        /// leaves only negative numbers outside the range.
        /// </summary>
        [LocalizedRequired]
        [IntegerOnly]
        [LocalizedRange(0, int.MaxValue)]
        [Localization
           (
              "Configuration.Export_Dropbox_RetryCount_Name",
               "Configuration.Export_Dropbox_RetryCount_Description"
           )

        ]
        public int RetryCount
        {
            get;
            set;
        }


        /// <summary>
        /// DomainName is the only property in this model marked Readonly as well as required.
        /// </summary>
        [Readonly]
        [LocalizedRequired]
        [Localization
          (
             "Configuration.Dropbox_Domain_Name",
              "Configuration.Dropbox_Domain_Description"
          )

      ]
        public string DomainName
        {
            get;
            set;
        }


        [LocalizedRequired]
        [Localization
        (
           "Configuration.Dropbox_DropboxAdminEmail_Name",
            "Configuration.Dropbox_DropboxAdminEmail_Description"
        )

        ]
        public string AdminEmail
        {
            get;
            set;
        }

        /// <summary>
        /// This property has no validation attributes, and the constructor does not create it, so
        /// it stays null until something assigns it.
        /// </summary>
        public DropBoxImportAdvancedSettingsModel AdvancedSettings
        {
            get;
            set;
        }

        #endregion

        #region CTORS

        public DropBoxImportSettingsModel() { }

        #endregion


    }
}
