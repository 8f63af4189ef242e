/*
 * Size in bytes of a configuration report and when it was generated.
 */
using System;

namespace PoweredBy.DataAccess.Models;

public class ConfigurationReportSizeEntry
{
    public long ReportDataSizeBytes { get; set; }

    public DateTime GeneratedOn { get; set; }
}
