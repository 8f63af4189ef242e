using System;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    /// <summary>
    /// Connection details shared by the Office 365, Exchange and hosted Exchange connections: the
    /// admin account and the test user that the connection test signs in with.
    /// </summary>
    [Serializable]
    public class BaseConnectionDetailsOfficeModel : ConnectionsDetailsBase
    {
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OfficeExchange_AdminName_Name", "Configuration.Export_OfficeExchange_AdminName_Desc")]
        [PoweredBy.Domain.Attributes.ConnectionConfigMap("ExchangeWsAdminNameExport", mireza.Migration.Core.PlatformConnectionType.Export)]  // as AdminPassword beside it
        [PoweredBy.Domain.Attributes.ConnectionConfigMap("ExchangeWsAdminName", mireza.Migration.Core.PlatformConnectionType.Import)]
        public string AdminName { get; set; }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OfficeExchange_TestUserName_Name", "Configuration.Export_OfficeExchange_TestUserName_Desc")]
        public string TestUserName { get; set; }
    }
}
