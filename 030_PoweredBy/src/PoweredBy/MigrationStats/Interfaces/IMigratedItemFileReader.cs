/*
 * Contract for preparing the master dictionary for one migration id.
 */
namespace PoweredBy.MigrationStats.Interfaces;

public interface IMigratedItemFileReader
{
    void BuildMasterDictionary(string migrationId);
}
