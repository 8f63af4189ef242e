namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>Joins a user name and a domain into an address (name + "@" + domain).</summary>
        public string EmailSuffixDelimiter => "@";

        /// <summary>
        /// Site collection admin of a SharePoint on-premise source in hybrid export mode; when
        /// set it is used instead of the farm admin (SharePointOnPremiseAdminNameExport).
        /// </summary>
        [SharePointOnPremiseExportSetting(Sanitize = true)]
        public string SharePointOnPremiseSiteAdminNameExport { get; set; }

        [SharePointOnPremiseExportSetting(Encrypt = true, Sanitize = true)]
        public string SharePointOnPremiseSiteAdminPasswordExport { get; set; }

        /// <summary>Whether the SharePoint on-premise source is exported in hybrid mode.</summary>
        public bool IsSharePointOnPremiseHybridExportMode()
        {
            return SharePointHybridExport;
        }

        /// <summary>App password of the Exchange / Office 365 admin account (destination).</summary>
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAppPassword { get; set; }

        /// <summary>App password of the Exchange / Office 365 admin account (source).</summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAppPasswordExport { get; set; }

        /// <summary>The instant-messaging service named with an exported contact's IM addresses ("address:type").</summary>
        [ExchangeWsExportSetting]
        public string ImType { get; set; } = "SIP";
    }
}
