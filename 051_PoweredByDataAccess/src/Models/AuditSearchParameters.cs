namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Filter of the audit log search; a null value does not filter.
/// </summary>
public class AuditSearchParameters
{
    public Guid? UserId { get; set; }
    public Guid? CustomerId { get; set; }
    public AuditType? AuditType { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public string IpAddress { get; set; }
    public string UserAgent { get; set; }
}
