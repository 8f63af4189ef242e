namespace mireza.Migration.Core
{
    /// <summary>
    /// The migration history as the worker's exporters and importers use it (through DI): records
    /// which items a user has already migrated and asks whether an item was. It hands on to
    /// MigrationHistoryManager, which keeps the history in the user's history database (and in
    /// Redis for multi-server migrations).
    /// </summary>
    public class MigrationHistoryWorkerManager : IMigrationHistoryWorkerManager
    {
        public void SaveHistoryResult(Configuration configuration, string userId, string id, string hash = "",
            MessageType resultType = MessageType.Mail, long size = 0, int resultCode = 200)
        {
            MigrationHistoryManager.SaveHistoryResult(configuration, userId, id, hash, resultType, size, resultCode);
        }

        public bool HadHistoryResult(Configuration configuration, string userId, string id)
        {
            return MigrationHistoryManager.HadHistoryResult(configuration, userId, id);
        }

        public bool HadHistoryResult(Configuration configuration, string userId, string id, out string hash)
        {
            return MigrationHistoryManager.HadHistoryResult(configuration, userId, id, out hash);
        }
    }
}
