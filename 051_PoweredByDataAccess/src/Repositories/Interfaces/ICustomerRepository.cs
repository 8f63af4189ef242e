/*
 * Customer storage keyed by Guid, plus removal of a customer's cloud logging connections.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface ICustomerRepository: IRepository<CustomerEntry, Guid>
{
    CustomerEntry DeleteCloudLoggingConnectionsByProjectId(Guid customerId);
}
