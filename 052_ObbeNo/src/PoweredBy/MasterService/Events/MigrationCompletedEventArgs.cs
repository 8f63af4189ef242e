/*
 * Completion event data: the base migration details plus the elapsed time.
 */
using System;

namespace PoweredBy.MasterService.Events
{
	public class MigrationCompletedEventArgs : BaseMigrationDataEventArgs
	{
		public TimeSpan ElapsedTime { get; set; }
	}
}
