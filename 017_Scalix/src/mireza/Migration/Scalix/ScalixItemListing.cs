/*
 * Builds a user's list of Scalix folders and hands it out by kind. LoadItems fetches one XML
 * folder listing over an authenticated GET, ParseFolderList walks it, and each item element goes
 * to ParseFolderInformation, which reads its attributes, assigns a FolderKind and export mode,
 * drops journal, notes, outbox and (when configured) non-private folders, and appends the rest to
 * the shared _folders list. The Get*Items methods only filter that list through GetFoldersOfKind,
 * so they return empty lists until LoadItems has run. Because a folder with no class or type
 * inherits its kind from a parent found in _folders, a parent must appear earlier in the listing
 * to be matched.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;

namespace mireza.Migration.Scalix
{

    /// <summary>
    /// An helper class that lists and classifies the Scalix folders of a user
    /// </summary>
    internal sealed class ScalixItemListing
    {

        #region Fields

        /// <summary>
        /// The user name
        /// </summary>
        private string _username;

        /// <summary>
        /// The user configuration
        /// </summary>
        private UserConfiguration _userConfiguration;

        /// <summary>
        /// The configuration
        /// </summary>
        public Configuration ExportConfiguration;

        /// <summary>
        /// List of all found Scalix folders
        /// </summary>
        private List<ExportFolder> _folders = new List<ExportFolder>();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalixItemListing"/> class.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="username"></param>
        /// <param name="userConfiguration"></param>
        public ScalixItemListing(Configuration configuration, string username, UserConfiguration userConfiguration)
        {
            // The constructor only stores its arguments; no request is made until LoadItems is
            // called.
            ExportConfiguration = configuration;
            _username = username;
            _userConfiguration = userConfiguration;
        }

        private static Logger logger = LogManager.GetLogger(nameof(ScalixItemListing));

        #region Methods

        /// <summary>
        /// Returns all mail folders
        /// </summary>
        /// <returns></returns>
        public List<ExportFolder> GetMailItems()
        {
            // Results are concatenated in this order (personal, inbox, sent, deleted), so callers
            // see inbox folders after personal ones even though the listing order may differ.
            List<ExportFolder> result = new List<ExportFolder>();
            result.AddRange(GetFoldersOfKind(FolderKind.PersonalMail));
            result.AddRange(GetFoldersOfKind(FolderKind.InboxMail));
            result.AddRange(GetFoldersOfKind(FolderKind.SentItems));
            result.AddRange(GetFoldersOfKind(FolderKind.DeletedItems));
            return result;
        }

        /// <summary>
        /// Returns the calendar folders
        /// </summary>
        /// <returns></returns>
        public List<ExportFolder> GetCalendarItems()
        {
            // The main calendar is always included; folders typed only as Calendar
            // (FolderKind.Calendar) are added just when MigrateAllCalendars is set.
            List<ExportFolder> result = new List<ExportFolder>();
            result.AddRange(GetFoldersOfKind(FolderKind.CalendarMain));
            if (ExportConfiguration.MigrateAllCalendars)
            {
                result.AddRange(GetFoldersOfKind(FolderKind.Calendar));
            }
            return result;
        }

        /// <summary>
        /// Returns the contact folders
        /// </summary>
        /// <returns></returns>
        public List<ExportFolder> GetContactItems()
        {
            // GetFoldersOfKind builds a new list on each call, so callers may modify the returned
            // list without affecting _folders.
            return GetFoldersOfKind(FolderKind.Contacts);
        }

        /// <summary>
        /// Returns the task folders
        /// </summary>
        /// <returns></returns>
        public List<ExportFolder> GetTaskItems()
        {
            return GetFoldersOfKind(FolderKind.Tasks);
        }

        /// <summary>
        /// Initializes the Scalix Folder list
        /// </summary>
        public void LoadItems()
        {
            // A new GUID is appended on every call, so no two requests use the same URL, and each
            // call appends to _folders without clearing it.
            string url = _username + "/Mail" + Guid.NewGuid().ToString();

            logger.Debug<string, string>("Requesting folders for url: {0} ({1})", url, ScalixUserExporter.GetSpecialUsername(ExportConfiguration));

            string response = null;

            response = new WebRequestHelper(ExportConfiguration).MakeGetRequest(url, "text/x-suse-ximap-mdn", ScalixUserExporter.GetSpecialUsername(ExportConfiguration), ExportConfiguration.ScalixPassword, true);

            // The whole listing is parsed in one pass; any exception from ParseFolderInformation
            // stops the pass and leaves folders parsed so far in _folders.
            ParseFolderList(response);
        }

        /// <summary>
        /// Parses the folder list.
        /// </summary>
        /// <param name="data">The data.</param>
        private void ParseFolderList(string data)
        {
            logger.Debug("Parsing folder list. Data: " + data);
            XmlReader reader = StringUtil.GetReader(data);

            reader.MoveToContent();

            // MoveToContent positions on the root, and Read then visits every descendant, so item
            // elements are found at any depth and handled in document order.
            while (reader.Read())
            {
                XmlNodeType type = reader.NodeType;
                if (type == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("item"))
                    {
                        logger.Debug("Parsing folder information...");
                        // The reader is passed while still on the item element, so
                        // ParseFolderInformation reads the attributes of that element without
                        // moving it.
                        ParseFolderInformation(reader);
                    }
                }
            }
        }
        /// <summary>
        /// Parses the folder information and only store the defined folders
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ParseFolderInformation(XmlReader reader)
        {
            ExportFolder folder = new ExportFolder();
            string name = reader.GetAttribute("name");
            // type column contains FolderClass
            string type = reader.GetAttribute("type");
            string folderContentClass;
            string sharing = reader.GetAttribute("sharing");
            folderContentClass = reader.GetAttribute("ipmclass");
            string folderId = reader.GetAttribute("href");
            string messages = reader.GetAttribute("messages");
            ExportFolder folderInternal;
            string displayName = reader.GetAttribute("displayname");
            string parentId = reader.GetAttribute("headerid");

            // int.Parse throws if messages is absent (null) or not a whole number, which aborts
            // the entire folder listing rather than just this folder.
            int itemCount = int.Parse(messages);
            logger.Debug("Parsing folder: " + folderId);
            if (!string.IsNullOrEmpty(folderId))
            {
                folder.SetPath(folderId);
            }
            if (!string.IsNullOrEmpty(displayName))
            {
                folder.SetDisplayName(displayName);
            }
            if (!string.IsNullOrEmpty(parentId))
            {
                folder.SetParentPath(parentId);
            }
            folder.SetCount(itemCount);
            logger.Debug(string.Format("Item count: {0}", itemCount));

            // The ipmclass attribute wins over type: when ipmclass is present, type is ignored,
            // and an ipmclass not listed below sets no kind here, leaving the FolderKind assigned
            // in ExportFolder's own code.
            if (!string.IsNullOrEmpty(folderContentClass))
            {
                if (folderContentClass.Equals("IPF.Journal"))
                {
                    logger.Debug("Skipping journal folder");
                    return;
                }
                if (folderContentClass.Equals("IPF.Task"))
                {
                    folder.SetFolderKind(FolderKind.Tasks);
                }
                else if (folderContentClass.Equals("DeletedItems"))
                {
                    folder.SetFolderKind(FolderKind.DeletedItems);
                }
                else if (folderContentClass.Equals("SentItems"))
                {
                    folder.SetFolderKind(FolderKind.SentItems);
                }
                else if (folderContentClass.Equals("IPF.Appointment"))
                {
                    folder.SetFolderKind(FolderKind.CalendarMain);
                }
                else if (folderContentClass.Equals("IPF.Contact"))
                {
                    folder.SetFolderKind(FolderKind.Contacts);
                }
            }
            else if (!string.IsNullOrEmpty(type))
            {
                // Folders with only type Calendar get FolderKind.Calendar, not CalendarMain, which
                // keeps them out of GetCalendarItems unless MigrateAllCalendars is on.
                if (type.Equals("Calendar"))
                {
                    folder.SetFolderKind(FolderKind.Calendar);
                }
                else if (type.Equals("Contacts"))
                {
                    folder.SetFolderKind(FolderKind.Contacts);
                }
                else if (type.Equals("Journal") || type.Equals("Notes") || type.Equals("Outbox"))
                {
                    logger.Debug("Skipping folder of type '" + type + "'");
                    return;
                }
            }
            else
            {
                // With neither ipmclass nor type, the kind is inherited: for example, if a folder
                // with display name X was already stored as SentItems and this folder's headerid
                // is X, it also becomes SentItems; any other parent, or none found, gives
                // PersonalMail.
                folderInternal = FindFolder(folder.GetParentPath());
                if (folderInternal != null)
                {
                    if (folderInternal.GetFolderKind() == FolderKind.DeletedItems)
                    {
                        folder.SetFolderKind(FolderKind.DeletedItems);
                    }
                    else if (folderInternal.GetFolderKind() == FolderKind.SentItems)
                    {
                        folder.SetFolderKind(FolderKind.SentItems);
                    }
                    else {
                        folder.SetFolderKind(FolderKind.PersonalMail);
                    }
                }
                else
                {
                    folder.SetFolderKind(FolderKind.PersonalMail);
                }
            }
            if (!string.IsNullOrEmpty(name))
            {
                // The name check runs after the kind was chosen and overrides it, so a folder
                // named INBOX or under INBOX/ becomes InboxMail whatever its ipmclass, type or
                // parent gave.
                if (name.Equals("INBOX"))
                {
                    logger.Debug("Folder matches INBOX, setting as inbox");
                    folder.SetOwner(name);
                    folder.SetFolderKind(FolderKind.InboxMail);
                }
                else
                {
                    if (name.StartsWith("INBOX/"))
                    {
                        folder.SetFolderKind(FolderKind.InboxMail);
                        // Substring(6) strips the six characters of the INBOX/ prefix, so
                        // "INBOX/Projects" is stored with owner "Projects" while the top-level
                        // inbox keeps the owner "INBOX".
                        name = name.Substring(6);
                    }
                    folder.SetOwner(name);
                }
            }


            logger.Debug("Folder FullPath " + folder.GetOwner());
            logger.Debug(string.Format("Folderclass {0}", folder.GetFolderKind()));

            // Only the three known values set a mode; a missing or other sharing value leaves the
            // mode ExportFolder assigns in its own code.
            if (!string.IsNullOrEmpty(sharing))
            {
                if (sharing.Equals("private"))
                {
                    folder.SetExportMode(ExportMode.Private);
                }
                else if (sharing.Equals("shared"))
                {
                    folder.SetExportMode(ExportMode.Shared);
                }
                else if (sharing.Equals("other"))
                {
                    folder.SetExportMode(ExportMode.Other);
                }
            }
            logger.Debug(string.Format("Export mode: {0}", folder.GetExportMode()));

            // When shared folders are not migrated, anything whose mode is not Private is dropped,
            // including folders whose sharing attribute was missing unless the mode ExportFolder
            // assigns is Private.
            if (!ExportConfiguration.ScalixSharedFolders && folder.GetExportMode() != ExportMode.Private)
            {
                logger.Debug("Skipping shared folder, because shared folders are not migrated");
                return;
            }

            logger.Debug(String.Format("Adding folder: {0}", folder));

            // Only folders that pass every filter above are stored, so skipped folders also cannot
            // act as parents in later FindFolder lookups.
            _folders.Add(folder);
        }

        /// <summary>
        /// Returns all found folders of the specified kind
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        private List<ExportFolder> GetFoldersOfKind(FolderKind kind)
        {
            // Matches by equality on the kind alone and keeps the order in which folders were
            // added.
            List<ExportFolder> result = new List<ExportFolder>();
            foreach (ExportFolder folder in _folders)
            {
                if (folder.GetFolderKind() == kind)
                {
                    result.Add(folder);
                }
            }
            return result;
        }

        /// <summary>
        /// Tries to find the parent folder by its id
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private ExportFolder FindFolder(string itemId)
        {
            // Root-level folders have no headerid, so returning null here sends them to the
            // PersonalMail default in ParseFolderInformation.
            if (string.IsNullOrEmpty(itemId))
            {
                return null;
            }
            foreach (ExportFolder folder in _folders)
            {
                // The parent is matched on display name rather than on path, so two folders with
                // the same display name resolve to the first one added. A folder without a display
                // name never matches.
                if (itemId.Equals(folder.GetDisplayName()))
                {
                    return folder;
                }
            }
            return null;
        }
        #endregion
    }
}
