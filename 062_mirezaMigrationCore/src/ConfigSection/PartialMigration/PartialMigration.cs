/*
 * Holds a partial-migration switch and three sets of mail, document and chat identifiers, which
 * Clear empties while leaving the switch as it is.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.ConfigSection.PartialMigration
{
    public class PartialMigration
    {
        public const string MAIL_ID_ELEMENT = "MailId";
        public const string DOCUMENT_ID_ELEMENT = "DocumentId";
        public const string CHAT_ID_ELEMENT = "ChatId";


        private bool enabled;
        /// <summary>
        /// The default sets compare identifiers ignoring case under the invariant culture, so "A1"
        /// and "a1" count as one entry and adding the second does nothing.
        /// </summary>
        private HashSet<string> mails = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private HashSet<string> documents = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private HashSet<string> chats = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public PartialMigration()
        {
        }

        /// <summary>
        /// Flag indicating whether partial migration is enabled.
        /// </summary>
        [PartialMigration]
        public bool Enabled { get => enabled; set => enabled = value; }

        /// <summary>
        /// Assigning a new set replaces the default one, and that set's own comparer then decides
        /// how identifiers match.
        /// </summary>
        public HashSet<string> Mails { get => mails; set => mails = value; }
        public HashSet<string> Documents { get => documents; set => documents = value; }
        public HashSet<string> Chats { get => chats; set => chats = value; }

        public void Clear()
        {
            Mails.Clear();
            Documents.Clear();
            Chats.Clear();
        }
    }
}
