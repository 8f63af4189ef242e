/*
 * Makes higher-level Vault requests: creating a matter from an identifier and search query,
 * clearing a user's matters and exports, fetching an export and testing connectivity.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultRequestManager
  {
    InternalMatter CreateMatter(string identifier, VaultExportSearchQuery exportQuery);

    void DeleteExistingMattersAndExportsForUser();

    global::Google.Apis.Vault.v1.Data.Export GetExport(string matterId, string exportId);

    void TestConnection();
  }
}
