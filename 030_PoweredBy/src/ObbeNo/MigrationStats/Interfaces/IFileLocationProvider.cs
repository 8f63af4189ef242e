using ObbeNo.Common.Models;

namespace ObbeNo.MigrationStats.Interfaces
{
    /// <summary>
    /// Resolves where a domain's migration statistics file lives.
    /// </summary>
    public interface IFileLocationProvider
    {
        string GetFilePath(StatsProcessorParameters processorParameters);
    }
}
