namespace PoweredBy.Domain.Models.CoExistence;

/// <summary>
/// Outcome of importing one mail contact, as the import PowerShell function reports it: the
/// object type and status, where it was written (AD server and object ids, Exchange ids), the
/// directory property results and any warnings or follow-up tasks.
/// </summary>
public class ImportContactResult
{
    public string Type { get; set; }
    public string Status { get; set; }
    public ADPropertyChanges ADPropertyChanges { get; set; }
    public ImportContactADPropertyResults ADPropertyResults { get; set; }
    public string ADServer { get; set; }
    public string ADObjectId { get; set; }
    public string ExchangeObjectId { get; set; }
    public string ExchangeADObjectId { get; set; }
    public string StatusReason { get; set; }
    public string InnerStatusMessage { get; set; }
    public string Warnings { get; set; }
    public string Tasks { get; set; }

    public override string ToString()
    {
        return $"{Type} {Status} {StatusReason} {InnerStatusMessage}".Trim();
    }
}

/// <summary>
/// Directory properties set on a created contact (the function's "ADPropertyCreateResults").
/// </summary>
public class ADPropertyChanges
{
}

/// <summary>
/// Per-property results of writing a contact's directory properties.
/// </summary>
public class ImportContactADPropertyResults
{
}
