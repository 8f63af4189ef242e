using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Shared admin and test-user credentials of the Office 365 and Exchange configuration models.
    /// </summary>
    public abstract class BaseOfficeExchangeModel
    {
        protected BaseOfficeExchangeModel()
        {
        }

        [LocalizationAttribute("Configuration.Export_OfficeExchange_AdminName_Name",
            "Configuration.Export_OfficeExchange_AdminName_Desc")]
        [LocalizedRequired]
        public string AdminName { get; set; }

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
