/*
 * Describes Exchange export settings: the selected Exchange version, an autodiscovery URL and a
 * domain name on top of BaseOfficeExchangeModel, with ExchangeExportAdvancedNewModel as the
 * advanced type of IConfigurationModel.
 */
using System.ComponentModel.DataAnnotations;

using PoweredBy.Domain;

using PoweredBy.Domain.Extensions;


using PoweredBy.Localization.Attributes;



namespace PoweredBy.Web.Models.Configuration
{
    public class ExchangeExportNewModel : BaseOfficeExchangeModel, IConfigurationModel<ExchangeExportAdvancedNewModel>
    {
        #region Public Properties

        [Localization
            (
               "Configuration.Export_Exchange_Version_Name",
               "Configuration.Export_Exchange_Version_Desc"
            )
        ]
        public mireza.Common.ExchangeVersion SelectedExchangeVersion
        {
            get;
            set;
        }

        /// <summary>
        /// This URL is required here, but unlike the same property in ExchangeImportModel it is not
        /// checked against a URL pattern.
        /// </summary>
        [Localization
            (
               "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name",
               "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc"
            )]
        [LocalizedRequired]
        public string AutoDiscoveryUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Advanced setting
        /// </summary>
        public ExchangeExportAdvancedNewModel AdvancedSettings
        {
            get;
            set;
        }

        /// <summary>
        /// This DomainName is required but not marked Readonly, whereas the import model's
        /// DomainName is both; the two use the same localization keys.
        /// </summary>
        [Localization
           (
              "Configuration.Export_OfficeExchange_DomainName_Name",
              "Configuration.Export_OfficeExchange_DomainName_Desc"
           )]
        [LocalizedRequired]
        public string DomainName
        {
            get;
            set;
        }
        #endregion

    }
}
