/*
 * Holds the advanced settings of an Exchange or Office 365 import as a web form model, extending
 * the advanced model of the same family with import-only options. Each property carries a
 * localization attribute naming its label and description keys. Only some properties add required,
 * integer or range checks, so the rest are bounded by their types alone. The PowerShell options
 * come in pairs, a run condition and a script text for each of the init, before, after and
 * finalize stages, and nothing here ties a condition to its script. Further groups cover time
 * zones, message headers, public folder nesting, SharePoint and OneDrive uploads, Graph paging and
 * Office 365 group creation.
 */
using System.ComponentModel.DataAnnotations;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    public class BaseOfficeExchangeImportAdvancedModel : BaseOfficeExchangeAdvancedModel
    {
        public BaseOfficeExchangeImportAdvancedModel()
        {
        }

        /// <summary>
        /// No range or required attribute applies here, so this model's attributes do not reject
        /// zero or negative sizes.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_MaxMessageSize_Name",
            "Configuration.Import_OfficeExchange_MaxMessageSize_Desc")]
        public int MaxMessageSize { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_UseChunkedWebRequests_Name",
            "Configuration.Import_OfficeExchange_UseChunkedWebRequests_Desc")]
        public bool UseChunkedWebRequests { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_RunPowershellInit_Name",
            "Configuration.Import_OfficeExchange_RunPowershellInit_Desc")]
        public SimpleRunCondition RunPowershellInit { get; set; }

        /// <summary>
        /// Script text for the init stage. Like the other script properties it has no required or
        /// format check, so a run condition can be chosen while its script is left empty.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_PowershellInitScript_Name",
            "Configuration.Import_OfficeExchange_PowershellInitScript_Desc")]
        public string PowershellInitScript { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_RunPowershellBefore_Name",
            "Configuration.Import_OfficeExchange_RunPowershellBefore_Desc")]
        public SimpleRunCondition RunPowershellBefore { get; set; }


        [LocalizationAttribute("Configuration.Import_OfficeExchange_PowershellBeforeScript_Name",
            "Configuration.Import_OfficeExchange_PowershellBeforeScript_Desc")]
        public string PowershellBeforeScript { get; set; }

        /// <summary>
        /// Unlike the other three stages, this condition is a RunCondition rather than a
        /// SimpleRunCondition, so code that handles all four stages cannot treat the conditions as
        /// one type.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_RunPowershellAfter_Name",
            "Configuration.Import_OfficeExchange_RunPowershellAfter_Desc")]
        public RunCondition RunPowershellAfter { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_PowershellAfterScript_Name",
            "Configuration.Import_OfficeExchange_PowershellAfterScript_Desc")]
        public string PowershellAfterScript { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_RunPowershellFinalize_Name",
            "Configuration.Import_OfficeExchange_RunPowershellFinalize_Desc")]
        public SimpleRunCondition RunPowershellFinalize { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_PowershellFinalizeScript_Name",
            "Configuration.Import_OfficeExchange_PowershellFinalizeScript_Desc")]
        public string PowershellFinalizeScript { get; set; }

        /// <summary>
        /// The Exchange 2007 zone is the library's StandardTimeZone value, while the 2010 zone
        /// below is free text with no format check, so the two are set and read in different ways.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_Exchange2007WsTimeZone_Name",
            "Configuration.Import_OfficeExchange_Exchange2007WsTimeZone_Desc")]
        public StandardTimeZone Exchange2007WsTimeZone { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_Exchange2010WsTimeZone_Name",
            "Configuration.Import_OfficeExchange_Exchange2010WsTimeZone_Desc")]
        public string Exchange2010WsTimeZone { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_StripReceivedHeaders_Name",
            "Configuration.Import_OfficeExchange_StripReceivedHeaders_Desc")]
        public bool StripReceivedHeaders { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Name",
            "Configuration.Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Desc")]
        public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_NestPublic_Name",
            "Configuration.Import_OfficeExchange_NestPublic_Desc")]
        public bool NestPublic { get; set; }

        /// <summary>
        /// No attribute links this name to NestPublic, so an empty name passes these attributes
        /// even when nesting is switched on.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_NestedPublicName_Name",
            "Configuration.Import_OfficeExchange_NestedPublicName_Desc")]
        public string NestedPublicName { get; set; }

        /// <summary>
        /// The upper bound 16106127360 exceeds int.MaxValue (2147483647), so both the range and the
        /// property use long. The value 0 is rejected and 1 is the smallest size accepted.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointMaxFileSize_Name",
            "Configuration.Import_OfficeExchange_SharePointMaxFileSize_Desc")]
        [LocalizedRequired]
        [IntegerOnly]
        [LocalizedRange(typeof(long), 1L, 16106127360L)]
        public long SharePointMaxFileSize { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointProvisionOneDriveSite_Name",
            "Configuration.Import_OfficeExchange_SharePointProvisionOneDriveSite_Desc")]
        public bool SharePointProvisionOneDriveSite { get; set; }

        /// <summary>
        /// The range attribute is given no bounds here, so it applies whatever limits its
        /// parameterless form carries. The value is still required and must be a whole number.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Name",
            "Configuration.Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Desc")]
        [IntegerOnly]
        [LocalizedRange]
        [LocalizedRequired]
        public int SharePointProvisionSitesTimeoutCheck { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointTruncateFolder_Name",
            "Configuration.Import_OfficeExchange_SharePointTruncateFolder_Desc")]
        public bool SharePointTruncateFolder { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointPreserveFileDates_Name",
            "Configuration.Import_OfficeExchange_SharePointPreserveFileDates_Desc")]
        public bool SharePointPreserveFileCreatedModifiedDates { get; set; }

        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointIgnoreSyncLimits_Name",
            "Configuration.Import_OfficeExchange_SharePointIgnoreSyncLimits_Desc")]
        public bool SharePointIgnoreSyncLimits { get; set; }

        /// <summary>
        /// Page sizes from 1 to 999 pass, while 0 or 1000 is rejected.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Microsoft_Graph_Page_Size_Name",
            "Configuration.Export_Microsoft_Graph_Page_Size_Desc")]
        [LocalizedRange(typeof(int), 1L, 999L)]
        [IntegerOnly]
        [LocalizedRequired]
        public int MicrosoftGraphPageSize { get; set; }

        [LocalizationAttribute("Configuration.Import_Create_Office_365_Group_Name",
            "Configuration.Import_Create_Office_365_Group_Desc")]
        public bool CreateOffice365Group { get; set; }

        /// <summary>
        /// The upper bound equals int.MaxValue, so only the lower bound limits input: 180000 passes
        /// and 179999 is rejected.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_Office_365_Group_Timeout_Check_Name",
            "Configuration.Import_Office_365_Group_Timeout_Check_Desc")]
        [IntegerOnly]
        [LocalizedRange(typeof(int), 180000L, 2147483647L)]
        [LocalizedRequired]
        public int Office365GroupTimeoutCheck { get; set; }
    }
}
