/*
 * Prepares what a migration configuration needs before it runs: its storage settings, its folders,
 * the configuration database and the migration database. When an import domain is set, it also
 * brings that domain's statistics and domain databases up to date. The steps run in order, and an
 * exception from any step reaches the caller after the earlier steps have already taken effect.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.MasterService.Utils;

public static class MigrationDatabaseHelper
{
    public static void CreateDatabase(IStorageLocationManager storageLocationManager,
                                      IDomainStatisticsSqlDbManager domainStatisticsSqlDbManager,
                                      IDomainSqlDbManager domainSqlDbManager,
                                      IConfigurationDbManager configurationDbManager, Configuration configuration,
                                      Guid customerId, bool isRequestForDesktop)
    {
        ThrowIf.Argument.IsNull(storageLocationManager, nameof(storageLocationManager));
        ThrowIf.Argument.IsNull(domainStatisticsSqlDbManager, nameof(domainStatisticsSqlDbManager));
        ThrowIf.Argument.IsNull(configurationDbManager, nameof(configurationDbManager));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        // Fills in the configuration's storage settings from customerId, isRequestForDesktop and
        // the storage location manager before folders and databases are created from it.
        ConfigurationUtils.ConfigureStorage(configuration, customerId, isRequestForDesktop, storageLocationManager);

        FolderStructure.CreateRequiredFolders(configuration, true);
        // The configuration database is keyed by configuration.ApplicationName.
        configurationDbManager.EnsureDbUpToDate(configuration.ApplicationName, true);
        DatabaseCreator.CreateDatabase(configuration);
        // A null, empty or whitespace ImportDomain skips both domain database updates.
        if (!string.IsNullOrWhiteSpace(configuration.ImportDomain))
        {
            // Both updates run under one lock named after the import domain, so concurrent calls
            // for the same domain do not update its databases at the same time, while calls for
            // different domains use different locks.
            MutexLocker.LockAndExecute(() =>
            {
                domainStatisticsSqlDbManager.EnsureDbUpToDate(configuration.ImportDomain, true);
                domainSqlDbManager.EnsureDbUpToDate(configuration.ImportDomain, true);
            }, MutexLocker.GetDomainDbMutexName(configuration.ImportDomain));
        }
    }
}
