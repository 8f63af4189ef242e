/*
 * Carries the inputs for generating results: the output directory, a timestamp string, the
 * configuration location, and CSV and PDF switches that are both off by default. It also holds the
 * run time and the average item rates as preformatted strings.
 */
using System;

namespace mireza.Migration.MigrationProcess.MigrationResults {

  public class GenerateResultsParameters {
    public GenerateResultsParameters() {}
    public string DirectoryName { get; set; } = null;
    public string DateTimeString { get; set; } = null;
    public string ConfigurationLocation { get; set; } = null;
    public bool GenerateCsv { get; set;} = false;
    public bool GeneratePdf { get; set; } = false;
    public TimeSpan RunTime { get; set; } = TimeSpan.Zero;
    public string AverageItemImport { get; set; } = null;
    public string AverageItemExport { get; set; } = null;
  }
}
