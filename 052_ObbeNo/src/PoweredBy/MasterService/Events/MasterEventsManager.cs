/*
 * Lets components subscribe to scheduling and migration events and raise them through one shared
 * object. Each Fire method hands its arguments to the RaiseAsync extension, together with a ref to
 * the matching event's delegate field. How and on which thread the subscribers are invoked is
 * therefore decided by that extension, not by this class. Start, completed and item-completed
 * events carry the base migration data; failure events carry only an id and a message.
 */
using System;
using PoweredBy.Common.Extensions;


namespace PoweredBy.MasterService.Events
{
	public class MasterEventsManager : IMasterEventsManager
	{
		#region Scheduler

		public event EventHandler<ScheduleMigrationEventArgs> OnScheduleMigrationEvent;

		#endregion

		#region Migration

		public event EventHandler<MigrationCompletedEventArgs> OnMigrationCompletedEvent;
		public event EventHandler<MigrationProgressChangedEventArgs> OnMigrationProgressChangedEvent;
		public event EventHandler<MigrationItemCompletedEventArgs> OnMigrationItemCompletedEvent;
		public event EventHandler<BaseMigrationDataEventArgs> OnMigrationStartEvent;

		/// <summary>
		/// Failure data does not derive from the base migration arguments, so its handlers get no
		/// configuration or project details.
		/// </summary>
		public event EventHandler<MigrationFailedEventArgs> OnMigrationFailedEvent;

		#endregion

		#region Scheduler

		public void ScheduleMigrationFire(ScheduleMigrationEventArgs args)
		{
			// Passing the event by ref gives the extension the backing delegate field itself. A
			// field-like event can be used this way only inside its declaring class, which is why
			// each event has a Fire method here.
			args.RaiseAsync(this, ref OnScheduleMigrationEvent);
		}

		#endregion

		#region Migration

		public void MigrationCompletedFire(MigrationCompletedEventArgs args)
		{
			args.RaiseAsync(this, ref OnMigrationCompletedEvent);
		}

		public void MigrationProgressChangedFire(MigrationProgressChangedEventArgs args)
		{
			args.RaiseAsync(this, ref OnMigrationProgressChangedEvent);
		}

		public void MigrationItemCompletedFire(MigrationItemCompletedEventArgs args)
		{
			args.RaiseAsync(this, ref OnMigrationItemCompletedEvent);
		}
		public void MigrationStartFire(BaseMigrationDataEventArgs args)
		{
			args.RaiseAsync(this, ref OnMigrationStartEvent);
		}

		public void MigrationFailedFire(MigrationFailedEventArgs args)
		{
			args.RaiseAsync(this, ref OnMigrationFailedEvent);
		}

		#endregion
	}
}
