/*
 * Carries an archive's volume cap, stop reason, process state and batch settings hash. VolumeCap
 * starts as an empty response instead of null.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models.VolumeCap;

namespace PoweredBy.DataAccess.Models;

public class ArchiveSummaryData
{
    public VolumeCapResponse VolumeCap { get; set; } = new VolumeCapResponse();
    public StopReason StopReason { get; set; }
    public MigrationProcessState State { get; set; }
    public string BatchConfigSettingsHash { get; set; }
}
