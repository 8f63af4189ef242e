using Chilkat;
using mireza.Common;
using mireza.Migration.Core.MaaS.Database;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Core
{
    /// <summary>
    /// This class wraps one Chilkat Email and owns it. Disposing this object disposes the email.
    /// Database-backed fields are kept alongside. Properties marked NotPersistable live only in the
    /// MIME content.
    /// </summary>
    public class InternalMailMessage : IInternalMailMessage, IDisposable, IPersistable, IFailedItemRetry, ICloudStorageMailMetadata
    {
        private static readonly Logger logger = LogManager.GetLogger(StringLookup.Get(2944));

        private IDbAccess dataAccess;

        private Email email = new Email();

        private int fileSize;

        private bool fileSizeChanged;

        private Configuration configuration;

        public InternalMailMessage()
        {
        }

        /// <summary>
        /// A message of this user, saved and looked up through the configuration's database.
        /// </summary>
        public InternalMailMessage(Configuration configuration, string userId)
        {
            this.configuration = configuration;
            this.UserId = userId;
        }

        #region Public Members

        /// <summary>
        /// Primary key in the database.
        /// </summary>
        [PrimaryKey(true, false, false)]
        [LongText(true)]
        public string Id { get; set; }

        /// <summary>
        /// Unique email identifier, this identifies the user the email belongs to.
        /// </summary>
        [CreateIndex(true)]
        public string UserId { get; set; }

        /// <summary>
        /// An RFC-822 message ID.
        /// Typically in the format "123456789.123456.1234567890@host.example"
        /// </summary>
        [LongText(true)]
        public string MessageId { get => GetHeaderField(StringLookup.Get(2945));set => AddHeaderField(StringLookup.Get(2945), value); }

        /// <summary>
        /// Exceptions encountered during processing.
        /// </summary>
        public string Exception { get; set; } = string.Empty;

        /// <summary>
        /// Size of the RFC-822 formatted message in bytes.
        /// </summary>
        public int MessageSize { get { if (!fileSizeChanged && fileSize != 0) { return fileSize; } return email.Size; } set { fileSize = value; } }

        /// <summary>
        /// Full-fidelity list of MAPI properties exported from SourcePlatform.
        /// </summary>
        public List<ExtendedMapiProperty> ExtendedMapiProperties { get; set; } = new List<ExtendedMapiProperty>();

        /// <summary>
        /// The RFC-822 formatted message.
        /// </summary>
        public byte[] Rfc822Message { get; set; }

        /// <summary>
        /// Id of the email as set by the source. For example, "GroupWise Message ID",
        /// "LEAP8+LLjm37MAYR5KTbjQ", "MBOX From Line", etc.
        /// </summary>
        [AllowNull(true)]
        public string SourceId { get; set; } = string.Empty;

        /// <summary>
        /// Platform where this email originated.
        /// </summary>
        [AllowNull(true)]
        public MigrationPlatformExport? SourcePlatform { get; set; }

        /// <summary>
        /// In rare cases there is a character set problem with emails. An item in the .eml 
        /// file indicates the character set in use. The field is needed to reset the character 
        /// specified in the original email.
        /// </summary>
        public string CharacterSet { get; set; } = string.Empty;

        /// <summary>
        /// Indicates whether or not the email is in the "Old Mail" folder of the user's 
        /// mailbox (also known as the "Archive"). 
        /// </summary>
        public bool IsArchive { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is in the "Inbox" folder of the user's mailbox. 
        /// </summary>
        public bool IsInbox { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email has been sent 
        /// </summary>
        public bool IsSent { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is in the "Trash" or 
        /// "Recovered Items" folder of the source. 
        /// </summary>
        public bool IsTrash { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is in a "draft" state.
        /// </summary>
        public bool IsDraft { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email has been previously read. 
        /// </summary>
        public bool IsRead { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is flagged. 
        /// </summary>
        public bool IsFlagged { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is part of a chat history. 
        /// </summary>
        public bool IsChat { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is marked as "important" by the user.
        /// </summary>
        public bool IsImportant { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is spam. 
        /// </summary>
        public bool IsSpam { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is found in the user's history
        /// </summary>
        public bool IsVault { get; set; } = false;

        /// <summary>
        /// Indicates whether or not the email is recoverable, etc
        /// </summary>
        public bool IsRecoverableItem { get; set; } = false;

        /// <summary>
        /// Message Class returned from exchange
        /// </summary>
        public string ExchangeMessageClass { get; set; } = string.Empty;

        /// <summary>
        /// Indicates the date and time when the item was received, which is the point when it was delivered to the server. 
        /// </summary>
        public DateTime InternalDate { get; set; } = DateTimeUtility.EpochTime;

        /// <summary>
        /// Indicates the subject of the item 
        /// </summary>
        public string InternalSubject { get; set; } = string.Empty;

        /// <summary>
        /// Indicates the identifier of the internet message header
        /// </summary>
        public string InternalMessageId { get; set; } = string.Empty;

        /// <summary>
        /// The (optional) path name to the folder within the mailbox where the email is located. 
        /// </summary>
        public string FolderName { get; set; } = string.Empty;

        /// <summary>
        /// The id of the source folder the message came from (folder matching of JSON exports).
        /// </summary>
        public string FolderId { get; set; } = string.Empty;

        /// <summary>
        /// A list of the labels applied to this email message in the users GMail mailbox. 
        /// </summary>
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>
        /// Indicates that an email is a task. 
        /// </summary>
        public bool IsTask { get; set; } = false;

        /// <summary>
        /// Indicates the current status of a task. 
        /// </summary>
        public MailFlagStatus MailFlagStatus { get; set; }

        /// <summary>
        /// Indicates the date and time when the status of a task is or was set to a value of completed. 
        /// </summary>
        public DateTime FlagCompleteTime { get; set; } = DateTimeUtility.EpochTime;

        /// <summary>
        /// Indicates the starting date and time for the task if the message is or was previously flagged. 
        /// </summary>
        public DateTime FlagStartTime { get; set; } = DateTimeUtility.EpochTime;

        /// <summary>
        /// Indicates the due date and time for the task if the message is or was previously flagged. 
        /// </summary>
        public DateTime FlagDueTime { get; set; } = DateTimeUtility.EpochTime;

        /// <summary>
        /// The colored (GMail-style) categories assigned to the email.
        /// In an Exchange system, these are prefixed with ":red:", ":blue:", etc
        /// </summary>
        public List<ColoredCategory> Categories { get; set; } = new List<ColoredCategory>();

        /// <summary>
        /// Indicates whether or not the email has 1 or more attachments. 
        /// </summary>
        public bool IsAttachment { get; set; } = false;

        /// <summary>
        /// The key and IV default to empty arrays and the random value defaults to -1, so an empty
        /// array or -1 means no value has been set.
        /// </summary>
        public byte[] StoreKeyBytes { get; set; } = new byte[0];

        public byte[] StoreIVBytes { get; set; } = new byte[0];

        public int StoreRandomValue { get; set; } = -1;

        /// <summary>
        /// The MD5 hash of the Headers + Body + Attachments
        /// </summary>
        public string Md5Hash { get; set; } = string.Empty;

        /// <summary>
        /// From Address
        /// </summary>
        [AllowNull(true)]
        public string? InternalFromAddress { get; set; } = string.Empty;

        /// <summary>
        /// To addresses
        /// </summary>
        [AllowNull(true)]
        public List<string>? InternalToAddresses { get; set; } = new List<string>();

        /// <summary>
        /// CC addresses
        /// </summary>
        [AllowNull(true)]
        public List<string>? InternalCcAddresses { get; set; } = new List<string>();

        /// <summary>
        /// BCC addresses
        /// </summary>
        [AllowNull(true)]
        public List<string>? InternalBccAddresses { get; set; } = new List<string>();

        /// <summary>
        /// Does this email have an attachment? We need this for import onto GSS.
        /// </summary>
        public bool InternalHasAttachment { get; set; } = false;

        #endregion

        #region not persistable

        /// <summary>
        /// Supply an email client identifier to appear in the "X-Mailer" header.
        /// </summary>
        public string Mailer { get => email.Mailer; set => email.Mailer = value; }

        /// <summary>
        /// Gets the email date in local time but controlled by IsEmailDateLocal
        /// </summary>
        [NotPersistable]
        public DateTime EmailDate { get => EmailUtils.GetEmailDateTimeFromChilkat(email, IsEmailDateLocal); set => SetDate(value); }

        /// <summary>
        /// Indicates whether or not EmailDate is a local date time in reality is UTC.
        /// </summary>
        [NotPersistable]
        public bool IsEmailDateLocal { get; set; }

        /// <summary>
        /// Indicates the sender of the email.
        /// </summary>
        [NotPersistable]
        public string From { get => email.From; set => email.From = value; }

        /// <summary>
        /// Email address of sender
        /// </summary>
        [NotPersistable]
        public string FromAddress { get => email.FromAddress; set => email.FromAddress = value; }

        /// <summary>
        /// Yields the sender's name. If no sender's name is available, returns the empty string. 
        /// </summary>
        [NotPersistable]
        public string FromName { get => email.FromName; set => email.FromName = value; }

        /// <summary>
        /// Email subject.
        /// </summary>
        [NotPersistable]
        public string Subject { get => email.Subject; set => email.Subject = value; }

        /// <summary>
        /// Email sender
        /// </summary>
        [NotPersistable]
        public string Sender { get => email.Sender; set => email.Sender = value; }

        /// <summary>
        /// Email body.
        /// </summary>
        [NotPersistable]
        public string Body { get => email.Body; set => email.Body = value; }

        /// <summary>
        /// Gets or sets the email character set
        /// </summary>
        [NotPersistable]
        public string Charset { get => email.Charset; set => email.Charset = value; }

        /// <summary>
        /// Gets the email date as a string
        /// </summary>
        [NotPersistable]
        public string EmailDateStr => email.EmailDateStr;

        /// <summary>
        /// Returns the size of the rfc822 formatted message
        /// </summary>
        [NotPersistable]
        public int Size => email.Size;

        /// <summary>
        /// Number of email addresses in the To: field of the email.
        /// </summary>
        [NotPersistable]
        public int NumTo => email.NumTo;

        /// <summary>
        /// Same as NumTo, but returns the number of CC email addresses.
        /// </summary>
        [NotPersistable]
        public int NumCC => email.NumCC;

        /// <summary>
        /// Same as NumTo, but returns the number of BCC email addresses.
        /// </summary>
        [NotPersistable]
        public int NumBcc => email.NumBcc;

        /// <summary>
        /// Returns the number of attachments in the Email.  Returns 0 if no attachments.
        /// </summary>
        [NotPersistable]
        public int NumAttachments => email.NumAttachments;

        /// <summary>
        /// Emails are made up of header fields (i.e. To, CC, BCC, From, etc) and an email body. 
        /// The number of header fields is indicated by this property.
        /// This property is read-only.
        /// </summary>
        [NotPersistable]
        public int NumHeaderFields => email.NumHeaderFields;

        /// <summary>
        /// The last error message.
        /// </summary>
        [NotPersistable]
        public string LastErrorText => email.LastErrorText;

        /// <summary>
        /// Returns the email's RFC822 header text.
        /// </summary>
        [NotPersistable]
        public string Header => email.Header;

        /// <summary>
        /// Wraps the failed item retry values; can be null.
        /// </summary>
        public FailedItemRetry FailedItemRetry { get; set; } = null;

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Calculates the size of the Email
        /// </summary>
        public int GetSize()
        {
            // This serialises the whole MIME message on every call, unlike MessageSize, which can
            // return a cached stored size.
            return email.GetMimeBinary().Length;
        }

        /// <summary>
        /// dispose of the resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the Chilkat email is released. The data access layer and the configuration are
            // left alone. Calling Dispose more than once calls email.Dispose again.
            if (email != null)
            {
                email.Dispose();
            }
        }

        #endregion

        #region Chilkat email methods
        public string GetToName(int index)
        {
            return email.GetToName(index);
        }

        public string GetCcName(int index)
        {
            return email.GetCcName(index);
        }

        public string GetBccName(int index)
        {
            return email.GetBccName(index);
        }

        public string GetToAddr(int index)
        {
            return email.GetToAddr(index);
        }

        public string GetCcAddr(int index)
        {
            return email.GetCcAddr(index);
        }

        public string GetBccAddr(int index)
        {
            return email.GetBccAddr(index);
        }

        public void ClearTo()
        {
            email.ClearTo();
        }

        public void ClearCC()
        {
            email.ClearCC();
        }

        public void ClearBcc()
        {
            email.ClearBcc();
        }

        public void AddHeaderField(string name, string text)
        {
            email.AddHeaderField(name, text);
        }

        public void AddHeaderField2(string name, string text)
        {
            email.AddHeaderField2(name, text);
        }

        public string GetHeaderField(string name)
        {
            return email.GetHeaderField(name);
        }

        public string GetHeaderFieldName(int index)
        {
            return email.GetHeaderFieldName(index);
        }

        public string GetHeaderFieldValue(int index)
        {
            return email.GetHeaderFieldValue(index);
        }

        /// <summary>
        /// Use SetHtmlBody(string html) instead of 
        /// SetTextBody
        /// </summary>
        /// <param name="html"></param>
        public void SetHtmlBody(string html)
        {
            email.SetHtmlBody(html);
        }

        /// <summary>
        /// Sets the Message's DateTime form a C# DateTime.
        /// overwrites the try GetDateTime
        /// </summary>
        /// <param name="dt"></param>
        public void SetDateTime(DateTime dt)
        {
            CkDateTime cdt = new();
            // Unlike SetDate, this always treats the ticks as local and does not update
            // IsEmailDateLocal.
            cdt.SetFromDateTimeTicks(true, dt.Ticks);
            email.SetDt(cdt);
        }

        /// <summary>
        /// Get the Message's DateTime using Chilkat, we convert to C# code for ability to format
        /// the DateTime.
        /// </summary>
        public DateTime GetDateTime()
        {
            // The ticks are requested in local time and returned as a DateTime whose Kind is
            // Unspecified.
            return new DateTime(email.GetDt().GetAsDateTimeTicks(true));
        }

        /// <summary>
        /// Call to treat an EmailDate as UTC or not.
        /// </summary>
        /// <param name="dt">Date to set</param>
        /// <param name="local">If null figures out if local or utc, if true local assumed, if false utc assumed</param>
        public void SetDate(DateTime dt, bool? local = null)
        {
            // external code indicated or DateTime kind indicated
            IsEmailDateLocal = local ?? dt.Kind != DateTimeKind.Utc;

            // set the DateTime
            CkDateTime cdt = new();
            // The same flag that was stored is passed to Chilkat, so the ticks are read as local
            // or UTC consistently with how EmailDate will be read back.
            cdt.SetFromDateTimeTicks(IsEmailDateLocal, dt.Ticks);
            email.SetDt(cdt);
        }
        #endregion
        #region Non Chilkat email methods
        /// <summary>Add a label</summary>
        public void AddLabel(string label)
        {
            if (!string.IsNullOrEmpty(label))
            {
                // remove system label from gw client
                string l = label.Replace(StringLookup.Get(2947), string.Empty);

                // add if it does not exist
                if (!Labels.Contains(l))
                {
                    Labels.Add(l);
                }
            }
        }

        #endregion
        #region Non Chilkat Email Methods
        public void SaveEml(string fileName)
        {
            email.SaveEml(fileName);
        }

        /// <summary>
        /// Load from eml file.
        /// </summary>
        public bool LoadEml(string fileName)
        {
            return email.LoadEml(fileName);
        }

        public byte[] GetMimeBinary()
        {
            return email.GetMimeBinary();
        }

        public void SetAttachmentFilename(int index, string fileName)
        {
            email.SetAttachmentFilename(index, fileName);
        }

        public bool DropSingleAttachment(int index)
        {
            return email.DropSingleAttachment(index);
        }

        /// <summary>
        /// Deletes attachments.
        /// </summary>
        public void DropAttachments()
        {
            email.DropAttachments();
        }

        public string GetAttachmentFilename(int index)
        {
            return email.GetAttachmentFilename(index);
        }

        public int GetAttachmentSize(int index)
        {
            return email.GetAttachmentSize(index);
        }

        public byte[] GetAttachmentData(int index)
        {
            return email.GetAttachmentData(index);
        }

        public bool AddDataAttachment(string fileName, byte[] content)
        {
            return email.AddDataAttachment(fileName, content);
        }

        public bool AddDataAttachment2(string fileName, byte[] content, string contentType)
        {
            return email.AddDataAttachment2(fileName, content, contentType);
        }

        public bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive)
        {
            return email.HasHeaderMatching(fieldName, valuePattern, caseSensitive);
        }

        public void RemoveHeaderField(string name)
        {
            email.RemoveHeaderField(name);
        }

        public void SetTextBody(string bodyText, string contentType)
        {
            email.SetTextBody(bodyText, contentType);
        }

        public void AddHtmlAlternativeBody(string bodyText)
        {
            email.AddHtmlAlternativeBody(bodyText);
        }

        public void AddPlainTextAlternativeBody(string bodyText)
        {
            email.AddPlainTextAlternativeBody(bodyText);
        }

        public void SetHtmlBodyWithCharset(string charset, byte[] bytes)
        {
            email.SetMbHtmlBody(charset, bytes);
        }

        public void AppendToBody(string text)
        {
            email.AppendToBody(text);
        }

        public bool HasPlainTextBody()
        {
            return email.HasPlainTextBody();
        }

        public string GetPlainTextBody()
        {
            return email.GetPlainTextBody();
        }

        public bool HasHtmlBody()
        {
            return email.HasHtmlBody();
        }

        public string GetHtmlBody()
        {
            return email.GetHtmlBody();
        }

        /// <summary>
        /// Adds a To: Email Address.
        /// </summary>
        /// <param name="friendlyName">The name to display</param>
        /// <param name="emailAddress">The actual email address</param>
        /// <returns>True if the Address is added, otherwise false.</returns>
        public bool AddTo(string friendlyName, string emailAddress)
        {
            return email.AddTo(FriendlyNameNotWhitespace(friendlyName), emailAddress);
        }

        public bool AddCC(string friendlyName, string emailAddress)
        {
            return email.AddCC(FriendlyNameNotWhitespace(friendlyName), emailAddress);
        }

        public bool AddBcc(string friendlyName, string emailAddress)
        {
            return email.AddBcc(FriendlyNameNotWhitespace(friendlyName), emailAddress);
        }

        private static string FriendlyNameNotWhitespace(string? name)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            
            return name.Trim();
        }

        public bool AddMultipleTo(string addresses)
        {
            return email.AddMultipleTo(addresses);
        }

        public bool AddMultipleCC(string addresses)
        {
            return email.AddMultipleCC(addresses);
        }

        public bool AddMultipleBcc(string addresses)
        {
            return email.AddMultipleBcc(addresses);
        }

        public bool SetFromMimeBytes(byte[] arr)
        {
            try
            {
                // The flag is set before parsing, so from now on MessageSize reports the size of
                // the parsed MIME message instead of the stored fileSize. It stays set even if
                // parsing fails or throws.
                fileSizeChanged = true;
                return email.SetFromMimeBytes(arr);
            }
            catch (OutOfMemoryException ex)
            {
                // Out of memory is treated as permanent for this item. The Chilkat object is
                // released and the error is rethrown as non-retryable, so the item is not queued
                // for retry. After this the instance no longer holds a usable email and should
                // only be disposed.
                email.Dispose();

                throw new NonRetryableException(StringLookup.Get(2948), ex);
            }
        }

        public string AddRelatedData(string fileName, byte[] inData)
        {
            try
            {
                return email.AddRelatedData(fileName, inData);
            }
            catch (OutOfMemoryException ex)
            {
                // This has the same out-of-memory handling as SetFromMimeBytes. The email is
                // released and a non-retryable exception is thrown, so the instance must not be
                // used again.
                email.Dispose();

                throw new NonRetryableException(StringLookup.Get(2948), ex);
            }
        }

        /// <summary>
        /// Determine if message is in a special folder such as trash, sent, etc 
        /// </summary>
        public bool IsInSpecialFolder()
        {
            // Archive, spam and chat flags do not count as special folders here. Only draft,
            // inbox, sent and trash do.
            return IsDraft || IsInbox || IsSent || IsTrash;
        }

        #endregion
        #region IPersistable Implementation
        /// <summary>
        /// Sets up the database access layer for reading and writing to the database. 
        /// Must be called before calling Save()/Load() since it relies on configuration and userId parameters to set up access.
        /// </summary>
        /// <param name="configuration">Configuration (required)</param>
        /// <param name="userId">The unique guid identifier for the email address (required).</param>
        public void InitDbAccess(Configuration configuration, string userId)
        {
            // UserId is set before the data access layer is built, because that layer is keyed on
            // it.
            UserId = userId;
            this.configuration = configuration;
            InitializeDataAccessLayer();
        }

        /// <summary>
        /// Calculates and returns the MetadataId for this object.
        /// </summary>
        public string GetMetadataId()
        {
            return InternalBase.GetMetadataId(UserId, Id);
        }

        /// <summary>
        /// Returns true if the record identified by the InternalMailMessage instance exists in the database, otherwise false.
        /// </summary>
        /// <exception cref="Exception">{Error connecting to the database or executing commands.}</exception>
        public bool Exists()
        {
            InitializeDataAccessLayer();
            return dataAccess.Exists(this);
        }

        /// <summary>
        /// Saves all persistable properties to the database. If the record already exists in the 
        /// database, it will be updated to reflect the values in the object instance. 
        /// </summary>
        /// <exception cref="Exception">{Error connecting to the database or executing commands.}</exception>
        public bool Save()
        {
            InitializeDataAccessLayer();
            return dataAccess.Save(this);
        }

        /// <summary>
        /// Saves all persistable properties to the database. If the record already exists in the 
        /// database, it will be updated to reflect the values in the object instance. 
        /// </summary>
        /// <param name="allowUpdate">If true, will allow existing object to be overwritten</param>
        /// <exception cref="Exception">{Error connecting to the database or executing commands.}</exception>
        public bool Save(bool allowUpdate)
        {
            // The allowUpdate flag is ignored. This overload always behaves like Save() and may
            // update an existing record.
            return Save();
        }

        /// <summary>
        /// Deletes a record from the database by ID. 
        /// </summary>
        /// <param name="id">The primary key value of the object.</param>
        /// <exception cref="Exception">{Error connecting to the database or executing commands.}</exception>
        public virtual void Delete(string id)
        {
            InitializeDataAccessLayer();
            // The database row is removed before the managed-store copy. If the managed-store
            // delete fails, the error is only logged and not rethrown, so the database row stays
            // deleted even when the managed-store copy remains.
            dataAccess.Delete(id);

            // if in MAAS mode, remove from managed store
            if (MigrationModeResolver.IsMaasMigrationMode)
            {
                try
                {
                    // The managed-store entry is deleted by this instance's Id, not by the id
                    // argument, so the two must match for both deletes to hit the same item.
                    MaasInternalMail maasInternalMail = new MaasInternalMail(configuration, UserId);

                    maasInternalMail.Delete(Id);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, StringLookup.Get(2950), Id);
                }
            }
        }

        /// <summary>
        /// Load full object from db using InternalMailMessage.Id 
        /// </summary>
        /// <exception cref="Exception">{Error connecting to the database or executing commands.}</exception>
        /// <param name="id"></param>
        public bool Load(string id)
        {
            InitializeDataAccessLayer();
            // populates all DB fields and raw headers:
            return dataAccess.Load(this, id);
        }

        /// <exception cref="Exception">{Error connecting to the database or executing commands.}</exception>
        public PartialMailEntry LoadPartial(string guid)
        {
            InitializeDataAccessLayer();
            return dataAccess.GetPartialMailEntry(guid);
        }

        public void UpdateField(string field, object obj)
        {
            InitializeDataAccessLayer();
            dataAccess.SaveSingleObject(this, field, obj);
        }

        public void AppendLabel(string labelName, string sep)
        {
            InitializeDataAccessLayer();

            // update label
            object currentLabelObj = dataAccess.LoadSingleValue(StringLookup.Get(2951), this);

            string labelStr;

            if (currentLabelObj != null)
            {
                string current = (string)currentLabelObj;
                // The separator is added only between existing text and the new label. For
                // example, "a" plus "b" with ";" gives "a;b", while null or an empty value gives
                // just "b". Duplicate labels are not filtered here.
                labelStr = string.IsNullOrEmpty(current) ? labelName : current + sep + labelName;
            }
            else
            {
                labelStr = labelName;
            }

            dataAccess.SaveSingleObject(this, StringLookup.Get(2951), labelStr);
        }

        public override string ToString()
        {
            // This output is for logging. It reads EmailDate and Size, and both go through the
            // Chilkat email, so calling it after Dispose is not supported.
            StringBuilder sb = new StringBuilder(StringLookup.Get(2953));
            sb.Append(StringLookup.Get(2954) + UserId);
            sb.Append(StringLookup.Get(2955) + MessageId);
            sb.Append(StringLookup.Get(2956) + email.Subject);
            sb.Append(StringLookup.Get(2957) + EmailDate.ToString());
            sb.Append(StringLookup.Get(2958) + Id);
            sb.Append(StringLookup.Get(2959) + IsArchive.ToString());
            sb.Append(StringLookup.Get(2960) + IsDraft.ToString());
            sb.Append(StringLookup.Get(2961) + IsFlagged.ToString());
            sb.Append(StringLookup.Get(2962) + IsInbox.ToString());
            sb.Append(StringLookup.Get(2963) + IsRead.ToString());
            sb.Append(StringLookup.Get(2964) + IsSent.ToString());
            sb.Append(StringLookup.Get(2965) + Size.ToString());
            sb.Append(StringLookup.Get(2966) + IsTrash.ToString());
            sb.Append(StringLookup.Get(2967) + IsRecoverableItem.ToString());
            return sb.ToString();
        }
        #endregion
        #region GetForwardedHeader(), GetHtmlForwardedHeader()
        /// <summary>
        /// Returns a text representation of the standard forwarded header, with CRLF's. Useful when Outloo: More <-> Forward, 
        /// and you also want to respect the original send/rcpt/subj/etc. headers in the body of the email.
        /// </summary>
        /// <returns>the Forwarded Header.</returns>
        public string GetForwardedHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendWindowsEndOfLine(StringLookup.Get(2968));
            sb.AppendWindowsEndOfLine(StringLookup.Get(2969) + From);
            // To, Date and CC lines appear only when the header is present and not empty. From and
            // Subject are always written, even when empty.
            string to = email.GetHeaderField(StringLookup.Get(2970));

            if (!string.IsNullOrEmpty(to))
            {
                sb.AppendWindowsEndOfLine(StringLookup.Get(2971) + to);
            }

            sb.AppendWindowsEndOfLine(StringLookup.Get(2972) + email.Subject);

            string date = email.GetHeaderField(StringLookup.Get(2973));

            if (!string.IsNullOrEmpty(date))
            {
                sb.AppendWindowsEndOfLine(StringLookup.Get(2974) + date);
            }

            string cc = email.GetHeaderField(StringLookup.Get(2975));

            if (!string.IsNullOrEmpty(cc))
            {
                sb.AppendWindowsEndOfLine(StringLookup.Get(2976) + cc);
            }

            // The two CRLFs end the header block with a blank line, separating it from the
            // forwarded body.
            sb.AppendWindowsEndOfLine();
            sb.AppendWindowsEndOfLine();
            return sb.ToString();
        }

        /// <summary>
        /// Returns the Html version of GetForwardedHeader.
        /// </summary>
        /// <returns>The Html version of GetForwardedHeader</returns>
        public string GetHtmlForwardedHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendWindowsEndOfLine(StringLookup.Get(2977));
            sb.AppendWindowsEndOfLine(StringLookup.Get(2969) + System.Net.WebUtility.HtmlEncode(From) + StringLookup.Get(2979));
            string to = email.GetHeaderField(StringLookup.Get(2970));

            if (!string.IsNullOrEmpty(to))
            {
                sb.AppendWindowsEndOfLine(StringLookup.Get(2971) + System.Net.WebUtility.HtmlEncode(to) + StringLookup.Get(2979));
            }

            sb.AppendWindowsEndOfLine(StringLookup.Get(2972) + System.Net.WebUtility.HtmlEncode(email.Subject) + StringLookup.Get(2979));

            string date = email.GetHeaderField(StringLookup.Get(2973));

            if (!string.IsNullOrEmpty(date))
            {
                sb.AppendWindowsEndOfLine(StringLookup.Get(2974) + System.Net.WebUtility.HtmlEncode(date) + StringLookup.Get(2979));
            }

            string cc = email.GetHeaderField(StringLookup.Get(2975));

            if (!string.IsNullOrEmpty(cc))
            {
                sb.AppendWindowsEndOfLine(StringLookup.Get(2976) + System.Net.WebUtility.HtmlEncode(cc) + StringLookup.Get(2979));
            }

            // The HTML form ends with one extra closing fragment instead of the blank lines used
            // in the text form.
            sb.AppendWindowsEndOfLine(StringLookup.Get(2979));
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Gets valid, unique set of recipients for email
        /// From To, Cc, Bcc header fields 
        /// Used for routing message to users
        /// MUST be called after message is loaded.
        /// </summary>
        public List<string> GetUniqueRecipients(RecipientType type)
        {
            List<string> recipients = new List<string>();
            string addr;
            if (type == RecipientType.All || type == RecipientType.To)
            {
                for (int i = 0; i < NumTo; i++)
                {
                    addr = GetToAddr(i);
                    if (StringUtil.IsValidEmail(addr))
                    {
                        addr = addr.ToLowerInvariant();
                        if (!recipients.Contains(addr))
                        {
                            recipients.Add(addr);
                        }
                    }
                }
            }
            if (type == RecipientType.All || type == RecipientType.Cc)
            {
                string ccAddr;
                for (int i = 0; i < email.NumCC; i++)
                {
                    ccAddr = GetCcAddr(i);
                    if (StringUtil.IsValidEmail(ccAddr))
                    {
                        ccAddr = ccAddr.ToLowerInvariant();
                        if (!recipients.Contains(ccAddr))
                        {
                            recipients.Add(ccAddr);
                        }
                    }
                }
            }
            if (type == RecipientType.All || type == RecipientType.Bcc)
            {
                string bccAddr;
                for (int i = 0; i < NumBcc; i++)
                {
                    bccAddr = GetBccAddr(i);
                    if (StringUtil.IsValidEmail(bccAddr))
                    {
                        bccAddr = bccAddr.ToLowerInvariant();
                        if (!recipients.Contains(bccAddr))
                        {
                            recipients.Add(bccAddr);
                        }
                    }
                }
            }
            if (type == RecipientType.All || type == RecipientType.From)
            {
                // The sender is included only for the sender or all types. It is added only if it
                // is not already a recipient, so a sender who also appears in To adds nothing.
                if (StringUtil.IsValidEmail(FromAddress))
                {
                    string fromaddr = FromAddress.ToLowerInvariant();
                    if (!recipients.Contains(fromaddr))
                    {
                        recipients.Add(fromaddr);
                    }
                }
            }
            // This returns an empty list when there are no valid addresses. It never returns null.
            return recipients;
        }

        private void InitializeDataAccessLayer()
        {
            if (dataAccess == null)
            {
                // The data access layer is created once and cached, using the configuration and
                // UserId present at that moment. Calling InitDbAccess or SetConfiguration
                // afterwards does not rebuild it, so a later change of user or configuration has
                // no effect on Save, Load or Delete once any of them has run.
                dataAccess = DbAccessFactory.Create(configuration, GetType(), UserId);
            }
        }

        public virtual void SetConfiguration(Configuration configuration)
        {
            // A null configuration is rejected here, whereas InitDbAccess accepts whatever it is
            // given.
            ThrowIf.Argument.IsNull(configuration, StringLookup.Get(2992));
            this.configuration = configuration;
        }

    }
}
