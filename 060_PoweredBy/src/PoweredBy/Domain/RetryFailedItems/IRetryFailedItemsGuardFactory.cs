/*
 * Builds a retry guard asynchronously for one configuration identifier.
 */
using System;
using System.Threading.Tasks;

namespace PoweredBy.Domain.RetryFailedItems
{
    public interface IRetryFailedItemsGuardFactory
    {
        Task<IRetryFailedItemsGuard> CreateAsync(Guid configurationId);
    }
}
