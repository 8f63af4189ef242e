/*
 * Copies Google Takeout connection details into settings parameters with no validation or
 * conversion.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsGoogleTakeoutModelToGoogleTakeoutSettingsParamsMapper : IMappingService<ConnectionDetailsGoogleTakeoutModel, GoogleTakeoutSettingsParams>
{
    /// <summary>
    /// The bucket name and takeout prefix copy as they are. ServiceAccountEmailAddress feeds
    /// ServiceAccountEmail. Both key paths are copied regardless of the chosen authentication
    /// method.
    /// </summary>
    public GoogleTakeoutSettingsParams Map(ConnectionDetailsGoogleTakeoutModel source)
    {
        return new GoogleTakeoutSettingsParams
        {
            BucketName = source.BucketName,
            DomainName = source.DomainName,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            JsonKeyPath = source.JsonKeyPath,
            PrivateKeyPath = source.PrivateKeyPath,
            ServiceAccountEmail = source.ServiceAccountEmailAddress,
            TakeoutPrefix = source.TakeoutPrefix
        };
    }
}
