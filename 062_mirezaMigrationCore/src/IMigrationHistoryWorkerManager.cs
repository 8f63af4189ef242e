/*
 * Declares saving and checking of history records keyed by configuration, user id and item id.
 */
namespace mireza.Migration.Core
{
    public interface IMigrationHistoryWorkerManager
    {
        /// <summary>
        /// The defaults are an empty hash, MessageType.Mail, size 0 and result code 200, so a call
        /// with only the three keys passes those values.
        /// </summary>
        void SaveHistoryResult(Configuration configuration, string userId, string id, string hash = "",
            MessageType resultType = MessageType.Mail, long size = 0, int resultCode = 200);

        bool HadHistoryResult(Configuration configuration, string userId, string id);
        /// <summary>
        /// This overload also hands back a hash string through its out parameter.
        /// </summary>
        bool HadHistoryResult(Configuration configuration, string userId, string id, out string hash);
    }
}
