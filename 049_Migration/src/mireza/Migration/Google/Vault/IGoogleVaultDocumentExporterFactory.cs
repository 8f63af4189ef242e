/*
 * Creates a Vault document exporter for a given message id.
 */
namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultDocumentExporterFactory
  {
    IGoogleVaultDocumentExporter CreateExporter(string messageId);
  }
}
