/*
 * Contract for turning a date range, corpus, search term and account into one or more Vault export
 * queries, with further settings read from the Configuration.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Google.Vault
{
    public interface IVaultExportSearchQueryBuilder
    {
        IEnumerable<VaultExportSearchQuery> BuildExportSearchQueries(Configuration configuration, DateTime fromDate, DateTime toDate, string corpus, string searchTerm, string email);
    }
}
