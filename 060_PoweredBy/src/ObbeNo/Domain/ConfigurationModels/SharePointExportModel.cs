using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Common;
using PoweredBy.Localization.Attributes;
using PoweredBy.Localization.Resources;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Settings for an on-premises SharePoint farm as the migration source. The admin name must be
    /// either an email address or a domain-style name of letters, digits, dots and hyphens with
    /// backslashes before the final name part, so "CORP\admin" matches. The My Site, Team Site and
    /// Central Administration URLs share one pattern. It takes an optional http, https or ftp
    /// scheme, then a host that must end in a dot followed by a two- or three-letter suffix. A bare
    /// machine name such as "spserver" or an IP address without such an ending is rejected. The
    /// pattern contains "&amp;amp;" literally, so the characters '&amp;', 'a', 'm', 'p' and ';' are
    /// allowed in the path. These URL fields, the test user and the test team site have no Required
    /// attribute, so they may be left empty. The admin name, password and domain name are required.
    /// The SharePoint version has no Required attribute, and as a non-nullable value it always
    /// holds some value.
    /// </summary>
    public class SharePointExportModel : IConfigurationModel<SharePointExportAdvancedModel>
    {
        /// <summary>
        /// Gets or sets the selected share point version.
        /// </summary>
        /// <value>
        /// The selected share point version.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Version_Name", "Configuration.Export_SharePointOnPremise_Version_Description")]
        [SettingsSection("SharePointVersion")]
        
        public SharePointVersion SelectedSharePointVersion { get; set; }

        /// <summary>
        /// Gets or sets the name of the share point on premise admin.
        /// </summary>
        /// <value>
        /// The name of the share point on premise admin.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_AdminName_Name", "Configuration.Export_SharePointOnPremise_AdminName_Description")]
        [LocalizedRegularExpression(@"(^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|(^[a-zA-Z0-9.]+(?:-[a-zA-Z0-9.]+)*\\*[a-zA-Z0-9.]+$)")]
        [LocalizedRequired]
        [SettingsSection("Account")]
        public string SharePointOnPremiseAdminName { get; set; }

        /// <summary>
        /// Gets or sets the share point on premise admin password.
        /// </summary>
        /// <value>
        /// The share point on premise admin password.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Admin_Password_Name", "Configuration.Export_SharePointOnPremise_Admin_Password_Description")]
        [LocalizedRequired]
        [SettingsSection("Account")]
        public string SharePointOnPremiseAdminPassword { get; set; }

        /// <summary>
        /// Gets or sets the name of the share point on premise domain.
        /// </summary>
        /// <value>
        /// The name of the share point on premise domain.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_DomainName_Name", "Configuration.Export_SharePointOnPremise_DomainName_Description")]
        [LocalizedRequired]
        [SettingsSection("Account")]
        public string SharePointOnPremiseDomainName { get; set; }

        /// <summary>
        /// My SharePoint site URL
        /// </summary>
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [Localization("Configuration.Export_SharePointOnPremise_My_Site_Url_Name", "Configuration.Export_SharePointOnPremise_My_Site_Url_Description")]
        [SettingsSection("SharePoint")]
        public string SharePointOnPremiseMySiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the share point on premise test user.
        /// </summary>
        /// <value>
        /// The share point on premise test user.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Test_UserName_Name", "Configuration.Export_SharePointOnPremise_Test_UserName_Description")]
        [SettingsSection("SharePoint")]
        public string SharePointOnPremiseTestUserName { get; set; }

        /// <summary>
        /// Team Site URL
        /// </summary>

        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [Localization("Configuration.Export_SharePointOnPremise_Team_Site_Url_Name", "Configuration.Export_SharePointOnPremise_Team_Site_Url_Description")]
        [SettingsSection("SharePoint")]
        public string SharePointOnPremiseTeamSiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the share point test team site.
        /// </summary>
        /// <value>
        /// The share point test team site.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Test_Team_Site_Name", "Configuration.Export_SharePointOnPremise_Test_Team_Site_Description")]
        [SettingsSection("SharePoint")]
        public string SharePointOnPremiseTestTeamSite { get; set; }

        /// <summary>
        /// serverURL
        /// </summary>
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [Localization("Configuration.Export_SharePointOnPremise_Central_Administration_Url_Name", "Configuration.Export_SharePointOnPremise_Central_Administration_Url_Description")]
        [SettingsSection("SharePoint")]
        public string SharePointOnPremiseCentralAdministrationUrl { get; set; }

        /// <summary>
        /// Gets or sets the advanced settings.
        /// </summary>
        /// <value>
        /// The advanced settings.
        /// </value>
        public SharePointExportAdvancedModel AdvancedSettings { get; set; }


    }
}
