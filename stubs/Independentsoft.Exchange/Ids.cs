// Stand-in for Independentsoft.Exchange (EWS client): folder, item and mailbox identifiers.
// A FolderId/ItemId holds a path inside the local store (see Store.cs), encoded so it reads like
// an opaque server id.
using System;
using System.Text;

namespace Independentsoft.Exchange
{
    public enum StandardFolder
    {
        Root, MsgFolderRoot, MailboxRoot, Inbox, Outbox, SentItems, DeletedItems, Drafts, JunkEmail,
        Calendar, Contacts, Tasks, Notes, Journal, PublicFoldersRoot, Archive, ArchiveMsgFolderRoot,
        ArchiveMessageFolderRoot, MessageFolderRoot, ArchiveRecoverableItemsRoot, RecoverableItemsRoot,
        RecoverableItemsDeletions
    }

    public enum MailboxType { Mailbox, PublicDL, PrivateDL, Contact, PublicFolder, Unknown, OneOff, GroupMailbox }

    public class Mailbox
    {
        public Mailbox() { }
        public Mailbox(string emailAddress) { EmailAddress = emailAddress; }
        public Mailbox(string emailAddress, string name) { EmailAddress = emailAddress; Name = name; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        public string RoutingType { get; set; } = "SMTP";
        public MailboxType Type { get; set; } = MailboxType.Mailbox;
        public ItemId ItemId { get; set; }
        public MailboxType ObjectType { get => Type; set => Type = value; }
        public override string ToString() => string.IsNullOrEmpty(Name) ? EmailAddress : Name + " <" + EmailAddress + ">";
    }

    /// <summary>The mailbox a request acts as.</summary>
    public class Identity
    {
        public Identity() { }
        public Identity(string primarySmtpAddress) { PrimarySmtpAddress = primarySmtpAddress; }
        public string PrimarySmtpAddress { get; set; }
    }

    public class UserId
    {
        public UserId() { }
        public UserId(string primarySmtpAddress) { PrimarySmtpAddress = primarySmtpAddress; }
        public string PrimarySmtpAddress { get; set; }
        public string DisplayName { get; set; }
        public string SID { get; set; }
    }

    public class FolderId
    {
        public FolderId() { }
        public FolderId(string id) { Id = id; }
        public FolderId(string id, string changeKey) { Id = id; ChangeKey = changeKey; }
        public string Id { get; set; }
        public string ChangeKey { get; set; }
        public override string ToString() => Id;
        public override bool Equals(object obj) => obj is FolderId f && !(f is StandardFolderId) && !(this is StandardFolderId) && f.Id == Id;
        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }

    public class StandardFolderId : FolderId
    {
        public StandardFolderId() { }
        public StandardFolderId(StandardFolder folder) { Folder = folder; }
        public StandardFolderId(StandardFolder folder, Mailbox mailbox) { Folder = folder; Mailbox = mailbox; }
        public StandardFolderId(StandardFolder folder, string mailbox) : this(folder, new Mailbox(mailbox)) { }
        public StandardFolder Folder { get; set; }
        public Mailbox Mailbox { get; set; }
        public override string ToString() => Folder.ToString();
        public override bool Equals(object obj) => obj is StandardFolderId s && s.Folder == Folder && s.Mailbox?.EmailAddress == Mailbox?.EmailAddress;
        public override int GetHashCode() => Folder.GetHashCode();
    }

    public class ItemId
    {
        public ItemId() { }
        public ItemId(string id) { Id = id; }
        public ItemId(string id, string changeKey) { Id = id; ChangeKey = changeKey; }
        public string Id { get; set; }
        public string ChangeKey { get; set; }
        public override string ToString() => Id;
        public override bool Equals(object obj) => obj is ItemId i && i.Id == Id;
        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }

    public class OccurrenceItemId : ItemId
    {
        public OccurrenceItemId() { }
        public OccurrenceItemId(string recurringMasterId, int index) { Id = recurringMasterId; Index = index; }
        public OccurrenceItemId(string recurringMasterId, string changeKey) { Id = recurringMasterId; ChangeKey = changeKey; }
        public int Index { get; set; }
    }

    public class AttachmentId
    {
        public AttachmentId() { }
        public AttachmentId(string id) { Id = id; }
        public string Id { get; set; }
        public string RootItemId { get; set; }
        public string RootItemChangeKey { get; set; }
        public override string ToString() => Id;
    }

    /// <summary>Ids are the store-relative path, base64url-encoded.</summary>
    internal static class IdCodec
    {
        public static string Encode(string relativePath)
        {
            var s = Convert.ToBase64String(Encoding.UTF8.GetBytes(relativePath.Replace('\\', '/')));
            return s.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string Decode(string id)
        {
            if (string.IsNullOrEmpty(id)) throw new ServiceRequestException("Id is empty.", "ErrorInvalidIdEmpty");
            var s = id.Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
            catch (FormatException) { throw new ServiceRequestException("Id is malformed: " + id, "ErrorInvalidIdMalformed"); }
        }
    }
}
