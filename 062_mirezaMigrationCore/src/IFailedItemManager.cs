using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Creates, reads and cleans up the records of items that failed to migrate.
    /// </summary>
    public interface IFailedItemManager
    {
        FailedItemRetry CreateFailedItemRetry(Configuration configuration, string userId, string itemId,
            MessageType messageType, Dictionary<string, string> sourceIds, string userExportName);

        IEnumerable<FailedItemRetry> GetFailedItems(Configuration configuration, string userId,
            MessageType messageType, string userExportName);

        void UpdateCentralFailedItems(Configuration configuration, string userId);
    }
}
