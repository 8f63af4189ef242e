/*
 * Abstract base for Exchange and Office 365 connection forms, holding the admin account and a test
 * user. All three fields are required, and the protected constructor means only derived models are
 * created.
 */
using System.ComponentModel.DataAnnotations;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public abstract class BaseOfficeExchangeModel
    {
        protected BaseOfficeExchangeModel()
        {
        }

        [LocalizationAttribute("Configuration.Export_OfficeExchange_AdminName_Name",
            "Configuration.Export_OfficeExchange_AdminName_Desc")]
        [LocalizedRequired]
        public string AdminName { get; set; }

        /// <summary>
        /// The password is held as a plain string on the model.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OfficeExchange_AdminPassword_Name",
            "Configuration.Export_OfficeExchange_AdminPapssword_Desc")]
        public string AdminPassword { get; set; }

        [LocalizationAttribute("Configuration.Export_OfficeExchange_TestUserName_Name",
            "Configuration.Export_OfficeExchange_TestUserName_Desc")]
        [LocalizedRequired]
        public string TestUserName { get; set; }
    }
}
