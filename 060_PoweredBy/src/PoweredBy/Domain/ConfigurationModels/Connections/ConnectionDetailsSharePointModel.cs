/*
 * Holds the export-side settings for an on-premises SharePoint connection (version, admin
 * credentials, domain and several site URLs) as serializable auto-properties. Each mapped property
 * has a single ConnectionConfigMap key ending in Export for PlatformConnectionType.Export.
 * SelectedSharePointVersion has no mapping, and SharePointOnPremiseTestUserName is the one
 * property without IsHashed. Admin name, password and domain are marked LocalizedRequired, and the
 * admin name and the three URL properties carry LocalizedRegularExpression rules.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.Common;
using System;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsSharePointModel : ConnectionsDetailsBase
    {

        public ConnectionDetailsSharePointModel()
        { 
        
        }

        /// <summary>
        /// This property has no config map entry, and as an enum it holds the zero value of
        /// SharePointVersion until it is set.
        /// </summary>
        [Localization("Export_SharePointOnPremise_Version_Name",
            "Export_SharePointOnPremise_Version_Description")]
        [IsHashed]
        public SharePointVersion SelectedSharePointVersion
        {
            get; set;
        }


        [Localization("Export_SharePointOnPremise_AdminName_Name",
            "Export_SharePointOnPremise_AdminName_Description")]
        [LocalizedRegularExpression("(^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|(^[a-zA-Z0-9.]+(?:-[a-zA-Z0-9.]+)*\\\\*[a-zA-Z0-9.]+$)")]
        [LocalizedRequired]
        [IsHashed]
        [ConnectionConfigMap("SharePointOnPremiseAdminNameExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseAdminName
        {
            get; set;
        }


        /// <summary>
        /// The password is required, and it is the only property here that combines IsHashed(true)
        /// with a WriteOnlySecret name.
        /// </summary>
        [Localization("Export_SharePointOnPremise_Admin_Password_Name",
            "Export_SharePointOnPremise_Admin_Password_Description")]
        [LocalizedRequired]
        [IsHashed(true)]
        [ConnectionConfigMap("SharePointOnPremiseAdminPasswordExport", PlatformConnectionType.Export)]
        [WriteOnlySecret("AdminPassword")]
        public string SharePointOnPremiseAdminPassword
        {
            get; set;
        }


        [Localization("Export_SharePointOnPremise_DomainName_Name",
            "Export_SharePointOnPremise_DomainName_Description")]
        [LocalizedRequired]
        [IsHashed]
        [ConnectionConfigMap("SharePointOnPremiseDomainNameExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseDomainName
        {
            get; set;
        }


        [Localization("Export_SharePointOnPremise_My_Site_Url_Name",
            "Export_SharePointOnPremise_My_Site_Url_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [IsHashed]
        [ConnectionConfigMap("SharePointOnPremiseMySiteUrlExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseMySiteUrl
        {
            get; set;
        }


        /// <summary>
        /// This value is optional free text, with no LocalizedRequired, no pattern and no IsHashed
        /// marker.
        /// </summary>
        [Localization("Export_SharePointOnPremise_Test_UserName_Name",
            "Export_SharePointOnPremise_Test_UserName_Description")]
        [ConnectionConfigMap("SharePointOnPremiseTestUserNameExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseTestUserName
        {
            get; set;
        }

        [Localization("Export_SharePointOnPremise_Team_Site_Url_Name",
            "Export_SharePointOnPremise_Team_Site_Url_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [IsHashed]
        [ConnectionConfigMap("SharePointOnPremiseTeamSiteUrlExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseTeamSiteUrl
        {
            get; set;
        }


        /// <summary>
        /// Unlike the team site URL above it, the test team site accepts any string, since it
        /// declares no pattern.
        /// </summary>
        [Localization("Export_SharePointOnPremise_Test_Team_Site_Name",
            "Export_SharePointOnPremise_Test_Team_Site_Description")]
        [IsHashed]
        [ConnectionConfigMap("SharePointOnPremiseTestTeamSiteExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseTestTeamSite
        {
            get; set;
        }


        [Localization("Export_SharePointOnPremise_Central_Administration_Url_Name",
            "Export_SharePointOnPremise_Central_Administration_Url_Description")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [IsHashed]
        [ConnectionConfigMap("SharePointOnPremiseCentralAdministrationUrlExport", PlatformConnectionType.Export)]
        public string SharePointOnPremiseCentralAdministrationUrl
        {
            get; set;
        }
    }
}
