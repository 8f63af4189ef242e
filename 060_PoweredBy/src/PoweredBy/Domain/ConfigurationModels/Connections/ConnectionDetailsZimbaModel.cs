/*
 * Holds the settings for an export connection to a Zimbra server and inherits the shared
 * connection fields from ConnectionsDetailsBase. Each property has a localization key pair,
 * validation attributes and a ConnectionConfigMap key tagged EXPORT only. Every property here is
 * marked IsHashed, so each one, including the password, feeds the base class's GetHash.
 */
using System;

using PoweredBy.Common.Models;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsZimbaModel : ConnectionsDetailsBase
    {
        #region Constructor

        public ConnectionDetailsZimbaModel()
        {
        }

        #endregion

        /// <summary>
        /// Two forms are accepted. The first is a host name: an optional http or https scheme in
        /// any letter case, an optional "://", then dot-separated labels ending in a label of at
        /// least two letters. The second is four dot-separated groups of one to three digits. A
        /// port or path after the host does not match.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_ServerAddress_Name", "Configuration.Export_Zimbra_ServerAddress_Description")]
        [LocalizedRegularExpressionAttribute(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?((([a-zA-Z0-9]([a-zA-Z0-9-]*[a-zA-Z0-9])?)\.)+)[a-zA-Z]{2,}$|^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$")]
        [LocalizedRequiredAttribute]
        [IsHashed]
        [ConnectionConfigMap("ZimbraServerAddress", PlatformConnectionType.EXPORT)]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Both ports must be integers from 0 to Int32.MaxValue, and each maps to its own export
        /// key.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_RestPort_Name", "Configuration.Export_Zimbra_RestPort_Description")]
        [LocalizedRangeAttribute(0, Int32.MaxValue)]
        [LocalizedRequiredAttribute]
        [IntegerOnlyAttribute]
        [IsHashed]
        [ConnectionConfigMap("ZimbraRESTPort", PlatformConnectionType.EXPORT)]
        public int RestPort { get; set; }


        [LocalizationAttribute("Configuration.Export_Zimbra_SoapPort_Name", "Configuration.Export_Zimbra_SoapPort_Description")]
        [LocalizedRequiredAttribute]
        [LocalizedRangeAttribute(0, Int32.MaxValue)]
        [IntegerOnlyAttribute]
        [IsHashed]
        [ConnectionConfigMap("ZimbraSOAPPort", PlatformConnectionType.EXPORT)]
        public int SoapPort { get; set; }

        /// <summary>
        /// Unlike TestUserName, the admin name may be a full email-shaped address or a bare local
        /// part with no @ sign, so "admin" alone passes.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_AdminName_Name", "Configuration.Export_Zimbra_AdminName_Description")]
        [LocalizedRegularExpressionAttribute(@"(^[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+)*)$)")]
        [LocalizedRequiredAttribute]
        [IsHashed]
        [ConnectionConfigMap("ZimbraAdminName", PlatformConnectionType.EXPORT)]
        public string AdminName { get; set; }

        /// <summary>
        /// IsHashed(true) is the only hashed attribute here that takes an argument. GetHash keeps a
        /// value's letter case only when its IsHashedAttribute reports IsCaseSensitive, and
        /// lowercases every other hashed value.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_AdminPassword_Name", "Configuration.Export_Zimbra_AdminPassword_Description")]
        [LocalizedRequiredAttribute]
        [IsHashed(true)]
        [ConnectionConfigMap("ZimbraAdminPassword", PlatformConnectionType.EXPORT)]
        [WriteOnlySecret]
        public string AdminPassword { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_TestUserName_Name", "Configuration.Export_Zimbra_TestUserName_Description")]
        [LocalizedRequiredAttribute]
        [LocalizedRegularExpressionAttribute(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [IsHashed]
        [ConnectionConfigMap("ZimbraTestUserName", PlatformConnectionType.EXPORT)]
        public string TestUserName { get; set; }

        /// <summary>
        /// Domain has no required attribute, so it may be left null, which adds nothing to the hash
        /// input. A value needs at least two dot-separated labels, optionally preceded by a scheme,
        /// "://" and a www-style prefix.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_Domain_Name", "Configuration.Export_Zimbra_Domain_Description")]
        [LocalizedRegularExpressionAttribute(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [ConnectionConfigMap("ZimbraDomain", PlatformConnectionType.EXPORT)]
        public string Domain { get; set; }

        /// <summary>
        /// REST and SOAP protocols are stored under separate keys. As hashed enum values they enter
        /// GetHash through ToString, lowercased.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Zimbra_REST_Connection_ProtocolConnection_Name", "Configuration.Export_REST_Connection_ProtocolConnection_Description")]
        [IsHashed]
        [ConnectionConfigMap("ZimbraConnectionProtocol", PlatformConnectionType.EXPORT)]
        public ConnectionProtocol ZimbraConnectionProtocol { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_Soap_Connection_ProtocolConnection_Name", "Configuration.Export_Soap_Connection_ProtocolConnection_Description")]
        [IsHashed]
        [ConnectionConfigMap("ZimbraSoapConnectionProtocol", PlatformConnectionType.EXPORT)]
        public ConnectionProtocol ZimbraSoapConnectionProtocol { get; set; }
    }
}
