/*
 * Bus message wrapping a TestConnectionProgressRequest, which GetProgress sends while it awaits a
 * ConnectionTestResultModel reply.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class TestConnectionProgressRequestWrapper : IMessage
    {
        public TestConnectionProgressRequest Request { get; set; }
    }
}
