/*
 * Holds a snapshot of migration progress: the state, optional start and completion times, the
 * current user count, average and current export, import and throughput rates, and the volume cap
 * state. Defaults are Unknown, null times, zeros and UNCHECKED until set.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;

namespace mireza.Migration.MigrationProcess {
  public class MigrationInfo {
    public MigrationInfo() {}
    public MigrationProcessState State { get; set; } = MigrationProcessState.Unknown;

    public System.DateTime? StartTime { get; set; } = null;
    public System.DateTime? CompletedTime { get; set; } = null;

    public long CurrentUsers { get; set; } = 0;
    public double AverageExport { get; set; } = 0;
    public double AverageImport { get; set; } = 0;
    public double AverageThroughput { get; set; } = 0;
    public double CurrentExport { get; set; } = 0;
    public double CurrentImport { get; set; } = 0;
    public double CurrentThroughput { get; set; } = 0;
    public VolumeCap.VolumeCapState VolumeCapState { get; set; } = VolumeCap.VolumeCapState.UNCHECKED;
  }
}
