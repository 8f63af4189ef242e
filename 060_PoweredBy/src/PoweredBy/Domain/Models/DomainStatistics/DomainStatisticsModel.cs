namespace PoweredBy.Domain.Models.DomainStatistics;

/// <summary>
/// The portal's statistics of a licence as display text: throughput, success rate, licence space
/// and summaries (see DomainStatisticsUtil.GetStatisticsModel). Unset values stay null.
/// </summary>
public class DomainStatisticsModel
{
    public string AverageKbSec { get; set; }

    public string AverageItemsSec { get; set; }

    public string ItemSuccessPercentage { get; set; }

    public string LicenseSummary { get; set; }

    public string PerformanceSummary { get; set; }

    public string SummaryInfo { get; set; }
}
