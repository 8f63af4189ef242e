using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.MasterService.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EmailNotificationType = PoweredBy.DataAccess.Models.EmailNotificationType;

namespace PoweredBy.MasterService.EmailNotifications
{
    /// <summary>
    /// The migration events the monitor subscribes to in Initialize: a started migration arms the
    /// project's summary and item notifications, finished items are gathered for the item digests,
    /// progress sends the summary at each enabled stage, and a failed migration stops its timers.
    /// </summary>
    public partial class EmailNotificationsMonitor
    {
        /// <summary>
        /// The configuration (connection) a schedule summary is sent through and its message.
        /// </summary>
        private sealed class ScheduleSummaryData
        {
            public ScheduleSummaryData(mireza.Migration.Core.Configuration connection, EmailNotification message)
            {
                Connection = connection;
                Message = message;
            }

            public mireza.Migration.Core.Configuration Connection { get; }

            public EmailNotification Message { get; }
        }

        /// <summary>
        /// Builds the project's schedule summary from its scheduled notification, sent through the
        /// project's destination connection. Null when the project has no scheduled notification.
        /// </summary>
        private async Task<ScheduleSummaryData> GetScheduleSummaryDataAsync(Guid projectId)
        {
            var model = _emailNotificationsManager.Get((Guid?)projectId)?.OfType<ScheduledEmailNotificationModel>().FirstOrDefault();
            if (model == null)
            {
                zc.Trace($"No scheduled email notification for project [{projectId}].");
                return null;
            }

            var configuration = PrepareConfiguration(projectId, EmailNotificationType.ScheduledEmailNotification);
            var message = await _emailBuilder.BuildScheduledSummaryEmailAsync(model, projectId, configuration.ImportDomain, configuration.LicenseKey);
            return message == null ? null : new ScheduleSummaryData(configuration, message);
        }

        private void _eventsManager_OnMigrationStartEvent(object sender, BaseMigrationDataEventArgs e)
        {
            try
            {
                zc.Trace($"OnMigrationStart - migrationId [{e.MigrationId}] - Start");
                var notifications = _emailNotificationsManager.Get((Guid?)e.ProjectId) ?? new List<EmailNotificationModel>();

                var summary = notifications.OfType<MigrationSummaryEmailNotificationModel>().FirstOrDefault();
                var progressState = new ItemProgressState();
                progressState.SetPercentHistory(new Stack<int>());
                progressState.SetPercent(0);
                progressState.SetIsEnabled(summary != null && summary.Enable);
                lock (_migrationSummaryEmailNotificationsDict)
                {
                    _migrationSummaryEmailNotificationsDict[e.MigrationId] = progressState;
                }

                _migrationStatisticsEmailNotificationLocksDict.TryAdd(e.MigrationId, new object());
                _alreadySendItemMigrationStatisticsDict.TryAdd(e.MigrationId, new List<string>());

                var itemFailed = notifications.OfType<MigrationItemFailedNotificationModel>().FirstOrDefault(x => x.Enable);
                if (itemFailed != null)
                {
                    ArmItemNotification(_migrationItemEmailNotificationProjectConfigDict, e.MigrationId, itemFailed.Id, itemFailed.Data?.Delay?.TimeMin ?? 15);
                }

                var itemCompleted = notifications.OfType<MigrationItemCompletedEmailNotificationModel>().FirstOrDefault(x => x.Enable);
                if (itemCompleted != null)
                {
                    ArmItemNotification(_migrationItemCompletedEmailNotificationProjectConfigDict, e.MigrationId, itemCompleted.Id, itemCompleted.Data?.Delay?.TimeMin ?? 15);
                }
            }
            catch (Exception ex)
            {
                zc.Error(ex, "OnMigrationStart - Error");
            }
        }

        private static void ArmItemNotification(ConcurrentDictionary<string, PendingMigrationState> dictionary, string migrationId, int notificationId, int delayMinutes)
        {
            var state = new PendingMigrationState();
            state.SetMigrationId(notificationId);
            state.SetDelayMinutes(delayMinutes);
            state.SetCancellationTokenSource(new CancellationTokenSource());
            state.SetSentItems(new List<string>());
            state.SetIsActive(false);
            if (dictionary.TryRemove(migrationId, out var previous))
            {
                previous.GetCancellationTokenSource().Cancel();
            }

            dictionary[migrationId] = state;
        }

