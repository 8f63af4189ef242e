using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Gives the statistics synchronizer of a configuration, for users migrated from several
    /// source accounts into one destination.
    /// </summary>
    public class MultipleSourceAccountStatisticsSynchronizerFactory : IMultipleSourceAccountStatisticsSynchronizerFactory
    {
        public IMultipleSourceAccountStatisticsSynchronizer GetSynchronizer(Configuration config)
        {
            return new MultipleSourceAccountStatisticsSynchronizer(config);
        }
    }
}
