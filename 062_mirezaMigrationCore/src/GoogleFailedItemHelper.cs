/*
 * Packs and unpacks the string dictionaries that identify a failed Google item. A mail is
 * identified by its Gmail id plus a processing mode, and a Drive document by its file id. The
 * Create methods write the keys that the matching Get methods read back, so the key constants have
 * to stay the same on both sides.
 */
using mireza.Common;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public static class GoogleFailedItemHelper
    {
        public const string GMAIL_ID = "GmailId";
        public const string MAIL_PROCESSING_MODE = "MailProcessingMode";
        public const string DRIVE_FILE_ID = "DriveFileId";

        public static bool GetMail(System.Collections.Generic.Dictionary<string, string> keyValuePairs, out string gmailId, out MailProcessingMode? mailProcessingMode)
        {
            gmailId = null;
            mailProcessingMode = null;

            // A null, empty or partial dictionary returns false with both outputs left null; the
            // mode is parsed only once both keys exist.
            if (keyValuePairs == null || !keyValuePairs.Any())
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(GMAIL_ID))
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(MAIL_PROCESSING_MODE))
            {
                return false;
            }

            gmailId = keyValuePairs[GMAIL_ID];
            // Parsing ignores case, so the text written by CreateMailChatId reads back the same. A
            // value that names no MailProcessingMode member makes Enum.Parse throw instead of
            // returning false.
            mailProcessingMode = (MailProcessingMode)Enum.Parse(typeof(MailProcessingMode), keyValuePairs[MAIL_PROCESSING_MODE], true);
            return true;
        }

        public static Dictionary<string, string> CreateMailChatId(string gmailId, MailProcessingMode mode)
        {
            return new Dictionary<string, string>
            {
                { GMAIL_ID, gmailId },
                { MAIL_PROCESSING_MODE, mode.ToString() },
            };
        }

        public static bool GetDocument(Dictionary<string, string> keyValuePairs, out string driveFileId)
        {
            driveFileId = null;

            if (keyValuePairs == null || !keyValuePairs.Any())
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(DRIVE_FILE_ID))
            {
                return false;
            }

            driveFileId = keyValuePairs[DRIVE_FILE_ID];
            return true;
        }

        public static Dictionary<string, string> CreateDocumentDictionary(string driveFileId)
        {
            return new Dictionary<string, string>
            {
                { DRIVE_FILE_ID, driveFileId }
            };
        }
    }
}
