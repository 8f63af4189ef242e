/*
 * Wraps Google Vault API calls on matters, holds and exports, each addressed by matter id. Matters
 * can be created, read, closed and deleted; holds can be created and deleted; exports can be
 * created, read and deleted.
 */
using System;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultService
  {
    void TestConnection();

    global::Google.Apis.Vault.v1.Data.Matter CreateMatter(string name, string description);

    global::Google.Apis.Vault.v1.Data.Matter GetMatter(string matterId);

    global::Google.Apis.Vault.v1.Data.Matter CloseMatter(string matterId);

    global::Google.Apis.Vault.v1.Data.Matter DeleteMatter(string matterId);

    global::Google.Apis.Vault.v1.Data.Hold CreateMailHold(string matterId, string account, string name, string corpus, string term, DateTime startDate, DateTime endDate);

    void DeleteHold(string matterId, string holdId);

    /// <summary>
    /// Returns only the new export's id string, whereas GetExport returns the full Export object.
    /// </summary>
    string CreateExport(string matterId, VaultExportSearchQuery vaultExportSearchQuery);

    void DeleteExport(string matterId, string exportId);

    global::Google.Apis.Vault.v1.Data.Export GetExport(string matterId, string exportId);
  }
}
