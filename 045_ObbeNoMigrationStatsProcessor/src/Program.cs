/*
 * Console entry point that runs one statistics processor for one import domain. Main parses the
 * arguments and hands Run to MutexLocker with a global mutex name built from the import domain. It
 * logs any exception with the customer, domain and application name. Run applies the trace level
 * to NLog, builds an Autofac container from configuration settings and resolves IStatsProcessor.
 * It then calls ProcessPeristentHistoryItems once per SleepIntervalInMilliseconds until
 * EndAggregation turns true, and disposes the processor on the way out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autofac;
using NLog;
using NLog.Config;
using PoweredBy.Common.Models;
using PoweredBy.MigrationStats.Processor.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using Autofac.Configuration;

namespace PoweredBy.MigrationStats.Processor
{
    internal static class Program
    {
        private static readonly Logger _logger = LogManager.GetLogger("InitializerStatsProcessor");
        private static IContainer _container;

        /// <summary>
        /// Maps the command-line trace level to the lowest NLog level left enabled. Diagnostic maps
        /// to Info, so Trace and Debug stay disabled at every mapped level.
        /// </summary>
        private static readonly Dictionary<DebugLevel, LogLevel> _logLevelsMap = new Dictionary<DebugLevel, LogLevel>
        {
            { DebugLevel.None, LogLevel.Off },
            { DebugLevel.Minimum, LogLevel.Error },
            { DebugLevel.Verbose, LogLevel.Warn },
            { DebugLevel.Diagnostic, LogLevel.Info }
        };

        private static void Main(string[] args)
        {
           // Created before the try so the catch can still log whatever fields ParseArgs filled
           // in, even when parsing throws.
           var processorParameters = new StatsProcessorParameters();
            try
            {
                processorParameters.ParseArgs(args);
                MutexLocker.ExecuteIfLockObtained(() => Run(processorParameters), $"Global\\ObbeNo.MigrationStats.Processor.{processorParameters.ImportDomainName}");
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Error Running StatsProcessor for Customer: {0}, Domain: {1}, AppName: {2}",
                    processorParameters.CustomerId,
                    processorParameters.ImportDomainName,
                    processorParameters.ApplicationName);
            }
        }

        /// <summary>
        /// Number of loop passes that fit in 1800000 ms. The division is integer division done
        /// before the double cast, so Math.Ceiling already sees a whole number: a 7000 ms interval
        /// gives 257, not 258. A zero interval throws DivideByZeroException.
        /// </summary>
        private static int GetSendLimit(StatsProcessorParameters processorParameters)
        {
            return Convert.ToInt32(Math.Ceiling((double)(1800000 / processorParameters.SleepIntervalInMilliseconds)));
        }


        /// <summary>
        /// The module registrations come from the application's configuration settings, so the
        /// implementations Run resolves are chosen there.
        /// </summary>
        private static IContainer BuildAutofacContainer()
        {
            var containerModuleConfigureReader = new ConfigurationSettingsReader();
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule(containerModuleConfigureReader);
            return containerBuilder.Build();
        }

        /// <summary>
        /// The banner is written at Info before the trace-level override below is applied, so
        /// whether it appears depends on the rules as configured.
        /// </summary>
        private static void InitializeLogger(StatsProcessorParameters processorParameters)
        {
            NLogContext.SetDomain(processorParameters.ImportDomainName);
            _logger.Info("---------------------------------------------------------");
            _logger.Info("StatsProcessor ({0}, {1}) Starting", VersionHelper.GetInfoAppVersionString(),
                PlatformHelper.ExecutingAs64Bit() ? "x64" : "x86");
            _logger.Info("Current Directory: {0}", Directory.GetCurrentDirectory());
            _logger.Info("User: {0}", Environment.UserName);
            _logger.Info("OS Version: {0}", Environment.OSVersion);
            _logger.Info("Framework: {0}", Environment.Version);
            _logger.Info("Arg -> CustomerId: {0}", processorParameters.CustomerId);
            _logger.Info("Arg -> Domain: {0}", processorParameters.ImportDomainName);
            _logger.Info("Arg -> MigrationId: {0}", processorParameters.ApplicationName);
            _logger.Info("Arg -> SleepIntervalInMilliseconds: {0}",
                processorParameters.SleepIntervalInMilliseconds);
            _logger.Info("Arg -> TraceLevel: {0}", processorParameters.TraceLevel);
            _logger.Info("---------------------------------------------------------");
            // Apply any Logging rule overrides which we may have received via the command line parameters
            foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
                ApplyLoggingLevel(rule, processorParameters.TraceLevel);
            // Needed so loggers that already exist, such as the static ones, pick up the edited
            // rules.
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Enables every level from the mapped minimum up to Fatal and disables the ones below it;
        /// for example, Verbose maps to Warn, which leaves Warn, Error and Fatal on. An unmapped
        /// level falls back to Off, whose ordinal lies above Fatal, so every level is disabled.
        /// </summary>
        private static void ApplyLoggingLevel(LoggingRule rule, DebugLevel traceLevel)
        {
            var minimumLogLevel = LogLevel.Off;
            if (_logLevelsMap.ContainsKey(traceLevel))
                minimumLogLevel = _logLevelsMap[traceLevel];
            for (var i = LogLevel.Trace.Ordinal; i <= LogLevel.Fatal.Ordinal; i++)
            {
                var currentLevel = LogLevel.FromOrdinal(i);
                if (i >= minimumLogLevel.Ordinal)
                    rule.EnableLoggingForLevel(currentLevel);
                else
                    rule.DisableLoggingForLevel(currentLevel);
            }
        }

        /// <summary>
        /// Any exception raised here, including Initialise rejecting missing parameters, propagates
        /// to Main's catch. Exceptions inside ProcessPeristentHistoryItems are caught there and do
        /// not stop the loop.
        /// </summary>
        internal static void Run(StatsProcessorParameters parameters)
        {
            InitializeLogger(parameters);
            _container = BuildAutofacContainer();
            using (var statsProcessor = _container.Resolve<IStatsProcessor>())
            {
                statsProcessor.Initialise(parameters);
                var statSendCounter = 0;
                var statSendLimit = GetSendLimit(parameters);
                while (statsProcessor.EndAggregation == false)
                {
                    statSendCounter++;
                    statsProcessor.ProcessPeristentHistoryItems();
                    if (statSendCounter == statSendLimit)
                    {
                        statSendCounter = 0;
                    }
                    Thread.Sleep(parameters.SleepIntervalInMilliseconds);
                }
            }
        }
    }
}
