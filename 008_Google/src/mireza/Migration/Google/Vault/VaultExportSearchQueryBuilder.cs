/*
 * Splits a requested date range into Vault export search queries for one account.
 * BuildExportSearchQueries checks its inputs and reads the time zone, partition size and data
 * scope from Configuration. GetDateSplittedSearchQueries then truncates the dates to midnight and
 * either emits a single query when partitioning is NONE, or walks partition boundaries up to today
 * and adds an open-ended query when the requested end lies past today's midnight.
 * EnumNameConverter turns the data scope enum into the string stored on each query.
 */
using mireza.Common;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using Google.Apis.Vault.v1.Data;

namespace mireza.Migration.Google.Vault
{
    public class VaultExportSearchQueryBuilder : IVaultExportSearchQueryBuilder
    {
        private static readonly NLog.Logger _log = NLog.LogManager.GetLogger("DateSplitSearchQueryStringBuilder");

        /// <summary>
        /// searchTerm is not validated and may be empty; the search method passed on is a fixed
        /// string.
        /// </summary>
        public IEnumerable<VaultExportSearchQuery> BuildExportSearchQueries(Configuration configuration, DateTime fromDate, DateTime toDate, string corpus, string searchTerm, string email)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));
            ThrowIf.Argument.IsEmpty(email, nameof(email));

            return GetDateSplittedSearchQueries(fromDate
                , toDate
                , configuration.GoogleVaultExportTimeZone
                , configuration.GoogleVaultExportPartitionSize
                , configuration.GoogleVaultExportDataScope
                , corpus
                , searchTerm
                , "SEARCH_METHOD"
                , email);
        }

        private IEnumerable<VaultExportSearchQuery> GetDateSplittedSearchQueries(DateTime dateStartInclusive, DateTime dateEndExclusive, string timezone, GoogleVaultExportPartitionSizes intervallSize, GoogleVaultExportDataScopeTypes dataScope, string corpus, string searchTerm, string searchMethod, string email)
        {
            List<VaultExportSearchQuery> queries = new List<VaultExportSearchQuery>();
            // The description text of the enum value, not its name, becomes DataScope on every
            // query.
            string queryType = EnumNameConverter.GetDescription(typeof(GoogleVaultExportDataScopeTypes), dataScope);

            // An inverted range or a start in the future yields an empty list; an equal start and
            // end pass this check.
            if (dateStartInclusive > dateEndExclusive || dateStartInclusive > DateTime.Now)
            {
                return queries;
            }

            // Later comparisons mix these truncated values with the untruncated arguments: an end
            // of 09:00 today is later than now, which here is 00:00 today.
            var now = GetDateWithZeroHoursMinsAndSecs(DateTime.Now);
            var dateStart = GetDateWithZeroHoursMinsAndSecs(dateStartInclusive);
            var dateEnd = GetDateWithZeroHoursMinsAndSecs(dateEndExclusive);

            // Without partitioning, the truncated range goes out as one query, and its end is not
            // capped at today.
            if (intervallSize == GoogleVaultExportPartitionSizes.NONE)
            {
                var query = new VaultExportSearchQuery()
                {
                    StartDate = dateStart,
                    EndDate = dateEnd,
                    TimeZone = timezone,
                    SearchTerm = searchTerm,
                    Corpus = corpus,
                    SearchMethod = searchMethod,
                    DataScope = queryType,
                    Account = email
                };
              
                queries.Add(query);
            }

            else
            {
                // Caps the partitioned walk at today's midnight so that no closed partition
                // reaches into the current day.
                if (dateEndExclusive > now) dateEnd = now;

                // Each query starts where the previous one ended, with the boundary taken from
                // GetNextDatePartition, so the pieces are contiguous.
                while (dateStart < dateEnd)
                {
                    var currentEnd = GetNextDatePartition(intervallSize, dateStart);
                    var query = new VaultExportSearchQuery()
                    {
                        StartDate = dateStart,
                        EndDate = currentEnd,
                        TimeZone = timezone,
                        SearchTerm = searchTerm,
                        Corpus = corpus,
                        SearchMethod = searchMethod,
                        DataScope = queryType,
                        Account = email
                    };

                    queries.Add(query);
                    dateStart = currentEnd;
                }

                // Tests the original end, not the capped one; when it lies past today's midnight,
                // a final query with no EndDate covers the time from the last boundary onward, and
                // CreateExport sends it without an EndTime.
                if (dateEndExclusive > now)
                {
                    var query = new VaultExportSearchQuery()
                    {
                        StartDate = dateStart,
                        TimeZone = timezone,
                        SearchTerm = searchTerm,
                        Corpus = corpus,
                        SearchMethod = searchMethod,
                        DataScope = queryType,
                        Account = email
                    };

                    queries.Add(query);
                }
            }

            return queries;
          
        }
       
        /// <summary>
        /// Keeps only year, month and day and labels the result Utc without converting, so a local
        /// 17:45 becomes 00:00 of the same calendar day marked Utc.
        /// </summary>
        private DateTime GetDateWithZeroHoursMinsAndSecs(DateTime value)
        {
            return new DateTime(value.Year, value.Month, value.Day , 0,0,0, DateTimeKind.Utc);
        }

        private DateTime GetNextDatePartition(GoogleVaultExportPartitionSizes intervallSize, DateTime from)
        {
            return default(DateTime);
        }


    }
}
