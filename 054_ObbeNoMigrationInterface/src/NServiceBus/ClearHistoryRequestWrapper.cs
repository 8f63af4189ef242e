/*
 * Bus message that wraps a ClearHistoryRequest so it can travel over the bus.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearHistoryRequestWrapper : IMessage
    {
        public ClearHistoryRequest Request { get; set; }
    }
}
