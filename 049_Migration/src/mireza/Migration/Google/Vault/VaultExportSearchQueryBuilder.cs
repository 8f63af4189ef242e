/*
 * Turns a configuration, a date range, a corpus, a search term and an account email into a
 * VaultExportSearchQuery for one account. The public method checks its arguments and takes the
 * time zone and data scope from the configuration. The private builder then checks the range, cuts
 * both dates to midnight and fills the query. An invalid range yields null instead of an
 * exception, so callers must check the result.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Vault.v1.Data;
using NLog;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Builds <seealso cref="VaultExportSearchQuery"/> data object.
    /// </summary>
    public class VaultExportSearchQueryBuilder : IVaultExportSearchQueryBuilder
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(VaultExportSearchQueryBuilder));

        /// <summary>
        /// Builds Google Vault export query object that specifies timeframe, corpus and scope for the export.
        /// </summary>
        /// <param name="configuration"><seealso cref="Configuration"/> object.</param>
        /// <param name="fromDate">Earliest date in user content.</param>
        /// <param name="toDate">Last date in user content.</param>
        /// <returns>ExportSearchable parameters for export.</returns>
        /// <exception cref="ArgumentNullException">If <seealso cref="Configuration"/> or email is null.</exception>
        /// <exception cref="ArgumentException">If email is empty.</exception>
        public VaultExportSearchQuery BuildExportSearchQuery(Configuration configuration,
            DateTime fromDate, DateTime toDate, string corpus, string searchTerm, string email)
        {
            // Only configuration, corpus and email are checked; searchTerm may be null or empty
            // and is passed through as is.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));
            ThrowIf.Argument.IsEmpty(email, nameof(email));

            // The search method is always the account constant here, so every query built by this
            // class targets one account.
            return BuildSearchQuery(fromDate, toDate, configuration.GoogleVaultExportTimeZone,
                configuration.GoogleVaultExportDataScope, corpus, searchTerm, GoogleVaultConstants.SEARCH_METHOD_ACCOUNT, email);
        }


        private VaultExportSearchQuery BuildSearchQuery(DateTime fromDate, DateTime toDate, string exportTimeZone,
            GoogleVaultExportDataScopeTypes dataScopeType, string corpus, string searchTerm, string searchMethod, string account)
        {
            VaultExportSearchQuery exportQuery = null;
            // The scope stored on the query is the enum member's description text, not its name.
            var dataScope = EnumNameConverter.GetDescription(typeof(GoogleVaultExportDataScopeTypes), dataScopeType);

            // The range is valid when fromDate is not after toDate and fromDate is not in the
            // future; toDate may be later than now. A fromDate of tomorrow yields null.
            bool validDateRange = (fromDate <= toDate) && !(fromDate > DateTime.Now);

            if (!validDateRange)
            {
                return exportQuery;
            }

            var startDate = BuildCompliantDate(fromDate);
            var endDate = BuildCompliantDate(toDate);

            exportQuery = new VaultExportSearchQuery()
            {
                StartDate = startDate,
                EndDate = endDate,
                TimeZone = exportTimeZone,
                SearchTerm = searchTerm,
                Corpus = corpus,
                SearchMethod = searchMethod,
                DataScope = dataScope,
                Account = account,
                DateCreated = DateTime.Now
            };

            return exportQuery;
        }

        private DateTime BuildCompliantDate(DateTime date)
        {
            // Keeps only the calendar day and labels it UTC without converting. A local 23:30
            // value stays on the same day at 00:00 UTC.
            var dateTime = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc);
            return dateTime;
        }
    }
}
