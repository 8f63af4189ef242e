/*
 * Import-side counterpart of the Exchange export model, with the same admin password,
 * autodiscovery URL, platform and version properties. Here the keys drop the Export suffix
 * (ExchangeWsAdminPassword rather than ExchangeWsAdminPasswordExport), while the platform key and
 * its type gain an Import suffix instead.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;
using FluentValidation;
using LocalizationResource = PoweredBy.Localization.Resources;
using mireza.Common.Common;
using System;
using System.ComponentModel.DataAnnotations;
using mireza.Migration.Core;
using mireza.Common;


namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ExchangeNewVersionImport : BaseOfficeExchangeImport
    {

       [ConfigurationMap("ExchangeWsAdminPassword")]
        public String AdminPassword { get; set; }

        [ConfigurationMap("ExchangeWsAutoDiscoveryUrl")]
        public string AutoDiscoveryUrl { get; set; }

        [ConfigurationMap("MigrationPlatformImport")]
        public MigrationPlatformImport MigrationPlatformImport { get; set; }

        [ConfigurationMap("ExchangeWsRequestVersion")]
        public ExchangeVersion SelectedExchangeVersion { get; set; }
    }

   
}
