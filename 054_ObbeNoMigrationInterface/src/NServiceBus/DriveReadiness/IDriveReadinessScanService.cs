/*
 * Defines the operations for reading a drive readiness scan's status and for starting and stopping
 * a scan.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public interface IDriveReadinessScanService
    {
        DriveReadinessScanStatus GetStatus(DriveReadinessScanStatusRequest request);
        void Start(StartDriveReadinessScan options);
        void Stop(StopDriveReadinessScan options);
    }
}
