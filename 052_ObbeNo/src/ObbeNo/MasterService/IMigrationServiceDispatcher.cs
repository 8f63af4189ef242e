/*
 * Declares a WCF service contract for tracking secondary migration services by address. Callers
 * can list the connected services with their data, list only their addresses, get an
 * ISecondaryMigrationService client for one address, and remove a service from the connected set
 * by its address.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Protos.ServiceModel;
using NLog;
using PoweredBy.MigrationInterface;

namespace PoweredBy.MasterService
{
    /// <summary>
    /// Responsible for tracking and dispatching commands / enumerations to the slace migration services
    /// </summary>
    [ServiceContract]
    public interface IMigrationServiceDispatcher
    {
        [OperationContract]
        Task<List<ActiveSecondaryServiceData>> GetConnectedServersAsync();

        [OperationContract]
        List<string> GetConnectedAddressSevices();

        [OperationContract]
        ISecondaryMigrationService CreateClient(string address);

        [OperationContract]
        void RemoveConnectedServiceByAddress(string address);
    }
}
