namespace ObbeNo.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using ObbeNo.Common.Models;

    /// <summary>
    /// Carries no fields; it only asks for the current scan status.
    /// </summary>
    public class GetEnvironmentScanStatusRequest : IMessage
    {
        public GetEnvironmentScanStatusRequest()
        {
        }
    }
}
