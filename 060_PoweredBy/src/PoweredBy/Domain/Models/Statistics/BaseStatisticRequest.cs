namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Provides base implementation for statistics requests.
/// </summary>
public abstract class BaseStatisticRequest
{
    /// <summary>
    /// Gets or sets configuration id.
    /// </summary>
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// Gets or sets customer id.
    /// </summary>
    public Guid CustomerId { get; set; }
}
