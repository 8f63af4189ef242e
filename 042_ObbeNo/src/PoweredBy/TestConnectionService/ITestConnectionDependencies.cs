/*
 * Bundles the thirteen repositories, helpers, token provider and factories that a connection test
 * needs, so they travel as one object instead of as separate constructor arguments.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.ExchangeWS.PowerShell;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService;

public interface ITestConnectionDependencies
{
    IPlatformConnectionRepository PlatformConnectionRepository { get; }

    IConfigurationRepository ConfigurationRepository { get; }

    ILocalizationProvider LocalizationProvider { get; }

    IStorageLocationManager StorageLocationManager { get; }

    IConfigurationFilesManager ConfigurationFilesManager { get; }

    IProjectRepository ProjectRepository { get; }

    IMigrationItemRepository MigrationItemRepository { get; }

    IExchangePowershellUtil ExchangePowershellUtil { get; }

    ILicenseManager LicenseManager { get; }

    IMigrationUtil MigrationUtil { get; }

    IMicrosoftGraphTokenProvider MicrosoftGraphTokenProvider { get; }

    /// <summary>
    /// TestConnectionService also takes an IConnectionFactory of its own and passes both it and
    /// this bundle to each ConnectionTestRunner.
    /// </summary>
    IConnectionFactory ConnectionFactory { get; }

    IRepositoryFactory RepositoryFactory { get; }
}
