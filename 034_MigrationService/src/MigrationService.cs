/*
 * Runs the migration node as a Windows service. It builds an Autofac container from JSON files,
 * checks the image generalization state in the registry and kills leftover helper processes. It
 * then starts the primary and/or secondary gRPC migration services on a background retry loop
 * while OnStart blocks and counts attempts. The loop and the waiting OnStart thread share two
 * things: the _serviceInitializationCompleted flag and the _previousAttemptInitialization event.
 * Every later step uses _container and _serviceConfig, so OnStart must set both first. Stop and
 * shutdown publish a stopped event, cancel the heartbeat, idle-connection and start loops, stop
 * every service and then dispose the container.
 */
using Autofac;
using Autofac.Configuration;
using Autofac.Extensions.DependencyInjection;
using Autofac.Integration.Wcf;
using AutoMapper.Contrib.Autofac.DependencyInjection;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Services;
using MelveVia.Grpc.Services.Interfaces;
using mireza.Common;
using mireza.Common.DI;
using static mireza.Common.JsonUtil;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using LoggerExtensions = PoweredBy.Common.Extensions.LoggerExtensions;
using PoweredBy.Domain.Utils;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Grpc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class MigrationService : ServiceBase
{
    /// <summary>
    /// Created once per service instance and sent with every heartbeat, so receivers can tell this
    /// process run apart from earlier runs on the same machine.
    /// </summary>
    private readonly Guid _sessionId = Guid.NewGuid();
    #region .vars
    private static readonly Logger Logger = LogManager.GetLogger("Service1");

    /// <summary>
    /// The only non-null registry generalization value that VerifyGeneralizationCompleted accepts;
    /// a missing value is accepted as well.
    /// </summary>
    private const int ImageStateComplete = 7;

    private IPrimaryMigrationService _primaryService;
    private ISecondaryService _secondaryService;
    private IContainer _container;
    /// <summary>
    /// Controls the heartbeat loop; created in HeartbeatPing and cancelled in StopManagers.
    /// </summary>
    private CancellationTokenSource _cancellationSource;
    /// <summary>
    /// Controls the idle-connection logging loop, which is created only for a primary node on MS
    /// SQL.
    /// </summary>
    private CancellationTokenSource _idleConnectionsCancellationSource;
    private IEventsPublisher _eventsPublisher;
    private ServiceConfig _serviceConfig;
    private IPrimaryServiceGuard _primaryMigrationServiceGuard;
    /// <summary>
    /// Written by TryStartServices on the background loop and read by the OnStart thread; once
    /// true, no further start attempt runs.
    /// </summary>
    private bool _serviceInitializationCompleted;
    /// <summary>
    /// Set after every start attempt, whether it succeeded or failed, so
    /// WaitForInitializationResult can count attempts.
    /// </summary>
    private ManualResetEventSlim _previousAttemptInitialization;
    /// <summary>
    /// Cancelled after a successful start or on stop, which ends StartServicesLoop.
    /// </summary>
    private CancellationTokenSource _waitForFinishCancelTokenSrc;
    /// <summary>
    /// Delay in milliseconds between start attempts, copied from
    /// DelayBetweenStartAttemptsMilliseconds.
    /// </summary>
    private int _execInalTimeout;

    /// <summary>
    /// Hosts started in Start and stopped and cleared by CleanDataAqnd_CleanServices.
    /// </summary>
    private List<DynamicServiceHost> _serviceManagers;
    private IGrpcPrimaryMigrationService _grpcPrimaryMigrationService;
    private IGrpcSecondaryMigrationService _grpcSecondaryMigrationService;
    private IGrpcResultsLogsService _grpcResultsLogsService;
    /// <summary>
    /// The heartbeat falls back to the machine name while this is null.
    /// </summary>
    private string _vMName;
    private bool _isPrimary;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Combines two configuration modules: autofac.json for general registrations, and a connection
    /// file chosen by database provider. AutoMapper profiles are scanned from this assembly.
    /// </summary>
    public static Autofac.IContainer BuildContainer()
    {
        var configurationBuilder = new ConfigurationBuilder();
        configurationBuilder.AddJsonFile("autofac.json");
        var module = new ConfigurationModule(configurationBuilder.Build());

        // MsSql reads connection.json; any other provider reads connection.postgres.json.
        var dbConfigurationFilename = ConfigurationDatabaseProvider.GetDatabaseProvider() == mireza.Common.DatabaseProvider.MsSql ? "connection.json" : "connection.postgres.json";

        var configuration = new ConfigurationBuilder().AddJsonFile(dbConfigurationFilename).Build();
        var dbModule = new ConfigurationModule(configuration);

        var builder = new ContainerBuilder();
        builder.RegisterModule(module);
        builder.RegisterModule(dbModule);
        builder.RegisterAutoMapper(typeof(MigrationService).Assembly);

        var container = builder.Build();
        Logger.Debug("DI device registration Complete");
        return container;
    }
    #endregion

    /// <summary>
    /// Logs the runtime environment as soon as the service object exists. The ServiceName
    /// assignment after InitializeComponent is the one that stays in effect.
    /// </summary>
    public MigrationService()
    {
        var sys = new SystemInfoHelper();

        Logger.Info("Zenrovo version: " + VersionHelper.GetZenroVoVersionName() + " [" + VersionHelper.GetInfoAppVersionString() + "]");
        Logger.Info("OS version: " + Environment.OSVersion.VersionString);
        Logger.Info("Microsoft .Net version: " + Environment.Version);
        Logger.Info("Local time: " + DateTime.Now);
        Logger.Info("Time zone: " + sys.GetTimeZone());
        Logger.Info("Is adjusted for daylight saving time automatically: " + sys.IsAdjustedForDaylightSavingTimeAutomatically());
        InitializeComponent();
        ServiceName = "Zenrovo";
        // Runs once, before OnStart builds any gRPC service.
        GrpcEnvironmentHelper.SetDnsResolver();
    }

    /// <summary>
    /// Order matters: working directory, container, configuration, primary registration,
    /// generalization check, crash handler, process cleanup, the check for another primary, and
    /// then the blocking wait for a start attempt to succeed. Any exception is logged to the event
    /// log and rethrown, so the start fails.
    /// </summary>
    protected override void OnStart(string[] args)
    {
        Logger.Debug("Entering OnStart()");

        try
        {
            Logger.Info("Zenrovo version: " + VersionHelper.GetZenroVoVersionName() + " [" + VersionHelper.GetInfoAppVersionString() + "]");
            // We must set the working directory to the exe directory otherwise we cannot operate as service when 
            // we are in the sistem32 dir even if we running the app with interactive flag
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Logger.Debug("Current directory has been updated");

            // The same container is stored in three places: the field, AutofacHostFactory for
            // service hosts, and the static DIProvider. Later code can resolve from any of them.
            var historyServiceContainer = BuildContainer();
            Logger.Debug("Container had been setup");

            _container = historyServiceContainer;

            AutofacHostFactory.Container = _container;

            DIProvider.Init(historyServiceContainer, new AutofacServiceProvider(historyServiceContainer));

            _serviceConfig = ServiceConfig.GetConfiguration();
            // Taken from configuration; a running primary elsewhere can switch it off below.
            IsPrimaryMigrationService = _serviceConfig.RunPrimaryService;

            _primaryMigrationServiceGuard = _container.Resolve<IPrimaryServiceGuard>();
            if (IsPrimaryMigrationService)
            {
                // Registration happens before IsThereRunningPrimaryService is checked.
                _primaryMigrationServiceGuard.RegisterPrimaryService();
            }

            // Created unsignalled, so the first Wait in WaitForInitializationResult blocks until
            // the first attempt finishes.
            _previousAttemptInitialization = new ManualResetEventSlim(false);
            _serviceManagers = new List<DynamicServiceHost>();

            Logger.Info("Service config: " + JsonConvert.SerializeObject(_serviceConfig, new JsonSerializerSettings { ContractResolver = new TypedContractResolver<ServiceConfig>() }));

            Logger.Info("Starting service...");
            // Runs before any migration service starts.
            VerifyGeneralizationCompleted();
            // On any unhandled exception, appends a block describing the process and the exception
            // to a log file under common application data. It then stops the services. Failures
            // while writing the file are swallowed so that Stop(true) still runs.
            AppDomain.CurrentDomain.UnhandledException += (s, a) =>
            {
                try
                {
                    var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    Directory.CreateDirectory($"{commonPath}{Path.DirectorySeparatorChar}MelveVia");
                    commonPath = commonPath + $@"{Path.DirectorySeparatorChar}MelveVia{Path.DirectorySeparatorChar}MelveVia.MigrationService.Core.UnhandledExceptions.log";
                    var ex = a.ExceptionObject as Exception;

                    var sb = new StringBuilder("**********************************************************").AppendLine();
                    sb.AppendLine("Source:  " + Process.GetCurrentProcess().ProcessName);
                    sb.AppendLine("Version: " + VersionHelper.GetInfoAppVersionString());
                    sb.AppendLine($"Date:    {DateTime.Now}");
                    sb.AppendLine("Machine: " + Environment.MachineName);
                    sb.AppendLine($"OS:      {Environment.OSVersion}");
                    sb.AppendLine($"64 Bit Process Mode : {Environment.Is64BitProcess}");
                    sb.AppendLine("**********************************************************");

                    // ExceptionObject need not be an Exception, so the cast can yield null.
                    if (ex == null)
                    {
                        sb.AppendLine("Unknown Exception - Original Exception object is null");
                    }
                    else
                    {
                        sb.AppendLine("Exception Source: " + ex.Source);
                        sb.AppendLine($"Target Site: {ex.TargetSite}");
                        sb.AppendLine($"HResult: {ex.HResult}");
                        sb.AppendLine("Message: " + ex.Message);
                        sb.AppendLine(ex.StackTrace);
                        Logger.ErrorToEventLog(ex, "Unhandled global exception: " + ex.Message);
                    }

                    File.AppendAllText(commonPath, sb.ToString());
                }
                catch (Exception)
                {
                }

                Stop(true);
            };

            StartPreHistory();
            // Uses the primary flag as read from configuration, before the running-primary check
            // below can clear it.
            WaitForAnyPreviousProcesses();

            if (IsPrimaryMigrationService)
            {
                // If another primary is already running, this instance carries on as non-primary.
                // Start then skips primary initialization, while the secondary still depends only
                // on configuration.
                if (_primaryMigrationServiceGuard.IsThereRunningPrimaryService())
                {
                    IsPrimaryMigrationService = false;

                    Logger.Warn("Service Primary is already running!");
                    Logger.WarnToEventLog("Service Primary is already running!");
                }
            }

            // Blocks until a start attempt succeeds or MaxStartAttempts attempts have ended.
            WaitForInitializationResult(historyServiceContainer.Resolve<IConnectionFactory>());
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Cannot start service");
            Logger.ErrorToEventLog(ex, "Cannot start service");
            throw;
        }

        // Reached when every allowed attempt failed; throwing makes the service start fail.
        if (!_serviceInitializationCompleted)
        {
            Logger.Error("Cannot start service");
            Logger.ErrorToEventLog("Cannot start service");

            throw new InvalidOperationException("Invalid operation.");
        }

        Logger.Debug("Leaving OnStart()");
    }

    /// <summary>
    /// We are killin proccesses which are not cleared properly (from older builds)
    /// </summary>
    private void WaitForAnyPreviousProcesses()
    {
        try
        {
            var processModuleNames = Process.GetProcesses();
            foreach (var item in processModuleNames)
            {
                var currentProcessName = string.Empty;
                try
                {
                    // MainModule can throw for processes this one cannot inspect. The name then
                    // stays empty and matches neither target.
                    currentProcessName = item.MainModule.ModuleName;
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                }
                {
                    if (currentProcessName != null)
                    {
                        if ("MelveVia.MigrationService.Desktop".Equals(Path.GetFileNameWithoutExtension(currentProcessName), StringComparison.OrdinalIgnoreCase) ||
                            (IsPrimaryMigrationService && "MelveVia.MigrationService.CLI".Equals(Path.GetFileNameWithoutExtension(currentProcessName), StringComparison.OrdinalIgnoreCase)))
                        {
                            KillProcess(item, currentProcessName);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Unable verify running processes!", ex.Message);
        }
    }

    /// <summary>
    /// Failures are logged as warnings and not rethrown, so one process that cannot be killed does
    /// not end the scan.
    /// </summary>
    internal static void KillProcess(Process item, string currentProcessName)
    {
        try
        {
            Logger.Info("Trying to kill {0} with id {1}", currentProcessName, item.Id);
            item.Kill();
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Unable to kill process " + currentProcessName);
        }
    }

    /// <summary>
    /// Only launches taskkill against the PreHistory executable. Process.Start does not wait for it
    /// to exit, so the kill may still be running when the next step starts.
    /// </summary>
    private static void StartPreHistory()
    {
        try
        {
            Logger.Debug("Killing previous PreHistory executions...");

            Process.Start("taskkill", "/f /im MelveVia.MigrationService.PreHistory.exe");
        }
        catch (Exception ex)
        {
            Logger.Error("Unable to kill PreHistory processes", ex.Message);
        }
    }

    /// <summary>
    /// We are added retry logic because it seems that sometimes the registry value for generalization state is not updated yet 
    /// </summary>
    private void VerifyGeneralizationCompleted()
    {
        var retryer = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 30000, 10000));

        var generalizationState = (int?)null;
        retryer.Execute(() =>
        {
            generalizationState = mireza.Migration.Core.Windows.RegistryHelper.GetGeneralizationState();
            if (generalizationState.HasValue && generalizationState.Value != ImageStateComplete)
            {
                throw new InvalidOperationException($"Generalization state must be completed! Current value is: {generalizationState}");
            }
            Logger.Debug("Current registry generalization selection value is {0}", generalizationState);
        }, "Verify generalization completed", false, false);
    }

    /// <summary>
    /// One start attempt, run by TryStartServices on the background loop. An exception aborts the
    /// attempt, and the next loop pass calls this method from the top, so each step before the
    /// failing one runs again.
    /// </summary>
    private void Start()
    {
        // Set before any web request made by the services below.
        WebRequestHelper.SetSSLValidation(this.ValidateSslCerts);
        _eventsPublisher = _container.Resolve<IEventsPublisher>();
        var availableServices = new List<string>();

        var grpcServicesFactory = _container.Resolve<IGrpcServicesFactory>();
        if (IsPrimaryMigrationService)
        {
            Logger.Info("Initializing primary service...");
            // Both calls log their own errors and never throw, so a settings failure does not fail
            // the attempt.
            InitGlobalSettings();
            EncryptStoredConfigurations();

            _grpcPrimaryMigrationService = grpcServicesFactory.BuildGrpcPrimaryMigrationService();
            _grpcPrimaryMigrationService.Start();

            _primaryService = _container.Resolve<IPrimaryMigrationService>();
            _primaryService.Initialize();

            // The idle-connection logging loop exists only for MS SQL.
            if (ConfigurationDatabaseProvider.GetDatabaseProvider() == mireza.Common.DatabaseProvider.MsSql)
            {
                EnsureIdleConnectionsCleanupTask();
            }

            // Runs on every primary start whatever the database provider.
            _container.Resolve<IVaultSemaphorePostgreSqlHelper>().TruncateLockTable();

            Logger.Info("Primary service initialized");
            availableServices.Add("Primary Service");
        }

        // Independent of the primary flag, so one node can run both roles.
        if (RunSecondaryServices())
        {
            Logger.Info("Initializing secondary service...");
            _grpcSecondaryMigrationService = grpcServicesFactory.BuildGrpcSecondaryMigrationService();
            _grpcSecondaryMigrationService.Start();
            _secondaryService = _container.Resolve<ISecondaryMigrationService>() as ISecondaryService;

            // Started after _secondaryService is assigned, because the heartbeat loop reads it.
            this.HeartbeatPing(IsPrimaryMigrationService);

            Logger.Info("Secondary service initialized");
            availableServices.Add("Secondary Service");
        }

        // Always started, and told whether this node is primary.
        _grpcResultsLogsService = grpcServicesFactory.BuildResultsLogsService(IsPrimaryMigrationService);
        _grpcResultsLogsService.Start();

        foreach (var serviceManager in _serviceManagers)
        {
            // A host that fails to start is logged and skipped; it does not fail the attempt.
            try
            {
                serviceManager.StartHost();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to initialize service manager {0}", serviceManager.GetServiceType());
            }
        }

        LoggerExtensions.InfoToEventLog(Logger, $"{VersionHelper.GetZenroVoVersionName()}. {string.Join(", ", availableServices)} started in {ServiceEntryPoint.GetStartupTimer().ElapsedMilliseconds}");
        ServiceEntryPoint.GetStartupTimer().Stop();
    }

    /// <summary>
    /// Starts the retry loop without awaiting it, then waits once per attempt up to
    /// MaxStartAttempts. Under the service control manager it asks for extra start time before each
    /// wait. Example: ConnectionTimeout 30 and a delay of 5000 give 30*1000+5000+10000 = 45000 ms
    /// per request.
    /// </summary>
    private void WaitForInitializationResult(IConnectionFactory connectionFactory)
    {
        _execInalTimeout = _serviceConfig.DelayBetweenStartAttemptsMilliseconds;
        ThreadsExtension.NoWaiting(StartServicesLoop());

        var additionalTime = connectionFactory.ConnectionTimeout * 1000 + _execInalTimeout + 10000;
        for (var attemptNumber = 0; !_serviceInitializationCompleted && attemptNumber < _serviceConfig.MaxStartAttempts; attemptNumber++)
        {
            // RequestAdditionalTime is only called when running under the service control manager,
            // not when the process runs interactively. Mono has no service control manager to ask
            // (it reports every process non-interactive and does not implement the call).
            if (!Environment.UserInteractive && Type.GetType("Mono.Runtime") == null)
            {
                RequestAdditionalTime(additionalTime);
            }

            Logger.Info("Start service attempt - Number {0}...", attemptNumber + 1);

            // Released by the Set in TryStartServices; Reset makes the next Wait block until the
            // following attempt ends.
            _previousAttemptInitialization.Wait();
            _previousAttemptInitialization.Reset();
        }
    }

    /// <summary>
    /// Task.Yield returns control to WaitForInitializationResult, so the attempts run off the
    /// OnStart thread. After a success the token is already cancelled, so the Delay ends the loop
    /// with a cancellation exception.
    /// </summary>
    private async Task StartServicesLoop()
    {
        _waitForFinishCancelTokenSrc = new CancellationTokenSource();

        await Task.Yield();

        while (!_waitForFinishCancelTokenSrc.IsCancellationRequested)
        {
            TryStartServices();

            await Task.Delay(_execInalTimeout, _waitForFinishCancelTokenSrc.Token);
        }
    }

    /// <summary>
    /// The finally block signals the waiter on both success and failure, so a failing attempt still
    /// counts towards MaxStartAttempts.
    /// </summary>
    private void TryStartServices()
    {
        if (!_serviceInitializationCompleted)
        {
            try
            {
                Start();
                _serviceInitializationCompleted = true;
                _waitForFinishCancelTokenSrc.Cancel();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Cannot initialize services...");
            }
            finally
            {
                _previousAttemptInitialization.Set();
            }
        }
    }

    /// <summary>
    /// System shutdown and a normal stop both run the same StopManagers sequence.
    /// </summary>
    protected override void OnShutdown()
    {
        LoggerExtensions.InfoToEventLog(Logger, "Windows shutting down...");
        StopManagers();
    }

    protected override void OnStop()
    {
        LoggerExtensions.InfoToEventLog(Logger, "Windows is trying to stop MelveVia.MigrationService...");
        StopManagers();
    }

    /// <summary>
    /// Publishes the stopped event while the publisher still exists, cancels the three background
    /// loops, stops the services, then disposes the container after the services that use it. It
    /// then releases the attempt event and Redis. Errors are logged and rethrown.
    /// </summary>
    private void StopManagers()
    {
        try
        {
            if (RunSecondaryServices())
            {
                _eventsPublisher.PublishSecondaryServiceStoppedEvent();
            }

            LoggerExtensions.InfoToEventLog(Logger, "Prepairing for stopping Secondary service...");

            _cancellationSource?.Cancel();
            _cancellationSource?.Dispose();
            _waitForFinishCancelTokenSrc?.Cancel();
            _waitForFinishCancelTokenSrc?.Dispose();
            _idleConnectionsCancellationSource?.Cancel();
            _idleConnectionsCancellationSource?.Dispose();

            Stop(true);

            SafeActionUtil.Execute(_container.Dispose);

            _previousAttemptInitialization.Dispose();

            RedisConnectionHelper.Shutdown();

            LoggerExtensions.InfoToEventLog(Logger, "Service has been successfully stopped!");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Cannot stop manager {0}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Loops until _cancellationSource is cancelled. While the secondary service is temporarily
    /// stopped, no heartbeat is published, but the loop keeps its interval. Publishing errors are
    /// logged and the loop continues. Cancellation during the Delay ends the loop.
    /// </summary>
    private void HeartbeatPing(bool primary)
    {
        _cancellationSource = new CancellationTokenSource();

        Task.Factory.StartNew(async () =>
        {
            while (!_cancellationSource.IsCancellationRequested)
            {
                try
                {
                    if (this._secondaryService.TemporaryStopped)
                    {
                        Logger.Warn("Service is in temporary stopped mode. Heartbeat will be skipped");
                    }
                    else
                    {
                        Logger.Trace("Trying to update Heartbeat");
                        var pendingOperation = this._secondaryService.GetPendingOperation();

                        // A null _vMName falls back to the machine name; the state and the pending
                        // operation come from the secondary service.
                        var workerState = new HeartbeatEventArgs
                        {
                            VmName = this._vMName ?? Environment.MachineName,
                            HostName = Environment.MachineName,
                            MaxUsers = _serviceConfig.MaxUsersPerNode,
                            State = this._secondaryService.GetState(),
                            SessionId = this._sessionId,
                            Version = VersionHelper.GetAppVersionString(),
                            IsPrimary = primary,
                            PendingOperation = pendingOperation
                        };

                        await _eventsPublisher.PublishSecondaryServiceHeartbeat(workerState);

                        Logger.Trace("Heartbeat triggered: State [{0}] PendingOperation [{5}] Sid [{1}] Users [{2}] Is primary? [{4}] Ver [{3}]...",
                            _serviceConfig.MaxUsersPerNode, this._sessionId, VersionHelper.GetAppVersionString(), this._vMName, primary, pendingOperation);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error in Heartbeat ping");
                }

                await Task.Delay(_serviceConfig.Heartbeat, _cancellationSource.Token);
            }
        }, TaskCreationOptions.LongRunning);
    }

    private bool IsPrimaryMigrationService
    {
        get { return _isPrimary; }
        set { _isPrimary = value; }
    }

    /// <summary>
    /// Read from configuration on each call, so it does not reflect the running-primary check.
    /// </summary>
    private bool RunSecondaryServices()
    {
        return _serviceConfig.RunSecondaryService;
    }

    private bool ValidateSslCerts
    {
        get { return _serviceConfig.ValidateSslCerts; }
    }

    /// <summary>
    /// Stops the secondary, then the primary, then the hosts, guard and results log service. Each
    /// role has its own catch, so a failing dispose of one role does not prevent the other from
    /// stopping. Called from StopManagers and from the unhandled-exception handler.
    /// </summary>
    private void Stop(bool immediately)
    {
        try
        {
            if (this.RunSecondaryServices())
            {
                try
                {
                    // Null-conditional calls cover a stop before Start created the gRPC services.
                    _grpcSecondaryMigrationService?.Stop();

                    var sec = this._secondaryService as ISecondaryMigrationService;
                    if (sec != null)
                    {
                        Logger.Info("Prepairing to dispose our Secondary service...");
                        sec.Dispose(immediately);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Unable to dispose secondary service.");
                }
            }

            if (this.IsPrimaryMigrationService)
            {
                try
                {
                    _grpcPrimaryMigrationService?.Stop();

                    if (this._primaryService != null)
                    {
                        Logger.Info("Prepairing to dispose our Primary service...");
                        this._primaryService.Dispose(immediately);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Unable to dispose primary service.");
                }
            }

            CleanDataAqnd_CleanServices();
            Dispose(_primaryMigrationServiceGuard as IDisposable);
            _grpcResultsLogsService?.Stop();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unable to stop service.");
        }
    }

    private void CleanDataAqnd_CleanServices()
    {
        // Returns early on a null or empty list; clearing after StopHost makes a repeat call do
        // nothing.
        if (_serviceManagers is null || _serviceManagers.Count < 1) return;
        _serviceManagers.ForEach(item => item.StopHost());
        _serviceManagers.Clear();
    }

    /// <summary>
    /// Null-tolerant, so the guard is disposed only when it implements IDisposable.
    /// </summary>
    private static void Dispose(IDisposable disposebleInstance)
    {
        if (disposebleInstance != null)
        {
            disposebleInstance.Dispose();
        }
    }

    /// <summary>
    /// Loads the stored global settings, checks the schema and overwrites the Redis location only
    /// when configuration holds a different non-empty value. For example, a stored "REDIS:6379" and
    /// a configured "redis:6379" compare equal and cause no update. The installer URL, the
    /// encrypted instance id and the feature flag are rewritten on every primary start. Errors are
    /// only logged.
    /// </summary>
    private void InitGlobalSettings()
    {
        try
        {
            var connFactory = _container.Resolve<IConnectionFactory>();
            var globalSettings = new GlobalSettings(connFactory.ConnectionString, connFactory.DatabaseProvider);
            globalSettings.Load();

            globalSettings.CheckSchema();

            // Only update it if it has some value within the configuration file!
            if (!string.IsNullOrEmpty(_serviceConfig.RedisLocation) && string.Compare(globalSettings.RedisLocation, _serviceConfig.RedisLocation, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                globalSettings.RedisLocation = _serviceConfig.RedisLocation;

                Logger.Debug("Updating GlobalSetting redis location to {0}...", _serviceConfig.RedisLocation);
            }

            globalSettings.InstallerUrl = VersionHelper.BuildInstallerUrl();
            globalSettings.Inst = ConfigurationPreprocessor.EncryptKey(InstanceHelper.GetInstanceId());

            var featureToggles = this._container.Resolve<mireza.Common.Configs.IFeaturesConfiguration>();
            // A null toggle configuration leaves the flag false.
            globalSettings.FeatureDummyPlatformEnabled = featureToggles?.FeatureDummyPlatformEnabled ?? false;

            globalSettings.Save();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to init global settings");
        }
    }

    /// <summary>
    /// Reverses EncryptStoredConfigurations: each entry is decrypted with its id as input and
    /// written back, and an entry that fails keeps its stored text. Clearing EncryptionVersion
    /// makes the next EncryptStoredConfigurations encrypt every entry again.
    /// </summary>
    internal void DecryptStoredConfigurations()
    {
        try
        {
            var connFactory = _container.Resolve<IConnectionFactory>();
            var globalSettings = new GlobalSettings(connFactory.ConnectionString, connFactory.DatabaseProvider);
            globalSettings.Load();
            globalSettings.CheckSchema();

            var repository = _container.Resolve<IConfigurationRepository>();
            var entries = repository.GetAll();

            foreach (var configurationEntry in entries)
            {
                try
                {
                    configurationEntry.Configuration = ConfigurationUtils.DecryptConfigurationString(configurationEntry.Configuration, configurationEntry.Id.ToString());
                    repository.UpdateConfigurationData(configurationEntry.Id, configurationEntry.Configuration, configurationEntry.ChangedBy);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Unable to encrypt configuration entry {0} -> {1}", configurationEntry.Id, ex.Message);

                    continue;
                }
            }

            globalSettings.EncryptionVersion = string.Empty;
            globalSettings.RedisLocation = globalSettings.RedisLocation ?? string.Empty;

            globalSettings.Save();

            var idleConnectionRepo = _container.Resolve<IMigrationProcessInternalRepository>();
            idleConnectionRepo.Cleanup();

            Logger.Debug("Decryption service settings - Version: {0}", globalSettings.EncryptionVersion);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to encrypt service settings");
        }
    }

    /// <summary>
    /// Runs only when the stored version differs from "v3". A stored "" or "v2" encrypts every
    /// entry, using its id as input, and then records "v3"; a stored "v3" does nothing. Afterwards
    /// it saves the settings and cleans up idle connections.
    /// </summary>
    internal void EncryptStoredConfigurations()
    {
        try
        {
            const string encryptionVersion = "v3";
            var connFactory = _container.Resolve<IConnectionFactory>();
            var globalSettings = new GlobalSettings(connFactory.ConnectionString, connFactory.DatabaseProvider);
            globalSettings.Load();

            if (string.IsNullOrEmpty(globalSettings.EncryptionVersion) || globalSettings.EncryptionVersion != encryptionVersion)
            {
                globalSettings.CheckSchema();

                var repository = _container.Resolve<IConfigurationRepository>();
                var entries = repository.GetAll();

                foreach (var configurationEntry in entries)
                {
                    try
                    {
                        configurationEntry.Configuration = ConfigurationUtils.EncryptConfigurationString(configurationEntry.Configuration, configurationEntry.Id.ToString());
                        repository.UpdateConfigurationData(configurationEntry.Id, configurationEntry.Configuration, configurationEntry.ChangedBy);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Unable to encrypt configuration entry {0} -> {1}", configurationEntry.Id, ex.Message);

                        continue;
                    }
                }

                globalSettings.EncryptionVersion = encryptionVersion;
                // A null Redis location is stored as an empty string.
                globalSettings.RedisLocation = globalSettings.RedisLocation ?? string.Empty;

                globalSettings.InstallerUrl = VersionHelper.BuildInstallerUrl();
                globalSettings.Save();

                var idleConnectionRepo = _container.Resolve<IMigrationProcessInternalRepository>();
                idleConnectionRepo.Cleanup();

                Logger.Debug("Encryption service settings - Version: {0}", encryptionVersion);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to encrypt service settings");
        }
    }

    private void EnsureZenroVoStatsDb()
    {
        try
        {
            Logger.Debug("Preparing cloudmigration stats DB...");
            var zenrovoStatsDbManager = _container.Resolve<IDomainStatisticsSqlDbManager>();
            zenrovoStatsDbManager.EnsureDbUpToDate(false);
            Logger.Debug("Zenrovo stats DB... done");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unable to ensure cloudmigration stats db");
        }
    }

    /// <summary>
    /// On failure it reverts the databases to their previous version and rethrows, unlike the stats
    /// database method, which only logs.
    /// </summary>
    private void EnsureNodesDbs()
    {
        var sqlDbManager = _container.Resolve<IDomainSqlDbManager>();
        try
        {
            sqlDbManager.EnsureAllDatabasesUpToDate(false);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to process all databases");

            sqlDbManager.RevertToPreviousVersion();

            throw;
        }
    }

    /// <summary>
    /// Logs idle database connections at Trace level every GetIdleTimeout interval until cancelled,
    /// listing each one idle for more than 60 minutes. The repository is resolved once and captured
    /// by the loop.
    /// </summary>
    private void EnsureIdleConnectionsCleanupTask()
    {
        var idleConnectionRepository = _container.Resolve<IIdleConnectionRepository>();

        _idleConnectionsCancellationSource = new CancellationTokenSource();
        var idleConnectivityKillTimer = GetIdleTimeout();

#pragma warning disable CS4014
        Task.Factory.StartNew(async () =>
#pragma warning restore CS4014
        {
            while (!_idleConnectionsCancellationSource.IsCancellationRequested)
            {
                try
                {
                    var allIdleConnections = idleConnectionRepository.GetIdleConnections();
                    var idleMoreThanHour = allIdleConnections.Where(c => c.IdleTime > TimeSpan.FromMinutes(60)).ToList();

                    var sb = new StringBuilder("Heartbeat - Checking for idle via calls to 'get_idle_connections'");
                    sb.AppendLine();
                    sb.AppendLine($"|-> Idle connections: {allIdleConnections.Count}");
                    if (idleMoreThanHour.Count > 0)
                    {
                        sb.AppendLine($"|-> Idle connections than 1 minutes: {idleMoreThanHour.Count}");
                        foreach (var item in idleMoreThanHour)
                        {
                            sb.AppendLine($"|---> [IDLE on: {item.Pid}] via Username: {item.UserName}, through node: {item.ApplicationName}. Query: {item.Query}");
                        }
                    }
                    Logger.Trace(sb);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to execute idleConnectionRepository.KillIdleConnections()");
                }

                await Task.Delay(idleConnectivityKillTimer, _idleConnectionsCancellationSource.Token);
            }
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Disposes the designer component container, if any, before the base ServiceBase cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        CanShutdown = true;
        ServiceName = "MelveVia Migration Service";
    }

    /// <summary>
    /// Reads IdleConnectivityKillTimer from appSettings as minutes. A missing or non-integer value
    /// keeps the default of 120, and a value of "30" gives 30 minutes.
    /// </summary>
    internal static TimeSpan GetIdleTimeout()
    {
        var interval = 120;
        if (System.Configuration.ConfigurationManager.AppSettings["IdleConnectivityKillTimer"] != null && int.TryParse(System.Configuration.ConfigurationManager.AppSettings["IdleConnectivityKillTimer"].ToString(), out var parIntresult))
        {
            interval = parIntresult;
        }

        return TimeSpan.FromMinutes(interval);
    }
}
