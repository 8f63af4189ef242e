/*
 * Runs the migration of one user account for an abstract exporter whose subclasses do the actual
 * account and failed-item passes. ExecuteProcess drives the run: it clears caches, loads
 * statistics, checks the configuration and platform, gets the user's stable id from a short-lived
 * monitor, notifies the licence verifier, hands failed items to SQLite, then calls the subclass
 * hook once, or once per linked source export. A finally block records the status, end time and
 * duration, sends API telemetry and clears caches again. _user and _monitor are instance state
 * shared by these steps, SkipsIds is static and shared by all exporters, and the service getters
 * cache their resolved instance per exporter.
 */
using AutoMapper;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.FailedItems;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.LicenseV2;
using MelveVia.Grpc.Common.Models.Enums;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core
{
    public abstract partial class UserExporterBase : IUserExporter, IDisposable
    {
        /// <summary>
        /// Static, so a single logger serves every exporter instance and the static
        /// CleanupCacheFiles.
        /// </summary>
        protected static NLog.Logger _logger;

        /// <summary>
        /// Maps a skip item's id to its stored value; filled by ReportSkipItemOnCrash and never
        /// cleared here, so entries from earlier users stay for the life of the process.
        /// </summary>
        public static Dictionary<string, string> SkipsIds = new Dictionary<string, string>();

        #region Properties

        /// <summary>
        /// Set by ExecuteProcess; in a multiple-source run it is replaced by each linked export, so
        /// after the loop it holds the last export's configuration.
        /// </summary>
        protected UserConfiguration _user;
        /// <summary>
        /// The monitor for the main pass, created only after the licence step; callers use ?. on it
        /// because an exception before that point leaves it null.
        /// </summary>
        protected IImportMonitor _monitor;
        /// <summary>
        /// Null when the factory call failed; the multiple-source loop then skips per-export
        /// statistics synchronisation.
        /// </summary>
        protected IMultipleSourceAccountStatisticsSynchronizer _multipleSourceAccountStatisticsSynchronizer;
        protected Configuration _configuration;

        private bool _disposed;

        #endregion Properties

        protected UserExporterBase(Configuration configuration)
        {
            _configuration = configuration;
        }

        #region Methods

        /// <summary>
        /// Each call resolves the factory and builds a new monitor; init is true only for the one
        /// used to read the stable id.
        /// </summary>
        private IImportMonitor GetImportMonitor(UserStatistics stats, bool init = false) => DIProvider.Resolve<IImportMonitorFactory>().GetImportMonitor(_configuration, _user, stats, init);

        private IFailedItemManager _failedItemManager = null;

        /// <summary>
        /// Resolved on first use and reused for the rest of this exporter's life; the other two
        /// getters below work the same way.
        /// </summary>
        protected IFailedItemManager GetFailedItemManager() => _failedItemManager ?? (_failedItemManager = DIProvider.Resolve<IFailedItemManager>());

        private IFailedItemsProvider _failedIemStatsProvider = null;

        protected IFailedItemsProvider GetFailedItemProvider() => _failedIemStatsProvider ?? (_failedIemStatsProvider = DIProvider.Resolve<IFailedItemsProvider>());

        private IDataDispatcher _dataDispatcher = null;

        protected IDataDispatcher GetDataDispatcher() => _dataDispatcher ?? (_dataDispatcher = DIProvider.Resolve<IDataDispatcher>());

        private IMultipleSourceAccountStatisticsSynchronizer GetMultipleSourceAccountStatisticsSynchronizer()
        {
            try
            {
                // Any failure is logged and turned into null rather than ending the migration.
                return DIProvider.Resolve<IMultipleSourceAccountStatisticsSynchronizerFactory>().GetSynchronizer(_configuration);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error, could not init IMultipleSourceAccountStatisticsSynchronizer");
                return null;
            }
        }

        /// <summary>
        /// Called for RunMigration; ProcessAccountFailedItems below is called for every other
        /// migration type.
        /// </summary>
        protected abstract void ProcessAccount(UserStatistics statistics);

        protected abstract void ProcessAccountFailedItems(UserStatistics statistics);

        public virtual ResultStatus Process(UserConfiguration user)
        {
            return ExecuteProcess(user);
        }

        /// <summary>
        /// Runs one pass of the user's migration (process) and logs, under the exporter's name and
        /// the given activity, when it started, how long it took and the status it ended with.
        /// </summary>
        protected static ResultStatus ExecuteAndTrack(Func<UserConfiguration, ResultStatus> process, string activity, UserExporterBase exporter, UserConfiguration user)
        {
            // Trim removes the space left when the exporter is null or the activity is empty, e.g.
            // a null exporter with "retry" gives "retry".
            var name = $"{exporter?.GetType().Name} {activity}".Trim();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            _logger?.Info("{0} started for {1}", name, user?.ImportName);
            // Starts as Unknown, so if process throws, the finally logs Unknown and the exception
            // still propagates to the caller.
            ResultStatus status = ResultStatus.Unknown;
            try
            {
                status = process(user);
                return status;
            }
            finally
            {
                _logger?.Info("{0} finished for {1} in {2}: {3}", name, user?.ImportName, watch.Elapsed, status);
            }
        }

        /// <summary>
        /// Runs a pass over the account (action) with the default retry pattern: a pass that fails
        /// is run again after a back-off, and the last failure is thrown.
        /// </summary>
        protected void RetryWrapperFunc(Action action, UserStatistics statistics)
        {
            new RetryExecuterBase().Execute(() =>
            {
                // Checked at the start of every attempt, so a stop request raised between retries
                // prevents another pass.
                if (Controller.Stop)
                {
                    throw new NonRetryableException("Migration stopped");
                }
                action();
            }, $"Process account {_user?.ImportName}");
        }

        /// <summary>
        /// The migration of one user: statistics, licence check, the account pass and its results.
        /// </summary>
        protected ResultStatus ExecuteProcess(UserConfiguration user)
        {
            // Must be set first: ReportSkipItemOnCrash and everything below read _user.
            _user = user;
            string importName = _user.ImportName;

            if (_configuration.AutoRestartCrashedUsers)
            {
                // Runs outside the try, so an exception here leaves ExecuteProcess without setting
                // a status or running the finally block.
                ReportSkipItemOnCrash();
            }

            ResultStatus migrationStatus = ResultStatus.Unknown;

            UserStatistics statistics = null;

            // Default start time; the finally block measures the duration from it even when the
            // run fails.
            var exportStartTime = DateTime.UtcNow;

            try
            {
                // startup=true also clears the record, centralised object, failure and history
                // caches that the final cleanup keeps.
                CleanupCacheFiles(_configuration, _user.ImportName, true);

                statistics = StatisticsManager.GetUserStatistics(_configuration, importName);

                // If we are Migrating in MaaS and this is a first initiation of retry only mode resume the timestamp
                if (_configuration.MigrationType == Enums.MigrationType.RunFailedItemsOnly && !string.IsNullOrEmpty(statistics.ExportStartTime) && MigrationModeResolver.IsMaasMigrationMode)
                {
                    // Resumes the start time stored by an earlier run, so the measured duration
                    // covers the whole migration rather than only this retry pass.
                    exportStartTime = DateTime.ParseExact(statistics.ExportStartTime, "s", CultureInfo.CurrentCulture);
                }

                // Stored in the sortable "s" pattern so a later retry-only run can parse it back.
                statistics.ExportStartTime = exportStartTime.ToString("s");

                var replacementsTable = DomainReplacer.GetDomainReplacementsTable(_configuration);

                // Throws CoreExportException when no content type or group-like export type is
                // enabled; the general catch reports it as a failure.
                CheckValidObjectTypeConfiguration(_user, _configuration.IsDeprovisioningMode);

                CheckProceedPlatformMigration(_user, statistics);

                string userStableId = null;

                // The init monitor is used only for the stable id and is disposed at once; the
                // run's own monitor is created below without init.
                using (var monitor = GetImportMonitor(statistics, true))
                {
                    userStableId = monitor.GetUserStableId(_user);
                }

                // A LicenseException from any step of the run is reported by its own catch below,
                // with its own message.
                DIProvider.Resolve<IServerLicenseVerifier>().UserMigrationStarting(_configuration, _user.ImportName, userStableId, user.ExportObjectType, user.ObjectType, WorkerOptions.IsDesktop);

                GetFailedItemProvider().ToSqlite(_configuration, _user.ImportName, statistics);

                _monitor = GetImportMonitor(statistics);

                if (_configuration.ProgressStatsEnabled)
                {
                    // Each state change is then pushed through StatChanged to
                    // ManageHelper.SendManageData.
                    statistics.StateChanged += StatChanged;
                }

                statistics.UpdateStatus("Starting export process", MigrationState.InProgress);
                statistics.UpdateStatus("Processing account", MigrationState.InProgress);

                if (PlatformHelper.IsMultipleSourceMigration(_configuration, user))
                {
                    // Picks every enabled configuration with the same import name
                    // (case-insensitive) whose export and import object types match, ordered by
                    // ExportName so the exports always run in the same order.
                    var results = _configuration.UserConfigurations
                        .Where(o => string.Equals(o.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase)
                            && o.ProcessUser && o.ExportObjectType == o.ObjectType)
                        .OrderBy(o => o.ExportName)
                        .ToList();

                    if (results.Any())
                    {
                        _logger.Trace("Beginning to process {0} exports for target users with {1}", results.Count, user.ImportName);
                        _multipleSourceAccountStatisticsSynchronizer = GetMultipleSourceAccountStatisticsSynchronizer();
                        int i = 0;
                        string sourceAccount = string.Empty;
                        // Snapshot of the cumulative statistics after the previous export; it
                        // starts empty, so the first subtraction gives the first export's full
                        // counts.
                        var rollingStat = new UserStatistics();
                        foreach (var res in results)
                        {
                            _logger.Trace("Beginning to process {0} export for target user {1}", res.ExportName, res.ImportName);
                            // Update user
                            _user = res;
                            // The monitor is rebound to the current export and pre-processed
                            // before each pass, because one statistics object accumulates across
                            // all exports.
                            _monitor.User = res;
                            _monitor.PreProcess(statistics, true, true);
                            NLogContext.SetExportUserNameGlobalContext(res.ExportName);
                            statistics.UserExportName = res.ExportName;

                            // Only do folders once
                            _monitor.ProcessFolders = true;

                            switch (_configuration.MigrationType)
                            {
                                case Enums.MigrationType.RunMigration:
                                    ProcessAccount(statistics);
                                    break;

                                default:
                                    ProcessAccountFailedItems(statistics);
                                    break;
                            }

                            if (_multipleSourceAccountStatisticsSynchronizer != null)
                            {
                                // Example: after the first export statistics hold 100 items and
                                // rollingStat is empty, so 100 are synchronised; rollingStat is
                                // cloned at 100, and if the second export brings the total to 160
                                // only 60 are synchronised.
                                var exportedStatistics = _multipleSourceAccountStatisticsSynchronizer.SubtractStatistics(statistics, rollingStat);
                                if (exportedStatistics != null)
                                {
                                    exportedStatistics.UserExportName = res.ExportName;
                                    // The snapshot only advances when a difference was produced,
                                    // so a null result folds that export's counts into the next
                                    // difference.
                                    rollingStat = _multipleSourceAccountStatisticsSynchronizer.CloneStatistics(statistics);
                                    _multipleSourceAccountStatisticsSynchronizer.Synchronize(exportedStatistics);
                                }
                            }

                            sourceAccount = i == 0 ? res.ExportName : sourceAccount + ", " + res.ExportName;
                            i++;

                            // Runs once per export here, but only once in the single-source
                            // branch.
                            PostProcessComplete(statistics);

                            _logger.Trace("Completed process {0} export for target user {1}", res.ExportName, res.ImportName);
                        }
                        // Overwrites the per-export name with all names in processing order, e.g.
                        // "a, b".
                        statistics.UserExportName = string.Join(", ", results.Select(o => o.ExportName).ToList());

                        _logger.Trace("Completed to process exports for target users with {0}", user.ImportName);
                    }
                    else
                    {
                        // Caught by the general catch below, so the user ends as failed with this
                        // message.
                        throw new ConfigurationException("Account links cannot be found for multiple source mailboxes or is not enabled.");
                    }
                }
                else
                {
                    statistics.UserExportName = _user.ExportName;
                    switch (_configuration.MigrationType)
                    {
                        case Enums.MigrationType.RunMigration:
                            ProcessAccount(statistics);
                            break;

                        default:
                            ProcessAccountFailedItems(statistics);
                            break;
                    }

                    PostProcessComplete(statistics);
                }

                // Reached only when every step above finished without throwing.
                migrationStatus = UserStatistics.SetMigrationStatusSuccess(_configuration, statistics);
            }
            catch (LicenseException le)
            {
                var message = "User migration has failed. Error: " + le.Message;
                _logger.Error(le, "User migration has failed - no license available.");
                statistics?.UpdateStatus(message, MigrationState.Failed);
                migrationStatus = ResultStatus.UnknownException;
            }
            catch (Exception ex)
            {
                // While a stop is requested, any exception is reported as a user stop rather than
                // a failure.
                if (Controller.Stop)
                {
                    _logger.Warn("User migration has been stopped.");
                    statistics?.UpdateStatus("User migration has been stopped by the user", MigrationState.Stopped);
                    migrationStatus = ResultStatus.UserStoppedByUser;
                }
                else
                {
                    string errorMessage = string.Empty;
                    // Prefers the inner exception's message, since it usually names the underlying
                    // error rather than the wrapper.
                    if (ex.InnerException != null)
                    {
                        errorMessage = ex.InnerException.Message;
                    }
                    else
                    {
                        errorMessage = ex.Message;
                    }

                    // When ex is not a WebException the cast passes null; any response detail
                    // found is appended to the message.
                    string errorDetail = StringUtil.GetWebExceptionResponse(ex as System.Net.WebException);

                    if (!string.IsNullOrEmpty(errorDetail))
                    {
                        errorMessage = errorMessage + " " + errorDetail;
                    }

                    _logger.Error(ex, "User migration has failed. Error: {0}", errorMessage);
                    statistics?.UpdateStatus("User migration has failed. Error: " + errorMessage, MigrationState.Failed);

                    migrationStatus = ResultStatus.UnknownException;
                }
            }
            finally
            {
                // statistics is still null when the failure came before GetUserStatistics
                // returned, e.g. an empty import name rejected by CleanupCacheFiles.
                if (statistics != null)
                {
                    statistics.ResultStatus = migrationStatus;
                }

                // Runs on every outcome; _monitor is null when the run failed before it was
                // created.
                FinalLogging(statistics);

                var exportEndTime = DateTime.UtcNow;

                _logger.Info("Endtime {time}", exportEndTime);

                // With a resumed start time this span includes earlier runs, not just this pass.
                TimeSpan elapsedTime = exportEndTime.ToUniversalTime() - exportStartTime.ToUniversalTime();

                _logger.Info("Elapsed time {time}", elapsedTime);

                if (statistics != null)
                {
                    statistics.ExportEndTime = exportEndTime.ToString("s");
                    statistics.ExportDuration = DateTimeUtility.ToStringWithoutFractionalDigits(elapsedTime);
                }

                PostProcessUserTelemetry(statistics);

                // In MaaS mode the caches are left in place; elsewhere the startup=false cleanup
                // also clears the failed-item retry cache.
                if (!MigrationModeResolver.IsMaasMigrationMode)
                {
                    CleanupCacheFiles(_configuration, user.ImportName, false);
                }

                MemoryUtils.FlushMemory(true);
            }

            return migrationStatus;
        }

        /// <summary>
        /// Fires on every statistics state change while progress statistics are enabled.
        /// </summary>
        private void StatChanged(UserStatistics stats)
        {
            ManageHelper.SendManageData(_configuration, stats, null);
        }

        public static void CleanupCacheFiles(Configuration configuration, string importName, bool startup)
        {
            // These checks sit outside the try, so bad arguments throw to the caller, unlike
            // cleanup errors.
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsEmpty(importName, "importName");

            try
            {
                // Locations are cleaned in order; an exception in one is logged as a warning and
                // skips all the remaining ones, including the temp file deletion.
                CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetDataCacheLocation(configuration.ApplicationName, importName), importName, false);
                CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetDataLocation(configuration.ApplicationName, importName), importName, false);
                CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetObjectCacheLocation(configuration.ApplicationName, importName), importName, false);
                if (startup)
                {
                    CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetDocumentRecordCacheLocation(configuration.ApplicationName, importName, false), importName, true);
                    CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName, importName), importName, true);
                    CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetItemResultFailureCacheLocation(configuration.ApplicationName, importName), importName, true);
                    CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetHistoryCacheLocation(configuration.ApplicationName, importName), importName, true);
                }
                else
                {
                    CacheCleaner.CleanupNamedCacheFiles(configuration.StorageContext.Database.GetFailedItemRetryCacheLocation(configuration.ApplicationName, importName), importName, false);
                }

                // File.Delete does not throw when the file itself is absent.
                File.Delete(configuration.StorageContext.Database.GetTempNsfLocation(configuration.ApplicationName, importName));
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to cleanup cache files: {0}", ex.Message);
            }
        }


        /// <summary>
        /// Saving the restart skip first means it is included in the load below, so it reaches
        /// SkipsIds in the same call.
        /// </summary>
        private void ReportSkipItemOnCrash()
        {
            // Check if the app got restarted
            if (WorkerOptions.IsRestarted && !string.IsNullOrEmpty(WorkerOptions.SkipId))
            {
                var skip = new InternalSkipItem(_configuration, _user.ImportName, WorkerOptions.SkipId);
                skip.Value = "Restart recovery";
                skip.Save(true);
            }

            var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalSkipItem), _user.ImportName, true, false, false);
            // Reads every stored skip entry whose UserId equals this user's import name.
            var ids = dbAccess.GetEntries(nameof(InternalSkipItem.UserId), _user.ImportName);
            var skipped = ids.Select(o => new InternalSkipItem(_configuration, _user.ImportName, o.Id));

            // Preload all skipped items for future checks
            foreach (var skip in skipped)
            {
                // Load fills Value from storage before it is copied into the shared dictionary.
                skip.Load();

                // SkipsIds is static and shared by all exporters in the process; an id loaded twice,
                // for example for a second user with the same skip, takes the latest value.
                lock (SkipsIds)
                {
                    SkipsIds[skip.Id] = skip.Value;
                }

                _logger.Info("User migration skip found: {0}", skip.Id);
            }
        }

        protected void ProcessFailedItemsNotSupported()
        {
            // Always throws, so a subclass that calls it turns a failed-items pass into a
            // configuration failure.
            throw new ConfigurationException("This method has been deprecated, kindly retry by using ObjectIds Input (GroupId) in the export mailbox item.");
        }

        private static void CheckValidObjectTypeConfiguration(UserConfiguration o, bool deprovisionment)
        {
            // Passes when the user is enabled and either a content flag is set, Google Chat is set
            // in deprovisioning mode, or the export type is Group, MicrosoftTeam, UnifiedGroup or
            // DistributionList; e.g. ProcessUser true with every flag false and type Group passes,
            // while ProcessUser false always throws.
            if (o.ProcessUser && (o.ProcessCalendar || o.ProcessContacts || o.ProcessDocuments || o.ProcessMail || o.ProcessSites || o.ProcessTasks || o.ProcessNotes || o.ProcessChannels || (deprovisionment && o.ProcessGoogleChat) ||
                o.ExportObjectType == UserType.Group || o.ExportObjectType == UserType.MicrosoftTeam || o.ExportObjectType == UserType.UnifiedGroup || o.ExportObjectType == UserType.DistributionList))
            {
            }
            else
            {
                throw new CoreExportException("User data cannot be exported, the configuration file maybe out-of-date.");
            }
        }
        #endregion Methods

        #region Abstract Methods

        /// <summary>
        /// Called after the object-type check and before any monitor exists, so a throw here ends
        /// the run with statistics loaded but no monitor.
        /// </summary>
        protected abstract void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics);

        #endregion Abstract Methods

        #region Statistics and Monitor

        private void FinalLogging(IUserStatistics statistics)
        {
            // Gives the monitor the final statistics on every outcome, including failures and
            // stops.
            _monitor?.PostProcess(statistics);
        }

        private void PostProcessUserTelemetry(UserStatistics statistics)
        {
            if (statistics == null)
            {
                return;
            }

            // Telemetry needs both SendMigrationData and SendApiStats; either flag off stops it.
            if (!_configuration.SendMigrationData || !_configuration.SendApiStats)
            {
                return;
            }

            var apiStats = _monitor?.GetApiStats();
            if (apiStats != null)
            {
                // The mapping replaces UserId and UserExportName with their MD5 values, so those
                // fields are sent hashed rather than as given.
                var congfig = new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<UserStatistics, MappedUserStatistics>()
                        .ForMember(dest => dest.UserId, opt => opt.MapFrom(src => StringUtil.MD5(src.UserId, false)))
                        .ForMember(dest => dest.UserExportName, opt => opt.MapFrom(src => StringUtil.MD5(src.UserExportName, false)));
                });

                // The mapper configuration is rebuilt on each call; it is used for one mapping
                // only.
                IMapper mapper = congfig.CreateMapper();

                var aps = new ApiStatistics()
                {
                    DomainName = _configuration.ImportDomain,
                    LicenseKey = _configuration.LicenseKey,
                    ApiStats = apiStats,
                    UserStatistics = mapper.Map<MappedUserStatistics>(statistics),
                    ImportPlatform = _configuration.MigrationPlatformImport.ToString(),
                    ExportPlatform = _configuration.MigrationPlatform.ToString()
                };
                // Sent only when the monitor produced API stats; without them nothing is
                // dispatched.
                GetDataDispatcher().Send<ApiStatistics>(aps, Constants.Urls.Portal.PLATFORM_API_STATS, false);
            }
        }

        private void PostProcessComplete(IUserStatistics statistics)
        {
            // Lets the monitor finish one export's pass before the next export or the final
            // logging.
            _monitor?.PostExportComplete(statistics);
        }

        #endregion Statistics and Monitor

        #region Dispose

        /// <summary>
        /// Suppressing finalisation is enough because Dispose(true) already releases the monitor.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing once _disposed is set; only the run's monitor is released
        /// here, since the init monitor was disposed by its using block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _monitor?.Dispose();
                }
                _disposed = true;
            }
        }

        #endregion Dispose
    }
}
