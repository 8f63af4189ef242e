namespace PoweredBy.Domain.Models.CoExistence;

/// <summary>
/// Outcome of removing one co-existence mail contact, as the clean-up PowerShell function reports
/// it (Type and Status are the function's numeric codes).
/// </summary>
public class CleanupContactResult
{
    public int Type { get; set; }
    public int Status { get; set; }
    public string StatusReason { get; set; }
    public string RemoteObjectId { get; set; }
    public string ADServer { get; set; }

    public override string ToString()
    {
        return $"{Type} {Status} {RemoteObjectId} {StatusReason}".Trim();
    }
}
