using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Independentsoft.Exchange;
using NLog;
using ExchangeVersion = mireza.Common.ExchangeVersion;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Picks the Exchange Web Services request version for the source or target server of a
    /// migration.
    /// </summary>
    public static class ExchangeVersionMapper
    {
        private static readonly Logger Logger = LogManager.GetLogger( ResourceTextLookup.LookupString( -1681642715 ) );

        public static RequestServerVersion Map( Configuration configuration, Direction direction)
        {
            // Export reads the export-specific setting; every other direction reads the general
            // request version.
            var version = direction == Direction.Export ? configuration.ExchangeWsRequestVersionExport : configuration.ExchangeWsRequestVersion;

            // A source or target platform of Exchange 2007 or later overrides the configured
            // request version, so the configured value only matters for other platforms.
            if( direction == Direction.Export && PlatformVersionHelper.IsExportPlatformExchange2007Plus( configuration.MigrationPlatform ))
            {
                version = MapFromExchangeExportPlatform( configuration.MigrationPlatform );
            }
            else if( direction == Direction.Import && PlatformVersionHelper.IsImportPlatformExchange2007Plus( configuration.MigrationPlatformImport ))
            {
                version = MapFromExchangeImportPlatform( configuration.MigrationPlatformImport );
            }

            switch( version )
            {
                case ExchangeVersion.Exchange2010:
                    return RequestServerVersion.Exchange2010;

                case ExchangeVersion.Exchange2010Sp1:
                    return RequestServerVersion.Exchange2010SP1;

                case ExchangeVersion.Exchange2010Sp2:
                    return RequestServerVersion.Exchange2010SP2;

                case ExchangeVersion.Exchange2013:
                    return RequestServerVersion.Exchange2013;

                case ExchangeVersion.Exchange2013Sp1:
                    // Exchange2013Sp1 maps to the plain Exchange2013 request version, not to an
                    // SP1-specific one, so both 2013 levels send the same request header.
                    return RequestServerVersion.Exchange2013;

                // Any version with no case above, including ones the platform mappers never
                // return, falls back to Exchange2010SP1 and logs a warning naming the requested
                // and the fallback version.
                default:
                    var fallback = RequestServerVersion.Exchange2010SP1;
                    Logger.Warn( ResourceTextLookup.LookupString( -1681642751 ), version, fallback );
                    return fallback;
            }
        }

        /// <summary>
        /// Maps the exchange versions from the <see cref="MigrationPlatformExport"/> enumeration.
        /// </summary>
        /// <param name="platform">The <see cref="MigrationPlatformExport"/> to map</param>
        /// <returns>An <see cref="ExchangeVersion"/> representing the requested WebService call based on the version of the source Exchange server</returns>
        /// <remarks>This method is only relevant for export Direction as its based on <see cref="MigrationPlatformExport"/></remarks>
        /// <seealso cref="ExchangeVersion"/>
        public static ExchangeVersion MapFromExchangeExportPlatform( MigrationPlatformExport platform)
        {
            switch( platform)
            {
                case MigrationPlatformExport.Exchange2010:
                    return ExchangeVersion.Exchange2010;

                // The platform lists have no Exchange2010Sp1/Sp2 or Exchange2013Sp1 (Exchange2010 is "SP2+"):
                // those service levels are not chosen from a platform.

                case MigrationPlatformExport.Exchange2013:
                    return ExchangeVersion.Exchange2013;

                // An unlisted export platform is treated as the newest known level,
                // Exchange2013Sp1, with no warning.
                default:
                    return ExchangeVersion.Exchange2013Sp1;
            }
        }

        /// <summary>
        /// Maps the exchange versions from the <see cref="MigrationPlatformImport"/> enumeration.
        /// </summary>
        /// <param name="platform">The <see cref="MigrationPlatformImport"/> to map</param>
        /// <returns>An <see cref="ExchangeVersion"/> representing the requested WebService call based on the version of the target Exchange server</returns>
        /// <remarks>This method is only relevant for import Direction as its based on <see cref="MigrationPlatformImport"/></remarks>
        /// <seealso cref="ExchangeVersion"/>
        public static ExchangeVersion  MapFromExchangeImportPlatform( MigrationPlatformImport platform)
        {
            switch( platform)
            {
                case MigrationPlatformImport.Exchange2010:
                    return ExchangeVersion.Exchange2010;

                // The platform lists have no Exchange2010Sp1/Sp2 or Exchange2013Sp1 (Exchange2010 is "SP2+"):
                // those service levels are not chosen from a platform.

                case MigrationPlatformImport.Exchange2013:
                    return ExchangeVersion.Exchange2013;

                // An unlisted import platform is treated as Exchange2013Sp1 as well, matching the
                // export mapping.
                default:
                    return ExchangeVersion.Exchange2013Sp1;
            }
        }
    }
}
