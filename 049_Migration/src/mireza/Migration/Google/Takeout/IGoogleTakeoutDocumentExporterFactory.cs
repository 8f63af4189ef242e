/*
 * Creates a Takeout document exporter for a given message id.
 */
namespace mireza.Migration.Google.Takeout
{
  public interface IGoogleTakeoutDocumentExporterFactory
  {
    IGoogleTakeoutDocumentExporter CreateExporter(string messageId);
  }
}
