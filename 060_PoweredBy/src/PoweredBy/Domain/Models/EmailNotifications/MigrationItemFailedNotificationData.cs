/*
 * Failed-item notification settings kept as JSON; Delay starts as a non-null instance.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.Domain.Models.EmailNotifications;

public class MigrationItemFailedNotificationData
{
    public Delay Delay { get; set; } = new();

    public bool GenerateMigrationReport { get; set; }
}
