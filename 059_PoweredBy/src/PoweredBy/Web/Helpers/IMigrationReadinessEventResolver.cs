namespace PoweredBy.Web.Helpers
{
    using MelveVia.Grpc.Common.Models;

    /// <summary>
    /// Turns the readiness scan events the migration service publishes into browser events.
    /// </summary>
    public interface IMigrationReadinessEventResolver
    {
        void CompletedScan(PublishCompleteMigrationReadinessScanRequest request);

        void PollingScan(PublishPollingMigrationReadinessScanRequest request);
    }
}
