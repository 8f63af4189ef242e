namespace ObbeNo.MigrationInterface.NServiceBus.DriveReadiness
{
    public class DriveReadinessScanStatusResponse : ResponseContainer<DriveReadinessScanStatus>
    {
    }
}
