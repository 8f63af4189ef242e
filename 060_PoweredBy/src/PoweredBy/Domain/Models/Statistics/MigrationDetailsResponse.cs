using System.Collections.Generic;

namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Encapsulates response to a <see cref="MigrationDetailsRequest"/>
/// </summary>
public class MigrationDetailsResponse
{
    /// <summary>
    /// Gets or sets collection of migration result items.
    /// </summary>
    public List<MigrationResultData> Results { get; set; }
}
