/*
 * Builds a Vault export search query from the configuration, a date range, a corpus, a search term
 * and an email.
 */
using System;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
  public interface IVaultExportSearchQueryBuilder
  {
    VaultExportSearchQuery BuildExportSearchQuery(Configuration configuration, DateTime fromDate, DateTime toDate, string corpus, string searchTerm, string email);
  }
}
