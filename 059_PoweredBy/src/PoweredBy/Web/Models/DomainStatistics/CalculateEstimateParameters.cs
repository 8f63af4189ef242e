using System;

namespace PoweredBy.Web.Models.DomainStatistics
{
    /// <summary>
    /// Request of CalculateEstimate: the project and its expected total size in gigabytes.
    /// </summary>
    public class CalculateEstimateParameters
    {
        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }

        public double GigoBytes { get; set; }
    }
}
