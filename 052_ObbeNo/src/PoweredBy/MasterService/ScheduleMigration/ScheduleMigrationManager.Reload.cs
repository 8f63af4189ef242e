using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.MasterService.ScheduleMigration
{
	public partial class ScheduleMigrationManager
	{
		/// <summary>
		/// The portal stores and deletes schedules itself; this brings the timers and watched
		/// migrations held in memory in line with the store for one configuration. A schedule that
		/// was replaced or cancelled stops holding it, and a new one is taken up at once instead of
		/// at the next start of the service.
		/// </summary>
		public void Reload(Guid configurationId)
		{
			try
			{
				foreach (ScheduleType scheduleType in new[] { ScheduleType.Custom, ScheduleType.OnMigrationComplete, ScheduleType.OnMigrationProgress })
				{
					CancelSchedule(scheduleType, configurationId);
				}

				var entry = dependencies.MigrationSchedulingRepository.Get(configurationId);
				if (entry != null)
				{
					Schedule(entry);
				}

				Logger.Trace($"Reload configurationId = {configurationId}, scheduled = {entry != null}");
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Reload");
			}
		}
	}
}
