namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A generated migration report of a configuration with its content (the report file's bytes).
/// </summary>
public class ConfigurationReportEntry : ConfigurationReportBaseEntry
{
    public byte[] ReportData { get; set; }
}
