/*
 * Contract for Vault operations on matters, mail holds and exports, which GoogleVaultService
 * implements. CreateExport returns only the new export's id, while later calls pass that id with
 * the matter id to GetExport, which returns the full Export, or to DeleteExport.
 */
using System;
using Google.Apis.Vault.v1.Data;
using mireza.Migration.Core;
using Task = System.Threading.Tasks.Task;

namespace mireza.Migration.Google.Vault
{
    public interface IGoogleVaultService
    {
        void TestConnection();
        Matter CreateMatter(string name, string description);
        Matter CloseMatter(string matterId);
        Matter DeleteMatter(string matterId);
        Hold CreateMailHold(string matterId, string account, string name, string corpus, string term, DateTime startDate, DateTime endDate);
        void DeleteHold(string matterId, string holdId);
        string CreateExport(string matterId, VaultExportSearchQuery vaultExportSearchQuery);
        void DeleteExport(string matterId, string exportId);
        Export GetExport(string matterId, string exportId);
    }
}
