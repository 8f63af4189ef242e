/*
 * Outcome of writing results: whether the CSV was written, and any error with its message.
 */
namespace mireza.Migration.MigrationProcess.MigrationResults
{
  public class GenerateResultsStatus
  {
    public GenerateResultsStatus() { }

    public bool WrittenCsv { get; set; }

    public bool HadError { get; set; }

    public string ErrorMessage { get; set; }
  }
}
