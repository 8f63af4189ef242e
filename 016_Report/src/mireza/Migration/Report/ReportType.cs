/*
 * Selects which HTML files GenerateHtmlReports writes: the summary, the per-user files, or both.
 */
namespace mireza.Migration.Report
{
    public enum ReportType
    {
        Full,
        Total,
        SingleIndividual,
        MultiIndividual
    }
}
