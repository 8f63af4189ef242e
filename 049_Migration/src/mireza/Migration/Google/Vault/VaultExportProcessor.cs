/*
 * Callback that receives processed Vault export info.
 */
namespace mireza.Migration.Google.Vault
{
  public delegate void VaultExportProcessor(ProcessedExportInfo exportInfo);
}
