/*
 * Supplies a Vault export file processor.
 */
namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultExportFileProcessorFactory
  {
    IGoogleVaultExportFileProcessor GetExportFileProcessor();
  }
}
