/*
 * Runs a migration by launching one external worker process per user and watching those processes
 * until all have finished. Process reports the start, then ProcessInternal builds the user list,
 * runs the platform pre-steps and launches users through StartUserProcess and
 * StartProcessWithPriority, with no more than MaxUserThreads running at once. A monitor thread
 * (CheckPendingMigrationAndStartNext) polls the running workers, records why each one exited,
 * restarts crashed ones when configured, and ends the run with EndMigration once nothing is
 * running or waiting to launch. The shared Controller.Stop flag, set by Stop, StopUser or the
 * volume-cap event, halts launching, and those paths kill the running workers.
 * _processingDictionary, guarded by _processingDictionaryLock, is the shared record of running
 * workers between the launcher, the monitor and the stop methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.Core.Windows;
using RegistryHelper = mireza.Migration.Core.Windows.RegistryHelper;
using mireza.Migration.Google;
using mireza.Migration.MigrationProcess.CheckItemState;
using mireza.Migration.MigrationProcess.Interfaces;
using mireza.Migration.MigrationProcess.Powershell;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Win32;
using NLog;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.VolumeSizeValidator;
using RestSharp;
using Method = RestSharp.Method;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Process = System.Diagnostics.Process;

namespace mireza.Migration.MigrationProcess.Controllers
{
    public class ThreadController : ThreadControllerBase, IThreadController
    {
        public const string StrMigrationWorker = "mireza.MigrationWorker.exe"; // the built worker (Worker.csproj AssemblyName)
        private static readonly Logger Logger = LogManager.GetLogger("ThreadController");
        /// <summary>
        /// Static, so one value is shared by every controller in the process.
        /// RunExchangeWsInitScript writes it and ProcessInternal reads it right after, to decide
        /// whether to cancel the run.
        /// </summary>
        private static bool _exchangeWsInitScriptResult = true;
        private static readonly object ExchangeWsInitScriptLock = new object();
        /// <summary>
        /// Maps each user's ImportName to its running worker process. An entry is added just before
        /// the process starts and removed by the monitor after it exits. Enumeration and changes
        /// happen under _processingDictionaryLock, while the throttle loop and the count properties
        /// read Count directly.
        /// </summary>
        private readonly Dictionary<string, Process> _processingDictionary = new Dictionary<string, Process>();
        private readonly object _processingDictionaryLock = new object();
        private readonly UpdateUserDelegate _callback;
        /// <summary>
        /// The constructor overwrites this default with the configured export platform.
        /// GetExeParameter reads it to decide whether to pause before each launch.
        /// </summary>
        private readonly MigrationPlatformExport _platformExportStrategy = MigrationPlatformExport.GenericApi;

        /// <summary>
        /// Delay in milliseconds before each worker start when the export platform is
        /// ExchangeZeroMigration. It is applied while the dictionary lock is held, so those starts
        /// run one after another.
        /// </summary>
        private int _zeroDowntimeRestartDelay = 1000;

        // internal
        private Thread _checkProcessingMigrationToStart;
        /// <summary>
        /// Poll counter used by CompactMemory to run a memory flush only now and then, not on every
        /// monitor cycle.
        /// </summary>
        private long _noProcessingMigrationsCount;
        /// <summary>
        /// FillGoogleApiClient fills the Google clients once per run, and StartUserProcess and
        /// RestartUser reuse them. They stay null for the address-book run, for non-Google imports
        /// and after a failed creation.
        /// </summary>
        private GoogleAdminService _googleAdminServiceDestinationTenant;
        private GoogleAdminService _googleAdminServiceSourceTenant;
        private GoogleCalendarResourceService _calendarResourceService;
        /// <summary>
        /// Local time. Process resets it, and ElapsedTime, EndMigration and
        /// EnsureStatisticsValitity measure from it.
        /// </summary>
        protected DateTime _startTime = DateTime.Now;
        /// <summary>
        /// Holds the user IDs that StopUser asked to stop. The monitor uses an entry to report that
        /// user's exit as a user termination rather than a crash, then removes it. Both sides touch
        /// it under _processingDictionaryLock.
        /// </summary>
        private readonly HashSet<string> _currentUsersToInterrupt = new();
        /// <summary>
        /// Stays true while ProcessInternal may still launch users. It keeps the monitor loop
        /// running even when no worker is registered yet, for example while the launch loop waits
        /// on the first pre-step.
        /// </summary>
        private bool _isStartingUsers = true;
        private bool _isAlive = true;
        private readonly IVolumeSizeValidator _volumeSizeValidator;
        private readonly bool _isDesktop;
        private readonly ThreadControllerParameters _parameters;

        /// <summary>
        /// Copies the callback, export platform, auto-start flag and desktop flag from the
        /// parameters and subscribes to volume-cap changes. It launches nothing; that starts in
        /// Process.
        /// </summary>
        public ThreadController(ThreadControllerParameters parameters) : base(parameters.Configuration)
        {
            _parameters = parameters;
            _callback = _parameters.Callback;
            _platformExportStrategy = _parameters.Configuration.MigrationPlatform;
            _autoStart = _parameters.AutoStart;
            _isAlive = true;

            _volumeSizeValidator = _parameters.VolumeSizeValidator;
            // C# event handlers run on whichever thread raises the event. A volume-cap stop can
            // therefore overlap with the launch loop and the monitor, which is why they re-check
            // Controller.Stop.
            _volumeSizeValidator.OnStatusChanged += VolumeSizeValidatorOnStateChanged;

            _isDesktop = _parameters.IsDesktop;
        }

        /// <summary>
        /// Reacts only to an Exceeded status by stopping the whole run; every other status is
        /// ignored. Exceptions are logged here so they do not travel back into the validator that
        /// raised the event.
        /// </summary>
        private void VolumeSizeValidatorOnStateChanged(object sender, VolumeStatusChangedEventArgs e)
        {
            try
            {
                Logger.Trace("VolumeSizeValidatorOnStateChanged");

                if (e != null
                    && e.State?.Status == VolumeCapStatus.Exceeded)
                {
                    Logger.Warn("volume exceeded for {0}", _configuration.ImportDomain);

                    StopDueVolumeCap();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "error to process volume status");
            }
        }

        public override bool IsAlive => _isAlive;

        /// <summary>
        /// True while users are still being created or any worker is registered, whether or not
        /// that worker has already exited.
        /// </summary>
        public override bool HasExportUsers => CreatingUsers.Count > 0 || _processingDictionary.Count > 0;

        public override int CurrentlyProcessingUsersCount => _processingDictionary.Count;

        /// <summary>
        /// Both sides are compared in UTC, so a daylight-saving change during the run does not skew
        /// the result.
        /// </summary>
        public override TimeSpan ElapsedTime => DateTime.UtcNow - _startTime.ToUniversalTime();

        /// <summary>
        /// Asks the validator on each read, keyed by ApplicationName, so the value is current, not
        /// cached.
        /// </summary>
        public VolumeCapState VolumeState => _parameters.VolumeSizeValidator.GetState(_configuration.ApplicationName);

        /// <summary>
        /// Runs on the caller's thread and returns only after every user has been launched or the
        /// run has stopped; the monitor thread carries on afterwards. The order matters: the start
        /// time is reset before the start report, and the processing list is cleared before users
        /// are added again.
        /// </summary>
        public override void Process(string key)
        {
            _cachedState = MigrationProcessState.Starting;

            base.Process(key);

            _startTime = DateTime.Now;

            StartMigration(_configuration, _parameters.ReadinessRepository, isDesktop: _parameters.IsDesktop);

            CurrentlyProcessingUsers.Clear();
            // ClearAndCreate receives the negation of the auto-start flag.
            ClearAndCreate(_configuration, !_autoStart);

            ProcessInternal();
        }

        /// <summary>
        /// StopReason is set before anything is killed. When the monitor later reaps the killed
        /// workers, it labels them as volume-limit cancellations and ends the run as Cancelled.
        /// </summary>
        private void StopDueVolumeCap()
        {
            StopReason = StopReason.VolumeExceeded;
            _cachedState = MigrationProcessState.Cancelled;
            StopAndTerminate();
        }

        /// <summary>
        /// The Stopping state is temporary. When the monitor loop ends it overwrites the state, and
        /// any reason other than VolumeExceeded becomes Completed.
        /// </summary>
        public override void Stop()
        {
            StopReason = StopReason.UserRequest;
            _cachedState = MigrationProcessState.Stopping;
            StopAndTerminate();
        }

        /// <summary>
        /// Sets the shared stop flag first, so the launch loop and StartUserProcess stop launching
        /// new workers, then kills every worker that has not exited. Killed processes stay in the
        /// dictionary; the monitor removes them and records their status.
        /// </summary>
        private void StopAndTerminate()
        {
            Controller.Stop = true;
            lock (_processingDictionaryLock)
            {
                foreach (string user in _processingDictionary.Keys)
                {
                    if (!_processingDictionary[user].HasExited)
                    {
                        _processingDictionary[user].Kill();
                    }
                }
            }
        }

        /// <summary>
        /// The interrupt request is recorded even when the user has no running worker. The kill
        /// happens under the same lock the monitor uses, so the monitor sees the request together
        /// with the exit.
        /// </summary>
        public override void StopUser(string userId)
        {
            lock (_processingDictionaryLock)
            {
                if (!_currentUsersToInterrupt.Contains(userId))
                {
                    _currentUsersToInterrupt.Add(userId);
                }

                if (_processingDictionary.ContainsKey(userId) && !_processingDictionary[userId].HasExited)
                {
                    _processingDictionary[userId].Kill();
                }
            }
        }

        /// <summary>
        /// Reads the Release DWORD from the 32-bit view of HKLM under the .NET Framework 4 Full
        /// setup key. A missing key or value gives the fallback text, and a present value is mapped
        /// through GetFrameworkReleaseName.
        /// </summary>
        private static string GetNetFrameworkVersion()
        {
            using var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\");
            object value = ndpKey?.GetValue("Release");
            return value != null ? GetFrameworkReleaseName((int) value) : "No 4.6.2 version detected";
        }

        /// <summary>
        /// Gathers readiness data and host hardware facts into a MigrationStartingData, sends it in
        /// the background when reporting is enabled, and writes a start banner to the log. In
        /// desktop mode the tenant name comes from Core.Configuration and the readiness repository
        /// is never queried.
        /// </summary>
        public static void StartMigration(Core.Configuration configuration, 
                                          IMigrationReadinessRepository readinessRepository, 
                                          int slaveCount = 1, 
                                          bool isDesktop = false)
        {
            var appName = isDesktop ? Core.Configuration.CurrentTenantY : configuration.ApplicationName;

            MigrationReadinessEntry? appReadiness = null;
            // Readiness is looked up only when the app name parses as a Guid, a repository was
            // supplied and the run is not desktop. Otherwise appReadiness stays null, and the
            // start data reports not completed with no warnings.
            if (Guid.TryParse(appName, out var guid)
                && readinessRepository != null
                && !isDesktop)
            {
                appReadiness = readinessRepository.Get(guid);
            }
            else
            {
                Logger.Warn("appName is not a guid {0} or readinessRepository {1}", appName);
            }

            var systemData = new SystemInfoHelper();
            var frameworkVersion = GetNetFrameworkVersion();

            var startingData = MigrationStartingData.Create(configuration, appReadiness?.IsCompleted ?? false,
                appReadiness?.Warnings ?? MigrationReadinessWarning.None, frameworkVersion, systemData.GetCpu(),
                systemData.GetNumberOfCores(), systemData.GetMaxClockSpeed(), systemData.GetFreeSpace(),
                systemData.GetTotalSpace(), systemData.GetMemory(), systemData.GetTimeZone(),
                systemData.IsAdjustedForDaylightSavingTimeAutomatically(), isDesktop);

            var status = MigrationReadinessStatus.Unknown;
            var warnings = MigrationReadinessWarning.None;
            DateTime? completedOn = null;
            try
            {
                if (appReadiness != null && !isDesktop)
                {
                    // A configuration change after the last readiness check makes the stored
                    // result stale, so the log shows CheckRequired instead. For example, a check
                    // completed at 10:00 with the configuration changed at 11:00 gives
                    // CheckRequired.
                    if (appReadiness.ConfigurationChangedOn > appReadiness.CompletedDate)
                    {
                        status = MigrationReadinessStatus.CheckRequired;
                    }
                    else
                    {
                        status = appReadiness.Status;
                        warnings = appReadiness.Warnings;
                        completedOn = appReadiness.CompletedDate;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "error getting current validation");
            }

            // Set after Create because the server count is not one of Create's inputs;
            // StartMigration's callers pass it in.
            startingData.ServerCount = slaveCount;

            // start migration log
            if (!CheckUsersOnly && configuration.SendMigrationData)
            {
                RunSendData(startingData, "SaveStatusStarting", "StartMigration");
            }

            Logger.Info(".....................................................");
            Logger.Info("ZenroVo Version: {0} ; Migration Version: {1}", VersionHelper.GetZenroVoVersionName(), startingData.Version);
            Logger.Info("IsMultiServer: {0}", startingData.IsMultiserver);
            Logger.Info("IsDesktop: {0}", startingData.IsDesktop);
            Logger.Info("CpuSpeed:{0}, Cores:{1}", startingData.CpuSpeed, startingData.CpuCores);
            Logger.Info("CpuClockSpeed: {0}", startingData.CpuClockSpeed);
            Logger.Info("Memory: {0}", startingData.Memory);
            Logger.Info("FreeDiskSpace: {0}", startingData.FreeDiskSpace);
            Logger.Info("TotalDiskSpace: {0}", startingData.TotalDiskSpace);
            Logger.Info("ProcessDatetime: {0}", DateTime.Now);

            Logger.Info("TimeZone: {0}", startingData.TimeZone);
            Logger.Info("AdjustForDaylightSavings: {0}", startingData.AdjustForDaylightSavings);
            Logger.Info("SourcePlatform: {0}", startingData.SourcePlatform);
            Logger.Info("DestinationPlatform: {0}", startingData.DestinationPlatform);
            Logger.Info("Domain: {0}", startingData.Domain);
            if (!string.IsNullOrEmpty(configuration.OriginalConfigLocation))
            {
                Logger.Info("Original Group/User Config: {0}", configuration.OriginalConfigLocation);
            }

            Logger.Info("OS: {0}", startingData.OperatingSystem);
            Logger.Info("PlatformArchitecture: {0}", startingData.PlatformArchitecture);
            Logger.Info("NetFrameworkVersion: {0}", startingData.NetFrameworkVersion);

            Logger.Info("Migration Readiness Status: {0}", status);
            Logger.Info("Migration Readiness Warnings: {0}", warnings);
            if (completedOn.HasValue)
            {
                // The "T" pattern prints only the long time of day, not the date.
                Logger.Info("Migration Readiness Validation: {0}", completedOn.Value.ToString("T"));
            }

            Logger.Info("Trace Level: {0}", configuration.TraceLevel);
            Logger.Info(".....................................................");
        }

        /// <summary>
        /// Called by the monitor when the run ends. A failing finalize script is only logged, so
        /// the end report and the end log banner are always produced.
        /// </summary>
        public static void EndMigration(Core.Configuration configuration, bool checkUsersOnly, bool createUser, TimeSpan totalTime, StopReason stopReason, int slaveCount = 1)
        {
            // finalize
            try
            {
                if (configuration.IsExchangeWsImport())
                {
                    MigrationPowershellUtil.TryRunFinalizeScript(configuration, checkUsersOnly, createUser, true);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error executing finalize script {0}", e.Message);
            }

            // end migration log
            if (!CheckUsersOnly && configuration.SendMigrationData)
            {
                // Elapsed time is cut to whole seconds; for example, 90.7 s is sent as 90.
                var migrationData = GetMigrationData(configuration, (long)totalTime.TotalSeconds, slaveCount);

                RunSendData(migrationData, "SaveStatusEnding", "EndMigration");
            }

            Logger.Info(".....................................................");
            Logger.Info("Version: {0}", VersionHelper.GetInfoAppVersionString());
            Logger.Info("StopReason: {0}", stopReason.ToString("F"));
            Logger.Info("ProcessDatetime: {0}", DateTime.Now.ToUniversalTime().ToString());
            Logger.Info("Total execution time: {0}", totalTime);
            Logger.Info(".....................................................");
        }

        /// <summary>
        /// Sends the payload on a new thread and returns at once. A plain Thread is a foreground
        /// thread, so it can keep the process alive until the request finishes or reaches its
        /// 60-second timeout. Any failure is only logged.
        /// </summary>
        private static void RunSendData(object dataToSend, string action, string process)
        {
            new Thread(() =>
            {
                try
                {
                    Logger.Debug("Send log to {0}", process);
                    var client = new RestClient("https://licensing.example/api/v2/licensing/migration")
                    {
                        ReadWriteTimeout = 60000,
                        Timeout = 60000,
                        UserAgent = VersionHelper.GetUserAgent()
                    };

                    // The action name is appended to the client's base path and sent as a POST.
                    var request = new RestRequest(action, Method.POST);
                    // The payload goes as a raw JSON body with camelCase property names, so, for
                    // example, a property named TotalSize is sent as totalSize.
                    request.AddParameter("application/json", JsonConvert.SerializeObject(dataToSend,
                        new JsonSerializerSettings
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver()
                        }), ParameterType.RequestBody);
                    var response = client.Execute(request);
                    Logger.Debug("Send log to {0}: {0}", process, response.StatusCode);
                }
                catch (Exception e)
                {
                    Logger.Warn("Failed too send log to {0}: {1}", process, e.Message);
                }
            }).Start();
        }

        /// <summary>
        /// Builds the end-of-run payload from the run's aggregate import statistics. A missing
        /// license key is sent as an empty string, and Online is always false here.
        /// </summary>
        private static MigrationData GetMigrationData(Core.Configuration configuration, long totalTime, int slaveCount)
        {
            TotalStatistics stats = TotalStatisticsManager.GetAndLoadInstance(configuration);

            var data = new MigrationData
            {
                DomainId = configuration.LicenseKey ?? string.Empty,
                Version = VersionHelper.GetAppVersion().ToString(),
                ElapsedTime = totalTime,
                TotalSize = stats.SizeImported,
                TotalAppointments = stats.AppointmentImportSuccess,
                TotalContacts = stats.ContactImportSuccess,
                TotalEmail = stats.EmailImportSuccess,
                TotalGroups = stats.GroupImportSuccess,
                TotalItems = stats.TotalImportSuccess,
                TotalItemsFailure = stats.TotalImportFailure,
                PlatformArchitecture = PlatformHelper.ExecutingAs64Bit() ? "64" : "32",
                SourcePlatform = configuration.MigrationPlatform.ToString(),
                DestinationPlatform = configuration.MigrationPlatformImport.ToString(),
                ServerCount = slaveCount,
                Online = false
            };

            return data;
        }

        /// <summary>
        /// Builds the list of users to migrate, runs the one-time platform pre-steps, starts the
        /// monitor thread and launches workers under the MaxUserThreads limit. Every early return
        /// except the final fall-through leaves the run-ending work to the monitor or to the state
        /// set before returning.
        /// </summary>
        protected void ProcessInternal()
        {
            UserConfiguration[] usersToProcess;

            // An address-book run replaces the whole user list with one synthetic entry named
            // after the system address book, so exactly one worker runs.
            if (SystemAddressBook)
            {
                // just to create a single process for GAL
                usersToProcess = new UserConfiguration[]
                {
                    new UserConfiguration(_configuration)
                    {
                        ObjectType = UserType.SystemAddressBook,
                        ExportName = Core.Configuration.SystemAddressBookName,
                        ImportName = Core.Configuration.SystemAddressBookName
                    }
                };
            }
            else
            {
                var users = _configuration.ResolveUserConfigurations(_configuration.UserConfigurations, true);
                if (_configuration.IsMultipleSourceAllowed)
                {
                    // When several sources are allowed, duplicate ImportNames are collapsed
                    // ignoring case, keeping the first. For example, "Ann@x" and "ann@x" become
                    // one entry, because workers are keyed by ImportName.
                    users = users.GroupBy(c => c.ImportName.ToLower()).Select(c => c.First()).ToList();
                }

                usersToProcess = new UserConfiguration[users.Count];
                users.CopyTo(usersToProcess);
            }

            // If the run is already stopped or the list is empty, control skips to the bottom,
            // which marks the run Completed directly because no monitor was started.
            if (!Controller.Stop && usersToProcess.Length > 0)
            {
                // Every listed user is marked InProgress before any pre-step, including users with
                // ProcessUser false, which are never launched.
                UpdateAllUserStatus(usersToProcess, "Starting User Process", MigrationState.InProgress);

                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                    _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspaceFile)
                {
                    FillGoogleApiClient(ref _googleAdminServiceDestinationTenant, ref _googleAdminServiceSourceTenant, ref _calendarResourceService);
                }
                else if (_configuration.IsExchangeWsImport())
                {
                    // The init script runs once for the whole run. If it fails, every user is
                    // marked Failed and the run is cancelled before the monitor thread exists.
                    string result = null;
                    RunExchangeWsInitScript(ref result);
                    if (!_exchangeWsInitScriptResult)
                    {
                        UpdateAllUserStatus("Failed running pre migration" + result, MigrationState.Failed);
                        _isAlive = false;
                        _cachedState = MigrationProcessState.Cancelled;
                        return;
                    }
                }

                // A stop requested during the pre-steps ends the run here, with no monitor thread
                // started and no worker launched.
                if (Controller.Stop)
                {
                    _isAlive = false;
                    _cachedState = StopReason == StopReason.VolumeExceeded
                        ? MigrationProcessState.Cancelled
                        : MigrationProcessState.Stopped;

                    return;
                }

                // The volume watcher runs only when at least one processed user includes
                // documents. The monitor stops it for the same ApplicationName when the run ends.
                if (_configuration.UserConfigurations.Any(u => u.ProcessUser && u.ProcessDocuments))
                {
                    Logger.Debug("Migration is contains documents - starting volume size watcher");
                    // start volume cap watcher
                    _volumeSizeValidator.StartWatch(_configuration.ApplicationName, VolumeCapRequestParameters.BuildParameters(DIProvider.Resolve<IServerLicenseVerifier>(), _configuration));
                }

                foreach (UserConfiguration user in usersToProcess)
                {
                    // create if not exists
                    if (_checkProcessingMigrationToStart == null)
                    {
                        // The monitor is started before the first launch. _isStartingUsers is
                        // still true at that point, which keeps its loop alive while it waits for
                        // workers to appear.
                        _checkProcessingMigrationToStart = new Thread(CheckPendingMigrationAndStartNext)
                        {
                            Name = "CheckProcessingMigrationToStart"
                        };
                        _checkProcessingMigrationToStart.Start();
                    }

                    // Users with ProcessUser false are skipped here and never added to
                    // CurrentlyProcessingUsers.
                    if (user.ProcessUser)
                    {
                        CurrentlyProcessingUsers.TryAdd(user.ImportName, string.Empty);

                        if (Controller.Stop)
                        {
                            _isStartingUsers = false;
                            return;
                        }

                        // Waits one second at a time until the monitor has freed a slot. For
                        // example, with MaxUserThreads set to 4 and four workers registered, the
                        // loop waits until one has exited and been removed. A stop ends the wait
                        // and the launch loop.
                        while (_processingDictionary.Count >= _configuration.MaxUserThreads)
                        {
                            Thread.Sleep(1000);

                            if (Controller.Stop)
                            {
                                _isStartingUsers = false;
                                return;
                            }
                        }

                        StartUserProcess(_googleAdminServiceDestinationTenant, _googleAdminServiceSourceTenant, _calendarResourceService, user, false, null, false);
                    }
                }

                // Clearing this flag lets the monitor loop end once the last registered worker has
                // exited.
                _isStartingUsers = false;

                return;
            }
            
            _isAlive = false;
            _cachedState = MigrationProcessState.Completed;
        }

        /// <summary>
        /// Runs the platform pre-step for one user and then, unless the run is check-only, the
        /// pre-step failed or a stop is pending, launches that user's worker. Any exception is
        /// recorded as a failed start, and the callback is notified at the end in every case,
        /// without marking the user processed.
        /// </summary>
        private void StartUserProcess(GoogleAdminService googleAdminServiceDestination, GoogleAdminService googleAdminServiceSource, GoogleCalendarResourceService googleCalendarResourceService, UserConfiguration user, bool isRestarted, string skipId, bool enableTrace)
        {
            var userStats = StatisticsManager.GetUserStatistics(_configuration, user.ImportName);
            CurrentlyProcessingUsers.TryAdd(user.ImportName, string.Empty);

            try
            {
                if (Controller.Stop)
                {
                    _isStartingUsers = false;
                }
                else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                    _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspaceFile)
                {
                    RunItemStateCheck(googleAdminServiceDestination, googleAdminServiceSource, googleCalendarResourceService, user);
                }
                else if (_configuration.IsExchangeWsImport())
                {
                    if (!user.IsGroupOrPublicFolder() && !IsLicensingObject(user))
                    {
                        RunExchangeWsPreMigrationUser(user);
                    }
                    else
                    {
                        userStats?.UpdateStatus("No Pre-Migration actions for this object", MigrationState.Waiting);
                    }
                }

                // For the address book, the pre-migration failure flag is cleared, so the worker
                // still launches.
                if (SystemAddressBook)
                {
                    user.PreMigrationStepFail = false;
                }

                // Check-only runs stop after the pre-steps; no worker is started and no processed
                // count is added.
                if (!CheckUsersOnly)
                {
                    if (!user.PreMigrationStepFail)
                    {
                        if (Controller.Stop)
                        {
                            _isStartingUsers = false;
                        }
                        else
                        {
                            if (isRestarted && userStats != null)
                            {
                                userStats.UpdateStatus("Restarting Migration", MigrationState.Waiting);
                            }

                            // document dbs
                            if (user.ProcessDocuments)
                            {
                                // Both document tables for this user are schema-checked before the
                                // worker starts. A failure rethrows into the catch below, so the
                                // user is marked Failed and no process is created.
                                CheckDbSchema(typeof(InternalDocumentRecordPersistent), ref user);
                                CheckDbSchema(typeof(InternalDocumentRecord), ref user);
                            }

                            // The worker path comes from the registry; an empty value is turned
                            // into an exception and ends up as a failed start.
                            string exe = RegistryHelper.GetMigrationWorkerInstallationPath();
                            if (string.IsNullOrEmpty(exe))
                            {
                                throw new MissingDataException("Default MigrationWorker Installation Path is missing");
                            }

                            Dictionary<string, string> requisites = GetRequisites(user.ImportName, isRestarted, skipId, enableTrace);

                            Process proc = ProcessUtils.CreateProcessWithPath(exe, GetExeParameter(), requisites);

                            // BelowNormal is for data migration
                            // BelowNormal is better for system resources,prevents CPU starvation
                            StartProcessWithPriority(user, proc, ProcessPriorityClass.BelowNormal);

                            // Reached only when StartProcessWithPriority returned without
                            // throwing, so the count includes only workers that actually started.
                            _configuration.UserProcessedCount++;
                        }
                    }
                    else
                    {
                        // A failed pre-step removes the user from the processing list, so it is
                        // not shown as running even though it was added above.
                        CurrentlyProcessingUsers.TryRemove(user.ImportName, out _);

                        Logger.Warn("User Pre-Migration Failed - User Skipped {0}", user.ImportName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed starting user {0}: {1}", user.ImportName, ex.Message);
                // Failures here happen before registration or are rolled back, so the user is not
                // in _processingDictionary and the monitor never reports on it.
                userStats?.UpdateStatus(string.Format("Failed Start:{0}", ex.Message), MigrationState.Failed);
            }

            UpdateUserStatus(user.ImportName, false);
        }

        /// <summary>
        /// These three licensing object types skip the per-user pre-migration script, as groups and
        /// public folders do.
        /// </summary>
        private static bool IsLicensingObject(UserConfiguration user)
        {
            return user.ObjectType == UserType.EwsLicensingArchived ||
                   user.ObjectType == UserType.EwsLicensingUser ||
                   user.ObjectType == UserType.EwsLicensingShared;
        }

        /// <summary>
        /// Registers and starts the worker while holding the dictionary lock. This means the
        /// monitor, Stop and StopUser never see an entry whose process has not started yet;
        /// HasExited on an unstarted Process throws. A second launch for the same ImportName throws
        /// ItemAlreadyExportingException.
        /// </summary>
        private void StartProcessWithPriority(UserConfiguration user, Process proc, ProcessPriorityClass priority)
        {
            lock (_processingDictionaryLock)
            {
                if (_processingDictionary.ContainsKey(user.ImportName))
                {
                    throw new ItemAlreadyExportingException("There is an ongoing process for: " + user.ImportName);
                }
                else
                {
                    try
                    {
                        _processingDictionary[user.ImportName] = proc;

                        Logger.Debug("Starting Migration Process for {0}", user.ImportName);

                        if (_configuration.MigrationPlatform == MigrationPlatformExport.ExchangeZeroMigration)
                        {
                            Logger.Debug("{0} delay {1} second(s), to restart sequentially", user.ImportName, _zeroDowntimeRestartDelay);
                            // This sleep runs inside the lock, so the monitor and the stop methods
                            // also wait for it, and zero-downtime workers start one after another.
                            Thread.Sleep(_zeroDowntimeRestartDelay);
                        }

                        proc.Start();
                        Logger.Debug("Migration Process Started for {0}", user.ImportName);

                        // lower CPU priority sooner
                        proc.PriorityClass = priority;
                        Logger.Debug("{0} CPU Priority Changed to {1}", user.ImportName, priority);
                    }
                    catch (Exception ex)
                    {
                        // Removes the entry on failure so the same user can be launched again
                        // later, then rethrows so StartUserProcess records a failed start.
                        if (_processingDictionary.ContainsKey(user.ImportName))
                        {
                            _processingDictionary.Remove(user.ImportName);
                        }

                        Logger.Debug("Reset the Migration Process for {0}", user.ImportName);
                        Logger.Warn(ex, "Failed starting process for {0} - {1}", user.ImportName, ex.Message);

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Notifies the callback for several users and, when they are marked processed, drops them
        /// from the processing list. An exception from the callback is logged and swallowed, and it
        /// also skips the removal.
        /// </summary>
        private void UpdateUserStatus(List<string> users, bool markUsersAsProcessed)
        {
            try
            {
                if (_callback != null)
                {
                    _callback(users, markUsersAsProcessed, false, 0);
                }

                if (markUsersAsProcessed)
                {
                    foreach (var item in users)
                    {
                        CurrentlyProcessingUsers.TryRemove(item, out _);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Notify callback UserUpdate fail {0}", ex.Message);
                // not a big deal
            }
        }

        /// <summary>
        /// Single-user form of the method above, used after each launch attempt and after each
        /// reaped worker. It logs callback failures at Debug level.
        /// </summary>
        private void UpdateUserStatus(string user, bool markUsersAsProcessed)
        {
            try
            {
                if (_callback != null)
                {
                    _callback(new List<string> { user }, markUsersAsProcessed, false, 0);
                }

                if (markUsersAsProcessed)
                {
                    CurrentlyProcessingUsers.TryRemove(user, out _);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Notify callback UserUpdate fail {0}, {1}", user, ex.Message);
                // not a big deal
            }
        }

        /// <summary>
        /// Builds the named switches passed to the worker. Flags carry empty values and only their
        /// presence matters, while the skip ID is added only when the monitor restarts a crashed
        /// user.
        /// </summary>
        private Dictionary<string, string> GetRequisites(string importName, bool isRestarted, string skipId, bool enableTrace)
        {
            var requisites = new Dictionary<string, string>
            {
                { ItemStateCheckHelper.ImportNameParameterName, importName },
                { ItemStateCheckHelper.ParameterConfigPath, _configLocation },
                { ItemStateCheckHelper.ParameterLogDir, Assembly.GetExecutingAssembly().GetName().Name },
                { ItemStateCheckHelper.ParameterWindowsAuthentication, string.Empty }
            };
            
            if (skipId != null)
            {
                requisites.Add(ItemStateCheckHelper.ParameterExceptionId, skipId);
            }

            if (SystemAddressBook)
            {
                requisites.Add(ItemStateCheckHelper.ParameterGal, string.Empty);
            }

            if (isRestarted)
            {
                requisites.Add(ItemStateCheckHelper.ParameterRestart, string.Empty);
            }

            if (enableTrace)
            {
                requisites.Add(ItemStateCheckHelper.ParameterEnableTrace, string.Empty);
            }
            
            if (_parameters.FeaturesConfiguration.FeatureFailureItemsRetryEnabled)
            {
                // Set through the indexer rather than Add, so this key never throws on a
                // duplicate.
                requisites[ItemStateCheckHelper.ParameterFailLogPath] = string.Empty;
            }

            return requisites;
        }

        /// <summary>
        /// Both branches produce the trace-mode switch. The Office365 export path only adds a
        /// one-second pause before each launch.
        /// </summary>
        private string GetExeParameter()
        {
            string exeArguments;

            if (_platformExportStrategy == MigrationPlatformExport.Office365)
            {
                // there is some delay
                Thread.Sleep(1000);
                exeArguments = ItemStateCheckHelper.ParameterTraceMode;
            }
            else
            {
                exeArguments = ItemStateCheckHelper.ParameterTraceMode;
            }

            return exeArguments;
        }

        private void RunExchangeWsPreMigrationUser(UserConfiguration user)
        {
            MigrationPowershellUtil.TryRunPreMigrationScript(_configuration, user, CheckUsersOnly);
        }

        /// <summary>
        /// Each call builds a fresh check helper around the shared Google clients. The Stop value
        /// is a snapshot taken when the configuration is built, so a stop issued during the check
        /// is not seen by it.
        /// </summary>
        private void RunItemStateCheck(GoogleAdminService googleAdminServiceDestinationTenant, GoogleAdminService googleAdminServiceSourceTenant, GoogleCalendarResourceService googleCalendarResourceService, UserConfiguration user)
        {
            var checkConfiguration = new ItemStateCheckConfiguration
            {
                CheckItemsOnly = CheckUsersOnly,
                SystemAddressBook = SystemAddressBook,
                Stopped = Controller.Stop,
                Configuration = _configuration
            };

            var serviceManager = new ItemStateCheckService(googleAdminServiceDestinationTenant, googleAdminServiceSourceTenant, googleCalendarResourceService);

            ItemStateCheckHelper helper = new ItemStateCheckHelper(checkConfiguration, serviceManager);

            helper.CheckItemsState(user);
        }

        /// <summary>
        /// Stores the script outcome in the static field that ProcessInternal reads right after.
        /// </summary>
        private void RunExchangeWsInitScript(ref string errorMessage)
        {
            _exchangeWsInitScriptResult = MigrationPowershellUtil.TryRunInitScript(_configuration, CheckUsersOnly, CreateUserOnly, true).Success;
        }

        /// <summary>
        /// Fills the referenced fields for the whole run; nothing is created for an address-book
        /// run. The destination admin service is always attempted, and the source only for the two
        /// Google export platforms. Any failure nulls both admin services, while the calendar
        /// service succeeds or fails on its own.
        /// </summary>
        private void FillGoogleApiClient(ref GoogleAdminService googleAdminServiceDestination, ref GoogleAdminService googleAdminServiceSource, ref GoogleCalendarResourceService calendarResourceService)
        {
            if (SystemAddressBook == false)
            {
                try
                {
                    googleAdminServiceDestination = GoogleAdminServiceFactory.GetAdminService(
                        _configuration,
                        _configuration.GMailDomain,
                        _configuration.GMailAdminName,
                        false
                        );

                    if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
                        || _configuration.MigrationPlatform == MigrationPlatformExport.Gsa)
                    {
                        googleAdminServiceSource = GoogleAdminServiceFactory.GetAdminService(
                            _configuration,
                            _configuration.GoogleExportDomain,
                            _configuration.GoogleExportAdminName,
                            true
                        );
                    }
                }
                catch (Exception)
                {
                    googleAdminServiceDestination = null;
                    googleAdminServiceSource = null;
                }

                try
                {
                    calendarResourceService = new GoogleCalendarResourceService(_configuration, _configuration.GMailAdminName, false);
                }
                catch (Exception)
                {
                    calendarResourceService = null;
                }
            }
        }

        /// <summary>
        /// Writes the same status and state for each given user with one BulkInsert per user,
        /// reusing one dictionary and swapping in that user's ExportName each time. The callback
        /// then receives all ImportNames with its third argument set to true.
        /// </summary>
        private void UpdateAllUserStatus(UserConfiguration[] options, string status, MigrationState state)
        {
            var accessor = DbAccessFactory.Create(_configuration, typeof(UserStatistics), false, false, false);

            Dictionary<string, object> fieldToValue = new Dictionary<string, object>
            {
                { nameof(UserStatistics.Status), status },
                { nameof(UserStatistics.State), state.ToString() },
                { nameof(UserStatistics.UserExportName), string.Empty }
            };

            foreach (var option in options)
            {
                fieldToValue[nameof(UserStatistics.UserExportName)] = option?.ExportName;
                accessor.BulkInsert(new List<string> { option.ImportName }, fieldToValue, new UserStatistics());
            }

            if (_callback != null)
            {
                _callback(options.Select(u => u.ImportName).ToList(), false, true, 0);
            }
        }

        /// <summary>
        /// Changes status and state in bulk. When whenState is given, only rows whose current State
        /// equals it are updated; otherwise every row is. The callback receives a null user list.
        /// </summary>
        public void UpdateAllUserStatus(string status, MigrationState state, string whenState = null)
        {
            var accessor = DbAccessFactory.Create(_configuration, typeof(UserStatistics), false, false, false);

            if (whenState != null)
            {
                accessor.BulkUpdate(new Dictionary<string, object>
                {
                    { nameof(UserStatistics.Status), status },
                    { nameof(UserStatistics.State), state.ToString() }
                }, nameof(UserStatistics.State), whenState);
            }
            else
            {
                accessor.BulkUpdate(new Dictionary<string, object>
                {
                    { nameof(UserStatistics.Status), status },
                    { nameof(UserStatistics.State), state.ToString() }
                }, null, null);
            }

            if (_callback != null)
            {
                _callback(null, false, true, 0);
            }
        }

        /// <summary>
        /// Runs a script through the legacy execution path, never in check-only mode. errorMessage
        /// is written only on failure, so on success the caller's previous value stays as it was.
        /// </summary>
        public static bool ExecutePowerShellPipeline(Core.Configuration configuration, UserConfiguration user, string script, List<NameValueStringPair> replacementVars,
                                                     string step, ref string errorMessage, bool throwException)
        {
            var exec = MigrationPowershellUtil.ExecutePowerShellPipeline(new ExecutePowershellParameters
            {
                Configuration = configuration,
                MigrationItem = user,
                ReplacementVars = replacementVars,
                Script = script,
                Step = step,
                ThrowException = throwException,
                CheckUsersOnly = false,
                UseLegacyExecution = true
            });

            if (!exec.Success)
            {
                errorMessage = exec.ErrorMessage;
            }

            return exec.Success;
        }

        /// <summary>
        /// Fills any missing end times with the current UTC time in round-trip "O" format. A
        /// missing export duration is measured from the controller's start, not from the user's own
        /// start. Only empty fields on the given object are changed.
        /// </summary>
        private void EnsureStatisticsValitity(UserStatistics userStatistics)
        {
            if (userStatistics == null)
            {
                return;
            }

            var now = DateTime.UtcNow;
            if (string.IsNullOrEmpty(userStatistics.ImportEndTime))
            {
                userStatistics.ImportEndTime = now.ToString("O");
            }

            if (string.IsNullOrEmpty(userStatistics.ExportEndTime))
            {
                userStatistics.ExportEndTime = now.ToString("O");
            }

            if (string.IsNullOrEmpty(userStatistics.ExportDuration))
            {
                userStatistics.ExportDuration = (now - _startTime.ToUniversalTime()).ToString();
            }
        }

        /// <summary>
        /// Monitor loop that runs on its own thread. It keeps going while any worker is registered
        /// or users are still being launched, and afterwards marks the run finished, writes the end
        /// report and stops the volume watcher.
        /// </summary>
        private void CheckPendingMigrationAndStartNext()
        {
            // if there is migrations to start or migrations in process
            while (_processingDictionary.Count > 0 || _isStartingUsers)
            {
                // A thread joining itself with a timeout simply blocks for that time, so this is a
                // 2.5-second pause between polls.
                Thread.CurrentThread.Join(2500);

                CompactMemory();
                lock (_processingDictionaryLock)
                {
                    //Check if currently processing threads is completed. 
                    List<string> doneMigration = new List<string>();
                    // Finished users are gathered first and removed afterwards, because changing a
                    // Dictionary while enumerating its Keys throws.
                    foreach (string userName in _processingDictionary.Keys)
                    {
                        if (_processingDictionary[userName].HasExited)
                        {
                            doneMigration.Add(userName);
                        }
                    }

                    //For all the completed thread, remove it from the currently processing dictionary
                    //and update its status in the UserStatistics Table
                    for (int i = 0; i < doneMigration.Count; i++)
                    {
                        bool isRestart = false;

                        string skipId = null;

                        var userStats = StatisticsManager.GetUserStatistics(_configuration, doneMigration[i]);

                        // In check-only runs, finished workers are removed without reading exit
                        // codes or changing their status.
                        if (!CheckUsersOnly)
                        {
                            Logger.Debug("{0} removed from running dictionary", doneMigration[i]);
                            // Safe to read because the loop above selected only processes with
                            // HasExited true.
                            int applicationExitCode = _processingDictionary[doneMigration[i]].ExitCode;

                            // if stop was required
                            if (Controller.Stop || _currentUsersToInterrupt.Contains(doneMigration[i]))
                            {
                                if (StopReason == StopReason.VolumeExceeded)
                                {
                                    Logger.Warn("{0} Stopped - Cancelled due to Volume Limits", doneMigration[i]);
                                    userStats?.UpdateStatus("Terminated - Cancelled due to Volume Limits", MigrationState.Failed);
                                }
                                else
                                {
                                    Logger.Warn("{0} Stopped - Terminated by User", doneMigration[i]);
                                    userStats?.UpdateStatus("User Stopped - Terminated by User", MigrationState.Failed);
                                }

                                _currentUsersToInterrupt.Remove(doneMigration[i]);

                                EnsureStatisticsValitity(userStats);
                            }
                            else if (applicationExitCode == 1 || applicationExitCode < 0 || applicationExitCode == 255)
                            {
                                //not stopped, and did not finish properly
                                userStats?.UpdateStatus("Incomplete - Terminated Unexpectedly", MigrationState.Failed);

                                if (_configuration.AutoRestartCrashedUsers)
                                {
                                    // A restart happens only when an in-progress item is found for
                                    // the user. Its ID goes to the new worker so the worker can
                                    // skip the item that was being handled at the crash.
                                    skipId = InternalProcessingItem.Get(_configuration, doneMigration[i]);
                                    Logger.Debug("Restart Requested for {0} - ItemId {1}", doneMigration[i], skipId);

                                    if (skipId != null)
                                    {
                                        isRestart = true;
                                    }
                                }

                                EnsureStatisticsValitity(userStats);
                            }
                        }

                        //unassociate the process from the _processingDictionary
                        _processingDictionary.Remove(doneMigration[i]);

                        if (isRestart)
                        {
                            Logger.Debug("directionary {0} empty - count: {1}, terminating...", doneMigration[i]);
                            // Runs while this thread still holds the dictionary lock. Monitor
                            // locks are re-entrant, so the nested lock in StartProcessWithPriority
                            // does not block. A restarted user is not marked processed.
                            RestartUser(doneMigration[i], skipId, false);
                        }
                        else
                        {
                            Logger.Debug("directionary {0} empty - count: {1}, terminating...", doneMigration[i]);
                            // Marks the user processed, which removes it from
                            // CurrentlyProcessingUsers.
                            UpdateUserStatus(doneMigration[i], true);
                        }

                    }       // for

                    doneMigration.Clear();
                }             // lock
            }

            _isAlive = false;

            // Only a volume-cap stop gives Cancelled; a normal end and a user stop both give
            // Completed here.
            _cachedState = StopReason == StopReason.VolumeExceeded
                ? MigrationProcessState.Cancelled
                : MigrationProcessState.Completed;
            
            // The duration is measured in local time from the start set in Process.
            EndMigration(_configuration, CheckUsersOnly, _configuration.ExchangeWsCreateUsers, DateTime.Now - _startTime, StopReason);
            _volumeSizeValidator.StopWatch(_configuration.ApplicationName);
        }

        /// <summary>
        /// Relaunches one user who is not currently running. It matches ImportName exactly and
        /// case-sensitively and does nothing for an unknown ID. The user's statistics are removed
        /// before the new worker starts.
        /// </summary>
        public override void RestartUser(string userId, string skipId = null, bool enableTrace = false)
        {
            if (_processingDictionary.Keys.Contains(userId))
            {
                Logger.Warn("Restart is only allowed if the user {0} is not running", userId);
                return;
            }

            UserConfiguration userConfigurationToRestart = _configuration.UserConfigurations.FirstOrDefault((x) => userId.Equals(x.ImportName));
            if (userConfigurationToRestart != null)
            {
                StatisticsManager.Remove(_configuration, userId);
                Logger.Info("User {0} Restarting", userId);
                StartUserProcess(_googleAdminServiceDestinationTenant, _googleAdminServiceSourceTenant, _calendarResourceService, userConfigurationToRestart, true, skipId, enableTrace);
            }
        }

        /// <summary>
        /// Flushes memory once every 16 polls. The counter counts 1 through 15 on the first fifteen
        /// calls, and on the sixteenth 15 % 15 == 0, so it flushes and resets to 0. At 2.5 s per
        /// poll that is about every 40 s. Any error is ignored, so the monitor keeps running.
        /// </summary>
        private void CompactMemory()
        {
            try
            {
                if ((_noProcessingMigrationsCount > 0)
                    && ((_noProcessingMigrationsCount % 15) == 0))
                {
                    MemoryUtils.FlushMemory(true);
                    _noProcessingMigrationsCount = 0;
                }
                else
                {
                    _noProcessingMigrationsCount++;
                }
            }
            catch (Exception)
            {
                // let it flow
            }
        }

        /// <summary>
        /// Checks the thresholds from highest to lowest, and the first one the key reaches wins.
        /// For example, 461814 fails 528040 and passes 461808, which gives "4.7.2". Any key below
        /// 378389 gets the fallback text.
        /// </summary>
        internal static string GetFrameworkReleaseName(int releaseKey)
        {
            if (releaseKey >= 528040)
            {
                return "4.8 or later";
            }

            if (releaseKey >= 461808)
            {
                return "4.7.2";
            }

            if (releaseKey >= 461308)
            {
                return "4.7.1";
            }

            if (releaseKey >= 460798)
            {
                return "4.7";
            }

            if (releaseKey >= 394802)
            {
                return "4.6.2";
            }

            if (releaseKey >= 394254)
            {
                return "4.6.1";
            }

            if (releaseKey >= 393295)
            {
                return "4.6";
            }

            if (releaseKey >= 379893)
            {
                return "4.5.2";
            }

            if (releaseKey >= 378675)
            {
                return "4.5.1";
            }

            if (releaseKey >= 378389)
            {
                return "4.5";
            }

            return "No 4.6.2 version detected";
        }

        /// <summary>
        /// Opens a per-user accessor for the given document table and checks its schema. Failures
        /// are logged with the type name and rethrown, so StartUserProcess marks the user as a
        /// failed start.
        /// </summary>
        private void CheckDbSchema(Type documentType, ref UserConfiguration user)
        {
            try
            {
                var accessor = DbAccessFactory.Create(
                    _configuration,
                    documentType,
                    user.ImportName,
                    true,
                    false,
                    false);

                accessor.CheckSchema();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to check document schema {0}", documentType?.Name);
                throw;
            }
        }
    }
}
