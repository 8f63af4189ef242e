/*
 * Packs and unpacks the identifiers of a failed PST item in a string dictionary.
 * CreateFailedMailItemDictionary writes the three fixed keys, and the Get methods read them back.
 * The Get methods return false when the dictionary is null, empty or lacks a needed key.
 */
namespace mireza.Migration.Core
{
    using System.Collections.Generic;
    using System.Linq;

    public static class PSTFailedItemHelper
    {
        public struct PSTIDs
        {
            public const string FOLDER_ID = "FolderID";
            public const string MESSAGE_ID = "MessageID";
            public const string FILE_PATH = "FilePath";
        }

        /// <summary>
        /// The outputs are set to null first, so they are null on every false return. A true return
        /// may still give null values, since creation does not check its arguments.
        /// </summary>
        public static bool GetFailedMailItem(Dictionary<string, string> keyValuePairs, out string messageId, out string folderId, out string filePath)
        {
            messageId = null;
            folderId = null;
            filePath = null;
            if (keyValuePairs?.Any() != true)
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.MESSAGE_ID))
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.FOLDER_ID))
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.FILE_PATH))
            {
                return false;
            }

            messageId = keyValuePairs[PSTIDs.MESSAGE_ID];
            folderId = keyValuePairs[PSTIDs.FOLDER_ID];
            filePath = keyValuePairs[PSTIDs.FILE_PATH];
            return true;
        }

        public static Dictionary<string, string> CreateFailedMailItemDictionary(
            string mailId,
            string folderId,
            string filePath)
        {
            // Keys use the default ordinal, case-sensitive comparer, so readers must use the exact
            // PSTIDs spellings.
            return new Dictionary<string, string>
            {
                { PSTIDs.MESSAGE_ID, mailId },
                { PSTIDs.FOLDER_ID, folderId },
                { PSTIDs.FILE_PATH, filePath }
            };
        }

        /// <summary>
        /// Needs only FolderID, so a dictionary made by CreateFailedMailItemDictionary also passes.
        /// </summary>
        public static bool GetFailedFolderItem(Dictionary<string, string> keyValuePairs, out string folderId)
        {
            folderId = null;
            if (keyValuePairs?.Any() != true)
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.FOLDER_ID))
            {
                return false;
            }

            folderId = keyValuePairs[PSTIDs.FOLDER_ID];
            return true;
        }
    }
}
