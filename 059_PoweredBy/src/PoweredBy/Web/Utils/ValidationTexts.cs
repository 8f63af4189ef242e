using PoweredBy.Localization;

namespace PoweredBy.Web.Utils
{
    /// <summary>
    /// The localized texts of the configuration check (licence state, items to migrate, a
    /// migration already running), read through the portal's localization provider from the
    /// Validation resource. GetValidLicence has {0} expiry date, {1} used and {2} allowed count;
    /// the duplicate texts have {0} for the duplicated items.
    /// </summary>
    public static class ValidationTexts
    {
        public static string GetNoLicence(this ILocalizationProvider texts) => texts.Get("Validation.NoLicence");

        public static string GetLicenceEmpty(this ILocalizationProvider texts) => texts.Get("Validation.LicenceEmpty");

        public static string GetInvalidDomainLicence(this ILocalizationProvider texts) => texts.Get("Validation.InvalidDomainLicence");

        public static string GetValidLicence(this ILocalizationProvider texts) => texts.Get("Validation.ValidLicence");

        public static string GetExpiredLicence(this ILocalizationProvider texts) => texts.Get("Validation.ExpiredLicence");

        public static string GetErrorCheckingLicence(this ILocalizationProvider texts) => texts.Get("Validation.ErrorCheckingLicence");

        public static string GetConfigurationStateIsRunning(this ILocalizationProvider texts) => texts.Get("Validation.ConfigurationStateIsRunning");

        public static string GetNoItemsSelectedToMigrate(this ILocalizationProvider texts) => texts.Get("Validation.NoItemsSelectedToMigrate");

        public static string GetDuplicatedItemFoundToMigrate(this ILocalizationProvider texts) => texts.Get("Validation.DuplicatedItemFoundToMigrate");

        public static string GetDuplicatedItemsFoundToMigrate(this ILocalizationProvider texts) => texts.Get("Validation.DuplicatedItemsFoundToMigrate");
    }
}
