/*
 * Entry point of a scanner process that runs one environment scan. It reads its arguments as JSON
 * from the Options environment variable and loads the configuration file those arguments point to.
 * It tags log output with the user being scanned and registers data access, configuration,
 * storage, report, OAuth and orchestration services in an Autofac container. It then passes both
 * the container and a service provider over it to ScanDispatcher.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.ExchangeWS.Credentials;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.StorageLocationManager;
using mireza.Migration.Report.EnvironmentScan;
using MelveVia.Grpc.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Interfaces;
using PoweredBy.Common.User;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;

internal static class Program
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(Program));
    
    private static async Task Main(string[] args)
    {
        try
        {
            // A missing or malformed Options value leads to an exception here or on the next uses
            // of options, and the catch below logs it.
            var options = JsonConvert.DeserializeObject<ScannerProcessArguments>(Environment.GetEnvironmentVariable("Options"));
            var configuration = new Configuration();
            configuration.Load(options.ConfigurationPath, true, true, true);
            // The storage context is set up right after loading, before any services that might
            // use it are created.
            configuration.InitStorageContext();
            
            // This is set early so that log lines written during the scan carry the user name.
            NLogContext.SetUserNameGlobalContext(options.Options.ItemToScan.ExportUserName);
            
            var services = new ServiceCollection();

            var builder = new ContainerBuilder();
            
            // The collection is empty when it is populated, so the application services all come
            // from the explicit registrations below.
            builder.Populate(services);
            
            // The connection string from the loaded configuration is supplied as the constructor's
            // string argument. Every consumer of IConnectionFactory shares this one instance.
            builder.RegisterType<SqlConnectionFactory>()
                .WithParameter(new TypedParameter(typeof(string),configuration.SqlConnectionString))
                .As<IConnectionFactory>()
                .SingleInstance();
            builder.RegisterType<RetryExecuterBase>().As<IRetryExecuter>().SingleInstance();
            builder.RegisterType<ConfigurationRepository>().As<IConfigurationRepository>().SingleInstance();

            builder.RegisterType<StorageLocationManager>().As<IStorageLocationManager>().SingleInstance();

            builder.RegisterType<ConfigurationFilesManager>().As<IConfigurationFilesManager>().SingleInstance();
            builder.RegisterType<ConfigurationFileRepository>().As<IConfigurationFileRepository>().SingleInstance();

            builder.RegisterType<SqlConfigurationProvider>().As<IConfigurationProvider>()
                .SingleInstance();

            builder.RegisterType<UserInfoProvider>().As<IUserInfoProvider>().SingleInstance();
            
            builder.RegisterType<ProjectRepository>().As<IProjectRepository>().SingleInstance();
            builder.RegisterType<EnvironmentScanRepository>().As<IEnvironmentScanRepository>().SingleInstance();
            // The factory depends on IDbAccessCreator, which is registered further down. Autofac
            // resolves dependencies when they are requested, so the order of registration does not
            // matter.
            builder.RegisterType<MailScanOrchestratorFactory>().As<IMailScanOrchestratorFactory>().SingleInstance();
            
            builder.RegisterType<HtmlFileReportWriterFactory>().As<IHtmlFileReportWriterFactory>().SingleInstance();

            builder.RegisterType<DbAccessCreator>().As<IDbAccessCreator>().SingleInstance();
            
            builder.RegisterType<OAuthTokenGenerator>().As<IOAuthTokenGenerator>().SingleInstance();
            builder.RegisterType<MicrosoftTokenManagerFactory>().As<IMicrosoftTokenManagerFactory>().SingleInstance();
            
            // Registrations must be complete at this point, because the container is built from
            // them.
            var autofacContainer = builder.Build();

            var di = new AutofacServiceProvider(autofacContainer);
            var p  = new ScanDispatcher(autofacContainer, di);
            await p.RunScanAsync(options, configuration);

        }
        catch (Exception e)
        {
            // Failures are only logged and Main still completes, so the process does not signal
            // the error through an exception.
            Logger.Error(e);
        }
    }
}
