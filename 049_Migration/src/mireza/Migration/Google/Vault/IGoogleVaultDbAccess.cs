/*
 * Stores Vault matters per user id, with save, delete, list and send operations, plus
 * local-database variants for bulk insert, delete and listing.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultDbAccess
  {
    void DeleteMatter(string id, string userId);

    IEnumerable<InternalMatter> GetMatters(string userId);

    void SaveMatter(InternalMatter internalMatter);

    void SendMatters(string userId);

    void BulkInsertObjectsInLocalDb<T>(string userId, List<T> objectsToCache);

    void DeleteMatterInLocalDb(string id, string userId);

    IEnumerable<InternalMatter> GetMattersInLocalDb(string userId);
  }
}
