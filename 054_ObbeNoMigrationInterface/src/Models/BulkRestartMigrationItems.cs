using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models;

public class BulkRestartMigrationItems
{
    /// <summary>
    /// Starts with an empty list so callers can add user ids without a null check.
    /// </summary>
    public BulkRestartMigrationItems() => UserIds = new List<string>();

    public string MigrationProcessId { get; set; }
    public bool EnableTrace { get; set; }
    public List<string> UserIds { get; set; }
    /// <summary>The restarted items migrate only their failed items again.</summary>
    public bool RetryFailedItemsMode { get; set; }
}
