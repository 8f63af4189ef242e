namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One audit log row: who (user, customer, address, agent), when, what kind, and the message with
/// the action or error details.
/// </summary>
public class AuditEntry
{
    public int Id { get; set; }
    public Guid UserId { get; set; }
    public Guid CustomerId { get; set; }
    public string IpAddress { get; set; }
    public string UserAgent { get; set; }
    public AuditType AuditType { get; set; }
    public DateTime Date { get; set; }
    public string Message { get; set; }
    public string Controller { get; set; }
    public string Action { get; set; }
    public string ActionParameters { get; set; }
    public string ErrorMessage { get; set; }
    public string ErrorCallstack { get; set; }
    public string AdditionalInfo { get; set; }
}
