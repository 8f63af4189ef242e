/*
 * Chooses the EWS request schema version for an export or import connection. Map starts from the
 * version configured for the direction. If the platform for that direction is one of the Exchange
 * 2007+ platforms, it derives the version from that platform instead, through
 * MapFromExchangeExportPlatform or MapFromExchangeImportPlatform. The resulting ExchangeVersion is
 * then translated to the library's RequestServerVersion, and any value the switch does not cover
 * is logged and replaced by Exchange2007_SP1.
 */
using NLog;
using mireza.Migration.Core;

namespace mireza.Migration.ExchangeWS
{
    public static class ExchangeVersionMapper
    {
        private static readonly Logger LOG = LogManager.GetLogger("ExchangeVersionMapper");

        public static Independentsoft.Exchange.RequestServerVersion Map(Configuration configuration, Enums.Direction direction)
        {
            // Export reads ExchangeWsRequestVersionExport; any other direction, Import included,
            // reads ExchangeWsRequestVersion.
            var version = direction == Enums.Direction.Export ? configuration.ExchangeWsRequestVersionExport : configuration.ExchangeWsRequestVersion;

            // A platform that names its Exchange generation overrides the configured version, so
            // the configured value only decides the result for other platforms.
            if (direction == Enums.Direction.Export && configuration.MigrationPlatform.IsExportPlatformExchange2007Plus())
            {
                version = MapFromExchangeExportPlatform(configuration.MigrationPlatform);
            }
            else if (direction == Enums.Direction.Import && configuration.MigrationPlatformImport.IsImportPlatformExchange2007Plus())
            {
                version = MapFromExchangeImportPlatform(configuration.MigrationPlatformImport);
            }

            switch (version)
            {
                //2007
                case ExchangeVersion.Exchange2007:
                    return Independentsoft.Exchange.RequestServerVersion.Exchange2007;
				//2007SP1
                case ExchangeVersion.Exchange2007_SP1:
                    return Independentsoft.Exchange.RequestServerVersion.Exchange2007_SP1;
                //2013
                case ExchangeVersion.Exchange2013:
                    return Independentsoft.Exchange.RequestServerVersion.Exchange2013;
                //2013 SP1
                case ExchangeVersion.Exchange2013_SP1:
                    return Independentsoft.Exchange.RequestServerVersion.Exchange2016;
                //2016
                case ExchangeVersion.Exchange2016:
                    return Independentsoft.Exchange.RequestServerVersion.Exchange2016;
            }

            // Reached for any version the switch does not list, such as an unset or newer enum
            // value; the run goes on with Exchange2007_SP1 and the warning records which value was
            // replaced.
            var defaultV = Independentsoft.Exchange.RequestServerVersion.Exchange2007_SP1;
            LOG.Warn($"Exchange version {version} is not supported. Using {defaultV} as default.");

            return defaultV;
        }

        /// <summary>
        /// Maps each Exchange export platform to the version it stands for, e.g.
        /// GoogleGSuiteExchangeOAuthExportWithManager gives Exchange2013.
        /// </summary>
        public static ExchangeVersion MapFromExchangeExportPlatform(MigrationPlatformExport platform)
        {
            switch (platform)
            {
                case MigrationPlatformExport.GoogleGSuiteExchangeExportWithManager:
                    return ExchangeVersion.Exchange2007;
                case MigrationPlatformExport.GoogleGSuiteExchangeExportWithManagerSP1:
                    return ExchangeVersion.Exchange2007_SP1;
                case MigrationPlatformExport.GoogleGSuiteExchangeOAuthExportWithManager:
                    return ExchangeVersion.Exchange2013;
                case MigrationPlatformExport.GoogleGSuiteExchangeOAuthExportWithManagerSP1:
                    return ExchangeVersion.Exchange2013_SP1;
                case MigrationPlatformExport.GoogleGSuiteExchangeOAuthExportWithManager2016:
                // Any export platform not listed, including non-Exchange ones, falls through to
                // Exchange2016.
                default:
                    return ExchangeVersion.Exchange2016;
            }
        }

        public static ExchangeVersion MapFromExchangeImportPlatform(MigrationPlatformImport platform)
        {
            switch (platform)
            {
                case MigrationPlatformImport.GoogleGSuiteExchangeWithManagerImport:
                    return ExchangeVersion.Exchange2007;
                case MigrationPlatformImport.GoogleGSuiteExchangeWithManagerImportSP1:
                    return ExchangeVersion.Exchange2007_SP1;
                case MigrationPlatformImport.GoogleGSuiteExchangeOAuthWithManagerImport:
                    return ExchangeVersion.Exchange2013;
                case MigrationPlatformImport.GoogleGSuiteExchangeOAuthWithManagerImportSP1:
                    return ExchangeVersion.Exchange2013_SP1;
                case MigrationPlatformImport.GoogleGSuiteExchangeOAuthWithManagerImport2016:
                // Any import platform not listed falls through to Exchange2016, mirroring the
                // export mapping.
                default:
                    return ExchangeVersion.Exchange2016;
            }
        }
    }
}
