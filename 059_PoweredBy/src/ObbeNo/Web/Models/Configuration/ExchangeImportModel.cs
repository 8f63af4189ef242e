/*
 * Describes Exchange import settings: a read-only domain name, the selected Exchange version and
 * an autodiscovery URL on top of BaseOfficeExchangeModel, with ExchangeImportAdvancedModel nested
 * as the advanced settings. All three properties reuse the export localization keys.
 */
using PoweredBy.Domain.Attributes;

using PoweredBy.Localization.Attributes;

using System.ComponentModel.DataAnnotations;


namespace PoweredBy.Web.Models.Configuration
{
    public class ExchangeImportModel : BaseOfficeExchangeModel, IConfigurationModel<ExchangeImportAdvancedModel>
    {
        #region Public Properties

        [Localization
           (
              "Configuration.Export_OfficeExchange_DomainName_Name",
              "Configuration.Export_OfficeExchange_DomainName_Desc"
           )]
        [Readonly]
        [LocalizedRequired]        
        public string DomainName
        {
            get;
            set;
        }

        [Localization
           (
              "Configuration.Export_Exchange_Version_Name",
              "Configuration.Export_Exchange_Version_Desc"
           )]
        public mireza.Common.ExchangeVersion SelectedExchangeVersion
        {
            get;
            set;
        }

        [Localization
           (
              "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name",
              "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc"
           ),
           LocalizedRegularExpression("^(http|https|ftp)\\://[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        public string AutoDiscoveryUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Advanced settings
        /// </summary>
        public ExchangeImportAdvancedModel AdvancedSettings
        {
            get;
            set;
        }


        #endregion

        #region CTORS

        public ExchangeImportModel() : base() { }

        #endregion
    }
}
