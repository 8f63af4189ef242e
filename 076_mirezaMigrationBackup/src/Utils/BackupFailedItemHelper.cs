/*
 * Builds and reads the one-entry dictionaries that link a failed item to its backup mail or
 * document ID. The Create methods write a single key. The Get methods return false with a null ID
 * for a null or empty dictionary, and otherwise return the TryGetValue result for their key.
 */
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Backup.Utils
{
    public static class BackupFailedItemHelper
    {
        public const string BACKUP_MAIL_ID = "BackupMailId";
        public const string BACKUP_DOCUMENT_ID = "BackupDocumentId";

        public static Dictionary<string, string> CreateDocumentDictionary(string documentId)
        {
            return new Dictionary<string, string> { { BACKUP_DOCUMENT_ID, documentId } };
        }

        public static Dictionary<string, string> CreateMailDictionary(string mailId)
        {
            return new Dictionary<string, string> { { BACKUP_MAIL_ID, mailId } };
        }

        public static bool GetDocumentId(Dictionary<string, string> keyValuePairs, out string id)
        {
            id = null;

            if (!(keyValuePairs?.Any() ?? false))
            {
                return false;
            }

            return
                keyValuePairs.TryGetValue(BACKUP_DOCUMENT_ID, out id);
        }

        /// <summary>
        /// BackupRestoreMailsExporter reads failed items through this method and drops those for
        /// which it yields no ID.
        /// </summary>
        public static bool GetMailId(Dictionary<string, string> keyValuePairs, out string id)
        {
            id = null;

            if (!(keyValuePairs?.Any() ?? false))
            {
                return false;
            }

            return
                keyValuePairs.TryGetValue(BACKUP_MAIL_ID, out id);
        }
    }
}
