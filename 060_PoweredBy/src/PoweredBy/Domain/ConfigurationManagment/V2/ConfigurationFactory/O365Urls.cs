namespace PoweredBy.Domain.ConfigurationManagment.V2.ConfigurationFactory
{
    /// <summary>
    /// Microsoft's public Exchange Online endpoints that an uploaded Office 365 configuration is
    /// pointed at when its plan names no address of its own (ConfigurationUploader).
    /// </summary>
    public static class O365Urls
    {
        /// <summary>EWS of Exchange Online (worldwide).</summary>
        public const string O365GlobalEws = "https://outlook.office365.com/EWS/Exchange.asmx";

        /// <summary>EWS of Exchange Online operated by 21Vianet (China).</summary>
        public const string O365ChinaEws = "https://partner.outlook.cn/EWS/Exchange.asmx";

        /// <summary>Autodiscover service of Exchange Online.</summary>
        public const string AutoDiscoveryService = "https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc";
    }
}
