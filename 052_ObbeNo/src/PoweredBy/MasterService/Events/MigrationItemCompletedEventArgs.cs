/*
 * Per-item completion data: the base migration details plus the item id and its result status.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.MasterService.Events
{
	public class MigrationItemCompletedEventArgs : BaseMigrationDataEventArgs
	{
		public string ItemId { get; set; }
		public ResultStatus ResultStatus { get; set; }
	}
}
