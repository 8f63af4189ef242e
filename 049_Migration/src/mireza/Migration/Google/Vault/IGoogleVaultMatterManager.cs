using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{

    /// <summary>
    /// Google Vault
    /// </summary>
    public interface IGoogleVaultMatterManager
    {
        /// <summary>
        /// Deletes the existing matters for user.
        /// </summary>
        void DeleteExistingMattersAndExportsForUser();

        /// <summary>
        /// Creates the matter.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="corpus">The corpus.</param>
        InternalMatter CreateMatter(string identifier, string corpus, string searchTerm, VaultExportSearchQuery exportQuery, VaultMigrationType migrationType);
    }
}
