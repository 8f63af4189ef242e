/*
 * Copies Azure storage connection details into settings parameters with no validation or
 * conversion. Only names change: the account key and account name become StorageAccountKey and
 * StorageAccountName.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsAzureStorageModelToAzureStorageSettingsParamsMapper : IMappingService<ConnectionDetailsAzureStorageModel, AzureStorageSettingsParams>
{
    public AzureStorageSettingsParams Map(ConnectionDetailsAzureStorageModel source)
    {
        // Nulls in the source pass through unchanged.
        return new AzureStorageSettingsParams()
        {
            AzureEnvironment = source.AzureEnvironment,
            ContainerName = source.ContainerName,
            DomainName = source.DomainName,
            StorageAccountKey = source.AccountKey,
            StorageAccountName = source.AccountName
        };
    }
}
