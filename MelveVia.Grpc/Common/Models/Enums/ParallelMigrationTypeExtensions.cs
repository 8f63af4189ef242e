using mireza.Migration.Core;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Which message types each kind of parallel migration processes, the split the statistics
    /// repositories filter item results by: documents run in the document migration, links in the
    /// link parser, everything else in the non-parallel one; the other kinds process every type.
    /// </summary>
    public static class ParallelMigrationTypeExtensions
    {
        public static bool Supports(this ParallelMigrationType parallelMigrationType, MessageType messageType)
        {
            switch (parallelMigrationType)
            {
                case ParallelMigrationType.Document:
                case ParallelMigrationType.ParallelDocuments:
                    return messageType == MessageType.Document;
                case ParallelMigrationType.LinkParser:
                    return messageType == MessageType.LinksParser;
                case ParallelMigrationType.NonParallel:
                    return messageType != MessageType.Document && messageType != MessageType.LinksParser;
                default:
                    return true;
            }
        }
    }
}
