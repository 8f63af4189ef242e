/*
 * Runs a migration on a remote primary migration service over gRPC and reports user progress back
 * through a callback. Process prepares the configuration, marks selected users Waiting in the
 * local database and asks the service to start. If the start succeeds, a 2.5-second timer polls
 * the database for InProgress users and reports each new one once, tracking it in
 * CurrentlyProcessingUsers. StateChanged events with an item id report that user again with remove
 * set, which frees its tracking entry. IsAlive queries the service state, caches it and winds the
 * timer down once a stopped status appears; while a start request is pending it reports alive
 * without asking.
 */
using Autofac;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using RegistryHelper = mireza.Migration.Core.Windows.RegistryHelper;
using mireza.Migration.MigrationProcess.Interfaces;
using mireza.Migration.MigrationProcess.Service;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using PoweredBy.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.ConfigurationManagment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.MigrationProcess.Controllers
{
    public class MultiServerController : ThreadControllerBase, IThreadController
    {
        #region Constants/Fields/Properties

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(MultiServerController).ToString());

        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
        /// <summary>
        /// Returns ServiceCallResult values whose State decides how IsAlive and GetMigrationInfo
        /// use the reply.
        /// </summary>
        private readonly ISafeServiceCaller _serviceCaller;
        private readonly IEventsSubscriber _eventsSubscriber;
        private readonly IMigrationProcessRepository _migrationProcessRepository;
        private readonly IConfigurationPreprocessor _configurationPreprocessor;

        /// <summary>
        /// Latest statistics snapshot, replaced whole by GetMigrationProcessInfo on a pool thread;
        /// it is null until the first refresh, and the properties below treat that as no data.
        /// </summary>
        private MigrationInfo _migrationInfo;
        /// <summary>
        /// Taken from checkUsersOnly and passed to the configuration preprocessor as its
        /// export-only flag.
        /// </summary>
        private readonly bool _exportOnly;
        private readonly UpdateUserDelegate _updateUserCallback;
        /// <summary>
        /// Created either in the constructor when continueMigrationProcess is set or after a
        /// successful Start; IsAlive changes it to one final run when the migration stops.
        /// </summary>
        private Timer _checkMigrationStatusTimer;
        /// <summary>
        /// Assigned in the Start continuation; CheckMigrationProcessState reads InProgress entries
        /// from it.
        /// </summary>
        private IDbAccess _dbAccess;
        /// <summary>
        /// Set by IsAlive when the last state query failed; while it is true,
        /// UpdateMigrationProcessInfo skips the statistics refresh.
        /// </summary>
        private bool _serviceCallsFailed;

        /// <summary>
        /// Process states after which IsAlive treats the migration as no longer running.
        /// </summary>
        private static readonly MigrationProcessState[] stoppedStatuses = new[]
        {
            MigrationProcessState.Aborted,
            MigrationProcessState.Canceled,
            MigrationProcessState.CleanupDone,
            MigrationProcessState.Completed,
            MigrationProcessState.Stopped,
            MigrationProcessState.Error,
            MigrationProcessState.Crashed
        };

        public static MigrationProcessState[] StoppedStatuses => stoppedStatuses;

        public override bool IsAlive
        {
            get
            {
                try
                {
                    // The service is not queried until the Start continuation or Stop clears this
                    // flag.
                    if (MigrationRequestInProgress)
                    {
                        return true; // ignore old state cache
                    }

                    bool _continue = false;
                    ServiceCallResult<MigrationProcessState> migrationStateResult = _serviceCaller.GetMigrationState(_primaryMigrationServiceClient, _configuration.ApplicationName);

                    // InProgress and Failed keep the migration alive, and Failed also pauses
                    // statistics refreshes through _serviceCallsFailed; only Success can end it.
                    switch (migrationStateResult.State)
                    {
                        case ServiceCallState.InProgress:
                            _continue = true;
                            _serviceCallsFailed = false;
                            break;
                        case ServiceCallState.Success:

                            MigrationProcessState data = migrationStateResult.Value;
                            _cachedState = data;
                            // migration stopped - no need to verify users state any longer
                            _continue = MigrationRequestInProgress || !StoppedStatuses.Contains(data);

                            if (!_continue)
                            {
                                if (_checkMigrationStatusTimer != null)
                                {
                                    // A due time of 0 with an infinite period runs the poll once
                                    // more right away and then stops periodic polling, so users
                                    // left InProgress can still be reported.
                                    _checkMigrationStatusTimer.Change(0, Timeout.Infinite);
                                }

                                // Reading stop reason
                                if (data == MigrationProcessState.Stopped)
                                {
                                    // Only a Stopped state fetches the stop reason; a failed info
                                    // call leaves StopReason unchanged.
                                    ServiceCallResult<MigrationStateInfo> migrationStateInfoResult = _serviceCaller.GetMigrationStateInfo(_primaryMigrationServiceClient, _configuration.ApplicationName);
                                    if (migrationStateInfoResult.State == ServiceCallState.Success)
                                    {
                                        this.StopReason = migrationStateInfoResult.Value.StopReason;
                                    }
                                }
                            }
                            _serviceCallsFailed = false;
                            break;
                        case ServiceCallState.Failed:
                            _continue = true;
                            _serviceCallsFailed = true;
                            break;
                    }

                    return _continue;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, $"Error occurred while running precentage. Error --> {ex.Message}");
                    // Logged, then rethrown, so callers polling IsAlive see the exception.
                    throw;
                }
            }
        }

        public override bool HasExportUsers
        {
            // True once any statistics snapshot has been loaded.
            get { return _migrationInfo != null; }
        }

        public override int CurrentlyProcessingUsersCount
        {
            get
            {
                if (_migrationInfo == null)
                {
                    return 0;
                }

                // Zero until the first statistics refresh; the stored count is cast to int.
                return (int)_migrationInfo.CurrentUsers;
            }
        }

        public override TimeSpan ElapsedTime
        {
            get
            {
                if (_migrationInfo == null || !_migrationInfo.StartTime.HasValue)
                {
                    return TimeSpan.Zero;
                }

                // Measured from the service-reported start time converted to UTC. For example, a
                // start 90 seconds ago gives 00:01:30.
                return DateTime.UtcNow - _migrationInfo.StartTime.Value.ToUniversalTime();
            }
        }

        public VolumeCapState VolumeState
        {
            get
            {
                // Null until statistics have been loaded.
                return _migrationInfo?.VolumeCapState;
            }
        }

        #endregion

        #region MultiServerController

        /// <summary>
        /// Resolves its collaborators from the Autofac container. With continueMigrationProcess
        /// set, polling starts at once for a migration that Process did not start.
        /// </summary>
        public MultiServerController(IContainer container, Configuration configuration, bool checkUsersOnly,
           UpdateUserDelegate callback = null, bool continueMigrationProcess = false) : base(configuration)
        {
            IGrpcClientsFactory grpClientFactory = container.Resolve<IGrpcClientsFactory>();

            this._primaryMigrationServiceClient = grpClientFactory.BuildPrimaryMigrationServiceClient();
            this._serviceCaller = container.Resolve<ISafeServiceCaller>();
            this._migrationProcessRepository = container.Resolve<IMigrationProcessRepository>();
            this._eventsSubscriber = container.Resolve<IEventsSubscriber>();
            this._configurationPreprocessor = container.Resolve<IConfigurationPreprocessor>();

            MigrationRequestInProgress = false;

            _exportOnly = checkUsersOnly;
            _updateUserCallback = callback;
            if (continueMigrationProcess)
            {
                // First poll after 2.5 seconds, then every 2.5 seconds.
                _checkMigrationStatusTimer = new Timer(CheckMigrationProcessState, null, 2500, 2500);
            }

            _eventsSubscriber.StateChanged += this.EventsSubscriber_StateChanged;

            UserInfoProvider.SetUserContext(configuration.ApplicationName);
        }

        /// <summary>
        /// Events without an item id are ignored. Others report the user with remove set and the
        /// event's result status, which drops the user from CurrentlyProcessingUsers.
        /// </summary>
        private void EventsSubscriber_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e != null && !string.IsNullOrEmpty(e.ItemId))
            {
                try
                {
                    this.OnUpdateUserCallback(e.ItemId, true, e.ResultStatus);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Unable to complete user item success sync callback {0}. Error --> {1}", e.ItemId, ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns as soon as the start request is sent, and the outcome is handled in a
        /// continuation. Statistics are cleared and the configuration prepared before users are
        /// marked Waiting and the service is asked to start.
        /// </summary>
        public override void Process(string key)
        {
            base.Process(key);

            try
            {
                // Set first so that IsAlive reports alive during preparation and the start
                // request, whatever state the service holds.
                MigrationRequestInProgress = true;

                ClearStatistics(_configuration, true);

                _configuration.UseHybridDb = true;

                this._configurationPreprocessor.PrepareMigrationProcessDesktopVersion(this._configuration, this._configuration.LicenseKey, this._exportOnly);

                StartMigrationRequest migrationRequest = new StartMigrationRequest()
                {
                    MigrationId = _configuration.ApplicationName
                };

                // Ids of users flagged ProcessUser, taken by ImportName; in a system address book
                // run this is the single shared address book item.
                List<string> userIds = this.GetUserConfigurations().ToList().FindAll(u => u.ProcessUser).Select(u => u.ImportName).ToList();

                // Blocks for about ten seconds inside SetUserStatus before the start request is
                // sent.
                this.SetUserStatus(userIds, Constants.MigrationProcess_ProcessingStateStarted, MigrationState.Waiting);

                this._primaryMigrationServiceClient.Start(migrationRequest).ContinueWith((data) =>
                {
                    // If Start fails or returns false, no polling timer is created.
                    if (!data.IsFaulted && !data.IsCanceled && data.Result)
                    {
                        MigrationRequestInProgress = false; // ignore request - continue normal work - query service

                        // prepare db for incoming data
                        _dbAccess = DbAccessFactory.Create(_configuration, typeof(UserStatistics), Constants.UserConfigurationTableName, false, true, false);

                        // Polling begins only after the service accepts the start and _dbAccess
                        // exists, because the callback reads it.
                        _checkMigrationStatusTimer = new Timer(CheckMigrationProcessState, null, 2500, 2500);
                    }
                    else
                    {
                        // Cleared on failure too, so IsAlive goes back to querying the service.
                        MigrationRequestInProgress = false;

                        // data.Exception is null unless the task faulted, so a false result or a
                        // cancellation is logged without an exception.
                        _logger.Error(data.Exception, "Unable to start migration service.");
                    }
                    return;
                });
            }
            catch (Exception ex)
            {
                // Covers failures during preparation or while sending the request; errors inside
                // the continuation are not caught here.
                MigrationRequestInProgress = false;

                _logger.Error(ex, "Unable to start migration service.");
            }
        }

        /// <summary>
        /// Timer callback. It reports each InProgress entry the first time it is seen, with remove
        /// false and an Unspecified status; later ticks skip ids still in CurrentlyProcessingUsers.
        /// Example: if ids a and b are InProgress and a is already tracked, only b is reported.
        /// </summary>
        private void CheckMigrationProcessState(object state)
        {
            try
            {
                foreach (var provisioningEntry in _dbAccess.GetEntries(Constants.MigrationProcess_StateColumn, MigrationState.InProgress.ToString()))
                {
                    var userId = provisioningEntry.Id;

                    if (!CurrentlyProcessingUsers.ContainsKey(userId))
                    {
                        CurrentlyProcessingUsers.TryAdd(userId, userId);

                        this.OnUpdateUserCallback(userId, false, ResultStatus.Unspecified); // verify database 
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the timer keeps running, so a single failed read does not
                // end polling.
                _logger.Warn(ex, $"Error occurred while checking migration status. Error --> {ex.Message}");
            }
        }

        /// <summary>
        /// Writes the message and state for every given id in one bulk insert, then blocks the
        /// calling thread for ten seconds. It then notifies the callback once for the whole list
        /// with arguments (ids, false, true, 0).
        /// </summary>
        private void SetUserStatus(List<string> userIds, string message, MigrationState state)
        {
            DbAccessFactory.Create(_configuration, typeof(UserStatistics), false, true, false).BulkInsert(userIds,
                new Dictionary<string, object>
                {
                    {Constants.MigrationProcess_ProcessingStateMessageColumnName, message},
                    {Constants.MigrationProcess_StateColumn, state.ToString()}
                }, new UserStatistics());

            System.Threading.Thread.Sleep(10000);

            if (_updateUserCallback != null)
            {
                _updateUserCallback(userIds, false, true, 0);
            }
        }

        /// <summary>
        /// With whenState, only rows whose state column equals it are updated, for example only
        /// "InProgress" users; without it, no column filter is passed to BulkUpdate.
        /// </summary>
        public void UpdateAllUserStatus(string status, MigrationState state, string whenState = null)
        {
            IDbAccess dbAccess = DbAccessFactory.Create(_configuration, typeof(UserStatistics), false, true, false);

            if (whenState != null)
            {
                dbAccess.BulkUpdate(new Dictionary<string, object>
                {
                    { Constants.MigrationProcess_ProcessingStateMessageColumnName, status },
                    { Constants.MigrationProcess_StateColumn, state.ToString()}
                }, Constants.MigrationProcess_StateColumn, whenState);
            }
            else
            {
                dbAccess.BulkUpdate(new Dictionary<string, object>
                {
                    { Constants.MigrationProcess_ProcessingStateMessageColumnName, status },
                    { Constants.MigrationProcess_StateColumn, state.ToString() }
                }, null, null);
            }
        }

        /// <summary>
        /// Calls the callback with a one-item list. When remove is set, it then drops the id from
        /// CurrentlyProcessingUsers so that a later InProgress entry for the id is reported again.
        /// If the callback throws, the removal is skipped because control jumps to the catch.
        /// </summary>
        private void OnUpdateUserCallback(string userId, bool remove, ResultStatus status)
        {
            try
            {
                if (_updateUserCallback != null)
                {
                    _logger.Debug($"Update state for Id {userId}");

                    // ResultStatus is passed to the callback as its int value.
                    _updateUserCallback(new List<string> { userId }, remove, false, (int)status);
                }

                if (remove)
                {
                    CurrentlyProcessingUsers.TryRemove(userId, out _);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to complete user item callback {0} [{1}]. Error --> {2}", userId, userId, ex.Message);
            }
        }

        /// <summary>
        /// Clears the pending-request flag so IsAlive queries the service again, asks the service
        /// to stop this migration, then writes an empty string as the registry in-process flag. If
        /// the stop call throws, the error is logged and rethrown, and the registry flag is not
        /// written.
        /// </summary>
        public override void Stop()
        {
            try
            {
                MigrationRequestInProgress = false;

                _primaryMigrationServiceClient.Stop(_configuration.ApplicationName);

                RegistryHelper.WriteMigrationInProcessFlag(string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Unable to cancel migration. Error --> {ex.Message}");
                throw;
            }
        }

        public override void StopUser(string userId)
        {
            try
            {
                // Waits for the service call to finish, so a faulted call surfaces here as an
                // AggregateException.
                _primaryMigrationServiceClient.StopMigrationItem(new ItemToMigrate
                {
                    Id = userId,
                    MigrationProcessId = _configuration.ApplicationName
                }).Wait();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Unable to cancel migration item {userId} [{userId}]. Error --> {ex.Message}");
                throw;
            }
        }

        public override void RestartUser(string userId, string skipId = null, bool enableTrace = false)
        {
            try
            {
                // No Wait is applied here, unlike StopUser; skipId appears only in the log message
                // and is not sent to the service.
                _primaryMigrationServiceClient.RestartMigrateItem(new ItemToMigrate
                {
                    Id = userId,
                    MigrationProcessId = _configuration.ApplicationName,
                    EnableTrace = enableTrace
                });
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Unable to restart migration item {userId} [{userId}, {skipId}]. Error --> {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Merges the latest repository history entry with the service's extended state info.
        /// Throughput and user counts come from the history entry. Start time, completed time and
        /// volume cap state are copied only when the service call succeeded. With no history entry
        /// the service result is ignored and a fresh MigrationInfo is returned.
        /// </summary>
        public static MigrationInfo GetMigrationInfo(IMigrationProcessRepository repository, IPrimaryMigrationServiceClient service, ISafeServiceCaller serviceCaller,
            string domain, string applicationId)
        {
            MigrationInfo migrationInfo = new MigrationInfo();

            MigrationProcessHistoryEntry migrationProcessEntry = repository.GetLatestHistoryEntry(applicationId);
            ServiceCallResult<MigrationStateInfoExtended> migrationStateInfoResult = serviceCaller.GetMigrationStateInfoExtended(service, applicationId);


            if (migrationProcessEntry != null)
            {
                migrationInfo.AverageExport = migrationProcessEntry.AverageExport;
                migrationInfo.AverageImport = migrationProcessEntry.AverageImport;
                migrationInfo.AverageThroughput = migrationProcessEntry.AverageThroughput;
                migrationInfo.CurrentExport = migrationProcessEntry.CurrentExport;
                migrationInfo.CurrentImport = migrationProcessEntry.CurrentImport;
                migrationInfo.CurrentThroughput = migrationProcessEntry.CurrentThroughput;
                if (migrationStateInfoResult.State == ServiceCallState.Success)
                {
                    migrationInfo.CompletedTime = migrationStateInfoResult.Value.MigrationStateInfo.CompletedTime;
                    migrationInfo.StartTime = migrationStateInfoResult.Value.MigrationStateInfo.StartTime;
                    migrationInfo.VolumeCapState = migrationStateInfoResult.Value.VolumeCapState;
                }
                migrationInfo.CurrentUsers = migrationProcessEntry.CurrentUsers;
            }

            return migrationInfo;
        }

        public void UpdateMigrationProcessInfo()
        {
            if (!_serviceCallsFailed)
            {
                // Runs on a pool thread and returns immediately; the result replaces
                // _migrationInfo when done.
                Task.Run(new Action(this.GetMigrationProcessInfo));
            }
        }

        /// <summary>
        /// A system address book run yields one User item that uses the batch shared address book
        /// constant as both export and import name. Otherwise the resolved configurations are
        /// copied into an array, so later changes to the resolved list do not affect the returned
        /// items.
        /// </summary>
        private IEnumerable<UserConfiguration> GetUserConfigurations()
        {
            IList<UserConfiguration> items;

            if (SystemAddressBook)
            {
                UserConfiguration sabItem = new UserConfiguration(_configuration)
                {
                    ObjectType = UserType.User,
                    ExportName = Constants.BatchSharedAddressbookName,
                    ImportName = Constants.BatchSharedAddressbookName,
                };

                items = new[] { sabItem };
            }
            else
            {
                List<UserConfiguration> configurations = _configuration.ResolveUserConfigurations(_configuration.UserConfigurations, true);

                UserConfiguration[] snapshot = new UserConfiguration[configurations.Count];

                configurations.CopyTo(snapshot);

                items = snapshot;
            }

            return items;
        }

        /// <summary>
        /// On failure the previous snapshot is kept and the error is only logged.
        /// </summary>
        private void GetMigrationProcessInfo()
        {
            try
            {
                _migrationInfo = GetMigrationInfo(_migrationProcessRepository, _primaryMigrationServiceClient, _serviceCaller, _configuration.ImportDomain,
                    _configuration.ApplicationName);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Unable to read migration statistics. Error --> {ex.Message}");
            }
        }
        #endregion
    }
}
