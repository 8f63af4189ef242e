/*
 * Reports the outcome of generating results: whether a CSV was written, plus an error flag with
 * its message.
 */
namespace mireza.Migration.MigrationProcess.MigrationResults {
  public class GenerateResultsStatus {
    public GenerateResultsStatus() { }
    public bool WrittenCsv { get; set; } = false;
    public bool HadError { get; set; } = false;
    public string ErrorMessage { get; set; } = null;
  }
}
