using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A stored record of one item that failed to migrate.
    /// </summary>
    public interface IFailedItem
    {
        string Id { get; set; }

        string UserId { get; set; }

        MessageType MigrationItemType { get; set; }

        MigrationPlatformExport MigrationPlatformExport { get; set; }

        string UserExportName { get; set; }

        Dictionary<string, string> SourceIds { get; set; }
    }
}
