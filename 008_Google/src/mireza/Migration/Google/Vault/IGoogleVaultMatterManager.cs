using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Contract for creating a matter for an identifier with its export queries, and for removing a
    /// user's existing matters and exports.
    /// </summary>
    public interface IGoogleVaultMatterManager
    {
        InternalMatter CreateMatter(string identifier, string corpus, string searchTerm, IEnumerable<VaultExportSearchQuery> exportQueries);
        void DeleteExistingMattersAndExportsForUser();
    }
}
