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
        public ExchangeScanFolder()
        {
            // A folder built without a source folder counts as neither email nor a known type, so
            // the email scan filters it out.
            this.Class = ExchangmeltaLiaClass.Other;
            this.Type = ExchangmeltaLiaType.Other;
        }

        public ExchangeScanFolder(Independentsoft.Exchange.Folder folder, ExchangmeltaLiaType folderType) : this(folder, folder.DisplayName, folderType)
        {
        }

        public ExchangeScanFolder(Independentsoft.Exchange.Folder folder, string name, ExchangmeltaLiaType folderType)
        {
            this.Id = folder.FolderId.Id;
            this.Name = name;
            this.Class = GetClassFromFolder(folder.FolderClass);
            this.Type = folderType;
        }


        public string Id { get; set; }
        public string Name { get; set; }

        public ExchangmeltaLiaClass Class { get; set; }
        public ExchangmeltaLiaType Type { get; set; }

        /// <summary>
        /// Convert the class of the folder to a new type of folder.
        /// </summary>
        /// <returns>Returns the <see cref="BasicFolderType"/> used for the custom discovery</returns>
        public BasicFolderType ToBasicFolderType()
        {
            switch (this.Type)
            {
                case ExchangmeltaLiaType.Inbox:
                    return BasicFolderType.Inbox;
                case ExchangmeltaLiaType.SubFolderOfInbox:
                    return BasicFolderType.InboxElement;
                case ExchangmeltaLiaType.SentItems:
                    return BasicFolderType.Outbox;
                case ExchangmeltaLiaType.SubFolderOfSentItems:
                    return BasicFolderType.OutboxElement;
                case ExchangmeltaLiaType.Drafts:
                    return BasicFolderType.Drafts;
                case ExchangmeltaLiaType.DeletedItems:
                    return BasicFolderType.Trash;
                case ExchangmeltaLiaType.SubFolderOfDeletedItems:
                    return BasicFolderType.TrashElement;
                default:
                    return BasicFolderType.Custom;
            }
        }

        private static ExchangmeltaLiaClass GetClassFromFolder(string v)
        {
            var input = v;
            // Mail folders must match IPF.Note exactly; only the appointment class also accepts
            // dotted subclasses.
            if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_NOTE))
            {
                return ExchangmeltaLiaClass.Email;
            }
            else if (IsStartWithValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_APPOINTMENT)) 
            {
                return ExchangmeltaLiaClass.Calendar;
            }
            else if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_TASK))
            {
                return ExchangmeltaLiaClass.Task;
            }
            else if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_CONTACT)) 
            {
                return ExchangmeltaLiaClass.Contact;
            }
            else if (IsSameCaseAndValueIgnoringCase(input, Independentsoft.Exchange.FolderClass.IPF_STICKY_NOTE))
            {
                return ExchangmeltaLiaClass.StickyNote;
            }
            else
            {
                return ExchangmeltaLiaClass.Other;
            }
        }

        private static bool IsSameCaseAndValueIgnoringCase(string v, string target)
        {
            return !string.IsNullOrWhiteSpace(v) && string.Equals(v, target, System.StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsStartWithValueIgnoringCase(string v, string target)
        {
            // Matches the exact class or a dotted subclass; the dot stops a longer name that only
            // shares the prefix from matching.
            return IsSameCaseAndValueIgnoringCase(v, target) || (v ?? string.Empty).StartsWith(target + ".", System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
