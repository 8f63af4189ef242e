using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// When in offline worker mode then this class is loaded that does nothing and exists all implementations with return values
    /// This is only for offline worker(s) not to break the code
    /// </summary>
    public class MigrationHistoryNoImplementation : IMigrationHistoryWorkerManager
    {
       public MigrationHistoryNoImplementation() { }

        public bool HadHistoryResult(Configuration configuration, string userId, string id)
        {
            
            return false;
        }

        /// <summary>
        /// Always reports that there is no history, so in this mode every item is treated as new.
        /// </summary>
        public bool HadHistoryResult(Configuration configuration, string userId, string id, out string hash)
        {
            hash = null;
            return false;
        }

        public void SaveHistoryResult(Configuration configuration, string userId, string id, string hash = "", MessageType resultType = MessageType.Mail, long size = 0, int resultCode = 200)
        {
        }
    }
}
