using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.Enums;
using PoweredBy.Common.Models;

namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Represents a request for migration detail.
/// </summary>
public class MigrationDetailsRequest : BaseStatisticRequest
{
    /// <summary>
    /// Gets or sets user identifier.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets migration result type.
    /// </summary>
    public MigrationResultType MigrationResultType { get; set; }

    /// <summary>
    /// Gets or sets migration type.
    /// </summary>
    public MigrationType MigrationType { get; set; }
}
