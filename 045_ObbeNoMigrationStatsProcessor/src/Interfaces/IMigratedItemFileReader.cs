/*
 * Loads the master dictionary from the file at a path, for one migration id.
 */
namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IMigratedItemFileReader
    {
        void BuildMasterDictionaryFromFile(string filePath,
            string migrationId);
    }
}
