/*
 * Bus message wrapping a TestConnectionProgressRequest, which TestConnectionServiceClient.Stop
 * sends one-way to stop a running test.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class StopTestConnectionRequestWrapper : IMessage
    {
        public TestConnectionProgressRequest Request { get; set; }
    }
}
