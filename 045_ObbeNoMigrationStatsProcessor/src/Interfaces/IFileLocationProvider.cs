/*
 * Resolves the data file path from the processor's parameters.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IFileLocationProvider
    {
         string GetFilePath(StatsProcessorParameters processorParameters);
    }
}
