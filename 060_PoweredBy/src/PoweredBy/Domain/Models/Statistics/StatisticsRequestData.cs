using PoweredBy.Common.Models;

namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Provides request-level constraints for viewed statistics.
/// </summary>
public class StatisticsRequestData : BaseStatisticRequest
{
    /// <summary>
    /// Gets or sets migration stage.
    /// </summary>
    public MigrationStage Stage { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Lists only the customer, configuration and stage, so these three values are all that
        // identify a request in the output.
        return $"Request:[CustomerId={CustomerId}, ConfigurationId={ConfigurationId}, Stage={Stage}]";
    }
}
