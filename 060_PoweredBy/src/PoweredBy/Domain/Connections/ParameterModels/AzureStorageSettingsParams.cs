/*
 * Holds the settings for an Azure storage connection, whose account, container and domain strings
 * default to empty.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class AzureStorageSettingsParams : IPlatformConnectionSettingsParams
{
    public AzureStorageSettingsParams() { }

    /// <summary>
    /// This property has no initializer, so it holds the enum's default value until it is set.
    /// </summary>
    public AzureEnvironment AzureEnvironment { get; set; }
    public string ContainerName { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public string StorageAccountKey { get; set; } = string.Empty;
    public string StorageAccountName { get; set; } = string.Empty;
}
