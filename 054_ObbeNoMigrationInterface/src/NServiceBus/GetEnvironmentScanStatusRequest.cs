/*
 * Bus message with no fields, where the type alone is the request.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using PoweredBy.Common.Models;

    public class GetEnvironmentScanStatusRequest : IMessage
    {
        public GetEnvironmentScanStatusRequest()
        {
        }
    }
}
