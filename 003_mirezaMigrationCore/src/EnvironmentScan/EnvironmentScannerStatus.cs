/*
 * Scanner run states. Four members take their numbers from MigrationState and three use fixed
 * literals, so renumbering MigrationState moves those four.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan
{
    public enum EnvironmentScannerStatus
    {
        None = MigrationState.None,
        Processing = MigrationState.InProgress,
        UpdateStatistics = MigrationState.Waiting,
        Error = 3,
        Complete = MigrationState.Success,
        Stopped = 5,
        Stopping = 6,
    }
}
