/*
 * Holds the Exchange export source settings (admin password, autodiscovery URL, migration platform
 * and requested Exchange version) on top of the members inherited from BaseOfficeExchangeExport,
 * each property tagged with a ConfigurationMap key string.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;
using FluentValidation;
using LocalizationResource = PoweredBy.Localization.Resources;
using System;
using mireza.Common;
using mireza.Migration.Core;


namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ExchangeNewVersionExport : BaseOfficeExchangeExport
    {
        [ConfigurationMap("ExchangeWsAdminPasswordExport")]
        public String AdminPassword { get; set; }

        [ConfigurationMap("ExchangeWsAutoDiscoveryUrlExport")]
        public string AutoDiscoveryUrl { get; set; }

        /// <summary>
        /// Unlike the other three keys in this class, this key has no Export suffix.
        /// </summary>
        [ConfigurationMap("MigrationPlatform")]
        public MigrationPlatformExport MigrationPlatformExport { get; set; }

        [ConfigurationMap("ExchangeWsRequestVersionExport")]
        public ExchangeVersion SelectedExchangeVersion { get; set; }
    }
}
