/*
 * Builds a flat list of ZimbraFolder objects from an admin folder-tree XML response and serves it
 * filtered by folder category. ParseFolderTree walks every folder element recursively.
 * GetFolderType classifies each one from its path, view attribute and parent's type. Only
 * classified, non-ignored folders are added, with their paths, URL, owner and grants. The list is
 * appended to rather than cleared, so a second parse adds entries again, while SetFolders replaces
 * it outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

namespace mireza.Migration.Zimbra
{
    internal sealed class FolderListBuilder
    {
        // Fields
        private string basePath;
        /// <summary>
        /// Shared result of every parse, kept in tree order with parents before their children.
        /// </summary>
        private List<ZimbraFolder> folders = new List<ZimbraFolder>();
        private Configuration configuration;

        // Methods
        public FolderListBuilder(Configuration configuration, string basePath)
        {
            this.configuration = configuration;
            this.basePath = basePath;
        }

        public List<ZimbraFolder> GetMailFolders()
        {
            return this.GetFoldersByType(new List<BasicFolderType>
            {
                BasicFolderType.Inbox,
                BasicFolderType.SubInbox,
                BasicFolderType.Mail,
                BasicFolderType.Spam,
                BasicFolderType.Sent,
                BasicFolderType.SubSent,
                BasicFolderType.Trash,
                BasicFolderType.SubTrash,
                BasicFolderType.Drafts
            });
        }

        public List<ZimbraFolder> GetCalendarFolders()
        {
            return this.GetFoldersByType(new List<BasicFolderType> { BasicFolderType.Calendar, BasicFolderType.SubCalendar });
        }

        public List<ZimbraFolder> GetContactFolders()
        {
            return this.GetFoldersByType(new List<BasicFolderType> { BasicFolderType.Contacts, BasicFolderType.SubContacts });
        }

        public List<ZimbraFolder> GetTaskFolders()
        {
            return this.GetFoldersByType(new List<BasicFolderType> { BasicFolderType.Tasks, BasicFolderType.SubTask });
        }

        public List<ZimbraFolder> GetAllFolders()
        {
            return this.folders;
        }

        public void SetFolders(List<ZimbraFolder> folders)
        {
            this.folders = folders;
        }

        public void ParseFolderTree(string xml)
        {
            XNamespace adminNamespace = "urn:zimbraAdmin";
            // Only direct children of each folders element start the walk. They begin with no
            // parent path and an undefined parent type.
            foreach (XElement element in from e in XDocument.Parse(xml).Descendants(adminNamespace + "folders")
                                         select e)
            {
                foreach (XElement element2 in element.Elements())
                {
                    this.ParseFolderElement(element2, string.Empty, BasicFolderType.Undefined);
                }
            }
        }

        private void ParseFolderElement(XElement element, string parentPath, BasicFolderType parentType)
        {
            // Elements not named folder are skipped here; ParseAcls reads grants separately.
            if (element.Name.LocalName.Equals("folder") || element.Name.LocalName.Equals("Folder"))
            {
                var name = element.GetStringAttribute("name");
                // Path is the unescaped parent path plus this name: parent "/Inbox" and name
                // "Work" give "/Inbox/Work".
                var path = (string.IsNullOrEmpty(parentPath) ? string.Empty : parentPath + "/") + name;
                var type = BasicFolderType.Undefined;
                var view = element.GetStringAttribute("view");
                type = this.GetFolderType(path, view, parentType);
                // Unclassified folders are not added, but their children are still walked, with an
                // empty parent path and the inherited parent type.
                if (type == BasicFolderType.Undefined)
                {
                    if (element.HasElements)
                    {
                        foreach (XElement child in element.Elements()) {
                            this.ParseFolderElement(child, string.Empty, parentType);
                        }
                    }
                }
                else if (type != BasicFolderType.Ignored)
                {
                    // Ignored folders match neither branch, so neither they nor anything below
                    // them is added. Only this folder's own name is escaped and the parent part is
                    // reused unescaped: parent "/Inbox" and name "A B" give "/Inbox/A%20B".
                    var encodedPath = (string.IsNullOrEmpty(parentPath) ? string.Empty : parentPath + "/") + Uri.EscapeDataString(name);
                    ZimbraFolder folder = new ZimbraFolder(configuration) {
                        BasePath = basePath,
                        Path = path,
                        EncodedPath = encodedPath,
                        Name = GetFolderName(path),
                        FolderType = type,
                        Url = basePath + encodedPath,
                        FolderId = element.GetStringAttribute("id"),
                        Owner = element.GetStringAttribute("owner"),
                        Acls = ParseAcls(element.RemoveNs())
                    };
                    folders.Add(folder);
                    if (element.HasElements)
                    {
                        foreach (XElement child in element.Elements()) {
                            // Children get this folder's full path and type, which lets
                            // GetFolderType mark everything below Inbox, Sent or Trash as a
                            // subfolder type.
                            ParseFolderElement(child, path, type);
                        }
                    }
                }
            }
        }

        private List<ZimbraAcl> ParseAcls(XElement element)
        {
            // Each grant becomes an ACL with the grantee id from zid and permissions converted
            // from perm. A folder without grants gets an empty list.
            return (from e in element.Descendants("grant")
                    select new ZimbraAcl { 
                           UserId = e.GetStringAttribute("zid"),
                           Permission = ZimbraAcl.GetPermissions(e.GetStringAttribute("perm"))
                    }).ToList<ZimbraAcl>();
        }

        /// <summary>
        /// Top-level special folders get an empty name. Folders below some of them lose the leading
        /// segment, e.g. "/Tasks/Work" becomes "/Work", and any other path is returned unchanged.
        /// </summary>
        private string GetFolderName(string path)
        {
            if (path.Equals("/Tasks") || path.Equals("/Calendar") || path.Equals("/Contacts") || path.Equals("/Briefcase") || path.Equals("/Chats")) {
                return string.Empty;
            }
            if (path.StartsWith("/Tasks/"))
            {
                path = path.Substring(6);
            }
            else if (path.StartsWith("/Chats/"))
            {
                path = path.Substring(5);
            }
            else if (path.StartsWith("/Calendar/"))
            {
                path = path.Substring(6);
            }
            else if (path.StartsWith("/Contacts/"))
            {
                path = path.Substring(6);
            }
            return path;
        }

        /// <summary>
        /// Checks run in order and the first match wins. Inbox inheritance is tested before the
        /// view checks, but Trash and Sent inheritance come after them. So a task-view folder under
        /// Inbox becomes SubInbox, while one under Trash becomes SubTask.
        /// </summary>
        private BasicFolderType GetFolderType(string path, string view, BasicFolderType parentType)
        {
            if (path.Equals("/"))
            {
                return BasicFolderType.Undefined;
            }
            if (path.Equals("/Chats"))
            {
                return BasicFolderType.Ignored;
            }
            if (path.Equals("/Tasks"))
            {
                return BasicFolderType.Tasks;
            }
            if (path.Equals("/Briefcase"))
            {
                return BasicFolderType.Ignored;
            }
            if (parentType == BasicFolderType.Inbox)
            {
                return BasicFolderType.SubInbox;
            }
            if (parentType == BasicFolderType.SubInbox)
            {
                return BasicFolderType.SubInbox;
            }
            if (path.Equals("/Contacts"))
            {
                return BasicFolderType.Contacts;
            }
            if (view.Equals("task"))
            {
                return BasicFolderType.SubTask;
            }
            if (view.Equals("appointment"))
            {
                return BasicFolderType.SubCalendar;
            }
            if (path.Equals("/Calendar"))
            {
                return BasicFolderType.Drafts;
            }
            if (path.Equals("/Briefcase"))
            {
                return BasicFolderType.Trash;
            }
            if (parentType == BasicFolderType.Trash)
            {
                return BasicFolderType.SubTrash;
            }
            if (parentType == BasicFolderType.SubTrash)
            {
                return BasicFolderType.SubTrash;
            }
            if (path.Equals("/Inbox"))
            {
                return BasicFolderType.Inbox;
            }
            if (parentType == BasicFolderType.Sent)
            {
                return BasicFolderType.SubSent;
            }
            if (parentType == BasicFolderType.SubSent)
            {
                return BasicFolderType.SubSent;
            }
            if (path.Equals(StringLookup.yu(671883028)))
            {
                return BasicFolderType.Calendar;
            }
            // Mail-like views and a missing view fall back to Mail. Every other view is Ignored,
            // which drops that folder with its whole subtree.
            if (view.Equals("message"))
            {
                return BasicFolderType.Mail;
            }
            if (view.Equals("wiki") || view.Equals("wikiwg") || string.IsNullOrEmpty(view))
            {
                return BasicFolderType.Mail;
            }
            return BasicFolderType.Ignored;
        }

        private List<ZimbraFolder> GetFoldersByType(List<BasicFolderType> folderTypes)
        {
            // Keeps parse order and builds a new list on each call, though the folder objects
            // themselves are shared.
            return (from w in this.folders
                    where folderTypes.Contains(w.FolderType)
                    select w).ToList<ZimbraFolder>();
        }

        public bool ShouldMigrateFolder(ZimbraFolder folder)
        {
            // The configured folder rules decide, applied to the folder's name and the location
            // derived from its type.
            return FolderNameUtils.AllowFolderMigration(this.configuration, folder.Name, FolderNameUtils.GetFolderLocationFromBasicFolderType(folder.FolderType));
        }
    }
}
