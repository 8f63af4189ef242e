/*
 * Bundles the services a configuration controller needs so they are injected as one object;
 * ValidateConfiguration reads the migration service, the service caller and the common
 * dependencies from it.
 */
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Web.Helpers;
using MelveVia.Grpc.Clients.Interfaces;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.Common
{
    public interface IConfigControllerDependencies
    {
        IPrimaryMigrationServiceClient MigrationService { get; }

        IServiceCaller ServiceCaller { get; }

        IUserManager UserManager { get; }

        ICacheProvider CacheProvider { get; }

        /// <summary>
        /// Supplies localization, the current user and feature flags to ValidateConfiguration.
        /// </summary>
        ICommonWebDependencies CommonDependencies { get; }
    }
}
