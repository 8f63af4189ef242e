/*
 * Bus reply message whose ResponseContainer payload is the TestStartModel returned by StartTest.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using NServiceBus;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class TestStartModelResponseWrapper : ResponseContainer<TestStartModel>, IMessage
    {
    }
}
