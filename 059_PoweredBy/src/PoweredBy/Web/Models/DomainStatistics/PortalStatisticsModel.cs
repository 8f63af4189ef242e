/*
 * Pairs a domain's DomainInfo with a Stats object, and both stay null until assigned.
 */
namespace PoweredBy.Web.Models.DomainStatistics
{
    public class PortalStatisticsModel
    {
        private DomainInfo _domainInfo;
        private Stats _stats;

        public DomainInfo DomainInfo { get => _domainInfo; set => _domainInfo = value; }
        public Stats Stats { get => _stats; set => _stats = value; }
    }
}
