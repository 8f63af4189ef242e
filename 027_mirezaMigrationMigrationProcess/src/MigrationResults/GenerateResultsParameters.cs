/*
 * Settable options for writing migration results: the target directory, a date-time string, the
 * configuration location and which outputs to produce. Run time is stored as a TimeSpan, while the
 * average item rates are passed in as ready-made strings.
 */
using System;

namespace mireza.Migration.MigrationProcess.MigrationResults
{
  public class GenerateResultsParameters
  {
    public GenerateResultsParameters() { }

    public string DirectoryName { get; set; }

    /// <summary>
    /// Whether the results are also written as a PDF report.
    /// </summary>
    public bool GeneratePdf { get; set; }

    public string DateTimeString { get; set; }

    public string ConfigurationLocation { get; set; }

    public bool GenerateCsv { get; set; }

    public bool GenerateReport { get; set; }

    public TimeSpan RunTime { get; set; }

    public string AverageItemImport { get; set; }

    public string AverageItemExport { get; set; }
  }
}