        /// <summary>
        /// A failed item goes to the failed-items digest, any other finished item to the
        /// completed-items digest; each item is gathered once per migration, and the first one
        /// starts the digest's timer loop.
        /// </summary>
        private void _eventsManager_OnMigrationItemCompletedEvent(object sender, MigrationItemCompletedEventArgs e)
        {
            try
            {
                bool failed = e.ResultStatus == MelveVia.Grpc.Common.Models.Enums.ResultStatus.Failed || e.ResultStatus == MelveVia.Grpc.Common.Models.Enums.ResultStatus.Failure || e.ResultStatus == MelveVia.Grpc.Common.Models.Enums.ResultStatus.Error;
                var dictionary = failed ? _migrationItemEmailNotificationProjectConfigDict : _migrationItemCompletedEmailNotificationProjectConfigDict;
                if (!dictionary.TryGetValue(e.MigrationId, out var state))
                {
                    return;
                }

                var migrationLock = _migrationStatisticsEmailNotificationLocksDict.GetOrAdd(e.MigrationId, _ => new object());
                bool startLoop;
                lock (migrationLock)
                {
                    var alreadySent = _alreadySendItemMigrationStatisticsDict.GetOrAdd(e.MigrationId, _ => new List<string>());
                    string key = (failed ? "F:" : "C:") + e.ItemId;
                    if (alreadySent.Contains(key))
                    {
                        return;
                    }

                    alreadySent.Add(key);
                    state.GetSentItems().Add(e.ItemId);
                    startLoop = !state.GetIsActive();
                    state.SetIsActive(true);
                }

                if (startLoop)
                {
                    if (failed)
                    {
                        SendMigrationItemEmailNotificationIfNeed(e, dictionary, _emailBuilder.BuildMigrationItemsFailedEmailAsync);
                    }
                    else
                    {
                        SendMigrationItemEmailNotificationIfNeed(e, dictionary, _emailBuilder.BuildMigrationItemsCompletedEmailAsync);
                    }
                }
            }
            catch (Exception ex)
            {
                zc.Error(ex, "OnMigrationItemCompleted - Error");
            }
        }

        /// <summary>
        /// A failed migration never completes, so its digest timers and summary state are dropped
        /// here.
        /// </summary>
        private void _eventsManager_OnMigrationFailedEvent(object sender, MigrationFailedEventArgs e)
        {
            try
            {
                zc.Warn($"OnMigrationFailed - migrationId [{e.MigrationId}]: {e.ErrorMessage}");
                if (_migrationItemEmailNotificationProjectConfigDict.TryRemove(e.MigrationId, out var pItem))
                {
                    pItem.GetCancellationTokenSource().Cancel();
                }

                if (_migrationItemCompletedEmailNotificationProjectConfigDict.TryRemove(e.MigrationId, out var pItemCompleted))
                {
                    pItemCompleted.GetCancellationTokenSource().Cancel();
                }

                _migrationStatisticsEmailNotificationLocksDict.TryRemove(e.MigrationId, out var _);
                _alreadySendItemMigrationStatisticsDict.TryRemove(e.MigrationId, out var _);
                lock (_migrationSummaryEmailNotificationsDict)
                {
                    _ = _migrationSummaryEmailNotificationsDict.Remove(e.MigrationId);
                }
            }
            catch (Exception ex)
            {
                zc.Error(ex, "OnMigrationFailed - Error");
            }
        }

        /// <summary>
        /// Sends the project's migration summary once for each enabled stage the progress has
        /// reached (up to 100 %, which the completed event reports). A stage passed over by a jump
        /// in progress is covered by the one summary sent for the highest stage reached.
        /// </summary>
        private void SendMigrationSummaryEmailAfter100Percent(MigrationProgressChangedEventArgs e, MigrationSummaryEmailNotificationModel model)
        {
            if (e.Configuration != null && !IsMigrationImportSupported(e.Configuration.MigrationPlatformImport))
            {
                return;
            }

            model ??= _emailNotificationsManager.Get((Guid?)e.ProjectId)?.OfType<MigrationSummaryEmailNotificationModel>().FirstOrDefault();
            if (model == null || !model.Enable || model.Data?.Stages == null)
            {
                return;
            }

            int stage;
            lock (_migrationSummaryEmailNotificationsDict)
            {
                if (!_migrationSummaryEmailNotificationsDict.TryGetValue(e.MigrationId, out var state))
                {
                    state = new ItemProgressState();
                    state.SetPercentHistory(new Stack<int>());
                    state.SetIsEnabled(true);
                    _migrationSummaryEmailNotificationsDict[e.MigrationId] = state;
                }

                int last = state.GetPercentHistory().Count > 0 ? state.GetPercentHistory().Peek() : -1;
                var reached = model.Data.Stages.Where(s => s.Enable && s.Percent <= e.CompletedProgressInPercent && s.Percent > last).Select(s => s.Percent).ToList();
                state.SetPercent(e.CompletedProgressInPercent);
                if (!reached.Any())
                {
                    return;
                }

                stage = reached.Max();
                state.GetPercentHistory().Push(stage);
            }

            zc.Trace($"Sending migration summary of [{e.MigrationId}] at stage {stage}%.");
            var message = _emailBuilder.BuildMigrationSummaryEmailAsync(model, e).Result;
            _ = _emailSender.SendNotificationEmailAsync(e.Configuration ?? PrepareConfiguration(e.ProjectId, EmailNotificationType.Summary), message);
        }
    }
}
