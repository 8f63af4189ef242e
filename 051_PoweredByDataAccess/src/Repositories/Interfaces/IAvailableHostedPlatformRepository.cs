/*
 * Stores hosted platform entries keyed by int, and adds lookup and bulk deletion of all entries
 * for one customer.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IAvailableHostedPlatformRepository : IRepository<AvailableHostedPlatformEntry, int>
{
    IEnumerable<AvailableHostedPlatformEntry> GetByCustomerId(Guid customerId);
    void DeleteByCustomerId(Guid customerId);
}
