/*
 * Failure event data: only a migration id and an error message.
 */
using System;

namespace PoweredBy.MasterService.Events
{
	public class MigrationFailedEventArgs : EventArgs
	{
		public string MigrationId { get; set; }
		public string ErrorMessage { get; set; }
	}
}
