/*
 * Base for readers that share the master dictionary manager; derived classes call
 * InitialiseMasterDictionary to reset its index with capacity sized for an expected item count.
 */
using NLog;
using PoweredBy.MigrationStats.Interfaces;

namespace PoweredBy.MigrationStats
{
    public class MigratedItemFileReader : IMigratedItemFileReader
    {
        protected readonly IMasterDictionaryManager _masterDictionaryManager;

        protected static readonly NLog.Logger _logger = LogManager.GetLogger("MigratedItemFileReader");

        public MigratedItemFileReader(IMasterDictionaryManager masterDictionaryManager)
        {
            if (masterDictionaryManager == null)
            {
                throw new System.ArgumentNullException(nameof(masterDictionaryManager));
            }
            
            _masterDictionaryManager = masterDictionaryManager;
        }
        protected void InitialiseMasterDictionary(int itemCount = 0)
        {
            int itemsPerBucket = 0;
            if (itemCount > 0)
            {
                // Spreads the count over the 1000 buckets, rounding up: 2500 items gives 3 per
                // bucket; zero or a negative count passes 0.
                itemsPerBucket = (int)System.Math.Ceiling((double)itemCount/1000);
            }
            _masterDictionaryManager.Initialise(itemsPerBucket);
        }
    }
}
