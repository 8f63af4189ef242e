/*
 * Manages secondary services: creates a gRPC client for an address, lists active services and
 * their state, checks whether an item is in progress on one, removes a failed one, and raises
 * events when a secondary dies, stops or changes session.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models;
using PoweredBy.MasterService.Models;

namespace PoweredBy.MasterService
{
    public interface ISlaveServicesController
    {
        ISecondaryMigrationServiceClient CreateClient(string address);

        void RemoveFailedSlave(string slaveId);

        bool IsItemInProgress(string slaveId, string migrationId, string itemId);

        List<Models.SlaveService> GetActiveServices();

        SecondaryServiceStateResult GetSecondaryServiceState(string serviceId);

        event EventHandler<SlaveDeadEventArgs> SlaveDeadEvent;
        event EventHandler<SecondaryMigrationServiceStoppedEventArgs> SlaveStoppedEvent;
        event EventHandler<SlaveSessionChangedEventArgs> SlaveSessionChangedEvent;
    }
}
