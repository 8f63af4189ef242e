using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;

/// <summary>
/// Turns the state a secondary service reports to the primary into the state the worker grid
/// shows: a running worker is migrating while it runs migrations and idle otherwise; a worker
/// whose version differs from the primary's is being updated by it; a stopped worker no longer
/// responds.
/// </summary>
internal static class SlaveStatusMapper
{
    internal static SlaveStatus ToSlaveStatus(ActiveSecondaryServiceData data)
    {
        switch (data.Status)
        {
            case SecondaryServiceStatus.Running:
                return data.RunningMigrationsCount > 0 ? SlaveStatus.MigratingData : SlaveStatus.Idle;
            case SecondaryServiceStatus.VersionMismatch:
                return SlaveStatus.Updating;
            default:
                return SlaveStatus.NotResponding;
        }
    }
}
