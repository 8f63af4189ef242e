/*
 * Bus message returning a ConnectionTestResultModel inside a ResponseContainer as a connection
 * test reply.
 */
using MelveVia.Grpc.Common.Models.TestConnection;
using PoweredBy.MigrationInterface.Models;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ConnectionTestResultModelResponseWrapper : ResponseContainer<ConnectionTestResultModel>, IMessage
    {

    }
}
