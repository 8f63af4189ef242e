/*
 * Bus message wrapping a TestConnectionRequest, which StartTest sends while it awaits a
 * TestStartModel reply.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class TestConnectionRequestWrapper : IMessage
    {
        public TestConnectionRequest Request { get; set; }
    }
}
