/*
 * Holds the export-side admin name, password, domain and test user as string auto-properties on an
 * abstract base; each key ends in Export, which sets them apart from the matching import keys.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public abstract class BaseOfficeExchangeExport
    {
        [ConfigurationMap("ExchangeWsAdminNameExport")]
        public string AdminName { get; set; }
        [ConfigurationMap("ExchangeWsAdminPasswordExport")]
        public string AdminPassword { get; set; }
        [ConfigurationMap("ExchangeWsDomainNameExport")]
        public string DomainName { get; set; }
        [ConfigurationMap("ExchangeWsTestUserNameExport")]
        public string TestUserName { get; set; }
    }
}
