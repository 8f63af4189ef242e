/*
 * Copies Google Cloud Storage connection details into settings parameters with no validation or
 * conversion.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsGoogleCloudStorageModelToGoogleCloudSettingsParamsMapper : IMappingService<ConnectionDetailsGoogleCloudStorageModel, GoogleCloudSettingsParams>
{
    /// <summary>
    /// ServiceAccountEmailAddress feeds ServiceAccountEmail. Both key paths are copied whichever
    /// authentication method is chosen, so either may be null.
    /// </summary>
    public GoogleCloudSettingsParams Map(ConnectionDetailsGoogleCloudStorageModel source)
    {
        return new GoogleCloudSettingsParams
        {
            BucketName = source.BucketName,
            DomainName = source.DomainName,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            JsonKeyPath = source.JsonKeyPath,
            PrivateKeyPath = source.PrivateKeyPath,
            ServiceAccountEmail = source.ServiceAccountEmailAddress
        };
    }
}
