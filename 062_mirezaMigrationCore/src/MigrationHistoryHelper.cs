/*
 * Derives the Redis key and the mutex name for a user's migration history. It also rebuilds a
 * history entry from a stored byte record, sets its user id, and gives it an empty Hash when the
 * record had none.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class MigrationHistoryHelper
    {
        public MigrationHistoryHelper()
        {
        }

        public static byte[] GetKey(Configuration configuration, string userId)
        {
            return GetKey(configuration.ImportDomain, userId);
        }

        public static byte[] GetKey(string importDomain, string userId)
        {
            // The key is the SHA1 of domain and user joined by a dash. For example, "example.com"
            // and "user1" hash the string "example.com-user1".
            return StringUtil.SHA1Bytes(string.Join("-", new string[] { importDomain, userId }));
        }

        public static string GetMutexId(Configuration configuration, string userId)
        {
            // Application name and user id are joined with no separator between them.
            return "Redis_MigHis_" + configuration.ApplicationName + userId;
        }

        public static MigrationHistoryCache ConvertToMigrationHistory(byte[] ba, string userId)
        {
            var mh = new MigrationHistoryCache() { UserId = userId };
            mh.FromBytes(ba);
            if (mh.Hash == null)
            {
                mh.Hash = string.Empty;
            }
            return mh;
        }
    }
}
