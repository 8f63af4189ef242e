namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A row of the audit log search (GetAuditData): the audit entry with the names of its user and
/// customer resolved.
/// </summary>
public class AuditRecord
{
    public int Id { get; set; }
    public DateTime Date { get; set; }
    public AuditType AuditType { get; set; }
    public string Customer { get; set; }
    public string User { get; set; }
    public string UserEmail { get; set; }
    public string Message { get; set; }
    public string IpAddress { get; set; }
    public string UserAgent { get; set; }
}
