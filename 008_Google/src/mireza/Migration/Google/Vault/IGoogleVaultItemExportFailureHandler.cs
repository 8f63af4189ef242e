using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Contract for reporting a failed item by id, message type and error text.
    /// </summary>
    public interface IGoogleVaultItemExportFailureHandler
    {
        void HandleFailure(string id, MessageType messageType, string errorMessage);
    }
}
