/*
 * Holds the import-side admin name, password, domain and test user as string auto-properties on an
 * abstract base; the keys match the export ones without the Export suffix.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public abstract class BaseOfficeExchangeImport
    {
        [ConfigurationMap("ExchangeWsAdminName")]
        public string AdminName { get; set; }
        [ConfigurationMap("ExchangeWsAdminPassword")]
        public string AdminPassword { get; set; }
        [ConfigurationMap("ExchangeWsDomainName")]
        public string DomainName { get; set; }
        [ConfigurationMap("ExchangeWsTestUserName")]
        public string TestUserName { get; set; }
    }
}
