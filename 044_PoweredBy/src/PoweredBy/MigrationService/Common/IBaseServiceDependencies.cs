/*
 * Extends the common dependency set with a configuration repository and a configuration files
 * manager for services that also need configuration access.
 */
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.MigrationService.Common;

public interface IBaseServiceDependencies : Dependencies.ICommonDependencies
{
    
    IConfigurationRepository ConfigurationRepository { get;  }
    IConfigurationFilesManager ConfigurationFilesManager { get; }
}
