/*
 * Gives the set of message types that retrying failed items supports for a source platform.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.Domain.RetryFailedItems
{
    public interface IRetryFailedItemsSupportService
    {
        ISet<MessageType> GetSupportedMessageTypes(MigrationPlatformExport platform);
    }
}
