/*
 * Turns stored migration schedule entries into in-memory triggers and fires a migration when one
 * trips. Custom entries get a one-shot TimerScheduler. Entries that wait on another migration's
 * completion or progress go into lists keyed by the awaited migration's id, and the events
 * manager's handlers fire them. Firing re-reads the stored entry, prepares the migration through
 * the configuration preprocessor and raises the schedule event. It then re-arms a repeating timer,
 * or deletes the entry and drops its trigger. Init loads stored entries and subscribes the
 * handlers; Cancel removes a trigger and its stored entry.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

using Newtonsoft.Json;

using NLog;

using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.Domain.Utils;
using PoweredBy.MasterService.Events;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.ScheduleMigration
{
	public partial class ScheduleMigrationManager : IScheduleMigrationManager
	{
		private static readonly Logger Logger = LogManager.GetLogger(nameof(ScheduleMigrationManager));

		private readonly IDataAccessDependencies dependencies;

		private readonly IMasterEventsManager eventsManager;

		private readonly IConfigurationPreprocessor configurationPreprocessor;

		/// <summary>
		/// One pending timer per scheduled configuration id, for Custom entries only;
		/// CancelSchedule removes and disposes it.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, TimerScheduler> timerSchedulerDictionary = new ConcurrentDictionary<Guid, TimerScheduler>();

		/// <summary>
		/// Key is the awaited migration's id (CompletedConfigurationId); the value lists the
		/// configurations to fire when that migration completes.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, List<ScheduleByConfigurationCompleteModel>> scheduleByConfigurationCompleteDictionary = new ConcurrentDictionary<Guid, List<ScheduleByConfigurationCompleteModel>>();

		/// <summary>
		/// Same keying as the completion dictionary, but each model carries the Percent at which it
		/// fires.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, List<ScheduleByConfigurationCompletePercentModel>> scheduleByConfigurationCompletePercentDictionary = new ConcurrentDictionary<Guid, List<ScheduleByConfigurationCompletePercentModel>>();

		/// <summary>
		/// Static, so every instance of the manager shares this lock; it guards the progress lists,
		/// which are plain List instances mutated inside it.
		/// </summary>
		private static readonly object LockObjectByConfigurationCompletePercent = new object();

		private static readonly object LockObjectByConfigurationComplete = new object();

		public ScheduleMigrationManager(IConfigurationPreprocessor configurationPreprocessor, IDataAccessDependencies dataAccessDependencies, IMasterEventsManager eventsManager)
		{
			if (configurationPreprocessor == null)
			{
				throw new ArgumentNullException(nameof(configurationPreprocessor));
			}

			if (dataAccessDependencies == null)
			{
				throw new ArgumentNullException(nameof(dataAccessDependencies));
			}

			if (eventsManager == null)
			{
				throw new ArgumentNullException(nameof(eventsManager));
			}

			this.configurationPreprocessor = configurationPreprocessor;
			this.dependencies = dataAccessDependencies;
			this.eventsManager = eventsManager;
		}

		public void Init()
		{
			try
			{
				Logger.Trace("Start");

				// Stored entries are armed before the handlers are attached. If loading throws,
				// the catch below skips the subscriptions as well.
				dependencies.MigrationSchedulingRepository.Get().ForEach(Schedule);

				eventsManager.OnMigrationCompletedEvent += OnMigrationCompletedEventHandler;
				eventsManager.OnMigrationProgressChangedEvent += OnMigrationProgressChangedEventHandler;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Schedule init");
			}
		}

		private void OnMigrationProgressChangedEventHandler(object e, MigrationProgressChangedEventArgs args)
		{
			try
			{
				Logger.Trace($"ConfigurationId = {args.MigrationId}, Progress = {args.CompletedProgressInPercent}");

				// Cheap early exit before taking the lock. A MigrationId that is not a Guid can
				// never match a key, so it is ignored.
				if (!scheduleByConfigurationCompletePercentDictionary.Any() ||
					!Guid.TryParse(args.MigrationId, out var configurationId))
				{
					return;
				}

				lock (LockObjectByConfigurationCompletePercent)
				{
					if (scheduleByConfigurationCompletePercentDictionary.TryGetValue(configurationId, out var chedulesByConfigurationCompletePercent))
					{
						// Firing calls CancelSchedule, which removes items from this same list.
						// Iterating a copy keeps the enumeration valid, and the re-entrant lock
						// lets that nested call take the lock again on this thread.
						var chedulesByConfigurationCompletePercentClone = new List<ScheduleByConfigurationCompletePercentModel>(chedulesByConfigurationCompletePercent);
						chedulesByConfigurationCompletePercentClone.ForEach(m =>
						{
							// Example: a model with Percent 50 ignores a report of 30 and fires on
							// 60. After firing it is removed from the list, so later reports do
							// not fire it again.
							if (m.Percent <= args.CompletedProgressInPercent)
							{
								Logger.Trace($"id = {m.ConfigurationId}, migrationId = {args.MigrationId}, Progress = {args.CompletedProgressInPercent}");

								Schedule(m, ScheduleType.OnMigrationProgress);
							}
						});
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "OnMigrationProgressChangedEventHandler");
			}
		}

		private void OnMigrationCompletedEventHandler(object sender, BaseMigrationDataEventArgs e)
		{
			try
			{
				Logger.Trace($"MigrationId = {e.MigrationId}");

				if (!scheduleByConfigurationCompleteDictionary.Any() ||
					!Guid.TryParse(e.MigrationId, out var configurationId))
				{
					return;
				}

				lock (LockObjectByConfigurationComplete)
				{
					if (scheduleByConfigurationCompleteDictionary.TryGetValue(configurationId, out var scheduleByConfigurationCompletes))
					{
						// Copied for the same reason as in the progress handler: firing removes
						// entries from the original list.
						var scheduleByConfigurationCompletesClone = new List<ScheduleByConfigurationCompleteModel>(scheduleByConfigurationCompletes);
						scheduleByConfigurationCompletesClone.ForEach(m =>
						{
							Logger.Trace($"id = {m.ConfigurationId}, migrationId = {e.MigrationId}");

							Schedule(m, ScheduleType.OnMigrationComplete);
						});
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "OnMigrationCompletedEventHandler");
			}
		}

		public void Cancel(ScheduleType scheduleType, Guid configurationId)
		{
			try
			{
				// The in-memory trigger is dropped first, then the stored entry. A failure in
				// either is only logged.
				CancelSchedule(scheduleType, configurationId);
				dependencies.MigrationSchedulingRepository.Delete(configurationId);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Cancel");
			}
		}

		public void Schedule(Guid configurationId)
		{
			try
			{
				Schedule(dependencies.MigrationSchedulingRepository.Get(configurationId));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Schedule");
			}
		}

		public void Schedule(DataAccess.Models.MigrationSchedulingEntry entry)
		{
			try
			{
				Logger.Trace($"configurationId = {entry.ConfigurationId}, {entry.ScheduleType.ToString("F")}");

				switch (entry.ScheduleType)
				{
					case ScheduleType.Custom:
						{
							var model = JsonConvert.DeserializeObject<ScheduleByDateTimeModel>(entry.Data);

							// A past one-off time is stale, so its entry is deleted. A past
							// repeating time is moved forward once by its repeat type before the
							// timer is armed.
							if (model.ScheduleOn < DateTime.UtcNow)
							{
								if (model.RepeatType == ScheduleRepeatType.None)
								{
									Logger.Warn($"id = {entry.ConfigurationId}, scheduleOn = {model.ScheduleOn}, dateTimeNow = {DateTime.UtcNow}");

									dependencies.MigrationSchedulingRepository.Delete(entry.ConfigurationId);

									return;
								}

								model.ScheduleOn = ScheduleMigrationUtil.GetNextMigrationScheduleDateTime(model.ScheduleOn, model.RepeatType);
							}

							var delay = model.ScheduleOn - DateTime.UtcNow;

							// The task is created unstarted. TimerScheduler starts it when the
							// delay elapses, and it then fires through the private Schedule
							// overload.
							var timer = TimerScheduler.Start(new Task(() => Schedule(model, ScheduleType.Custom)), delay);

							// TryAdd leaves an existing timer for the same id in place and does
							// not store the new one.
							timerSchedulerDictionary.TryAdd(entry.ConfigurationId, timer);

							Logger.Trace($"TriggerAfterSeconds = {delay.TotalSeconds}");
						}
						break;
					case ScheduleType.OnMigrationComplete:
						{
							var model = JsonConvert.DeserializeObject<ScheduleByConfigurationCompleteModel>(entry.Data);
							lock (LockObjectByConfigurationComplete)
							{
								if (scheduleByConfigurationCompleteDictionary.TryGetValue(model.CompletedConfigurationId, out var schedules))
								{
									// A configuration id already in the list is not added twice,
									// so reloading the same entry does not make it fire twice.
									if (schedules.All(e => e.ConfigurationId != entry.ConfigurationId))
									{
										schedules.Add(model);
									}
								}
								else
								{
									scheduleByConfigurationCompleteDictionary.TryAdd(model.CompletedConfigurationId, new List<ScheduleByConfigurationCompleteModel> { model });
								}
							}
						}
						break;
					case ScheduleType.OnMigrationProgress:
						{
							var model = JsonConvert.DeserializeObject<ScheduleByConfigurationCompletePercentModel>(entry.Data);
							lock (LockObjectByConfigurationCompletePercent)
							{
								if (scheduleByConfigurationCompletePercentDictionary.TryGetValue(model.CompletedConfigurationId, out var schedules))
								{
									if (schedules.All(e => e.ConfigurationId != entry.ConfigurationId))
									{
										schedules.Add(model);
									}
								}
								else
								{
									scheduleByConfigurationCompletePercentDictionary.TryAdd(model.CompletedConfigurationId, new List<ScheduleByConfigurationCompletePercentModel> { model });
								}
							}
						}
						break;
					default:
						Logger.Warn($"Unsupported ScheduleType = {entry.ScheduleType.ToString("F")}, id = {entry.ConfigurationId}");
						dependencies.MigrationSchedulingRepository.Delete(entry.ConfigurationId);
						break;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Schedule");
			}
		}

		/// <summary>
		/// Fires one schedule. The stored entry, not the in-memory model, decides afterwards
		/// whether to re-arm or delete. A cancelled token, or an entry no longer in the repository,
		/// returns before anything runs.
		/// </summary>
		private void Schedule(BaseScheduleModel model, ScheduleType scheduleType, CancellationToken? cancellationToken = null)
		{
			try
			{
				if (cancellationToken != null)
				{
					if (cancellationToken.Value.IsCancellationRequested)
					{
						Logger.Warn(@"OperationCanceled");
						return;
					}
				}
				var schedule = dependencies.MigrationSchedulingRepository.Get(model.ConfigurationId);
				if (schedule == null)
				{
					Logger.Warn($"id = {model.ConfigurationId}, scheduleType = {scheduleType.ToString("F")}, schedule count zero");
					return;
				}
				Logger.Trace($"id = {model.ConfigurationId}, scheduleType = {scheduleType.ToString("F")}");

				//prepare data
				configurationPreprocessor.PrepareMigrationProcessWebVersion(model.UserContext, model.ConfigurationId, false, false, false);

				//subscribers
				eventsManager.ScheduleMigrationFire(
					new ScheduleMigrationEventArgs
					{
						CustomerId = model.UserContext.CustomerId,
						ConfigurationId = model.ConfigurationId
					});

				Logger.Trace(@"notify subscribers end");
				// The switch uses the stored entry's ScheduleType. The scheduleType argument only
				// selects which in-memory trigger CancelSchedule removes.
				switch (schedule.ScheduleType)
				{
					case ScheduleType.Custom:
						{
							var scheduleByDateTime = JsonConvert.DeserializeObject<ScheduleByDateTimeModel>(schedule.Data);
							if (scheduleByDateTime.RepeatType != ScheduleRepeatType.None)
							{
								// The next time is computed from the stored ScheduleOn and its
								// repeat type. The new delay is measured from now.
								scheduleByDateTime.ScheduleOn = ScheduleMigrationUtil.GetNextMigrationScheduleDateTime(scheduleByDateTime.ScheduleOn, scheduleByDateTime.RepeatType);

								var delay = scheduleByDateTime.ScheduleOn - DateTime.UtcNow;

								Logger.Trace($"Schedule_{scheduleByDateTime.RepeatType.ToString("F")}, hours = {delay.TotalHours}");

								// The old timer is removed first, so that the TryAdd below can
								// store the new timer under the same id.
								SafeActionUtil.Execute(() => CancelSchedule(scheduleType, model.ConfigurationId));

								var newTimer = TimerScheduler.Start(new Task(() => Schedule(model, ScheduleType.Custom)), delay);
								timerSchedulerDictionary.TryAdd(schedule.ConfigurationId, newTimer);
							}
							else
							{
								// One-off Custom entries and all event-driven entries are deleted
								// after a single firing, so they run once.
								dependencies.MigrationSchedulingRepository.Delete(model.ConfigurationId);
								SafeActionUtil.Execute(() => CancelSchedule(scheduleType, model.ConfigurationId));
								Logger.Trace(@"Remove shedule item complete");
							}
						}
						break;
					default:
						dependencies.MigrationSchedulingRepository.Delete(model.ConfigurationId);
						SafeActionUtil.Execute(() => CancelSchedule(scheduleType, model.ConfigurationId));
						Logger.Trace(@"Remove shedule item complete");
						break;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Schedule fire");
				// On failure only the in-memory trigger is dropped; the stored entry stays in the
				// repository.
				SafeActionUtil.Execute(() => CancelSchedule(scheduleType, model.ConfigurationId));
			}
		}

		private void CancelSchedule(ScheduleType scheduleType, Guid configurationId)
		{
			switch (scheduleType)
			{
				case ScheduleType.Custom:
					if (timerSchedulerDictionary.TryRemove(configurationId, out var timerScheduler))
					{
						timerScheduler.Cancel();

						Logger.Trace($"Remove completed, scheduleType = {scheduleType}, configurationId = {configurationId}");
					}
					break;
				case ScheduleType.OnMigrationComplete:
					lock (LockObjectByConfigurationComplete)
					{
						// Scans every list for the first one that holds this configuration id,
						// since the caller knows the scheduled id but not the awaited one.
						var itemToDelete = scheduleByConfigurationCompleteDictionary.FirstOrDefault(e => e.Value.Exists(m => m.ConfigurationId == configurationId));
						if (itemToDelete.Value != null)
						{
							itemToDelete.Value.Remove(itemToDelete.Value.FirstOrDefault(m => m.ConfigurationId == configurationId));
							// An emptied list is removed with its key, so the handlers' Any()
							// check returns early when nothing is pending.
							if (itemToDelete.Value.Count == 0)
							{
								scheduleByConfigurationCompleteDictionary.TryRemove(itemToDelete.Key, out _);
								Logger.Trace($"Remove completed, scheduleType = {scheduleType}, configurationId = {configurationId}");
							}
						}
					}
					break;
				case ScheduleType.OnMigrationProgress:
					lock (LockObjectByConfigurationCompletePercent)
					{
						var itemToDelete = scheduleByConfigurationCompletePercentDictionary.FirstOrDefault(e => e.Value.Exists(m => m.ConfigurationId == configurationId));
						if (itemToDelete.Value != null)
						{
							itemToDelete.Value.Remove(itemToDelete.Value.FirstOrDefault(m => m.ConfigurationId == configurationId));
							if (itemToDelete.Value.Count == 0)
							{
								scheduleByConfigurationCompletePercentDictionary.TryRemove(itemToDelete.Key, out _);
								Logger.Trace($"Remove completed, scheduleType = {scheduleType}, configurationId = {configurationId}");
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Runs a prepared Task once after a delay. Cancel disposes the timer so the task is never
		/// started.
		/// </summary>
		public class TimerScheduler
		{
			private readonly Task scheduleTask;

			private readonly Timer timer;

			private readonly object lockObject = new object();

			private TimerScheduler(Task task, TimeSpan delay)
			{
				scheduleTask = task;

				timer = new Timer(ScheduleTask);
				// A period of -1 makes the timer one-shot, so the task is started at most once by
				// the timer.
				timer.Change((long)delay.TotalMilliseconds, -1);
			}

			private void ScheduleTask(object state)
			{
				try
				{
					// Shares the lock with OnCancel, so starting the task and disposing the timer
					// cannot overlap. Starting an already-started task throws, and that exception
					// is logged.
					lock (lockObject)
					{
						scheduleTask.Start();
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Schedule");
				}
			}

			public void Cancel()
			{
				SafeActionUtil.Execute(OnCancel);
			}

			public static TimerScheduler Start(Task scheduleTask, TimeSpan delay)
			{
				return new TimerScheduler(scheduleTask, delay);
			}

			private void OnCancel()
			{
				lock (lockObject)
				{
					timer.Dispose();
				}
			}
		}
	}
}
