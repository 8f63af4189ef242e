/*
 * Declares how stats processor parameters are turned into a statistics file path.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationStats.Interfaces
{
    public interface IFileLocationProvider
    {
        string GetFilePath(StatsProcessorParameters processorParameters);
    }
}
