/// <summary>
/// The rest of ReportDocumentBuilder (written for the build): the report title and the header and
/// footer formats ({0} title, {1} domain; {0} creation time, {1} version).
/// </summary>
internal sealed partial class ReportDocumentBuilder
{
    private const string DEFAULT_CUSTOMER_REPORT_TITLE = "Migration Report";
    private const string FORMAT_HEADER_FOOTER = "{0} - {1}";
    private const string FORMAT_FOOTER = "Created {0} - version {1}";
}
