/*
 * Declares the mail message model that migration code works with: header fields, recipients,
 * bodies, attachments, folder and label flags, and raw MIME bytes. It also takes persistence by id
 * from IPersistable, retry support from IFailedItemRetry, and disposal. A message can be filled
 * member by member, from MIME bytes or from an EML file. It can be read back as MIME bytes or
 * saved as EML.
 */
using System;
using mireza.Common;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public interface IInternalMailMessage : IDisposable, IPersistable, IFailedItemRetry
    {
        String Body { get; set; }
        List<ColoredCategory> Categories { get; set; }
        String CharacterSet { get; set; }
        /// <summary>
        /// CharacterSet and Charset are two separate string properties; the interface does not link
        /// them, so setting one says nothing about the other.
        /// </summary>
        string Charset { get; set; }
        DateTime EmailDate { get; set; }
        /// <summary>
        /// Read-only text form of the date, next to the settable EmailDate; callers cannot write it
        /// directly.
        /// </summary>
        string EmailDateStr { get; }
        String Exception { get; set; }
        String ExchangeMessageClass { get; set; }
        List<ExtendedMapiProperty> ExtendedMapiProperties { get; set; }
        DateTime FlagCompleteTime { get; set; }
        DateTime FlagDueTime { get; set; }
        DateTime FlagStartTime { get; set; }
        String FolderName { get; set; }
        String From { get; set; }
        String FromAddress { get; set; }
        String FromName { get; set; }
        List<string> InternalCcAddresses { get; set; }
        List<string> InternalBccAddresses { get; set; }
        DateTime InternalDate { get; set; }
        String InternalFromAddress { get; set; }
        bool InternalHasAttachment { get; set; }
        String InternalMessageId { get; set; }
        String InternalSubject { get; set; }
        List<string> InternalToAddresses { get; set; }
        bool IsArchive { get; set; }
        bool IsAttachment { get; set; }
        bool IsChat { get; set; }
        bool IsVault { get; set; }
        bool IsDraft { get; set; }
        bool IsEmailDateLocal { get; set; }
        bool IsFlagged { get; set; }
        bool IsImportant { get; set; }
        bool IsInbox { get; set; }
        bool IsRead { get; set; }
        bool IsRecoverableItem { get; set; }
        bool IsSent { get; set; }
        bool IsSpam { get; set; }
        bool IsTask { get; set; }
        bool IsTrash { get; set; }
        List<String> Labels { get; set; }
        String LastErrorText { get; }
        String Mailer { get; set; }
        MailFlagStatus MailFlagStatus { get; set; }
        /// <summary>
        /// The id of the source folder the message came from (folder matching of JSON exports).
        /// </summary>
        String FolderId { get; set; }
        String Md5Hash { get; set; }
        String MessageId { get; set; }
        String SourceId { get; set; }
        /// <summary>
        /// Nullable, so a message may carry no source platform at all; check HasValue before using
        /// the value.
        /// </summary>
        MigrationPlatformExport? SourcePlatform { get; set; }
        /// <summary>
        /// MessageSize is settable, while Size and GetSize() below are read-only; the interface
        /// keeps these as separate members without tying them together.
        /// </summary>
        int MessageSize { get; set; }
        int NumAttachments { get; }
        int NumBcc { get; }
        int NumCC { get; }
        int NumHeaderFields { get; }
        int NumTo { get; }
        byte[] Rfc822Message { get; set; }
        String Sender { get; set; }
        int Size { get; }
        /// <summary>
        /// These key, IV and random values are plain settable members; the interface sets no format
        /// or length for them.
        /// </summary>
        byte[] StoreIVBytes { get; set; }
        byte[] StoreKeyBytes { get; set; }
        int StoreRandomValue { get; set; }
        string Subject { get; set; }
        string UserId { get; set; }
        string Header { get; }

        /// <summary>
        /// Add methods for recipients and attachments return bool, so a caller can see when an add
        /// did not take effect; the Clear methods return nothing.
        /// </summary>
        bool AddBcc(String friendlyName, string emailAddress);
        bool AddCC(String friendlyName, string emailAddress);
        bool AddDataAttachment(String fileName, byte[] content);
        bool AddDataAttachment2(String fileName, byte[] content, string contentType);
        void AddHeaderField(String name, String text);
        /// <summary>
        /// AddHeaderField and AddHeaderField2 share one signature and differ only by name; the
        /// interface does not say how their effects differ.
        /// </summary>
        void AddHeaderField2(String name, String text);
        void AddHtmlAlternativeBody(String bodyText);
        void AddLabel(string label);
        bool AddMultipleCC(String addresses);
        bool AddMultipleBcc(String addresses);
        bool AddMultipleTo(String addresses);
        void AddPlainTextAlternativeBody(String bodyText);
        bool AddTo(String friendlyName, string emailAddress);
        void AppendToBody(String text);
        void ClearBcc();
        void ClearCC();
        void ClearTo();
        void DropAttachments();
        /// <summary>
        /// Attachment and recipient accessors take an int index rather than a name, alongside the
        /// read-only counts NumAttachments, NumTo, NumCC and NumBcc.
        /// </summary>
        bool DropSingleAttachment(int index);
        byte[] GetAttachmentData(int index);
        string GetAttachmentFilename(int index);
        int GetAttachmentSize(int index);
        string GetBccAddr(int index);
        string GetBccName(int index);
        string GetCcAddr(int index);
        string GetCcName(int index);
        DateTime GetDateTime();
        string GetForwardedHeader();
        string GetHeaderField(string name);
        string GetHeaderFieldName(int index);
        string GetHeaderFieldValue(int index);
        string GetHtmlBody();
        string GetHtmlForwardedHeader();
        byte[] GetMimeBinary();
        string GetPlainTextBody();
        int GetSize();
        string GetToAddr(int index);
        string GetToName(int index);

        /// <summary>
        /// RecipientType selects which addresses are returned as a List&lt;string&gt;.
        /// </summary>
        List<string> GetUniqueRecipients(RecipientType type);
        /// <summary>
        /// caseSensitive has no default, so every caller must decide how the value pattern is
        /// compared.
        /// </summary>
        bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive);
        bool HasHtmlBody();
        bool HasPlainTextBody();
        bool IsInSpecialFolder();
        bool LoadEml(string fileName);
        /// <summary>
        /// Takes a guid string and returns a PartialMailEntry, a type separate from this message.
        /// </summary>
        PartialMailEntry LoadPartial(String guid);
        void RemoveHeaderField(String name);
        void SaveEml(string fileName);
        void SetAttachmentFilename(int index, string fileName);
        void SetConfiguration(Configuration configuration);
        /// <summary>
        /// local is a nullable bool that defaults to null, which gives three cases: true, false, or
        /// no choice by the caller. SetDateTime, below, has no such argument.
        /// </summary>
        void SetDate(DateTime dt, bool? local = null);
        void SetDateTime(DateTime dt);
        bool SetFromMimeBytes(byte[] arr);
        void SetHtmlBody(string html);
        void SetHtmlBodyWithCharset(string charset, byte[] bytes);
        void SetTextBody(String bodyText, String contentType);
        /// <summary>
        /// Every class already satisfies this through object.ToString, so the declaration adds no
        /// obligation for implementers.
        /// </summary>
        string ToString();
        /// <summary>
        /// The field is named by a string and the value is an object, so the compiler checks
        /// neither.
        /// </summary>
        void UpdateField(string field, object obj);

        /// <summary>
        /// Takes configuration and user id as its own arguments, apart from SetConfiguration and
        /// the UserId property.
        /// </summary>
        void InitDbAccess(Configuration configuration, string userId);

        string GetMetadataId();

        string AddRelatedData(string fileName, byte[] inData);
    }
}
