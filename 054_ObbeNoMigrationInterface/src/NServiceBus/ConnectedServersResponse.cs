/*
 * Bus reply carrying the list of active secondary service data inside a ResponseContainer.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models;
using System.Collections.Generic;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ConnectedServersResponse : ResponseContainer<List<ActiveSecondaryServiceData>>, IMessage
    {
    }
}
