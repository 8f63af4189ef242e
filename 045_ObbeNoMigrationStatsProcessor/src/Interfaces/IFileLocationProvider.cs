using ObbeNo.Common.Models;

namespace ObbeNo.MigrationStats.Processor.Interfaces
{
    /// <summary>
    /// Gives the path of the local index file for one run's parameters.
    /// </summary>
    public interface IFileLocationProvider
    {
         string GetFilePath(StatsProcessorParameters processorParameters);
    }
}
