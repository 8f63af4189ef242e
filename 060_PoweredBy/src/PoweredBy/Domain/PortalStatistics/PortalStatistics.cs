/*
 * Root statistics object pairing a DomainInfo with a Stats instance; both start as new objects and
 * stay non-null unless a caller assigns null.
 */
namespace PoweredBy.Domain.PortalStatistics;

public class PortalStatistics {
    public PortalStatistics () {
    }
    
    DomainInfo _domainInfo = new DomainInfo();
    public DomainInfo DomainInfo {
       get => _domainInfo;
       set => _domainInfo=value;
    }

    Stats _stats = new Stats();
    public Stats Stats {
       get => _stats;
       set => _stats=value;
    }
}
