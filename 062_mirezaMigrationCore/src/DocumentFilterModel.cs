/*
 * Holds the values one item is filtered on: identifiers, folder flag, title, type information and
 * two timestamps. Each is a private field behind a get/set property, with no checks.
 */
using System;
namespace mireza.Migration.Core
{
    public class DocumentFilterModel
	{
        private string messageId;
        private string userId;
        private bool isFolder;
        private string title;
        /// <summary>
        /// Extension is kept as GetExtensionSafe returned it, without the prefix CheckDocumentRules
        /// adds before list lookups. It and MimeType are empty for folders.
        /// </summary>
        private string extension;
        private string mimeType;
        /// <summary>
        /// Both dates hold EpochTime when GetDocumentToFilter received no date. CheckDocumentRules
        /// reads one of them depending on DocumentFilterDate.
        /// </summary>
        private DateTime lastModified;
        private DateTime created;
        public string MessageId
        {
            get
            {
                return messageId;
            }
            set
            {
                messageId = value;
            }
        }
        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }
        public bool IsFolder
        {
            get
            {
                return isFolder;
            }
            set
            {
                isFolder = value;
            }
        }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        public string Extension
        {
            get
            {
                return extension;
            }
            set
            {
                extension = value;
            }
        }
        public string MimeType
        {
            get
            {
                return mimeType;
            }
            set
            {
                mimeType = value;
            }
        }
        public DateTime LastModified
        {
            get
            {
                return lastModified;
            }
            set
            {
                lastModified = value;
            }
        }
        public DateTime Created
        {
            get
            {
                return created;
            }
            set
            {
                created = value;
            }
        }
    }
}
