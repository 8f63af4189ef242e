/*
 * Holds a small snapshot of an Exchange folder: its id, its name, its content class and its role
 * within the mailbox. The constructors copy the id and name from an Independentsoft folder and
 * derive the class by comparing its FolderClass text with the library's folder-class constants.
 * ToBasicFolderType translates the role into the generic folder kinds that
 * ExchangeFolderHelper.ShouldMigrateFolder checks during email discovery.
 */
using mireza.Migration.Core;
using System;
using System.Threading.Tasks;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    /// Convention, the same fields than the folder without the "Scan".
    /// </summary>
    public class  ExchangeScanFolder
    {
        /// <summary>
        /// The defaults are Other for both class and type, so a folder built this way is dropped by
        /// the email discovery service's class filter.
        /// </summary>
        public ExchangeScanFolder()
        {
            this.Class = ExchangeFolderClass.Other;
            this.Type = ExchangeFolderType.Other;
        }

        /// <summary>
        /// Uses the folder's DisplayName as the name. The other overload lets the caller supply a
        /// different name.
        /// </summary>
        public ExchangeScanFolder(Independentsoft.Exchange.Folder folder, ExchangeFolderType folderType) : this(folder, folder.DisplayName, folderType)
        {
        }

        public ExchangeScanFolder(Independentsoft.Exchange.Folder folder, string name, ExchangeFolderType folderType)
        {
            this.Id = folder.FolderId.Id;
            this.Name = name;
            this.Class = GetClassFromFolder(folder.FolderClass);
            this.Type = folderType;
        }


        public string Id { get; set; }
        public string Name { get; set; }

        public ExchangeFolderClass Class { get; set; }
        public ExchangeFolderType Type { get; set; }

        /// <summary>
        /// Convert the class of the folder to a new type of folder.
        /// </summary>
        /// <returns>Returns the <see cref="BasicFolderType"/> used for the custom discovery</returns>
        public BasicFolderType ToBasicFolderType()
        {
            // Only the inbox, sent and deleted roles, their subfolders, and drafts have a specific
            // kind. Archive, Junk, PublicFolder and Other all become Custom, and SentItems maps to
            // Outbox.
            switch (this.Type)
            {
                case ExchangeFolderType.Inbox:
                    return BasicFolderType.Inbox;
                case ExchangeFolderType.SubFolderOfInbox:
                    return BasicFolderType.InboxElement;
                case ExchangeFolderType.SentItems:
                    return BasicFolderType.Outbox;
                case ExchangeFolderType.SubFolderOfSentItems:
                    return BasicFolderType.OutboxElement;
                case ExchangeFolderType.Drafts:
                    return BasicFolderType.Drafts;
                case ExchangeFolderType.DeletedItems:
                    return BasicFolderType.Trash;
                case ExchangeFolderType.SubFolderOfDeletedItems:
                    return BasicFolderType.TrashElement;
                default:
                    return BasicFolderType.Custom;
            }
        }

        /// <summary>
        /// Only the appointment class also accepts a dotted subclass. The appointment constant
        /// followed by ".X" counts as Calendar, while the note constant followed by ".X" becomes
        /// Other.
        /// </summary>
        private static ExchangeFolderClass GetClassFromFolder(string v)
        {
            var input = v;
            if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_NOTE))
            {
                return ExchangeFolderClass.Email;
            }
            else if (IsStartWithValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_APPOINTMENT)) 
            {
                return ExchangeFolderClass.Calendar;
            }
            else if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_TASK))
            {
                return ExchangeFolderClass.Task;
            }
            else if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_CONTACT)) 
            {
                return ExchangeFolderClass.Contact;
            }
            else if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_STICKY_NOTE))
            {
                return ExchangeFolderClass.StickyNote;
            }
            else
            {
                return ExchangeFolderClass.Other;
            }
        }

        private static bool IsSameCaseAndValueIgnoringCase(string v, string target)
        {
            // Null or whitespace input returns false before any comparison is made.
            return !string.IsNullOrWhiteSpace(v) && string.Equals(v, target, System.StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsStartWithValueIgnoringCase(string v, string target)
        {
            // Null is treated as empty, and the dot is part of the prefix, so a class that merely
            // continues the target with more letters and no dot does not match.
            return IsSameCaseAndValueIgnoringCase(v, target) || (v ?? string.Empty).StartsWith(target + ".", System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
