/*
 * Describes the source-side connection settings for a Scalix server: an address, server names,
 * credentials and a test user name. Each setting is required and tied to a Scalix-prefixed key
 * through ConnectionConfigMap with PlatformConnectionType.Source.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsScalixModel : ConnectionsDetailsBase
    {
        /// <summary>
        /// This is like the Oracle Communications address pattern, but it adds an optional leading
        /// http or https in any letter case and an optional ://. Both a bare host and a URL-style
        /// host therefore pass.
        /// </summary>
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\://)?(([a-z0-9\\-\\.]+)|(\\d{1,3}.\\d{1,3}.\\d{1,3}.\\d{1,3}))(:[0-9]{1,5})?$")]
        [LocalizedRequired]
        [Localization(
            "Configuration.Export_Scalix_ServerAddress_Name",
            "Configuration.Export_Scalix_ServerAddress_Description")]
        [IsHashed]
        [ConnectionConfigMap("ScalixServerAddress", PlatformConnectionType.Source)]
        public string ServerAddress { get; set; }

        [Localization(
            "Configuration.Export_Scalix_ServerNames_Name",
            "Configuration.Export_Scalix_ServerNames_Description")]
        [LocalizedRequired]
        [IsHashed]
        [ConnectionConfigMap("ScalixServerNames", PlatformConnectionType.Source)]
        public string ServerNames { get; set; }

        [Localization(
            "Configuration.Export_Scalix_Username_Name",
            "Configuration.Export_Scalix_Username_Description")]
        [LocalizedRequired]
        [IsHashed]
        [ConnectionConfigMap("ScalixUsername", PlatformConnectionType.Source)]
        public string Username { get; set; }

        /// <summary>
        /// Only Password uses IsHashed(true). ServerAddress, ServerNames and Username use the
        /// parameterless form, and TestUserName has no IsHashed attribute.
        /// </summary>
        [Localization(
            "Configuration.Export_Scalix_Password_Name",
            "Configuration.Export_Scalix_Password_Description")]
        [LocalizedRequired]
        [IsHashed(true)]
        [ConnectionConfigMap("ScalixPassword", PlatformConnectionType.Source)]
        public string Password { get; set; }

        /// <summary>
        /// Unlike the Oracle Communications test name, this pattern has only the local@domain form,
        /// so a bare user name without an @ fails it.
        /// </summary>
        [Localization(
            "Configuration.Export_Scalix_TestUserName_Name",
            "Configuration.Export_Scalix_TestUserName_Description")]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [LocalizedRequired]
        [ConnectionConfigMap("ScalixTestUsername", PlatformConnectionType.Source)]
        public string TestUserName { get; set; }
    }
}
