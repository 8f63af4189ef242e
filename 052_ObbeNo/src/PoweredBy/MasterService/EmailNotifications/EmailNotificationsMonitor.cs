using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using EmailNotificationType = PoweredBy.DataAccess.Models.EmailNotificationType;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.MasterService.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.EmailNotifications
{
    public partial class EmailNotificationsMonitor : IEmailNotificationsMonitor
    {
        private readonly IEmailNotificationsManager _emailNotificationsManager;
        private readonly IMasterEventsManager _eventsManager;
        private readonly IEmailBuilder _emailBuilder;
        private readonly IMigrationProcessInternalRepository _migrationProcessInternalRepository;
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IEmailSender _emailSender;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IPlatformConnectionFilesManager _platformConnectionFilesManager;
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly PoweredBy.DataAccess.IConnectionFactory _connectionFactory;

        /// <summary>
        /// This is keyed by notification id and holds one cancellation source per scheduled
        /// notification.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _scheduledEmailNotificationSourcesDict = new();
        private readonly Dictionary<string, ItemProgressState> _migrationSummaryEmailNotificationsDict = new();
        // [migrationId, lock] used to work with _migrationItemEmailNotifications
        private readonly ConcurrentDictionary<string, object> _migrationStatisticsEmailNotificationLocksDict = new();
        // [migrationId, list of item name] 
        private readonly ConcurrentDictionary<string, List<string>> _alreadySendItemMigrationStatisticsDict = new();
        // [migrationId, PendingMigrationState]
        private readonly ConcurrentDictionary<string, PendingMigrationState> _migrationItemEmailNotificationProjectConfigDict = new();
        // [migrationId, PendingMigrationState]
        private readonly ConcurrentDictionary<string, PendingMigrationState> _migrationItemCompletedEmailNotificationProjectConfigDict = new();

        public EmailNotificationsMonitor(
            IEmailNotificationsManager manager,
            IMasterEventsManager eventsManager,
            IEmailBuilder emailBuider,
            IMigrationProcessInternalRepository migrationProcessInternalRepository,
            IMigrationItemRepository migrationItemRepository,
            IProjectRepository projectRepository,
            IEmailSender emailSender,
            IConnectionConfigurationHelper connectionConfigurationHelper,
            IProjectConnectionRepository projectConnectionRepository,
            IStorageLocationManager storageLocationManager,
            IPlatformConnectionFilesManager platformConnectionFilesManager,
            PoweredBy.DataAccess.IConnectionFactory connectionFactory)
        {
            _emailNotificationsManager = manager ?? throw new ArgumentNullException(nameof(manager));
            _eventsManager = eventsManager ?? throw new ArgumentNullException(nameof(eventsManager));
            _emailBuilder = emailBuider ?? throw new ArgumentNullException(nameof(emailBuider));
            _migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _emailSender = emailSender ?? throw new ArgumentNullException(nameof(emailSender));
            _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _platformConnectionFilesManager = platformConnectionFilesManager ?? throw new ArgumentNullException(nameof(platformConnectionFilesManager));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        }

        private static readonly NLog.Logger zc = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Setup runs on the thread pool. Errors are logged inside Initialize, so this task does
        /// not fault on them.
        /// </summary>
        public async Task InitializeAsync()
        {
            await Task.Run(Initialize);
        }

        private void Initialize()
        {
            try
            {
                var logger = zc;
                logger.Trace("Initialize - Start");

                // Cleanup comes first, before any timers or event handlers can create new
                // notification folders.
                CleanTempFolder();
                // scheduled email notification
                ScheduleEmailNotifications();

                // migration summary email notification
                // subscribe to MigrationProgressCahngedEvent
                _eventsManager.OnMigrationProgressChangedEvent += eventsManager_OnMigrationProgressCahngedEvent;
                // subscribe to MigrationStartEvent
                _eventsManager.OnMigrationStartEvent += _eventsManager_OnMigrationStartEvent;
                // subscribe to MigrationCompletedEvent
                _eventsManager.OnMigrationCompletedEvent += _eventsManager_OnMigrationCompletedEvent;

                // migration item summary email notification
                // subscribe to OnMigrationItemCompletedEvent
                _eventsManager.OnMigrationItemCompletedEvent += _eventsManager_OnMigrationItemCompletedEvent;
                // subscribe to OnMigrationFailedEvent
                _eventsManager.OnMigrationFailedEvent += _eventsManager_OnMigrationFailedEvent;
                logger.Trace("Initialize - Stop");
            }
            catch (Exception ex)
            {
                zc.Error(ex, "Initialize - Error");
            }
        }

        private void ScheduleEmailNotifications()
        {
            try
            {
                // Get with a null id loads notifications of all projects, and only the scheduled
                // type is kept. A null result schedules nothing.
                var emailNotifications = _emailNotificationsManager.Get((Guid?)null)?
                    .FindAll(x => x.Type == EmailNotificationType.ScheduledEmailNotification)?
                    .Cast<ScheduledEmailNotificationModel>()
                    .ToList();

                // email notification scheduling
                emailNotifications?.ForEach(ScheduleEmailNotification);
            }
            catch (Exception ex)
            {
                zc.Error(ex, "ScheduleEmailNotifications - Error");
            }
        }

        private void ScheduleEmailNotification(ScheduledEmailNotificationModel e)
        {
            // A notification is scheduled only when it is enabled and at least one of its
            // schedules is enabled. Otherwise nothing is queued, and any earlier timer for it is
            // left as it is.
            if (e.Enable && e.Data.Schedules.Any(x => x.Enable))
            {
                // LocalTimeZone is an offset in minutes that is subtracted from UTC, and null
                // counts as 0. For example, -120 moves the clock two hours ahead of UTC. Every day
                // and hour comparison below uses this shifted clock.
                var dateTimeNow = DateTime.UtcNow.AddMinutes(-(e.LocalTimeZone ?? 0));
                var currentDay = dateTimeNow.DayOfWeek;
                var currentTime = dateTimeNow.TimeOfDay;
                var schedulesOrderByDay = e.Data.Schedules.Where(x => x.Enable)
                    .Where(x => x.Day >= currentDay)
                    .ToList()
                    .OrderBy(x => x.Day);

                var added = false;
                foreach (var schedule in schedulesOrderByDay)
                {
                    // same day - today
                    if (currentDay == schedule.Day)
                    {
                        if (currentTime < TimeSpan.FromHours(schedule.Hour.Key))
                        {
                            var time = TimeSpan.FromHours(schedule.Hour.Key) - currentTime;
                            ScheduleEmailNotification(e.Id, e.ProjectId, time);
                            zc.Trace($"ScheduleEmailNotification for [{e.ProjectId}] in {time.TotalSeconds}");
                            added = true;
                            break;
                        }

                        // Today's slot has already passed, so later days this week are tried next.
                        continue;
                    }

                    // another day
                    if (currentDay < schedule.Day)
                    {
                        // This works out to the day difference plus the schedule hour minus the
                        // time of day. For example, Monday 10:00 with a slot on Wednesday at 9
                        // gives 2 days + 9h - 10h = 47h.
                        var time = dateTimeNow.AddDays((int)schedule.Day - (int)currentDay).AddHours(schedule.Hour.Key) - dateTimeNow - currentTime;
                        ScheduleEmailNotification(e.Id, e.ProjectId, time);
                        zc.Trace($"ScheduleEmailNotification for [{e.ProjectId}] in {time.TotalSeconds}");
                        added = true;
                        break;
                    }
                }

                // No slot is left this week, so the earliest enabled day up to and including today
                // is taken from next week. A slot for today whose hour has passed therefore fires
                // in about 7 days.
                if (!added)
                {
                    var schedule = e.Data.Schedules
                        .Where(x => x.Enable)
                        .Where(x => x.Day <= currentDay)
                        .ToList()
                        .OrderBy(x => x.Day).FirstOrDefault();

                    if (schedule != null)
                    {
                        // The +7 moves to next week. For example, Friday (5) 12:00 with a slot on
                        // Monday (1) at 8 gives 1 + 7 - 5 = 3 days + 8h - 12h = 68h.
                        var time = dateTimeNow.AddDays((int)schedule.Day + 7 - (int)currentDay).AddHours(schedule.Hour.Key) - dateTimeNow - currentTime;
                        ScheduleEmailNotification(e.Id, e.ProjectId, time);
                        zc.Trace($"ScheduleEmailNotification for [{e.ProjectId}] in {time.TotalSeconds}");

                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one pending timer per notification id. The old source is cancelled before
        /// the new one is stored, so a reschedule never leaves two timers sending.
        /// </summary>
        private void ScheduleEmailNotification(int emailNotificationId, Guid projectId, TimeSpan time)
        {
            // delete previous schedule
            if (_scheduledEmailNotificationSourcesDict.TryRemove(key: emailNotificationId, out var taskToCancel))
            {
                taskToCancel?.Cancel();
            }

            // reinitialize new schedule
            var taskCancellationSource = new CancellationTokenSource();
            // If another thread adds the same id between the remove and this add, TryAdd fails and
            // no timer is started by this call.
            if (_scheduledEmailNotificationSourcesDict.TryAdd(key: emailNotificationId, value: taskCancellationSource))
            {
                // The continuation gets the same token, so a cancel during the delay stops the
                // send from running at all.
                var _ = Task.Delay(time, taskCancellationSource.Token).ContinueWith(async (task) =>
                {
                    try
                    {
                    var data = await GetScheduleSummaryDataAsync(projectId);
                    // With no summary data nothing is sent and no next run is scheduled from here.
                    if (data != null)
                    {
                        var message = data.Message;
                        _emailSender.SendNotificationEmailAsync(data.Connection, message);
                        // schedule next
                        ScheduleEmailNotifications();
                    }
                    else
                    {
                        zc.Warn("Email message wasn't prepared.");
                    }
                    }
                    catch (Exception ex)
                    {
                        zc.Error(ex, "ScheduleEmailNotification - Error");
                        // schedule next
                        ScheduleEmailNotifications();
                    }
                }, taskCancellationSource.Token);
            }
        }

        #region MigrationSummaryEmailNotification
        private void _eventsManager_OnMigrationCompletedEvent(object sender, MigrationCompletedEventArgs e)
        {
            try
            {
                zc.Trace("OnMigrationCompleted - Start");
                // Completion is turned into a synthetic 100% progress event, so the summary path
                // sees the final state exactly once.
                var data = new MigrationProgressChangedEventArgs(100)
                {
                    Configuration = e.Configuration,
                    DomainName = e.DomainName,
                    ProjectId = e.ProjectId,
                    ConfigurationName = e.ConfigurationName,
                    MigrationId = e.MigrationId,
                    ElapsedTime = e.ElapsedTime
                };
                SendMigrationSummaryEmailAfter100Percent(data, null);

                // Per-migration item state is dropped only after the final summary has been sent.
                _migrationStatisticsEmailNotificationLocksDict.TryRemove(e.MigrationId, out var _);
                _alreadySendItemMigrationStatisticsDict.TryRemove(e.MigrationId, out var _);
                zc.Trace($"_eventsManager_OnMigrationCompletedEvent - clean data of migrationId [{e.MigrationId}]");

                // Cancelling the source stops the recurring item-digest timers for this migration.
                // Removing the entry makes any timer that is still pending find no config and
                // stop.
                if (_migrationItemEmailNotificationProjectConfigDict.TryRemove(e.MigrationId, out var pItem))
                {
                    pItem.GetCancellationTokenSource().Cancel();
                }

                if (_migrationItemCompletedEmailNotificationProjectConfigDict.TryRemove(e.MigrationId, out var pItemCompleted))
                {
                    pItemCompleted.GetCancellationTokenSource().Cancel();
                }

                _ = _migrationSummaryEmailNotificationsDict.Remove(e.MigrationId);
            }
            catch (Exception ex)
            {
                zc.Error(ex, "OnMigrationCompleted - Error");
            }
        }

        private void eventsManager_OnMigrationProgressCahngedEvent(object sender, MigrationProgressChangedEventArgs e)
        {
            try
            {
                zc.Trace($"OnMigrationProgressChanged - migrationId [{e.MigrationId}] [{e.CompletedProgressInPercent}] - Start");
                // 100% is left to the completed event, so values of 100 or more are ignored here,
                // and the summary is not sent twice.
                if (e.CompletedProgressInPercent < 100) // skip if someone send progress > 100%.
                {
                    SendMigrationSummaryEmailAfter100Percent(e, null);
                }
            }
            catch (Exception ex)
            {
                zc.Error(ex, "OnMigrationProgressChanged - Error");
            }
        }

        /// <summary>
        /// Notification manager should reload data from repository by id and check on isEnabled after email notification updating
        /// </summary>
        /// <summary>
        /// Sends the project's schedule summary e-mail now. With checkIsEnabled, it is sent only
        /// when the project has an enabled scheduled e-mail notification.
        /// </summary>
        public async Task SendScheduleSummaryEmailAsync(Guid projectId, bool checkIsEnabled = false)
        {
            try
            {
                if (checkIsEnabled)
                {
                    var enabled = _emailNotificationsManager.Get((Guid?)projectId)?
                        .Any(x => x.Type == EmailNotificationType.ScheduledEmailNotification && x.Enable) ?? false;
                    if (!enabled)
                    {
                        zc.Trace($"SendScheduleSummaryEmail for [{projectId}] skipped: no enabled scheduled notification.");
                        return;
                    }
                }

                var data = await GetScheduleSummaryDataAsync(projectId);
                if (data == null)
                {
                    zc.Warn("Email message wasn't prepared.");
                    return;
                }

                var message = data.Message;
                await _emailSender.SendNotificationEmailAsync(data.Connection, message);
            }
            catch (Exception ex)
            {
                zc.Error(ex, "SendScheduleSummaryEmail - Error");
            }
        }

        public async Task ReloadEmailTemplateAsync(int id)
        {
            await Task.Run(() => ReloadEmailTemplateById(id));
        }

        private void ReloadEmailTemplateById(int id)
        {
            try
            {
                zc.Trace($"ReloadTemplate for [{id}] - Start.");
                // The cache is refreshed before the read, so Get returns the updated settings.
                _emailNotificationsManager.ReloadInCache(id);
                var emailNotification = _emailNotificationsManager.Get(id);
                if (emailNotification != null)
                {
                    if (emailNotification is ScheduledEmailNotificationModel)
                    {
                        // delete scheduling for reloded notification
                        if (_scheduledEmailNotificationSourcesDict.TryRemove(key: id, out var taskToCancel))
                        {
                            taskToCancel?.Cancel();
                        }
                        // schedule again
                        ScheduleEmailNotification(emailNotification as ScheduledEmailNotificationModel);
                    }
                    else if (emailNotification is MigrationItemFailedNotificationModel item)
                    {
                        // Pending entries are matched by the notification id stored in
                        // GetMigrationId, not by the dictionary key (the migration id).
                        var projectItemConfigKV = _migrationItemEmailNotificationProjectConfigDict.FirstOrDefault(x => x.Value.GetMigrationId() == item.Id);
                        if (projectItemConfigKV.Key != null)
                        {
                            // A pending digest is dropped when the notification is disabled or its
                            // delay has changed. An unchanged delay keeps the running timer.
                            if (!item.Enable || projectItemConfigKV.Value.GetDelayMinutes() != item.Data.Delay.TimeMin)
                            {
                                projectItemConfigKV.Value.GetCancellationTokenSource().Cancel();
                                _ = _migrationItemEmailNotificationProjectConfigDict.TryRemove(projectItemConfigKV.Key, out var _);
                            }
                        }
                    }
                    else if (emailNotification is MigrationItemCompletedEmailNotificationModel itemCompleted)
                    {
                        var projectItemConfigKV = _migrationItemCompletedEmailNotificationProjectConfigDict.FirstOrDefault(x => x.Value.GetMigrationId() == itemCompleted.Id);
                        if (projectItemConfigKV.Key != null)
                        {
                            if (!itemCompleted.Enable || projectItemConfigKV.Value.GetDelayMinutes() != itemCompleted.Data.Delay.TimeMin)
                            {
                                projectItemConfigKV.Value.GetCancellationTokenSource().Cancel();
                                _ = _migrationItemCompletedEmailNotificationProjectConfigDict.TryRemove(projectItemConfigKV.Key, out var _);
                            }
                        }
                    }
                }
                zc.Trace($"ReloadTemplate for [{id}] - End.");
            }
            catch (Exception ex)
            {
                zc.Error(ex, "ReloadTemplate - Error");
            }
        }
        #endregion MigrationSummaryEmailNotification

        #region MigrationItemEmailNotification
        /// <summary>
        /// This is a self-repeating digest. After each delay it sends the items gathered since the
        /// last send and then re-arms itself. The loop ends only when the token is cancelled or the
        /// migration's entry is removed.
        /// </summary>
        private void SendMigrationItemEmailNotificationIfNeed(MigrationItemCompletedEventArgs e, ConcurrentDictionary<string, PendingMigrationState> emailNotificationDictionary,
            Func<EmailNotificationModel, BaseMigrationDataEventArgs, List<string>, Task<EmailNotification>> messageBuilder)
        {
            try
            {
                if (!IsMigrationImportSupported(e.Configuration.MigrationPlatformImport))
                {
                    return;
                }

                // A missing entry means the migration has completed or the notification was
                // disabled or changed on reload, so the loop stops here.
                if (!emailNotificationDictionary.ContainsKey(e.MigrationId))
                {
                    zc.Warn("Hasn't configs for migrationId [{0}]", e.MigrationId);
                    return;
                }

                var projectNotifications = emailNotificationDictionary[e.MigrationId];
                zc.Trace("Start delay before sending item notification in {0} to migrationId [{1}]", projectNotifications.GetDelayMinutes(), e.MigrationId);

                // The delay is read from the stored state on every round, so a round always uses
                // the delay that was current when it was armed.
                var t = Task.Delay(TimeSpan.FromMinutes(projectNotifications.GetDelayMinutes()), projectNotifications.GetCancellationTokenSource().Token)
                    .ContinueWith((task) =>
                {
                    zc.Debug("Sending item notification after delay.");

                    // Item notification should contain only items, which were lack in tast notification
                    SendMigrationItemEmailNotification(e, projectNotifications, messageBuilder);

                    // This re-arms itself with the same event args, so later rounds report using
                    // the first item's event data.
                    SendMigrationItemEmailNotificationIfNeed(e, emailNotificationDictionary, messageBuilder);
                }, projectNotifications.GetCancellationTokenSource().Token);
            }
            catch (Exception ex)
            {
                zc.Error(ex, "SendMigrationItemEmailNotificationIfNeed - Error", ex.Message);
            }
        }

        private void SendMigrationItemEmailNotification(BaseMigrationDataEventArgs e, PendingMigrationState projectNotifications,
            Func<EmailNotificationModel, BaseMigrationDataEventArgs, List<string>, Task<EmailNotification>> messageBuilder)
        {
            try
            {
                if (!IsMigrationImportSupported(e.Configuration.MigrationPlatformImport))
                {
                    return;
                }

                zc.Trace("SendMigrationItemEmailNotification - Start");
                var emailNotification = _emailNotificationsManager.Get(projectNotifications.GetMigrationId());
                // The list is copied before the matching names are removed. Names added while the
                // email is being built stay in the list for the next round.
                var completedItemNames = projectNotifications.GetSentItems().ToList();
                projectNotifications.GetSentItems().RemoveAll(completedItemNames.Contains);

                // An empty round sends nothing but still re-arms, so the loop continues until it
                // is cancelled.
                if (completedItemNames.Any())
                {
                    // The gathered names are already removed at this point, so a missing
                    // notification model drops them without sending.
                    if (emailNotification == null)
                    {
                        zc.Trace($"SendMigrationItemEmailNotification - No valid EmailNotificationModel for {e.MigrationId} migration in project {e.ProjectId}. Notification id: {projectNotifications.GetMigrationId()}");
                        return;
                    }

                    var task = messageBuilder(emailNotification, e, completedItemNames);
                    // This blocks the timer continuation until the message builder finishes.
                    var emailMessage = task.Result;
                    _emailSender.SendNotificationEmailAsync(e.Configuration, emailMessage);
                    zc.Trace($"SendMigrationItemEmailNotification - Send email at {DateTime.Now}");
                }
                else
                {
                    zc.Trace($"SendMigrationItemEmailNotification - Skip sending. All messages were sent before (Configuration Delay={projectNotifications.GetDelayMinutes()}).");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings only, and the caller still re-arms the next
                // round.
                zc.Warn(ex, "SendMigrationItemEmailNotification - Error");
            }
        }

        #endregion MigrationItemEmailNotification

        /// <summary>
        /// This throws if the project is missing or its first project connection has no destination
        /// connection. Only the first connection returned is used.
        /// </summary>
        private mireza.Migration.Core.Configuration PrepareConfiguration(Guid projectId, EmailNotificationType notificationType)
        {
            var projectEntry = _projectRepository.GetById(projectId) ?? throw new InvalidOperationException($"Project with id [{projectId}] not found.");
            var destinationConnection = _projectConnectionRepository.GetProjectConnectionsByProjectId(projectId)?.FirstOrDefault();

            if (destinationConnection?.DestinationConnectionId == null)
            {
                throw new InvalidOperationException($"Project with id [{projectId}] has no configured destination connection.");
            }

            // The result is a per-project, per-type subfolder of the email notification data
            // folder, in the form "<folder>/<projectId>/<notificationType>". CleanTempFolder
            // deletes the parent folder at start-up.
            var applicationName = $"{mireza.Grpc.Flags.EmailNotificationDataFolderName}{Path.DirectorySeparatorChar}{projectId}{Path.DirectorySeparatorChar}{notificationType}";

            var configuration = _connectionConfigurationHelper.MergeConnectionToConfiguration(destinationConnection.DestinationConnectionId.Value);
            configuration.ApplicationName = applicationName;
            configuration.StorageLocation = mireza.Common.StorageLocation.Database;
            configuration.StorageLocationFolder = _storageLocationManager.GetCommonApplicationFolder();
            configuration.MultiServerMigration = true;
            // The platform's database (and the Redis its settings name), as the primary's other configurations have it.
            configuration.SqlConnectionString = _connectionFactory.ConnectionString;
            configuration.DatabaseProvider = _connectionFactory.DatabaseProvider;
            configuration.CustomerId = projectEntry.CustomerId;
            configuration.MigrationHistoryLocation = mireza.Common.DatabasePlatform.SQLite; // not Redis: no history goes to the shared history server
            configuration.UseHybridDb = true;
            // The storage context is initialised only after all storage settings above are set,
            // and the folders are created after that.
            configuration.InitStorageContext();

            mireza.Migration.Core.FolderStructure.CreateRequiredFolders(configuration);

            _platformConnectionFilesManager.SynchronizeConnectionFilesToTest(
                destinationConnection.DestinationConnectionId.Value,
                configuration,
                projectEntry.CustomerId,
                applicationName,
                mireza.Migration.Core.PlatformType.EmailNotitfication,
                mireza.Common.InstanceHelper.GetInstanceId()
            );

            return configuration;
        }

        /// <summary>
        /// This runs at start-up before any scheduling, so leftover temporary data from an earlier
        /// run is removed before new folders are created.
        /// </summary>
        private void CleanTempFolder()
        {
            try
            {
                var emailNotificationFolder = Path.Combine(_storageLocationManager.GetCommonApplicationFolder(), mireza.Grpc.Flags.EmailNotificationDataFolderName);
                DeleteEmailNotificationFolder(emailNotificationFolder);
            }
            catch (Exception ex)
            {
                zc.Error(ex, "Error cleaning up temporary logs due to");
            }
        }

        /// <summary>
        /// A blank path or a missing folder is a no-op. A delete failure, such as a locked file, is
        /// logged and does not stop initialisation.
        /// </summary>
        private static void DeleteEmailNotificationFolder(string applicationFolderPath)
        {
            if (string.IsNullOrWhiteSpace(applicationFolderPath))
            {
                return;
            }

            try
            {
                if (Directory.Exists(applicationFolderPath))
                {
                    Directory.Delete(applicationFolderPath, recursive: true);
                }
            }
            catch (Exception ex)
            {
                zc.Warn(ex, "Unable to delete folder {0}.", applicationFolderPath);
            }
        }

        /// <summary>
        /// Extract-and-compare, record-only and pre-migration-check runs never produce item emails.
        /// Each skipped call logs a warning.
        /// </summary>
        private static bool IsMigrationImportSupported(mireza.Migration.Core.MigrationPlatformImport migrationPlatformImport)
        {
            // By name: this generation's MigrationPlatformImport has none of these actions.
            bool result = !new[] { "ExtractAndCompare", "CreateOnlyMigratorRecord", "PreMigrationChecks" }.Contains(migrationPlatformImport.ToString());
            if (!result)
            {
                zc.Warn("Email notification ignored for actions: CreateOnlyMigratorRecord, ExtractAndCompare and PreMigrationChecks.");
            }

            return result;
        }

        /// <summary>
        /// This holds the per-migration item-digest state: the delay, the notification id, the
        /// cancel source that owns the timer loop, and the item names waiting to be sent.
        /// </summary>
        internal sealed class PendingMigrationState
        {
            private int _delayMinutes;
            private int _migrationId;
            private CancellationTokenSource _cancellationTokenSource;
            private List<string> _sentItems;
            private bool _isActive;

            public int GetDelayMinutes()
            {
                return _delayMinutes;
            }

            public void SetDelayMinutes(int delayMinutes)
            {
                _delayMinutes = delayMinutes;
            }

            public int GetMigrationId()
            {
                return _migrationId;
            }

            public void SetMigrationId(int migrationId)
            {
                _migrationId = migrationId;
            }

            public CancellationTokenSource GetCancellationTokenSource()
            {
                return _cancellationTokenSource;
            }

            public void SetCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
            {
                _cancellationTokenSource = cancellationTokenSource;
            }

            public List<string> GetSentItems()
            {
                return _sentItems;
            }

            public void SetSentItems(List<string> sentItems)
            {
                _sentItems = sentItems;
            }

            public bool GetIsActive()
            {
                return _isActive;
            }

            public void SetIsActive(bool isActive)
            {
                _isActive = isActive;
            }
        }

        /// <summary>
        /// This holds the per-migration summary progress state used by the summary email path.
        /// </summary>
        internal sealed class ItemProgressState
        {
            private Stack<int> _percentHistory;
            private int _percent;
            private bool _isEnabled;

            public Stack<int> GetPercentHistory()
            {
                return _percentHistory;
            }

            public void SetPercentHistory(Stack<int> percentHistory)
            {
                _percentHistory = percentHistory;
            }

            public int GetPercent()
            {
                return _percent;
            }

            public void SetPercent(int percent)
            {
                _percent = percent;
            }

            public bool GetIsEnabled()
            {
                return _isEnabled;
            }

            public void SetIsEnabled(bool isEnabled)
            {
                _isEnabled = isEnabled;
            }
        }
    }
}
