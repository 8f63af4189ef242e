/*
 * Wraps a DriveReadinessScanStatus in the shared ResponseContainer for status replies.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public class DriveReadinessScanStatusResponse : ResponseContainer<DriveReadinessScanStatus>
    {
    }
}
