// Stand-in for the GroupWise object API (Interop.GroupwareTypeLibrary). The numbered interfaces of
// the COM library are classes here, each later version deriving from the earlier one, so that the
// callers' casts between versions hold for the objects this stand-in makes. Accounts are read from
// JSON files on this machine (see Store.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Interop.GroupwareTypeLibrary
{
    public class Application3
    {
        private string _trustedName;

        public bool MultiLoginAddressBookSupport { get; set; }

        /// <summary>Error code of the last failed login: 0xD101 when the user has no mailbox here.</summary>
        public int LastLoginError { get; private set; }

        public void SetTrustedApplicationCredentials(string name, string key)
        {
            _trustedName = name;
        }

        /// <summary>Logs in to the mailbox of the user (the account file named after him); the password is not checked.</summary>
        public object MultiLogin(string userId, string commandLine, string password, int flags, object reserved)
        {
            var account = GroupWiseStore.LoadAccount(userId);
            LastLoginError = account == null ? 0xD101 : 0;
            return account ?? throw new InvalidOperationException("GroupWise login failed: no mailbox for " + userId);
        }

        public void Quit()
        {
        }
    }

    public class Address
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string EmailType { get; set; } = "SMTP";
        public AddressTypeConstants ObjType { get; set; } = AddressTypeConstants.AddressInternetAddress;
    }

    public class Recipient : Address
    {
        public AddressTargetTypeConstants TargetType { get; set; } = AddressTargetTypeConstants.GWMAIL_TO;
    }

    public class Category
    {
        public string Name { get; set; }
    }

    public class FormattedText2
    {
        public string PlainText { get; set; } = string.Empty;
        public string Unicode { get => _unicode ?? PlainText; set => _unicode = value; }
        private string _unicode;
        public override string ToString() => PlainText;
    }

    public class Account8
    {
        public string Name { get; set; }
        public AddressBookEntry4 Owner { get; set; }
        public bool Archived { get; set; }
        public bool Proxied { get; set; }
        public SignatureAutoDisplayConstants SignatureDisplayFlag { get; set; } = SignatureAutoDisplayConstants.egwSignatureAutoDisplayNone;
        public Signatures Signatures { get; set; } = new Signatures();
        public AccountRightsCollection AccountRights { get; set; } = new AccountRightsCollection();
        public AddressBooks AddressBooks { get; set; } = new AddressBooks();
        public DIGWFolder6 MailBox { get; set; }
        public Trash Trash { get; set; } = new Trash();
        /// <summary>Path of the archive account's file, relative to the account file.</summary>
        public string ArchivePath { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        [JsonIgnore] public Folders AllFolders { get { var all = new Folders(); if (MailBox != null) MailBox.Collect(all); return all; } }
        [JsonIgnore] public DIGWFolder6 Calendar => FindByType(FolderTypeConstants.CALENDAR_FOLDER);
        [JsonIgnore] public DIGWFolder6 Checklist => FindByType(FolderTypeConstants.CHECKLIST_FOLDER);
        [JsonIgnore] public DIGWFolder6 SentItems => (DIGWFolder6)AllFolders.FirstOrDefault(f => f.ObjType == FolderTypeConstants.MESSAGE_FOLDER && f.Name == "Sent Items");
        [JsonIgnore] public AddressBook SystemAddressBook => AddressBooks.FirstOrDefault(b => b.ObjType == AddressBookTypeConstants.gwSystemABType || b.ObjType == AddressBookTypeConstants.ADDRESSBOOK_SYSTEM);
        [JsonIgnore] public AccountProperties AccountProperty => new AccountProperties(this);

        private DIGWFolder6 FindByType(FolderTypeConstants type) => (DIGWFolder6)AllFolders.FirstOrDefault(f => f.ObjType == type);

        public AddressBook GetSystemAddressBook(bool refresh) => SystemAddressBook;

        public string get_AccountProperty(AccountPropertiesConstants property) => AccountProperty[property];

        /// <summary>The archive account: the file at the given path, else the one the account names.</summary>
        public Account8 GetArchiveAccount(string archivePath) => GroupWiseStore.LoadArchive(this, string.IsNullOrEmpty(archivePath) ? ArchivePath : archivePath);
    }

    public class AccountProperties
    {
        private readonly Account8 _account;
        internal AccountProperties(Account8 account) { _account = account; }
        public string this[AccountPropertiesConstants property] => _account.Properties.TryGetValue(property.ToString(), out var value) ? value : string.Empty;
    }

    public class Account9 : Account8
    {
        public Rules Rules { get; set; } = new Rules();
    }

    public class Folder
    {
        public string Name { get; set; }
        public string FolderID { get; set; } = Guid.NewGuid().ToString("N");
        public FolderTypeConstants ObjType { get; set; } = FolderTypeConstants.MESSAGE_FOLDER;
    }

    public class Folder6 : Folder
    {
        public SharedFolderConstants? Shared { get; set; }
        public List<DIGWFolder6> SubFolders { get; set; } = new List<DIGWFolder6>();
        public List<Message2> Messages { get; set; } = new List<Message2>();
        public FolderRightsCollection FolderRights { get; set; } = new FolderRightsCollection();
        [JsonIgnore] public Folder6 ParentFolder { get; internal set; }
        [JsonIgnore] public Account8 Parent { get; internal set; }

        [JsonIgnore] public Folders AllFolders { get { var all = new Folders(); foreach (var f in SubFolders) f.Collect(all); return all; } }
        [JsonIgnore] public Folders Folders { get { var all = new Folders(); foreach (var f in SubFolders) all.Add(f); return all; } }

        internal void Collect(Folders into)
        {
            into.Add(this);
            foreach (var f in SubFolders) f.Collect(into);
        }

        /// <summary>
        /// Messages matching a filter of the form used by the callers: "(CREATE_DATE >= 2020/1/31)"
        /// keeps messages created on or after the date; any other filter keeps all.
        /// </summary>
        public MessageList FindMessages(string filter)
        {
            var list = new MessageList();
            var from = GroupWiseStore.FilterDate(filter);
            foreach (var m in Messages.Where(m => !from.HasValue || m.CreationDate >= from.Value).OrderByDescending(m => m.CreationDate)) list.Add(m);
            return list;
        }

        /// <summary>Messages created on or after the date, newest first.</summary>
        public QuickMessages GetQuickMessagesCollection(DateTime fromDate, QuickMessagesCreationConstants order, QuickMessagesCreationConstants kind = QuickMessagesCreationConstants.eMessagesBothReceivedAndSent)
        {
            var list = new QuickMessages();
            foreach (var m in Messages.Where(m => m.CreationDate >= fromDate).OrderByDescending(m => m.CreationDate)) list.Add(new QuickMessage2 { Message = m });
            return list;
        }
    }

    public class DIGWFolder : Folder6 { }
    public class DIGWFolder6 : DIGWFolder { }

    public class DownloadStatus
    {
        public int AttachmentsState { get; set; }
        public int RecipientsState { get; set; }
        public int BodyTextState { get; set; }
    }

    [JsonConverter(typeof(MessageConverter))]
    public class Message2
    {
        public string MessageID { get; set; } = Guid.NewGuid().ToString("N");
        public string CommonMessageID { get; set; }
        public string ClassName { get; set; } = "GW.MESSAGE.MAIL";
        public FormattedText2 Subject { get; set; } = new FormattedText2();
        public FormattedText2 BodyText { get; set; } = new FormattedText2();
        public Address Sender { get; set; }
        public Recipients Recipients { get; set; } = new Recipients();
        public Recipients ExpandedRecipients { get => _expanded ?? Recipients; set => _expanded = value; }
        private Recipients _expanded;
        public Attachments Attachments { get => _attachments; set { _attachments = value; if (value != null) value.Parent = this; } }
        private Attachments _attachments = new Attachments();
        public Categories Categories { get; set; } = new Categories();
        public DateTime CreationDate { get; set; }
        public MessageBoxTypeConstants BoxType { get; set; } = MessageBoxTypeConstants.MAILBOX_OUT;
        public MessagePriorityConstants? Priority { get; set; }
        public bool Read { get; set; }
        public bool Hidden { get; set; }
        public bool Deleted { get; set; }
        public string ViewName { get; set; }
        public int Size { get; set; }
        /// <summary>MIME file of the message (relative to the account file), written by GetMIME.</summary>
        public string MimeFile { get; set; }
        public DownloadStatus DownloadStatus { get; set; } = new DownloadStatus();
        [JsonIgnore] public Account8 Parent { get; internal set; }
        [JsonIgnore] public Folders EnclosingFolders { get; internal set; } = new Folders();
    }

    public class Mail4 : Message2
    {
        public DateTime ChecklistDueDate { get; set; }
        public bool ChecklistCompleted { get; set; }
        public bool ShowOnChecklist { get; set; }
    }

    public class Mail7 : Mail4
    {
        public DateTime DeliveredDate { get; set; }
    }

    public class Mail8 : Mail7
    {
        public DateTime ChecklistCompletedDate { get; set; }
        public int ChecklistPercentComplete { get; set; }

        /// <summary>Writes the message as MIME to the file.</summary>
        public void GetMIME(string fileName)
        {
            File.WriteAllBytes(fileName, GroupWiseStore.ReadMime(this));
        }
    }

    public class Appointment6 : Message2
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double Duration { get; set; }
        public string Place { get; set; }
        public bool Private { get; set; }
        public bool Accepted { get; set; }
        public bool AlarmSet { get; set; }
        public int AlarmReminderMinutes { get; set; }
        public TimeBlockConstants BusyType { get; set; } = TimeBlockConstants.GWFB_BUSY;
    }

    public class Appointment7 : Appointment6
    {
        public bool AllDay { get; set; }
    }

    public class Task5 : Mail4
    {
        public DateTime StartDate { get; set; }
        public bool Completed { get; set; }
        public bool Private { get; set; }
        public string TaskCategory { get; set; }
    }

    public class Task8 : Task5
    {
        public DateTime TaskCompletedDate { get; set; }
        public int TaskPercentComplete { get; set; }
    }

    public class Note7 : Message2
    {
        public DateTime StartDate { get; set; }
        public bool Private { get; set; }
        public bool Accepted { get; set; }
    }

    public class QuickMessage2
    {
        public Message2 Message { get; set; }
    }

    public class Attachment2
    {
        public string fileName { get; set; }
        public string DisplayName { get; set; }
        public AttachmentTypeConstants ObjType { get; set; } = AttachmentTypeConstants.GWOBJ_FILE;
        /// <summary>Content file (relative to the account file).</summary>
        public string ContentFile { get; set; }
        public Message2 Message { get; set; }
        [JsonIgnore] public Attachments Parent { get; internal set; }
        [JsonIgnore] public int AttachmentSize => ObjType == AttachmentTypeConstants.GWOBJ_MESSAGE ? 0 : GroupWiseStore.ContentLength(ContentFile);

        /// <summary>Saves the attached file to the path.</summary>
        public void Save(string path)
        {
            File.Copy(GroupWiseStore.ContentPath(ContentFile), path, true);
        }
    }

    public class AddressBook
    {
        public string Name { get; set; }
        public AddressBookTypeConstants ObjType { get; set; } = AddressBookTypeConstants.gwUserABType;
        public AddressBookSubtypeConstants? Subtype { get; set; }
        public AddressBookEntries2 AddressBookEntries { get; set; } = new AddressBookEntries2();
    }

    public class AddressBook3 : AddressBook
    {
        public SharedFolderConstants? Shared { get; set; }
    }

    public class AddressBookEntry : Address
    {
        public Fields Fields { get; set; } = new Fields();
        public GroupMembers Members { get; set; } = new GroupMembers();
    }

    public class AddressBookEntry4 : AddressBookEntry
    {
        public EMailAddresses EMailAddresses { get; set; } = new EMailAddresses();
        public IMAddresses IMAddresses { get; set; } = new IMAddresses();
    }

    public class GroupMember : Address
    {
        public Fields Fields { get; set; } = new Fields();
    }

    public class EmailAddress
    {
        public string MailAddress { get; set; }
        public bool DefaultAddress { get; set; }
        public override string ToString() => MailAddress;
    }

    public class IMAddress
    {
        public string InstantMessagingAddress { get; set; }
        public string InstantMessagingAddressType { get; set; }
    }

    public class FieldDefinition2
    {
        public string Name { get; set; }
    }

    public class Field
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Field2 : Field
    {
        [JsonIgnore] public FieldDefinition2 FieldDefinition => new FieldDefinition2 { Name = Name };
    }

    public class Trash
    {
        public TrashEntries TrashEntries { get; set; } = new TrashEntries();
    }

    public class TrashEntry
    {
        public Message2 Message { get; set; }
        public Folder6 Folder { get; set; }
    }

    public class AccountRights
    {
        public Address Address { get; set; }
        public bool ReadAppointments { get; set; }
        public bool WriteAppointments { get; set; }
        public bool ReadMailPhone { get; set; }
        public bool WriteMailPhone { get; set; }
        public bool ReadNotes { get; set; }
        public bool WriteNotes { get; set; }
        public bool ReadTasks { get; set; }
        public bool WriteTasks { get; set; }
    }

    public class FolderRights
    {
        public Address Address { get; set; }
        public bool AllowAdd { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowModify { get; set; }
        public int BitMask { get; set; }
    }

    public class Rule
    {
        public bool Enabled { get; set; }
        public bool Mail { get; set; }
        public bool Received { get; set; }
        public RuleConstants Event { get; set; }
        public string Filter { get; set; }
        public RuleActions Actions { get; set; } = new RuleActions();
    }

    public class RuleAction
    {
        public RuleActionConstants Type { get; set; }
        public Folder6 Folder { get; set; }
    }

    public class Signature
    {
        public SignatureTypeConstants Type { get; set; }
        public bool Default { get; set; }
        /// <summary>The signature text as bytes (UTF-8), as the COM library hands it.</summary>
        public byte[] Body { get; set; }
    }

    public class DistributionList : AddressBookEntry4 { }
    public class DistributionLists : GwCollection<DistributionList> { }
}
