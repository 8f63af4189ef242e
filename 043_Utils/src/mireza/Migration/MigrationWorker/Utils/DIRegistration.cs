/*
 * Builds the migration worker's Autofac container from the given WorkerOptions and returns it to
 * the caller. Microsoft DI registrations for HTTP clients are added first and copied into the
 * Autofac builder, so types registered afterwards can take them as constructor arguments. Each
 * interface is then mapped to one concrete type, mostly with a single shared instance per
 * container. Only the failure-items-retry flag is read from the options, and it is read while the
 * container is being built.
 */
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Common.DI.MaaS;
using mireza.Migration.Amazon;
using mireza.Migration.Azure;
using mireza.Migration.Core;
using mireza.Migration.Core.FailedItems;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.Core.MaaS;
using mireza.Migration.Core.MaaS.Events;
using mireza.Migration.Core.MigrationStats;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.Storage;
using mireza.Migration.Core.Utils;
using mireza.Migration.Google.Auth;
using mireza.Migration.Google.OrphanedDocuments;
using mireza.Migration.Oracle.Communications;
using Microsoft.Extensions.DependencyInjection;
using PoweredBy.Common.Utils;
using System;

namespace mireza.Migration.MigrationWorker.Utils
{
    /// <summary>
    /// Dependency registration.
    /// </summary>
    public static class DIRegistration
    {
        /// <summary>
        /// Create a new instance of <see cref="IContainer"/> and registers services and components.
        /// </summary>
        public static IContainer Build(WorkerOptions workerOptions)
        {
            // The check runs before anything is built, so a null argument throws without producing
            // a partial container.
            ThrowIf.Argument.IsNull(workerOptions, "WorkerOptions is required.");

            var services = new ServiceCollection();
            // AddHttpClient puts IHttpClientFactory and its supporting services into the Microsoft
            // collection; they reach Autofac only through the Populate call below.
            services.AddHttpClient();

            var builder = new ContainerBuilder();

            // Populate the container with the service collection.
            builder.Populate(services);

            // SingleInstance makes the container create this type once, on first resolve, and hand
            // the same object to every later consumer.
            builder.RegisterType<MigrationHistoryWorkerManager>()
                .As<IMigrationHistoryWorkerManager>()
                .SingleInstance();

            builder.RegisterType<ItemResultSaveStrategy>()
                 .As<IItemResultSaveStrategy>()
                 .SingleInstance();

            builder.RegisterType<CertificateBasedGoogleAccessTokenRequester>()
                .As<IGoogleAccessTokenRequester>()
                .SingleInstance();

            // One registration exposes two services, the default IRetryExecuterConfiguration and
            // the named "retryConfiguration", so both resolve to the same single instance.
            builder.RegisterType<RetryExecuterConfiguration>()
              .As<IRetryExecuterConfiguration>()
              .Named<IRetryExecuterConfiguration>("retryConfiguration")
              .SingleInstance();

            // Without a lifetime call, Autofac's default applies and every resolve builds a new
            // executer; the resolved parameter fills its IRetryExecuterConfiguration argument from
            // the named service registered above.
            builder.RegisterType<RetryExecuterBase>()
              .As<IRetryExecuter>()
              .WithParameter(ResolvedParameter.ForNamed<IRetryExecuterConfiguration>("retryConfiguration"));

            builder.RegisterType<FailedItemManager>()
                .As<IFailedItemManager>()
                .SingleInstance();

            builder.RegisterType<RedisFailedItemsProvider>()
                .As<IFailedItemsProvider>()
                .SingleInstance();

            // The TypedParameter fills the constructor argument of type bool with the flag's value
            // at Build time; a later change to workerOptions does not reach the singleton.
            builder.RegisterType<FeaturesConfiguration>()
              .As<IFeaturesConfiguration>()
              .WithParameter(new TypedParameter(typeof(Boolean), workerOptions.FeatureFailureItemsRetryEnabled))
              .SingleInstance();

            // These two use the default lifetime, so each consumer receives a fresh instance.
            builder.RegisterType<MigrationMode>().As<IMigrationMode>();
            builder.RegisterType<ImportMonitorFactory>().As<IImportMonitorFactory>();

            // Also registered with the default lifetime, giving a new factory on every resolve.
            builder.RegisterType<MultipleSourceAccountStatisticsSynchronizerFactory>()
                .As<IMultipleSourceAccountStatisticsSynchronizerFactory>();

            builder.RegisterType<MicrosoftTokenManagerFactory>()
                .As<IMicrosoftTokenManagerFactory>()
                .SingleInstance();

            builder.RegisterType<ExchangeWS.Credentials.OAuthTokenGenerator>()
                .As<IOAuthTokenGenerator>()
                .SingleInstance();

            builder.RegisterType<MemoryCacheProvider>()
                .As<ICacheProvider>()
                .SingleInstance();

            // ExternallyOwned keeps the container from disposing these instances, so whoever
            // resolves one must dispose it; with the default lifetime each resolve returns a new
            // one.
            builder.RegisterType<InternalMailMessage>()
                .As<IInternalMailMessage>()
                .ExternallyOwned();

            builder.RegisterType<DbAccessCreator>()
                .As<IDbAccessCreator>()
                .SingleInstance();

            builder.RegisterType<CloudStorageItemExporterFactory>()
                .As<ICloudStorageItemExporterFactory>()
                .SingleInstance();

            builder.RegisterType<ServerLicenseVerifier>()
                .As<IServerLicenseVerifier>()
                .SingleInstance();

            builder.RegisterType<OrphanedDocumentProcessorFactory>()
                .As<IOrphanedDocumentProcessorFactory>()
                .SingleInstance();

            builder.RegisterType<AzureStorageBlobContainerProviderFactory>()
                .As<IAzureStorageBlobContainerProviderFactory>()
                .SingleInstance();

            builder.RegisterType<AmazonDefaultSecretsProvider>()
                .As<IAmazonSecretsProvider>()
                .SingleInstance();

            builder.RegisterType<DataDispatcher>()
                .As<IDataDispatcher>()
                .SingleInstance();

            // The backup exporters (Google Cloud Storage and Amazon backups) resolve their
            // dependencies through this factory.
            builder.RegisterType<mireza.Migration.Backup.Services.BackupDependencyFactory>()
                .As<mireza.Migration.Backup.Interfaces.IBackupDependencyFactory>()
                .SingleInstance();
            builder.RegisterType<SecretManager>().As<ISecretManager>().SingleInstance(); // the backup items provider's identity tokens (BackupDependencyFactory)

            // Build freezes the registrations; the caller owns the returned container, and
            // disposing it disposes the singletons it created, except those marked
            // ExternallyOwned.
            return builder.Build();
        }
    }
}
