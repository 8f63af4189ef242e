/*
 * Sorts import and export platform enum values into Exchange generations, Exchange web-services
 * platforms, cloud storage, Google and IMAP. The checks build on each other. On the import side,
 * the set of Exchange 2007 and later gains Office 365 and then Exchange Online Archive. On the
 * export side, it gains hosted Exchange, Office 365 and Exchange Online Archive in turn. All
 * members are static, and the public constructor does nothing.
 */
using System;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class PlatformVersionHelper
    {
        public PlatformVersionHelper()
        {
        }

        /// <summary>
        /// Leaves out Exchange 2007 but includes Office 365 and Exchange Online Archive, so it
        /// equals IsExchangeWSImportPlatform without Exchange 2007.
        /// </summary>
        public static bool IsExchangeWSImportVersionNewerThan2007(MigrationPlatformImport platform)
        {
            return (platform == MigrationPlatformImport.Exchange2010
                    || platform == MigrationPlatformImport.Exchange2013
                    || platform == MigrationPlatformImport.Exchange2016
                    || platform == MigrationPlatformImport.Exchange2019
                    || platform == MigrationPlatformImport.Office365
                    || platform == MigrationPlatformImport.ExchangeOnlineArchive);
        }

        public static bool IsImportPlatformExchange2007Plus(MigrationPlatformImport platform)
        {
            return (platform == MigrationPlatformImport.Exchange2007
                    || platform == MigrationPlatformImport.Exchange2010
                    || platform == MigrationPlatformImport.Exchange2013
                    || platform == MigrationPlatformImport.Exchange2016
                    || platform == MigrationPlatformImport.Exchange2019);
        }

        /// <summary>
        /// Adds Office 365 to the set of Exchange 2007 and later.
        /// </summary>
        public static bool IsImportPlatformO365AndExchange2007Plus(MigrationPlatformImport platform)
        {
            return (IsImportPlatformExchange2007Plus(platform)
                    || platform == MigrationPlatformImport.Office365);
        }

        /// <summary>
        /// The widest import check: Exchange 2007 through 2019, Office 365 and Exchange Online
        /// Archive.
        /// </summary>
        public static bool IsExchangeWSImportPlatform(MigrationPlatformImport platform)
        {
            return (IsImportPlatformO365AndExchange2007Plus(platform)
                    || platform == MigrationPlatformImport.ExchangeOnlineArchive);
        }

        /// <summary>
        /// Covers the same three platforms as PlatformHelper.IsCloudStorageImport.
        /// </summary>
        public static bool IsCloudStorageImport(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.GoogleCloudStorage || platform == MigrationPlatformImport.AzureStorage || platform == MigrationPlatformImport.AmazonStorage;
        }

        /// <summary>
        /// Includes GoogleVault, which PlatformHelper.IsGoogleImport does not.
        /// </summary>
        public static bool IsGoogleImportPlatform(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.GoogleVault || platform == MigrationPlatformImport.GoogleApps;
        }

        /// <summary>
        /// Counts hosted Exchange and Office 365 but not Exchange Online Archive, unlike its
        /// import-side counterpart.
        /// </summary>
        public static bool IsExchangeWSExportVersionNewerThan2007(MigrationPlatformExport platform)
        {
            return (platform == MigrationPlatformExport.Exchange2010
                   || platform == MigrationPlatformExport.Exchange2013
                   || platform == MigrationPlatformExport.Exchange2016
                   || platform == MigrationPlatformExport.Exchange2019
                   || platform == MigrationPlatformExport.HostedExchange
                   || platform == MigrationPlatformExport.Office365);
        }

        public static bool IsExportPlatformExchange2007Plus(MigrationPlatformExport platform)
        {
            return (platform == MigrationPlatformExport.Exchange2007
                   || platform == MigrationPlatformExport.Exchange2010
                   || platform == MigrationPlatformExport.Exchange2013
                   || platform == MigrationPlatformExport.Exchange2016
                   || platform == MigrationPlatformExport.Exchange2019);
        }

        public static bool IsExportPlatformHostedExchangeAnd2007Plus(MigrationPlatformExport platform)
        {
            return ((IsExportPlatformExchange2007Plus(platform))
                  || platform == MigrationPlatformExport.HostedExchange);
        }

        public static bool IsExportPlatformHostedExchangeAndO365And2007Plus(MigrationPlatformExport platform)
        {
            return (IsExportPlatformHostedExchangeAnd2007Plus(platform)
                || platform == MigrationPlatformExport.Office365);
        }

        /// <summary>
        /// The widest export check: Exchange 2007 through 2019, hosted Exchange, Office 365 and
        /// Exchange Online Archive.
        /// </summary>
        public static Boolean IsExchangeWSExportPlatform(MigrationPlatformExport platform)
        {
            return (IsExportPlatformHostedExchangeAndO365And2007Plus(platform)
                || platform == MigrationPlatformExport.ExchangeOnlineArchive);
        }

        /// <summary>
        /// True only for the Imap export platform.
        /// </summary>
        public static Boolean IsImapBasedExportPlatform(MigrationPlatformExport platform)
        {
            if (platform == MigrationPlatformExport.Imap)
                return true;
            return false;
        }
    }
}
