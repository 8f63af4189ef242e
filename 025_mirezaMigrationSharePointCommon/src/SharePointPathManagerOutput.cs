/*
 * Three mutable data holders carry path details for folders, files and email attachments. None
 * holds logic: each class wraps its private fields in plain get/set properties. A new instance
 * starts with null strings, false flags, a zero item id and a null dictionary, so callers must set
 * every value they later read.
 */
using mireza.Migration.Core;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// Representive class for SharePoint Manager  Helper content
    /// for the folder contentors
    /// </summary>
    public class SharePointPathManagerFolderOutput
    {
        private string id;
        private string path;
        /// <summary>
        /// Holds InternalDocument values keyed by string; nothing here creates it, so it stays null
        /// until assigned.
        /// </summary>
        private Dictionary<string, InternalDocument> pathDocuments;
        private bool forceMigration;

        public SharePointPathManagerFolderOutput()
        {

        }

        public string Id { get => id; set => id = value; }
        public string Path { get => path; set => path = value; }
        /// <summary>
        /// The getter hands back the same dictionary the setter received, so changes made through
        /// it are shared.
        /// </summary>
        public Dictionary<string, InternalDocument> PathDocuments { get => pathDocuments; set => pathDocuments = value; }
        public bool ForceMigration { get => forceMigration; set => forceMigration = value; }
    }

    /// <summary>
    /// SharePoint Manager  Helper reference for the file
    /// </summary>
    public class SharePointPathManagerFileOutput
    {
        private string folderPath;
        private string fileName;
        private bool forceMigration;
        private string parentFolderUniqueId;
        private int itemId;
        private string id;

        public SharePointPathManagerFileOutput()
        {

        }

        public string FolderPath { get => folderPath; set => folderPath = value; }
        public string FileName { get => fileName; set => fileName = value; }
        public bool ForceMigration { get => forceMigration; set => forceMigration = value; }
        public string ParentFolderUniqueId { get => parentFolderUniqueId; set => parentFolderUniqueId = value; }
        public int ItemId { get => itemId; set => itemId = value; }
        public string Id { get => id; set => id = value; }
    }

    /// <summary>
    /// SharePoint Manager  Helper reference for the email attachment
    /// </summary>
    public class SharePointPathManagerEmailAttachmentOutput
    {
        /// <summary>
        /// Holds only a location and a name, with no id or force flag, unlike the file output.
        /// </summary>
        private string folderPath;
        private string fileName;

        public SharePointPathManagerEmailAttachmentOutput()
        {

        }

        public string FolderPath { get => folderPath; set => folderPath = value; }
        public string FileName { get => fileName; set => fileName = value; }
    }

}
