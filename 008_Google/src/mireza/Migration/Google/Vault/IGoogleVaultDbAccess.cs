using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Local storage contract for Vault matters keyed by user id: bulk caching of objects of any
    /// type, and saving, listing, deleting and sending matters.
    /// </summary>
    public interface IGoogleVaultDbAccess
    {
        void BulkInsertObjectsInLocalDb<T>(string userId, List<T> objectsToCache);
        void DeleteMatter(string id, string userId);
        IEnumerable<InternalMatter> GetMatters(string userId);
        void SaveMatter(InternalMatter internalMatter);
        void SendMatters(string userId);
    }
}
