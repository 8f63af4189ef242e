/*
 * Declares the storage of failed items: writing one user's statistics to SQLite and reading failed
 * items back.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.FailedItems
{
   public interface IFailedItemsProvider
   {
      // ReSharper disable NonReadonlyMemberInGetHashCode

      void ToSqlite(Configuration configuration, string userId, IUserStatistics statistics);

      void FromSqlite(Configuration configuration, List<FailedItemRetry> failedItems);
   }
}
