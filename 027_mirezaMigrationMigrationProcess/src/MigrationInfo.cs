/*
 * Plain data holder for a snapshot of one migration run: its state, the start and completion
 * times, the current user count, the average and current export, import and throughput figures,
 * and the volume cap state.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace mireza.Migration.MigrationProcess
{
  public class MigrationInfo
  {
    public MigrationInfo() { }

    public MigrationProcessState State { get; set; }

    /// <summary>
    /// Nullable, so a run that has not started or finished can leave these times unset.
    /// </summary>
    public DateTime? StartTime { get; set; }

    public DateTime? CompletedTime { get; set; }

    public long CurrentUsers { get; set; }

    public double AverageExport { get; set; }

    public double AverageImport { get; set; }

    public double AverageThroughput { get; set; }

    public double CurrentExport { get; set; }

    public double CurrentImport { get; set; }

    public double CurrentThroughput { get; set; }

    public VolumeCapState VolumeCapState { get; set; }
  }
}
