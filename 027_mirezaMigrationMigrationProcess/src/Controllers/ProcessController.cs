/*
 * Runs each user's migration as a separate worker process and supervises those processes from one
 * background thread. StartMigrateItem and RestartUser go through MigrateItem, which loads the
 * user's statistics, optionally runs a pre-clean state check for Google import platforms, builds
 * command-line arguments and launches the worker through AddItemToDictionaryAndRun. Running
 * processes are kept in _processes, keyed by import name. The supervision thread collects exited
 * processes from there, records stopped or crashed states, restarts crashed users when allowed,
 * and reports through the callback and management statistics. _processes and _stopList are shared
 * between caller threads and that thread under _dictionaryLock, and Dispose ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using PoweredBy.Domain.Extensions;
using PoweredBy.Common.Utils;
using RestSharp;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using RegistryHelper = mireza.Migration.Core.Windows.RegistryHelper;
using mireza.Migration.Google;
using mireza.Migration.PowerShell;
using mireza.Migration.MigrationProcess.CheckItemState;
using mireza.Migration.MigrationProcess.Interfaces;

namespace mireza.Migration.MigrationProcess.Controllers
{
    public sealed partial class ProcessController : IProcessController, IDisposable
    {
        /// <summary>
        /// Read only by GetProcessArguments, to add the failed-items retry switch; the constructor
        /// rejects null.
        /// </summary>
        private readonly IFeaturesConfiguration _featuresConfiguration;
        private readonly Configuration _configuration;
        /// <summary>
        /// Passed to every worker as its File argument.
        /// </summary>
        private readonly string _configLocation;
        /// <summary>
        /// Called with the list of ids, a finished flag, false and a result code; ExecuteUpdateUser
        /// logs and swallows any exception from it.
        /// </summary>
        private readonly UpdateUserDelegate _callback;
        /// <summary>
        /// Created and started once, on the first StartMigrateItem call under _addUsersLock; its
        /// loop runs until _disposed is set.
        /// </summary>
        private Thread _mainThread;

        /// <summary>
        /// Guards _processes and _stopList. The supervision thread holds it for a whole pass,
        /// including restarts and stats submission, so callers that take it wait for that pass to
        /// finish.
        /// </summary>
        private readonly object _dictionaryLock = new object();
        /// <summary>
        /// Only guards the lazy creation of _mainThread.
        /// </summary>
        private readonly object _addUsersLock = new object();
        /// <summary>
        /// At most one process per import name, because AddItemToDictionaryAndRun throws if the
        /// name is already present.
        /// </summary>
        private readonly Dictionary<string, Process> _processes = new Dictionary<string, Process>();
        /// <summary>
        /// Ids stopped on request; on their exit the supervision thread records Stopped instead of
        /// treating the exit as a crash.
        /// </summary>
        private readonly HashSet<string> _stopList = new HashSet<string>();
        /// <summary>
        /// Created in the constructor for UserStatistics and read by GetUserState.
        /// </summary>
        private readonly IDbAccess _devDb;
        /// <summary>
        /// Set inside Dispose and checked by the supervision loop after each pass.
        /// </summary>
        private bool _disposed;
        private readonly bool _isDesktop;
        private readonly bool _progressStatsEnabled;
        /// <summary>
        /// Delay in milliseconds before starting workers for one export platform; it is slept while
        /// _dictionaryLock is held.
        /// </summary>
        private readonly int _defaultTimeoutValue = 10000;
        /// <summary>
        /// Null until the first periodic batch, which is then sent at most once every 30 minutes.
        /// </summary>
        private DateTime? _lastStatsSubmitUtc;
        /// <summary>
        /// The three Google services are only set by PreparingToMigrate for Google import
        /// platforms; otherwise, or when creation fails, they stay null and are passed as null into
        /// every MigrateItem.
        /// </summary>
        private GoogleAdminService _googleAdminService;
        private GoogleAdminService _googleExportService;
        private GoogleCalendarResourceService _googleCalendarService;
        private bool _checkItemsOnly;
        /// <summary>
        /// Only set to true, by StopAll, so after a stop-all no further worker is started by this
        /// instance.
        /// </summary>
        private bool _isStopped;
        private bool _isShutdownCommand;
        private bool _systemAddressBook;
        private Guid _customerId;
        private string _configurationName;
        private DateTime? _migrationStartDate;
        /// <summary>
        /// Counts supervision passes between memory flushes in ForceGarbageCollection.
        /// </summary>
        private long _flushCount = 0;

        private static readonly Logger Logger = LogManager.GetLogger("ProcessController");

        public ProcessController(IFeaturesConfiguration featuresConfiguration, Configuration configuration, bool checkUsersOnly,
            bool systemAddressBook, string configLocation, bool isDesktop, bool progressStatsEnabled, UpdateUserDelegate callback)
        {
            // Only this argument is checked for null; the configuration is used right away by
            // DbAccessFactory and PreparingToMigrate.
            _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
            _configuration = configuration;
            _isDesktop = isDesktop;
            // Must be set before PreparingToMigrate, because EnableGoogleApi creates no services
            // when it is true.
            SystemAddressBook = systemAddressBook;
            SetCheckItemsOnly(checkUsersOnly);
            _callback = callback;
            _configLocation = configLocation;
            _progressStatsEnabled = progressStatsEnabled;

            _devDb = DbAccessFactory.Create(configuration, typeof(UserStatistics), null, true, false, false);

            // Runs last, so the Google services are ready before the first StartMigrateItem.
            PreparingToMigrate();
        }

        /// <summary>
        /// StopAll takes the same lock again, which is allowed because Monitor locks are reentrant.
        /// Setting _disposed under the lock lets the supervision loop finish its current pass and
        /// then exit.
        /// </summary>
        public void Dispose(bool isShutdown)
        {
            lock (_dictionaryLock)
            {
                StopAll(isShutdown);
                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes as a non-shutdown stop.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread; only the supervision thread is started in the
        /// background.
        /// </summary>
        public void StartMigrateItem(string id, bool preMigrationStepFail)
        {
            lock (_addUsersLock)
            {
                if (_mainThread == null)
                {
                    _mainThread = new Thread(CheckAndRestartThread) { Name = "CheckAndRestartThread" };
                    _mainThread.Start();
                }
            }

            // The flag is copied onto the matching user configuration, where MigrateItem reads
            // PreMigrationStepFail to decide whether to start a worker.
            UserConfiguration configuration = _configuration.UserConfigurations.FirstOrDefault(x => x.ImportName == id);
            if (configuration != null)
            {
                configuration.PreMigrationStepFail = preMigrationStepFail;
            }

            // Uses the shared Google services: not a restart, no skip or slave id, no trace.
            MigrateItem(_googleAdminService, _googleExportService, _googleCalendarService, configuration, false, null, null, false);
        }

        private bool CheckItemsOnly()
        {
            return _checkItemsOnly;
        }

        private void SetCheckItemsOnly(bool value)
        {
            _checkItemsOnly = value;
        }

        private bool IsMoveToFailed()
        {
            return _isStopped;
        }

        private void SetMoveToFailed(bool value)
        {
            _isStopped = value;
        }

        private bool IsShutdownCommand()
        {
            return _isShutdownCommand;
        }

        private void SetShutdownCommand(bool value)
        {
            _isShutdownCommand = value;
        }

        /// <summary>
        /// Kills every running worker and clears the table; isShutdown is stored for the
        /// supervision thread's stop handling.
        /// </summary>
        public void StopAll(bool isShutdown)
        {
            // Set before taking the lock, so AddItemToDictionaryAndRun refuses new workers even
            // while this method waits for the lock.
            SetMoveToFailed(true);
            SetShutdownCommand(isShutdown);

            lock (_dictionaryLock)
            {
                List<ManageAPIData> manageStatsList = new List<ManageAPIData>();

                foreach (string username in _processes.Keys)
                {
                    // Processes that have already exited are neither reported nor killed here.
                    if (!_processes[username].HasExited)
                    {
                        if (_progressStatsEnabled)
                        {
                            var stats = new UserStatistics
                            {
                                State = MigrationState.Stopped,
                                Status = "User has been stopped",
                                UserId = username
                            };
                            ManageAPIData statsData = ManageHelper.GetManageStats(_configuration, stats);
                            if (statsData != null)
                            {
                                manageStatsList.Add(statsData);
                            }
                        }

                        _processes[username].Kill();
                    }
                }

                if (_progressStatsEnabled)
                {
                    // All Stopped records are sent as one batch after the loop.
                    ManageHelper.SendManageData(manageStatsList, _configuration.LicenseKey, null);
                }

                // For the SharePoint import that uses the online migration API, the jobs for every
                // id still in the table are sent to central storage before the table is cleared.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePoint2013
                    && _configuration.SharePointOnlineMigrationApi)
                {
                    SafeActionUtil.Execute(() =>
                    {
                        CentralisedObjectManager<InternalSharePointMigrationApiImportJob>.SendObjectsToCentralStorage(
                            _configuration, _processes.Keys, true);
                        return;
                    });
                }

                // Because the entries are removed here, the supervision thread never collects
                // these exits, so no completion callback is raised for them.
                _processes.Clear();
            }
        }

        /// <summary>
        /// The entry stays in _processes; the supervision thread collects it after exit and sees
        /// the id in _stopList. An id that is not running stays in _stopList until a process for it
        /// exits.
        /// </summary>
        public void StopMigrateItem(string id)
        {
            lock (_dictionaryLock)
            {
                if (!_stopList.Contains(id)) _stopList.Add(id);
                if (_processes.ContainsKey(id) && !_processes[id].HasExited)
                {
                    _processes[id].Kill();
                }
            }
        }

        /// <summary>
        /// Restarts without a skip id.
        /// </summary>
        public void RestartMigrateItem(string id, string slaveId, bool enableTrace = false)
        {
            RestartUser(id, null, slaveId, enableTrace);
        }

        /// <summary>
        /// Gets or sets the system address book flag.
        /// </summary>
        public bool SystemAddressBook
        {
            get => _systemAddressBook;
            set => _systemAddressBook = value;
        }

        /// <summary>
        /// Gets the current number of processing items.
        /// </summary>
        public int CurrentlyProcessingItemsCount
        {
            // This is read under _dictionaryLock, which the supervision thread also holds while
            // it changes the dictionary.
            get { lock (_dictionaryLock) { return _processes.Count; } }
        }

        /// <summary>
        /// Gets the current processing items.
        /// </summary>
        public List<SecondaryServiceProcessingItem> CurrentlyProcessingItems
        {
            get
            {
                var itemList = new List<SecondaryServiceProcessingItem>();
                List<KeyValuePair<string, Process>> snapshot;
                lock (_dictionaryLock)
                {
                    // Copied under the lock so that reading process start times, which can throw,
                    // happens outside it.
                    snapshot = _processes.ToList();
                }

                foreach (var item in snapshot)
                {
                    var processItem = new SecondaryServiceProcessingItem
                    {
                        Id = item.Key
                    };

                    try
                    {
                        // If the start time cannot be read, the item is still listed, stamped with
                        // the current time.
                        processItem.StartTimeUtc = item.Value.StartTime.ToUniversalTime();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "CurrentlyProcessingItems: Cannot get start time of id {id}", item.Key);
                        processItem.StartTimeUtc = DateTime.UtcNow;
                    }

                    itemList.Add(processItem);
                }

                return itemList;
            }
        }

        /// <summary>
        /// The customer identifer reference value.
        /// </summary>
        public Guid CustomerId
        {
            get => _customerId;
            set => _customerId = value;
        }

        /// <summary>
        /// The configuration name value.
        /// </summary>
        public string ConfigurationName
        {
            get => _configurationName;
            set => _configurationName = value;
        }

        /// <summary>
        /// The migration start date.
        /// </summary>
        public DateTime? MigrationStartDate
        {
            get => _migrationStartDate;
            set => _migrationStartDate = value;
        }

        /// <summary>
        /// Handles any pre-setup tasks completed before migrating items.
        /// </summary>
        /// <returns>A value to indicate if the preparation was a success.</returns>
        public bool PreparingToMigrate()
        {
            // Only the two Google import platforms need the admin and calendar services. The
            // method always returns true.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleAdmin
                || _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleAdminPowerShell)
            {
                EnableGoogleApi(ref _googleAdminService, ref _googleExportService, ref _googleCalendarService);
            }

            return true;
        }

        private void EnableGoogleApi(ref GoogleAdminService googleAdminService, ref GoogleAdminService googleExportService
            , ref GoogleCalendarResourceService googleCalendarService)
        {
            // The following is required so we can create users
            if (!SystemAddressBook)
            {
                try
                {
                    // Admin service for the import domain, used when creating users.
                    googleAdminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false);
                    // An export-side service is built only when the export platform is also
                    // Google.
                    if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
                        || _configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsPowerShell)
                    {
                        googleExportService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
                    }
                }
                catch (Exception)
                {
                    // A failure in either creation nulls both services, so an export-side failure
                    // also drops the import-side service.
                    googleAdminService = null;
                    googleExportService = null;
                }

                try
                {
                    // The calendar service is attempted separately, so its failure leaves the
                    // admin services untouched.
                    googleCalendarService = new GoogleCalendarResourceService(_configuration, _configuration.GMailAdminName, false);
                }
                catch (Exception)
                {
                    googleCalendarService = null;
                }
            }
        }

        private void EnablePreClean(GoogleAdminService googleAdminService, GoogleAdminService googleExportService
            , GoogleCalendarResourceService googleCalendarService, UserConfiguration configuration)
        {
            // Takes a snapshot of the check-only, address book and stop flags at call time for the
            // state check.
            var itemStateCheckConfiguration = new ItemStateCheckConfiguration
            {
                CheckItemsOnly = CheckItemsOnly(),
                SystemAddressBook = SystemAddressBook,
                Stopped = IsMoveToFailed(),
                Configuration = _configuration
            };

            // The pre-clean check runs on the caller's thread before any worker is started for
            // this user.
            var itemStateCheckService = new ItemStateCheckService(googleAdminService, googleExportService, googleCalendarService);
            var checkItemStateHelper = new ItemStateCheckHelper(itemStateCheckConfiguration, itemStateCheckService, null);
            checkItemStateHelper.CheckItemsState(configuration);
        }

        private void MigrateItem(GoogleAdminService googleAdminService, GoogleAdminService googleExportService
            , GoogleCalendarResourceService googleCalendarService, UserConfiguration configuration, bool restart
            , string skipId, string slaveId, bool enableTrace)
        {
            // Adds the import name to NLog's scoped logical context, so every log line written
            // inside carries it; the value is removed when the using block ends.
            using (NLog.MappedDiagnosticsLogicalContext.SetScoped("MigrationImportName", $"{configuration?.ImportName}"))
            {
                MigrateItem();
            }

            void MigrateItem()
            {
                // Statistics are loaded from storage for the import name before the worker starts,
                // so the first report reflects the stored state.
                UserStatistics stats = new UserStatistics(_configuration, true, true);
                if (stats != null)
                {
                    stats.Load(configuration.ImportName);
                }

                if (_progressStatsEnabled)
                {
                    ManageHelper.SendManageData(_configuration, stats, null);
                }

                // For the Exchange web services import, status and state come from a separately
                // loaded statistics object and are copied onto this one.
                if (_configuration.IsExchangeWsImport())
                {
                    var exchangeItemStatistics = new UserStatistics(configuration.ImportName, _configuration, true);
                    stats.UpdateStatus(exchangeItemStatistics.Status, exchangeItemStatistics.State);
                }

                try
                {
                    if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleAdmin
                        || _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleAdminPowerShell)
                    {
                        EnablePreClean(googleAdminService, googleExportService, googleCalendarService, configuration);
                    }

                    // A pre-migration failure is ignored for the system address book run.
                    if (SystemAddressBook)
                    {
                        configuration.PreMigrationStepFail = false;
                    }

                    // A worker starts only when not in check-only mode, the pre-migration step did
                    // not fail, and no stop-all has happened.
                    if (!CheckItemsOnly() && !configuration.PreMigrationStepFail && !IsMoveToFailed())
                    {
                        // On restart the state returns to InProgress, and a given slave id is
                        // stored with the statistics.
                        if (restart && stats != null)
                        {
                            stats.UpdateStatus("User import retry started", MigrationState.InProgress);
                            if (!string.IsNullOrEmpty(slaveId))
                            {
                                stats.SlaveId = slaveId;
                                stats.UpdateItem("SlaveId ", stats.SlaveId);
                            }
                        }

                        // Create new migration process
                        string workerFolder = RegistryHelper.GetMigrationWorkerInstallationPath();

                        // The exception is caught below and recorded as a Failed state for this
                        // user.
                        if (string.IsNullOrEmpty(workerFolder))
                        {
                            throw new Exception("Could not identify MigrationWorker installation folder from Registry.");
                        }

                        var arguments = GetProcessArguments(configuration.ImportName, restart, skipId, enableTrace);

                        var importArguments = GetMigrationWorkerArguments();
                        // Built from the registry install folder and the argument dictionary; it
                        // is not started until AddItemToDictionaryAndRun.
                        Process process = ProcessUtils.CreateProcessWithPath(workerFolder, ThreadController.StrMigrationWorker, arguments); // the worker program, as ThreadController starts it

                        // Add the process to our list of processes and start it.
                        AddItemToDictionaryAndRun(configuration, process, ProcessPriorityClass.BelowNormal);

                        // Reached only when AddItemToDictionaryAndRun did not throw.
                        _configuration.UserProcessedCount++; // increment process counter
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Exception in calling thread: {message}", ex.Message);

                    if (stats != null)
                    {
                        stats.UpdateStatus($"Start user import fail, reason: {ex.Message}", MigrationState.Failed);
                    }
                }

                var migrationResult = ResultStatus.Success;

                if (stats != null)
                {
                    // Reloaded because the pre-clean check, the launch or the catch above may have
                    // changed the stored state.
                    stats.Load(configuration.ImportName);
                }

                var isFinished = stats != null && IsMigrationFinished(stats.State);

                // Maps a finished state to a result: Failed to Error, Warning to
                // WarningFileRelatedErrors, Stopped to Stopped, and Success stays Success. For
                // example, a stored Warning gives isFinished true with WarningFileRelatedErrors,
                // while a freshly launched InProgress user gives isFinished false with Success.
                if (stats != null && isFinished)
                {
                    switch (stats.State)
                    {
                        case MigrationState.Failed:
                            migrationResult = ResultStatus.Error;
                            break;
                        case MigrationState.Warning:
                            migrationResult = ResultStatus.WarningFileRelatedErrors;
                            break;
                        case MigrationState.Stopped:
                            migrationResult = ResultStatus.Stopped;
                            break;
                    }
                }

                ExecuteUpdateUser(configuration.ImportName, isFinished, (int)migrationResult);
            }
        }

        /// <summary>
        /// Failed, Stopped, Warning and Success are the terminal states; any other state, such as
        /// None or InProgress, counts as not finished.
        /// </summary>
        private static bool IsMigrationFinished(MigrationState state)
        {
            return state == MigrationState.Failed
                   || state == MigrationState.Stopped
                   || state == MigrationState.Warning
                   || state == MigrationState.Success;
        }

        private void AddItemToDictionaryAndRun(UserConfiguration configuration, Process process, ProcessPriorityClass priority)
        {
            lock (_dictionaryLock)
            {
                // While stopping, it returns without an error, so the process object is never
                // started and never added.
                if (IsMoveToFailed()) return; // do not start process when stopping
                if (_processes.ContainsKey(configuration.ImportName))
                {
                    // Propagates to MigrateItem's catch, which records the user as Failed.
                    throw new Exception("MigrationProcess is already running for id: " + configuration.ImportName);
                }

                try
                {
                    // Added before Start; because the lock is held throughout, the supervision
                    // thread cannot see the entry until the process is running or removed again.
                    _processes[configuration.ImportName] = process;
                    Logger.Debug("AddItemToDictionaryAndRun: Process added.");
                    
                    if (_configuration.MigrationPlatform == MigrationPlatformExport.Office365)
                    {
                        Logger.Debug("AddItemToDictionaryAndRun: Delay starting O365 jobs {timeout} milliseconds.", _defaultTimeoutValue);
                        // This sleep keeps _dictionaryLock for the whole delay, so the supervision
                        // thread and other callers wait too.
                        Thread.Sleep(_defaultTimeoutValue);
                    }

                    process.Start();
                    Logger.Debug("AddItemToDictionaryAndRun: Process started.");
                    // Set after Start, because a priority class can only be applied to a running
                    // process.
                    process.PriorityClass = priority;
                    Logger.Debug("AddItemToDictionaryAndRun: Priority set to {priority}", priority);
                }
                catch (Exception ex)
                {
                    // Removing the entry on failure keeps the duplicate check from blocking a
                    // later retry; the rethrow hands the error to MigrateItem.
                    if (_processes.ContainsKey(configuration.ImportName))
                    {
                        _processes.Remove(configuration.ImportName);
                    }

                    Logger.Debug("AddItemToDictionaryAndRun: AddItemToDictionaryAndRun exception occurred.");
                    Logger.Warn(ex, "AddItemToDictionaryAndRun: Exception occurred: {message}", ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps a single id in a list for the callback.
        /// </summary>
        private void ExecuteUpdateUser(string id, bool isFinished, int result)
        {
            ExecuteUpdateUser(new List<string> { id }, isFinished, result);
        }

        private void ExecuteUpdateUser(List<string> ids, bool isFinished, int result)
        {
            try
            {
                // The third callback argument is always false here.
                _callback?.Invoke(ids, isFinished, false, result);
            }
            catch (Exception ex)
            {
                Logger.Debug("ExecuteUpdateUser: Update callback failed for {ids}: {message}", string.Join(", ", ids), ex.Message);
            }
        }

        /// <summary>
        /// Keys are WorkerOptions member names. Switch-like options are present with an empty
        /// value. For example, a restarted desktop run with skip id "x" gives Name, File,
        /// AssemblyName, SkipId=x, IsRestarted and IsDesktop.
        /// </summary>
        private Dictionary<string, string> GetProcessArguments(string importName, bool restart, string skipId, bool enableTrace)
        {
            var arguments = new Dictionary<string, string>
            {
                [nameof(WorkerOptions.Name)] = importName,
                [nameof(WorkerOptions.File)] = _configLocation,
                [nameof(WorkerOptions.AssemblyName)] = Assembly.GetExecutingAssembly().GetName().Name
            };

            if (_featuresConfiguration.FeatureFailureItemsRetryEnabled)
            {
                arguments[nameof(WorkerOptions.FeatureFailureItemsRetryEnabled)] = string.Empty;
            }

            if (skipId != null)
            {
                arguments[nameof(WorkerOptions.SkipId)] = skipId;
            }

            if (SystemAddressBook)
            {
                arguments[nameof(WorkerOptions.ProcessSystemAddressBook)] = string.Empty;
            }

            if (restart)
            {
                arguments[nameof(WorkerOptions.IsRestarted)] = string.Empty;
            }

            if (_isDesktop)
            {
                arguments[nameof(WorkerOptions.IsDesktop)] = string.Empty;
            }

            if (enableTrace)
            {
                arguments[nameof(WorkerOptions.EnableTrace)] = string.Empty;
            }

            if (_progressStatsEnabled)
            {
                arguments[nameof(WorkerOptions.ProgressStatsEnabled)] = string.Empty;
            }

            return arguments;
        }

        /// <summary>
        /// Both paths give the same switch string; the only difference is a one-second pause for
        /// one export platform.
        /// </summary>
        private string GetMigrationWorkerArguments()
        {
            string arguments;
            if (_configuration.MigrationPlatform == MigrationPlatformExport.iManage)
            {
                Thread.Sleep(1000);
                arguments = "/SILENT /SUPPRESSMSGBOXES /NoRun";
            }
            else
            {
                arguments = "/SILENT /SUPPRESSMSGBOXES /NoRun";
            }
            return arguments;
        }

        private void CheckAndRestartThread()
        {
            do
            {
                // Joining the current thread with a timeout just waits 2.5 seconds between passes.
                Thread.CurrentThread.Join(2500);

                ForceGarbageCollection();

                lock (_dictionaryLock)
                {
                    try
                    {
                        int exitCode;
                        UserStatistics stats;
                        string config;

                        // get the exited processes
                        List<string> finished = _processes.Keys.Where(p => _processes[p].HasExited).ToList();

                        // list of process stats which need to be submitted
                        List<ManageAPIData> manageStatsList = new List<ManageAPIData>();

                        foreach (string username in finished)
                        {
                            bool restartUser = false;
                            config = null;

                            stats = StatisticsManager.GetUserStatistics(_configuration, username);
                            exitCode = 0;

                            // In check-only mode the exit code stays 0 and no state change or
                            // restart happens, but the entry is still removed and reported.
                            if (!CheckItemsOnly())
                            {
                                Logger.Debug("CheckAndRestartThread: Process exited for {username}", username);
                                exitCode = _processes[username].ExitCode;

                                // A stop-all or a per-user stop marks the user Stopped, except
                                // after a shutdown stop, which leaves the state as the worker
                                // wrote it.
                                if (IsMoveToFailed() || _stopList.Contains(username))
                                {
                                    if (!IsShutdownCommand())
                                    {
                                        Logger.Warn("CheckAndRestartThread: User process has been stopped {username}", username);
                                        stats.UpdateStatus("User process has been stopped", MigrationState.Stopped);
                                        _stopList.Remove(username);
                                    }
                                }
                                else
                                {
                                    // Treated as a crash when the exit code is 1, negative or 255,
                                    // or when the stored state is not terminal. For example, exit
                                    // code 0 with a stored InProgress state is marked Stopped
                                    // here.
                                    if (exitCode == 1 || exitCode < 0 || exitCode == 255 || !IsMigrationFinished(GetUserState(username)))
                                    {
                                        stats.UpdateStatus("Task exited unexpectedly", MigrationState.Stopped);

                                        if (_configuration.AutoRestartCrashedUsers)
                                        {
                                            // A restart also needs a stored processing item for
                                            // the user; without one, the user is only reported as
                                            // finished.
                                            config = InternalProcessingItem.Get(_configuration, username);
                                            Logger.Debug("CheckAndRestartThread: User to restart {user} with config {config}", username, config);
                                            if (config != null)
                                            {
                                                restartUser = true;
                                            }
                                        }
                                    }
                                }

                                // Whatever was set above, the final state is derived from the
                                // statistics and the exit code.
                                stats.State = ManageHelper.MapResultToStatus(stats, exitCode);
                            }

                            // Removed before the restart so that RestartUser's already-running
                            // check does not reject it.
                            _processes.Remove(username);

                            if (restartUser)
                            {
                                Logger.Debug("CheckAndRestartThread: Starting new migration process for restarted user {user}", username);
                                // Runs inside the locked pass, so the new worker is launched
                                // synchronously here, and no completion callback is raised for a
                                // restarted user.
                                RestartUser(username, config, null, false);
                            }
                            else
                            {
                                Logger.Debug("CheckAndRestartThread: Starting user {user} complete callback", username);
                                // The exit code is passed as the result code.
                                ExecuteUpdateUser(username, true, exitCode);
                            }

                            if (_progressStatsEnabled)
                            {
                                ManageAPIData statsData = ManageHelper.GetManageStats(_configuration, stats);
                                if (statsData != null)
                                {
                                    manageStatsList.Add(statsData);
                                }
                            }
                        }
                        
                        if (manageStatsList.Count > 0)
                        {
                            ManageHelper.SendManageData(manageStatsList, _configuration.LicenseKey, null);
                        }
                        
                        finished.Clear();
                    }
                    catch (Exception ex)
                    {
                        // Any error in the pass is written to the event log and the loop carries
                        // on.
                        Logger.ErrorToEventLog(ex, "An error occurred while checking the user processes. Error: " + ex.Message);
                    }

                    // The first pass sends a batch straight away; after that, a batch of the users
                    // still running is sent once 30 minutes have passed.
                    if (_progressStatsEnabled && (!_lastStatsSubmitUtc.HasValue || (DateTime.UtcNow - _lastStatsSubmitUtc.Value).TotalMinutes >= 30))
                    {
                        var usersInProgress = _processes.Keys.Where(p => !_processes[p].HasExited).ToList();
                        ManageHelper.SendBatchManageData(_configuration, usersInProgress, null);
                        _lastStatsSubmitUtc = DateTime.UtcNow;
                    }
                }
            } while (!_disposed);
        }

        /// <summary>
        /// Reads the stored state directly; any load failure returns None, which
        /// IsMigrationFinished treats as unfinished, so the supervision loop then counts the exit
        /// as a crash.
        /// </summary>
        private MigrationState GetUserState(string username)
        {
            try
            {
                UserStatistics user = new UserStatistics(_configuration, false);
                _devDb.Load(user, username);

                Logger.Debug("GetUserState: Migration state of {username} is {state}", username, user.State);
                return user.State;
            }
            catch
            {
                return MigrationState.None;
            }
        }

        /// <summary>
        /// Flush memory
        /// </summary>
        private void ForceGarbageCollection()
        {
            try
            {
                // The counter reaches 15 after fifteen increments, so the flush runs on every
                // sixteenth call, about every 40 seconds at the loop's 2.5-second wait. Any
                // exception is ignored.
                if (_flushCount > 0 && _flushCount % 15 == 0)
                {
                    MemoryUtils.FlushMemory(true);
                    _flushCount = 0;
                }
                else
                {
                    _flushCount++;
                }
            }
            catch { }
        }

        /// <summary>
        /// Restarts a user migration process. 
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="skipId">The skip identifier.</param>
        /// <param name="slaveId">The slave identifier value.</param>
        /// <param name="enableTrace">A value to indicate whether to enable trace or not.</param>
        public void RestartUser(string userId, string skipId = null, string slaveId = null, bool enableTrace = false)
        {
            // Reads the dictionary keys without taking _dictionaryLock; an id that is still
            // present makes the call a no-op.
            if (_processes.Keys.Contains(userId))
            {
                Logger.Warn("RestartUser: Process already running for {user}", userId);
                return;
            }

            var userConfiguration = _configuration.UserConfigurations.FirstOrDefault(u => userId.Equals(u.ImportName));
            if (userConfiguration != null)
            {
                // The user's counters are deleted so the restarted run starts from fresh
                // statistics.
                StatisticsManager.GetUserStatistics(_configuration, userId).Delete();
                Logger.Info("RestartUser: User counters deleted: {user}", userId);
                // Passes restart as true, so the worker gets the IsRestarted switch and the status
                // is reset to InProgress.
                MigrateItem(_googleAdminService, _googleExportService, _googleCalendarService, userConfiguration, true, skipId, slaveId, enableTrace);
            }
        }

        /// <summary>
        /// Kills the migration process.
        /// </summary>
        /// <param name="id">The user identifier.</param>
        public void KillMigrationProcess(string id)
        {
            try
            {
                Logger.Trace("KillMigrationProcess: Stop: {user}", id);
                lock (_dictionaryLock)
                {
                    // Unlike StopMigrateItem, this removes the entry at once, so the supervision
                    // thread never collects the exit: no Stopped state is written and no callback
                    // is raised.
                    if (_processes.ContainsKey(id) && !_processes[id].HasExited)
                    {
                        _processes[id].Kill();
                        _processes.Remove(id);
                    }
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
            {
                // Exceptions from the kill or the removal are logged and not rethrown.
                Logger.Error(ex, "KillMigrationProcess: Process is null or has already exited");
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
