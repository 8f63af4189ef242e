using Microsoft.Extensions.Options;

namespace PoweredBy.MigrationInterface.Grpc;

/// <summary>
/// The service's settings as the options its parts take (IOptions&lt;ServiceConfig&gt;): the
/// "ServiceConfig" section of the service's .config file, read once.
/// </summary>
public class ServiceConfigOptions : IOptions<ServiceConfig>
{
    private ServiceConfig _value;

    public ServiceConfig Value => _value ??= ServiceConfig.GetConfiguration();
}
