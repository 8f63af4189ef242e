/*
 * Handles a failed item export, given its id, message type and error text.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultItemExportFailureHandler
  {
    void HandleFailure(string id, MessageType messageType, string errorMessage);
  }
}
