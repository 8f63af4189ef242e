/*
 * Command-line entry point that parses the start parameters, takes a machine-wide lock for the
 * import domain, and runs a statistics processor in a polling loop. RunProcessor builds a generic
 * host from appsettings.json and registers the master dictionary, history reader, dispatchers and
 * Postgre repositories as singletons. It then applies the requested log level to every NLog rule
 * and resolves the IStatsProcessor. It calls Initialise once, then calls
 * ProcessPeristentHistoryItems and sleeps for the configured interval until EndAggregation turns
 * true.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows.StorageLocationManager;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.PostgreRepositories.DomainStatistics;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationStats;
using PoweredBy.MigrationStats.Interfaces;
using PoweredBy.MigrationStats.Processor;
using System;
using System.IO;
using LogLevel = mireza.Common.DebugLevel;
using NLog.Extensions.Logging;
using NLog.Config;

static class ProcessorBootstrap
{
    private static readonly Logger Logger = LogManager.GetLogger(Config.ProcessorName);

    /// <summary>
    /// Reads the start parameters from the command line and runs the processor, one per domain on
    /// this machine at a time (the named lock includes the domain).
    /// </summary>
    private static int Main(string[] args)
    {
        // Created before the try block so the catch handler can still log customer, domain and
        // application, which may be unset if ParseArgs throws partway.
        var parameters = new StatsProcessorParameters();
        try
        {
            parameters.ParseArgs(args);
            // RunProcessor runs only through the locker, and the lock name is built from
            // ImportDomainName, so it is read only after ParseArgs has filled it.
            MutexLocker.ExecuteIfLockObtained(() => RunProcessor(parameters), $"Global\\ObbeNo.MigrationStats.Processor.{parameters.ImportDomainName}");
            return 0;
        }
        catch (Exception exc)
        {
            Logger.Error(exc, "Error Running StatsProcessor for Customer: {0}, Domain: {1}, AppName: {2}",
                parameters.CustomerId, parameters.ImportDomainName, parameters.ApplicationName);
            // Any exception that escapes parsing, locking or the processing loop ends up here, so
            // the process exits with code 1 instead of crashing.
            return 1;
        }
    }

    /// <summary>
    /// Example: with a 60000 ms interval this gives 30 runs, and with 7000 ms it gives 1800000/7000
    /// = 257.14, rounded up to 258. The decimal literal makes the division fractional before
    /// Ceiling, and a zero interval throws DivideByZeroException.
    /// </summary>
    private static int CalculateRuns(StatsProcessorParameters parameters)
    {
        // number of runs that make up 30 minutes
        return (int)Math.Ceiling(1800000m / parameters.SleepIntervalInMilliseconds);
    }

    private static void InitialiseLogging(StatsProcessorParameters parameters)
    {

        // Set before the banner below, so that every banner line is written after the domain has
        // been placed in the logging context.
        NLogContext.SetDomain(parameters.ImportDomainName);

        Logger.Info("#####################################");
        Logger.Info("{appVersion} ({processName})", VersionHelper.GetInfoAppVersionString(), Config.ProcessorName);
        Logger.Info("Working Dir: {currentDir}", Directory.GetCurrentDirectory());
        Logger.Info("User Name: {name}", Environment.UserName);
        Logger.Info("OS Version: {version}", Environment.OSVersion);
        Logger.Info(".NET Version: {version}", Environment.Version);
        Logger.Info("CustomerId: {customerId}", parameters.CustomerId);
        Logger.Info("ImportDomainName: {domainName}", parameters.ImportDomainName);
        Logger.Info("ApplicationName: {applicationName}", parameters.ApplicationName);
        Logger.Info("UpdateInterval: {updateInterval}", parameters.SleepIntervalInMilliseconds);
        Logger.Info("LogLevel: {debugLevel}", parameters.LogLevel);
        Logger.Info("#####################################");

        foreach (LoggingRule rule in NLog.LogManager.Configuration.LoggingRules)
        {
            ConfigureNewLoggingLevelsForRule(rule, parameters.LogLevel);
        }
        
        // Without this, loggers that already exist, such as the static Logger, would keep the
        // levels they had before the rules were edited.
        NLog.LogManager.ReconfigExistingLoggers();

    }

    /// <summary>
    /// Example: if the mapped level is Info (ordinal 2), Trace (0) and Debug (1) are disabled on
    /// the rule and Info through Fatal are enabled, so a rule's earlier level settings are
    /// overwritten for all six levels.
    /// </summary>
    private static void ConfigureNewLoggingLevelsForRule(LoggingRule loggingRule, LogLevel logLevel)
    {
        var nlogLogLevel = LogLevelMapper.GetMappedNLogLogLevelOrDefault(logLevel);
        var nlogLogLevelOrdinal = nlogLogLevel.Ordinal;
        
        for (int ordinal = NLog.LogLevel.Trace.Ordinal; ordinal <= NLog.LogLevel.Fatal.Ordinal; ordinal++)
        {
            var l = NLog.LogLevel.FromOrdinal(ordinal);

            if (ordinal < nlogLogLevelOrdinal)
                loggingRule.DisableLoggingForLevel(l);
            else
                loggingRule.EnableLoggingForLevel(l); // All levels greater than the (inclusive) level set should be logged
        }
    }

    internal static void RunProcessor(StatsProcessorParameters parameters)
    {
        // Resolved against the application base directory, not the working directory, so the same
        // file is found whatever directory the process is started from.
        var jsonConfigPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

        var builder = Host.CreateApplicationBuilder();
        builder.Configuration.AddJsonFile(jsonConfigPath);
        // Removes the default providers so that log output goes only through the NLog
        // configuration read from the "NLog" section.
        builder.Logging.ClearProviders();
        var loggingConfiguration = new NLogLoggingConfiguration(builder.Configuration.GetSection("NLog"));
        builder.Logging.AddNLog(loggingConfiguration);

        builder.Services.AddSingleton<IRetryExecuter>(sp =>
        {
            return new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 0, sleepTime: 5000, maxSleep: 10000)) as IRetryExecuter;
        });
        builder.Services.AddSingleton<IStorageLocationManager, WindowsStorageLocationManager>();
        Logger.Info("TEST");
        // A factory is used because the store's folder depends on the parsed ImportDomainName,
        // which is captured from parameters, so each domain gets its own statistics folder.
        builder.Services.AddSingleton<IMasterDictionaryManager>((serviceProvider) =>
        {
            return new SqliteBackedMasterDictionaryManager(serviceProvider.GetRequiredService<IStorageLocationManager>().GetDomainStatisticsFolder(parameters.ImportDomainName));
        });

        builder.Services.AddSingleton<IMigratedItemFileReader, SqliteMasterDictionaryReader>();
        builder.Services.AddSingleton<IMigratedItemFileWriter, SqliteMasterDictionaryWriter>();

        builder.Services.AddSingleton<IPersistentHistoryItemReader, PersistentHistoryItemReader>();
        builder.Services.AddSingleton<IStatsProcessor, StatsProcessor>();
        builder.Services.AddSingleton<IPortalStatisticsDispatcher, PortalStatisticsDispatcher>();
        builder.Services.AddSingleton<IDataDispatcher, DataDispatcher>();

        builder.Services.AddSingleton<IConnectionFactory, PostgreConnectionFactory>();
        builder.Services.AddSingleton<IStatisticsAggregatorRepository, StatisticsAggregatorRepositoryPostgre>();
        builder.Services.AddSingleton<IUserMigrationTimeRepository, UserMigrationTimeRepositoryPostgre>();
        builder.Services.AddSingleton<IDomainStatisticsRepository, DomainStatisticsRepositoryPostgre>();
        builder.Services.AddSingleton<IProjectRepository, ProjectRepositoryPostgre>();
        builder.Services.AddSingleton<IProjectConnectionRepository, ProjectConnectionRepositoryPostgre>();
        builder.Services.AddSingleton<IPlatformConnectionRepository, PlatformConnectionRepositoryPostgre>();
        builder.Services.AddSingleton<IConnectionStringProvider, ConnectionStringProvider>();

        // Disposing the host at the end also disposes the singletons it created once the loop has
        // finished.
        using (var host = builder.Build())
        {
            InitialiseLogging(parameters);
            using (var statsProcessor = host.Services.GetRequiredService<IStatsProcessor>())
            {
                // Must be called before the first processing pass so the processor has the
                // parameters.
                statsProcessor.Initialise(parameters);

                var counter = 0;
                int runsToCatchUp = CalculateRuns(parameters);
                // EndAggregation is checked only between passes, and each pass is followed by a
                // full sleep, so the last pass still waits one interval before the loop exits.
                while (!statsProcessor.EndAggregation)
                {
                    counter++;

                    statsProcessor.ProcessPeristentHistoryItems();

                    if (counter == runsToCatchUp)
                    {
                        counter = 0;
                    }
                    System.Threading.Thread.Sleep(parameters.SleepIntervalInMilliseconds);
                }
            }
        }
    }
}
