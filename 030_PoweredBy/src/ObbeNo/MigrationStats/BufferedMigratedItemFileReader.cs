/*
 * Adds nothing to MigratedItemFileReader; it only passes the master dictionary manager through to
 * the base constructor.
 */
namespace PoweredBy.MigrationStats
{
    public class BufferedMigratedItemFileReader : MigratedItemFileReader
    {
        public BufferedMigratedItemFileReader(PoweredBy.MigrationStats.Interfaces.IMasterDictionaryManager masterDictionaryManager)
            : base(masterDictionaryManager)
        {
        }
    }
}
