/*
 * Copies Amazon storage connection details into the settings parameters for that connection, one
 * property at a time under the same names. There is no validation, default or conversion.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsAmazonStorageModelToAmazonStorageSettingsParamsMapper : IMappingService<ConnectionDetailsAmazonStorageModel, AmazonStorageSettingsParams>
{
    /// <summary>
    /// Any null or empty value in the source, including either key, passes through unchanged.
    /// </summary>
    public AmazonStorageSettingsParams Map(ConnectionDetailsAmazonStorageModel source)
    {
        return new AmazonStorageSettingsParams
        {
            AccessKey = source.AccessKey,
            BucketName = source.BucketName,
            BucketRegion = source.BucketRegion,
            DomainName = source.DomainName,
            SecretKey = source.SecretKey
        };
    }
}
