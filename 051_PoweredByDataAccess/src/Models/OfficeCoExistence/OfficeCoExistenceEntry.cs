using PoweredBy.Common.Models.CoExistence;

namespace PoweredBy.DataAccess.Models.OfficeCoExistence;

/// <summary>
/// An Office co-existence process between a source and a destination domain, its state and when
/// it completed.
/// </summary>
public class OfficeCoExistenceEntry
{
    public string Id { get; set; }
    public string SourceDomain { get; set; }
    public string DestinationDomain { get; set; }
    public OfficeCoExistenceStatus Status { get; set; }
    public DateTime? CompletedOn { get; set; }
}
