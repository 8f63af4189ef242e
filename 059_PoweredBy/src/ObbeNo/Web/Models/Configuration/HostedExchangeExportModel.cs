/*
 * Defines the hosted Exchange export settings. HostedExchangeExportAdvancedModel extends the
 * shared Office and Exchange advanced export options with a direct EWS URL.
 * HostedExchangeExportModel adds a provider, platform, Exchange URL, version, domain and provider
 * list to BaseOfficeExchangeModel, and exposes the advanced options through
 * IConfigurationModel<HostedExchangeExportAdvancedModel>. Every property stores and returns its
 * backing field, with no checks or copies.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.Domain;
using PoweredBy.Localization.Attributes;
using PoweredBy.Web.Common;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// Adds only DirectExchangeEwsUrl; every other advanced option comes from
    /// BaseOfficeExchangeAdvancedExportModel.
    /// </summary>
    public class HostedExchangeExportAdvancedModel : BaseOfficeExchangeAdvancedExportModel
    {
        private string directExchangeEwsUrl;

        /// <summary>
        /// The name key is shared with the Office/Exchange models, while the description key is
        /// specific to hosted Exchange. No required marker is set, so the URL may stay null.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_OfficeExchange_DirectEwsUrl_Name", "Configuration.Export_Hosted_Exchange_EWS_URL_Description")]
        public string DirectExchangeEwsUrl
        {
            set
            {
                this.directExchangeEwsUrl = value;
            }
            get
            {
                return this.directExchangeEwsUrl;
            }
        }
    }

    public class HostedExchangeExportModel : BaseOfficeExchangeModel, IConfigurationModel<HostedExchangeExportAdvancedModel>
    {
        private HostedExchangeProvider provider;
        private HostedExchangePlatform platform;
        private string exchangeUrl;
        private List<HostedExchangeProvider> hostedExchangeProviders;
        private mireza.Common.ExchangeVersion exchangeVersion;
        private HostedExchangeExportAdvancedModel advanceSetting;
        private string domain;

        /// <summary>
        /// Holds one provider, while HostedExchangeProviders holds a list; nothing here requires
        /// the selected provider to appear in that list.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Provider", "Configuration.Export_Hosted_Exchange_Provider_Desc")]
        [LocalizedRequired]
        public HostedExchangeProvider SelectedProvider
        {
            set
            {
                this.provider = value;
            }
            get
            {
                return this.provider;
            }
        }

        [Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Platform", "Configuration.Export_Hosted_Exchange_Platform_Desc")]
        [LocalizedRequired]
        public HostedExchangePlatform SelectedPlatform
        {
            set
            {
                this.platform = value;
            }
            get
            {
                return this.platform;
            }
        }

        /// <summary>
        /// ExchangeUrl is a required free-text string, and no URL format check happens in this
        /// class.
        /// </summary>
        [LocalizedRequired]
        [Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Exchange_Url_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
        public string ExchangeUrl
        {
            set
            {
                this.exchangeUrl = value;
            }
            get
            {
                return this.exchangeUrl;
            }
        }

        /// <summary>
        /// The setter keeps the caller's list reference, so later edits to that list show through
        /// here. The property yields null before any assignment.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Providers", "Configuration.Export_Hosted_Exchange_Providers_Desc")]
        public List<HostedExchangeProvider> HostedExchangeProviders
        {
            set
            {
                this.hostedExchangeProviders = value;
            }
            get
            {
                return this.hostedExchangeProviders;
            }
        }

        /// <summary>
        /// The type name is fully qualified because this file imports mireza.Migration.Core but not
        /// mireza.Common.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
        public mireza.Common.ExchangeVersion SelectedExchangeVersion
        {
            set
            {
                this.exchangeVersion = value;
            }
            get
            {
                return this.exchangeVersion;
            }
        }


        /// <summary>
        /// Returns null until assigned, so DirectExchangeEwsUrl and the inherited advanced options
        /// are reachable only after a model is set.
        /// </summary>
        public HostedExchangeExportAdvancedModel AdvancedSettings
        {
            get
            {
                return this.advanceSetting;
            }
            set
            {
                this.advanceSetting = value;
            }
        }

        /// <summary>
        /// Stored in the field named domain. It is required, like SelectedProvider,
        /// SelectedPlatform and ExchangeUrl.
        /// </summary>
        [Localization.Attributes.Localization("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
        [LocalizedRequired]
        public string DomainName
        {
            set
            {
                this.domain = value;
            }
            get
            {
                return this.domain;
            }
        }
    }
}
