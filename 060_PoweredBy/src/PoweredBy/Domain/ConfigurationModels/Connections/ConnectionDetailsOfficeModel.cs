/*
 * Holds the connection settings for an Office 365 endpoint (Microsoft Graph credentials, Exchange
 * web service addresses and SharePoint Online URLs) as plain auto-properties that other code reads
 * through their attributes. Most properties carry a localization key pair for label and help text,
 * an IsHashed marker and two ConnectionConfigMap entries: a key ending in Export for
 * PlatformConnectionType.Export and the bare key for Import. That pairing lets one instance
 * describe either side of a connection. Several strings add a LocalizedRegularExpression or
 * LocalizedRequired rule that limits what a value may look like. The class has no logic, and its
 * constructor does nothing.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using PoweredBy.Domain.Attributes;
using System;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsOfficeModel : BaseConnectionDetailsOfficeModel
    {

        public ConnectionDetailsOfficeModel()
        {

        }
     

        /// <summary>
        /// Only this property also carries File attributes, and their keys mirror its two
        /// ConnectionConfigMap entries: the Export key goes with SettingsType.Export and the plain
        /// key with SettingsType.Import.
        /// </summary>
        [Localization("MicrosoftGraphPfxCertificatePath_Name", "MicrosoftGraphPfxCertificatePath_Desc")]
        [File("MicrosoftGraphPfxCertificatePathExport", PoweredBy.Common.Enums.SettingsType.Export, "MicrosoftGraphPfxCertificatePath_Desc_API")]
        [File("MicrosoftGraphPfxCertificatePath", PoweredBy.Common.Enums.SettingsType.Import, "MicrosoftGraphPfxCertificatePath_Desc_API")]
        [ConnectionConfigMap("MicrosoftGraphPfxCertificatePathExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("MicrosoftGraphPfxCertificatePath", PlatformConnectionType.Import)]
        public string  MicrosoftGraphPfxCertificatePath
        {
            get;set;
        }

        /// <summary>
        /// This property and MicrosoftGraphClientSecret are the ones that use IsHashed(true)
        /// together with a WriteOnlySecret name, and that name is separate from the config map
        /// keys.
        /// </summary>
        [Localization("MicrosoftGraphPfxCertificatePassword_Name", "MicrosoftGraphPfxCertificatePassword_Desc")]
        [IsHashed(true)]
        [WriteOnlySecret("PfxCertificatePassword")]
        [ConnectionConfigMap("MicrosoftGraphPfxCertificatePasswordExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("MicrosoftGraphPfxCertificatePassword", PlatformConnectionType.Import)]
        public string MicrosoftGraphPfxCertificatePassword
        {
            get;set;
        }
        /// <summary>
        /// The pattern accepts a GUID in 8-4-4-4-12 hex form, in either case, with an optional
        /// brace at each end. Both 0f8fad5b-d9cb-469f-a165-70867728950e and
        /// {0F8FAD5B-D9CB-469F-A165-70867728950E} match; a GUID written without hyphens does not.
        /// </summary>
        [LocalizedRegularExpression("^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$")]
        [Localization("Microsoft_Graph_Client_Id_Name", "Microsoft_Graph_Client_Id_Desc")]
        [IsHashed]
        [ConnectionConfigMap("MicrosoftGraphClientIdExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("MicrosoftGraphClientId", PlatformConnectionType.Import)]
        public string MicrosoftGraphClientId
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the app client id, this one has only an Import mapping and declares no GUID
        /// pattern, so nothing in this class constrains its format.
        /// </summary>
        [Localization("Microsoft_Graph_Client_Id_Delegated_Name", "Microsoft_Graph_Client_Id_Delegated_Desc")]
        [IsHashed]
        [ConnectionConfigMap("MicrosoftGraphClientIdDelegated", PlatformConnectionType.Import)]
        public string MicrosoftGraphClientIdDelegated
        {
            get; set;
        }

        [Localization("Microsoft_Graph_Client_Secret_Name", "Microsoft_Graph_Client_Secret_Desc")]
        [IsHashed(true)]
        [ConnectionConfigMap("MicrosoftGraphClientSecretExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("MicrosoftGraphClientSecret", PlatformConnectionType.Import)]
        [WriteOnlySecret("DelegatedPermissionsClientSecret")]
        public string MicrosoftGraphClientSecret
        {
            get; set;
        }


        [LocalizedRequired]
        [Localization("Export_OfficeExchange_DomainName_Name", "Export_OfficeExchange_DomainName_Desc")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [ConnectionConfigMap("ExchangeWsDomainNameExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("ExchangeWsDomainName", PlatformConnectionType.Import)]
        public string DomainName
        {
            get; set;
        }

        [Localization("Export_OfficeExchange_DirectEwsUrl_Name", "Export_OfficeExchange_DirectEwsUrl_Desc")] 
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [IsHashed]
        [ConnectionConfigMap("ExchangeWsDirectEWSUrlExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("ExchangeWsDirectEWSUrl", PlatformConnectionType.Import)]
        public string DirectEwsUrl
        {
            get; set;
        }

        /// <summary>
        /// Uses the same pattern as DirectEwsUrl, so both fields accept the same inputs.
        /// </summary>
        [Localization("Export_OfficeExchange_AutoDiscoveryUrl_Name", "Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [IsHashed]
        [ConnectionConfigMap("ExchangeWsAutoDiscoveryUrlExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("ExchangeWsAutoDiscoveryUrl", PlatformConnectionType.Import)]
        public string AutoDiscoveryUrl
        {
            get; set;
        }

        /// <summary>
        /// Because it is enum-valued, an unset instance holds the zero value of O365Plan;
        /// AzureEnvironment below behaves the same way.
        /// </summary>
        [Localization("Office_Plan_Title", "Office_Plan_Help")]
        [IsHashed]
        [ConnectionConfigMap("Office365PlanOptionExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("Office365PlanOption", PlatformConnectionType.Import)]
        public O365Plan Office365PlanOption
        {
            get; set;
        }

        [Localization("Import_OfficeExchange_Cloud_Deployment_Name", "Import_OfficeExchange_Cloud_Deployment_Desc")]
        [IsHashed]
        [ConnectionConfigMap("AzureEnvironmentExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("AzureEnvironment", PlatformConnectionType.Import)]
        public AzureEnvironment AzureEnvironment
        {
            get; set;
        }

        [Localization("Import_OfficeExchange_SharePointAdminUrl_Name",
            "Import_OfficeExchange_SharePointAdminUrl_Desc")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]):\\/\\/[a-zA-Z0-9-.]+\\.[a-zA-Z]{2,3}(:[0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [IsHashed]
        [ConnectionConfigMap("SharePointAdminUrlExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("SharePointAdminUrl", PlatformConnectionType.Import)]
        public string SharePointAdminUrl
        {
            get;set;
        }

        [Localization("Import_OfficeExchange_SharePoint_Hybrid_Name",
            "Import_OfficeExchange_SharePoint_Hybrid_Desc")]
        [IsHashed]
        [ConnectionConfigMap("SharePointHybridExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("SharePointHybrid", PlatformConnectionType.Import)]
        public bool SharePointHybrid
        {
            get; set;
        }

        /// <summary>
        /// Unlike the admin URL, the team site and my-sites URLs declare no pattern, so no
        /// attribute here constrains their format.
        /// </summary>
        [Localization("Import_OfficeExchange_SharePointTeamSiteUrl_Name",
            "Import_OfficeExchange_SharePointTeamSiteUrl_Desc")]
       
        [IsHashed]
        [ConnectionConfigMap("SharePointTeamSiteUrlExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("SharePointTeamSiteUrl", PlatformConnectionType.Import)]
        public string SharePointTeamSiteUrl
        {
            get; set;
        }

        [Localization("Export_OfficeExchange_SharePoint_MySites_Url_Name",
            "Export_OfficeExchange_SharePoint_MySites_Url_Desc")]
        [IsHashed]
        [ConnectionConfigMap("SharePointMySitesUrlExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("SharePointMySitesUrl", PlatformConnectionType.Import)]
        public string SharePointMySitesUrl
        {
            get; set;
        }



        [Localization("Office_365_Group_Email_Name",
            "Office_365_Group_Email_Desc")]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [IsHashed]
        [ConnectionConfigMap("Office365GroupEmailExport", PlatformConnectionType.Export)]
        [ConnectionConfigMap("Office365GroupEmail", PlatformConnectionType.Import)]
        public string Office365GroupEmail
        {
            get; set;
        }

        /// <summary>
        /// This is the only property in the class with no attributes: it has no localization keys,
        /// no IsHashed marker and no config map entry.
        /// </summary>
        public string MicrosoftGraphDelegatedIdentificator { get;set; }

    }

}
