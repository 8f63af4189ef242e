/*
 * Wraps a SlaveServiceInfo, passing through its id, migration count, user limit, primary flag and
 * client, and keeps its own settable count of active process workers.
 */
using MelveVia.Grpc.Clients.Interfaces;
using mireza.Common;

namespace PoweredBy.MasterService
{
	public class AvailableSecondaryServiceWrapper
	{
		private readonly SlaveServiceInfo slaveServiceInfo;

		private int activeProcessWorkers;

		public string SlaveId => slaveServiceInfo.SlaveId;

		public int TotalRequestedToMigrateItems => slaveServiceInfo.State.TotalRequestedToMigrateItems;

		public int MaxUsers => slaveServiceInfo.MaxUsers;

		public bool IsPrimary => slaveServiceInfo.IsPrimary;

		public int ActiveProcessWorkers
		{
			get
			{
				return activeProcessWorkers;
			}
			set
			{
				activeProcessWorkers = value;
			}
		}

		public ISecondaryMigrationServiceClient ServiceClient => slaveServiceInfo.Client;

		public AvailableSecondaryServiceWrapper(SlaveServiceInfo serviceInfo)
		{
			// Rejects a null serviceInfo, so the pass-through properties never dereference null;
			// the parameter name comes from the embedded string table.
			ThrowIf.Argument.IsNull(serviceInfo, EmbeddedStringResolver.GetString(1386428037));
			slaveServiceInfo = serviceInfo;
		}
	}
}
