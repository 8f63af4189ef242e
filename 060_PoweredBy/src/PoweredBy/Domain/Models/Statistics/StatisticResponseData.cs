using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Represents statistics response.
/// </summary>
public class StatisticResponseData
{
    /// <summary>
    /// Gets or sets response state.
    /// </summary>
    public ResponseState ResponseState { get; set; }

    /// <summary>
    /// Gets or sets migration process state.
    /// </summary>
    public MigrationProcessState ProcessState { get; set; }

    /// <summary>
    /// Gets or sets total statistics.
    /// </summary>
    public TotalStatisticsData TotalStatistics { get; set; }

    /// <summary>
    /// Gets or sets statistics per user.
    /// </summary>
    public List<UserStatisticData> UserStatistics { get; set; }
}
