/*
 * Holds one item being migrated (mail, appointment, contact, group, document, chat message, site,
 * task or note) and saves it through the item classes' own Save methods. Mail first gets header,
 * recipient, Message-ID and attachment rewriting. A caller sets the item fields and MessageType,
 * may call ItemHasBeenProcessed to ask whether the item already exists and PostProcessMessage to
 * prepare mail, then calls Save, which dispatches on MessageType and records per-type counts and
 * elapsed times in static dictionaries shared by all instances. Mail preparation runs in a fixed
 * order: excluded attachments are dropped, large or listed attachments are exported as separate
 * documents, attachments are removed until the message fits the size limit, and listed or
 * archive-hidden extensions get a suffix. The folder methods turn an export path into a chain of
 * folder documents, created by a subclass override of CreateDestinationPathFolder, and re-point
 * document parents at the top-level or destination folder.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Subclasses fill the protected fields (item, ids, user, folder ids) and may override
    /// CreateDestinationPathFolder and Dispose(bool). An instance carries one current item at a
    /// time, and its size total and folder ids persist across calls.
    /// </summary>
    public abstract class ItemExporterBase : IDisposable
    {
        #region protected members

        /// <summary>
        /// Selects which item field Save, ItemHasBeenProcessed and GetItemDetails act on;
        /// ProcessInternalDocument sets it to Document.
        /// </summary>
        protected MessageType _messageType;
        protected string _folderName = null;
        protected string _userId = null;
        protected UserConfiguration _user = null;
        protected string _messageId = null;
        /// <summary>
        /// Set when the instance is constructed, so the time Save records runs from construction to
        /// the end of Save, not just the Save call itself.
        /// </summary>
        protected DateTime _startTime = DateTime.Now;
        #endregion

        /// <summary>
        /// When set, _destinationFolder replaces root and top-level parents in SetParentFolders.
        /// _destinationFolderRoot is the id of the first folder created by ProcessExportPath.
        /// </summary>
        protected string _destinationFolder = null;
        protected string _destinationFolderRoot = null;
        /// <summary>
        /// _topLevelFolderId is the starting parent for GetDestinationFolder and the parent that
        /// SetParentFolders moves root items to. _topLevelFolderOrig is another parent id that
        /// SetParentFolders replaces in the same way.
        /// </summary>
        protected string _topLevelFolderId = null;
        protected string _topLevelFolderOrig = null;

        /// <summary>
        /// Save reads only the field that matches _messageType; Dispose releases only
        /// _emailMessage.
        /// </summary>
        protected IInternalMailMessage _emailMessage;
        protected InternalAppointment _appointmentMessage;
        protected InternalContact _contact;
        protected InternalGroup _group;
        protected InternalDocument _document;
        protected InternalChatMessage _chatMessage;
        protected InternalSite _site;
        protected InternalTask _taskMessage;
        protected InternalNote _note;

        /// <summary>
        /// Value retrieved by GetMimeMessage method.  If this is not Succeeded, the message will still be
        /// in the EmailMessage property, but may not have the message body, and may not have attachments.
        /// </summary>
        public enum MimeMessageStatus
        {
            /// <summary>
            /// Message exceeds maximum message size for Exchange Web Services
            /// </summary>
            Oversize,
            /// <summary>
            /// Message is not present in Exchange
            /// </summary>
            NotPresent,
            /// <summary>
            /// Message succeeded
            /// </summary>
            Succeeded,
            /// <summary>
            /// Message retrieval failed
            /// </summary>
            Failed,
            /// <summary>
            /// Used to doing analysis of status externally
            /// </summary>
            None
        }

        /// <summary>
        /// These delegates let AddDomain rewrite To, CC and Bcc with one routine. It is handed the
        /// message's count, getter, adder and clearer methods for one list.
        /// </summary>
        private delegate string RecipientAccessor(int index);
        private delegate bool RecipientAdder(string name, string address);
        private delegate void RecipientClearer();

        /// <summary>
        /// Resolved from the DI container in the constructor.
        /// </summary>
        protected readonly IMigrationHistoryWorkerManager MigrationHistoryManager;

        /// <summary>
        /// Static, so counts and total milliseconds accumulate per MessageType across every
        /// exporter in the process; Save updates both under a lock on typeMigrationCount.
        /// </summary>
        private static readonly Dictionary<MessageType, long> typeMigrationCount = new Dictionary<MessageType, long>();
        private static readonly Dictionary<MessageType, long> typeMigrationTime = new Dictionary<MessageType, long>();

        private bool disposedValue;
        /// <summary>
        /// Running total of item sizes. SaveMessage, SaveDocument, PostProcessMessage and each
        /// attachment export add to it, so repeated calls on one instance keep adding.
        /// </summary>
        private long originalSize = 0;
        /// <summary>
        /// Patterns keep a leading '*'. IsBadFileExtension strips it and matches the rest against
        /// the end of a file name, case-sensitively.
        /// </summary>
        private static readonly string[] badFileExtensions = new string[] {
                                                "*.ade", "*.adp", "*.apk",
                                                "*.bat", "*.chm", "*.cmd", "*.com", "*.cpl",
                                                "*.dll", "*.dmg", "*.exe",
                                                "*.hta", "*.ins", "*.isp", "*.iso", "*.jar", "*.js", "*.jse",
                                                "*.lib", "*.lnk",
                                                "*.mde", "*.msc", "*.msi", "*.msp", "*.mst",
                                                "*.nsh",
                                                "*.pif",
                                                "*.scr", "*.sct", "*.shb", "*.sys",
                                                "*.vb", "*.vbe", "*.vbs", "*.vxd",
                                                "*.wsc", "*.wsf", "*.wsh"};
        /// <summary>
        /// Archive extensions are matched the same way by IsZipFileExtension, and
        /// ProcessAttachmentHeaders opens such attachments to inspect their entries.
        /// </summary>
        private static readonly string[] badZipFileExtensions = new string[] {"*.zip", "*.7z", "*.cab", "*.rar"};

        private static readonly Logger logger = LogManager.GetLogger("ItemExporterBase");
        protected Configuration _configuration;
        #region Public Properties

        /// <summary>
        /// Read-only from outside; set by subclasses or by ProcessInternalDocument.
        /// </summary>
        public string MessageId
        {
            get
            {
                return _messageId;
            }
        }

        /// <summary>
        /// Original size of email message prior to modifications (if any) are made.
        /// </summary>
        public long OriginalSize
        {
            get
            {
                return originalSize;
            }
        }

        /// <summary>
        /// Notes
        /// </summary>
        public InternalNote Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
        }

        /// <summary>
        /// Message as Email
        /// </summary>
        public IInternalMailMessage EmailMessage
        {
            get
            {
                return _emailMessage;
            }
            set
            {
                _emailMessage = value;
            }
        }

        /// <summary>
        /// Message as Contact
        /// </summary>
        public InternalContact Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                _contact = value;
            }
        }

        /// <summary>
        /// Message as ContactList
        /// </summary>
        public InternalGroup Group
        {
            get
            {
                return _group;
            }
            set
            {
                _group = value;
            }
        }

        /// <summary>
        /// Message as Meeting Request
        /// </summary>
        public InternalAppointment AppointmentMessage
        {
            get
            {
                return _appointmentMessage;
            }
            set
            {
                _appointmentMessage = value;
            }
        }

        /// <summary>
        /// Files to be exported to storage
        /// </summary>
        public InternalDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
            }
        }

        /// <summary>
        /// Message as Chat Message
        /// </summary>
        public InternalChatMessage ChatMessage
        {
            get
            {
                return _chatMessage;
            }
            set
            {
                _chatMessage = value;
            }
        }

        /// <summary>
        /// Message as Site
        /// </summary>
        public InternalSite Site
        {
            get
            {
                return _site;
            }
            set
            {
                _site = value;
            }
        }
        /// <summary>
        /// Message as Task Request
        /// </summary>
        public InternalTask Task
        {
            get
            {
                return _taskMessage;
            }
            set
            {
                _taskMessage = value;
            }
        }

        /// <summary>
        /// Settable from outside, so a caller chooses which item field Save and the other
        /// dispatchers use.
        /// </summary>
        public MessageType MessageType
        {
            get
            {
                return _messageType;
            }
            set
            {
                _messageType = value;
            }
        }

        #endregion Public Properties
        #region Dispose implementation

        /// <summary>
        /// Standard dispose pattern: releases managed state and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent through disposedValue. With disposing true only the email message is
        /// disposed, and a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_emailMessage != null)
                    {
                        _emailMessage.Dispose();
                    }
                }

                disposedValue = true;
            }
        }
        #endregion


        /// <summary>
        /// Any retry count is final for a MessageTooLargeException or a non-retryable exception.
        /// Other exceptions become final only when retryCount exceeds maxRetryCount: with the
        /// default 2, retryCount 3 is final and retryCount 2 is not.
        /// </summary>
        protected static bool IsNonRetryableException(Exception ex, int retryCount, int maxRetryCount = 2)
        {
            return ex is MessageTooLargeException || ex is Common.NonRetryableException || retryCount > maxRetryCount;
        }

        /// <summary>
        /// Keeps the configuration used by every save and lookup, and resolves the migration
        /// history manager from the DI provider.
        /// </summary>
        protected ItemExporterBase(Configuration configuration)
        {
            _configuration = configuration;
            MigrationHistoryManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        }


        #region Public Methods
        /// <summary>
        /// Returns true if item has already been migrated before
        /// and exists in the database.
        /// </summary>
        /// <param name="userId"></param>
        public bool ItemHasBeenProcessed(string userId)
        {

            // Dispatches on _messageType to an Exists lookup for _messageId. Only the Mail branch
            // uses the userId argument; the other branches build their probe with the _userId
            // field. Types without a branch return false.
            switch (_messageType)
            {
                default:
                    return false;
                case MessageType.Appointment:
                    {
                        return CheckIfMessageAppointment();
                    }

                case MessageType.Contact:
                    {
                        return CheckIfMessageContact();
                    }

                case MessageType.Document:
                    {
                        return CheckIfMessageDocument();
                    }

                case MessageType.Group:
                    {
                        return CheckIfMessageGroup();
                    }

                case MessageType.Mail:
                    {
                        return CheckIfMessageExportItem(userId);
                    }

                case MessageType.Task:
                    {
                        return CheckIfMessageTask();
                    }
                case MessageType.Note:
                    {
                        return CheckIfMessageNote();
                    }
                // Other items are looked up as sites, matching the _site field that Save uses for
                // this type.
                case MessageType.Other:
                    {
                        return CheckIfMessageOtherItem();
                    }
                case MessageType.ChatMessage:
                    {
                        return CheckIfMessageChatMessageItem();
                    }
            }
        }

        /// <summary>
        /// Each CheckIfMessage helper builds a throwaway item that carries only the configuration,
        /// _userId and an id, then asks the store whether that id exists.
        /// </summary>
        private bool CheckIfMessageGroup()
        {
            return new InternalGroup(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        private bool CheckIfMessageTask()
        {
            return new InternalTask(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }
        private bool CheckIfMessageNote()
        {
            return new InternalNote(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        private bool CheckIfMessageContact()
        {
            return new InternalContact(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        private bool CheckIfMessageAppointment()
        {
            return new InternalAppointment(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        private bool CheckIfMessageDocument()
        {
            return new InternalDocument(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        /// <summary>
        /// Overload used by ExportToMainframonWithFile: the argument, a generated stream id,
        /// becomes the document Id, while the user still comes from _userId.
        /// </summary>
        private bool CheckIfMessageDocument(string userId)
        {
            return new InternalDocument(_configuration, _userId)
            {
                Id = userId
            }.Exists();
        }

        private bool CheckIfMessageChatMessageItem()
        {
            return new InternalChatMessage(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        private bool CheckIfMessageOtherItem()
        {
            return new InternalSite(_configuration, _userId)
            {
                Id = _messageId
            }.Exists();
        }

        /// <summary>
        /// Mail lookup builds its probe with the given user id through MailMessageFactory and
        /// disposes it after Exists returns.
        /// </summary>
        private bool CheckIfMessageExportItem(string userId)
        {
            using (IInternalMailMessage message = MailMessageFactory.Create(_configuration, userId))
            {
                message.Id = _messageId;
                return message.Exists();
            }
        }

        public string GetItemDetails()
        {
            // Builds a one-line description for row metrics. Appointments and mail give date plus
            // title or subject; other types give a resource prefix plus a name, with
            // Resources.EmptyValue in place of a null Document.Title, Note.Subject or Site.Title.
            // ChatMessage and unlisted types give an empty string. The property for the current
            // type must be non-null.
            switch (_messageType)
            {
                default:
                    return string.Empty;
                case MessageType.Appointment:
                    {
                        return string.Format("{0} {1}", AppointmentMessage.StartDate, AppointmentMessage.Title);

                    }

                case MessageType.Contact:
                    {
                        return Resources.RowMetricsExportItemIDDetails + Contact.DisplayName;

                    }

                case MessageType.Document:
                    {
                        return Resources.RowMetricsExportItemIDDetails + (Document.Title ?? Resources.EmptyValue);

                    }

                case MessageType.Group:
                    {
                        return Resources.RowMetricsExportItemIDDetails + Group.Name;

                    }

                case MessageType.Mail:
                    {
                        return string.Format("{0} {1}", EmailMessage.EmailDate, EmailMessage.Subject);

                    }

                case MessageType.Task:
                    {
                        return Resources.RowMetricsExportItemIDDetails + Task.Title;

                    }

                case MessageType.Note:
                    {
                        return Resources.RowMetricsExportItemIDDetails + (Note.Subject ?? Resources.EmptyValue);

                    }

                case MessageType.Other:
                    {
                        return Resources.OtherContentForItemDetails + (Site.Title ?? Resources.EmptyValue);
                    }
            }

        }

        /// <summary>
        /// Saves message to conforming to message connector settings or inferred from message itself
        /// </summary>
        /// <param name="statistics">user statistics needed for storing attachments</param>
        /// <param name="allowModification">indicate whether message allows modification</param>
        /// <param name="dbAccess">indicated whether database classs are instance specific for concurrency</param>
        public bool Save(IUserStatistics statistics, bool allowModification = true, IDbAccess dbAccess = null)
        {
            // The try/finally makes the timing block run after every return and every exception,
            // so failed and skipped saves are counted and timed too.
            try
            {
                logger.Debug(Resources.PreparingMessage, _messageId);
                // With AutoRestartCrashedUsers on, the user's processing-item record is deleted
                // before each save.
                if (_configuration.AutoRestartCrashedUsers)
                {
                    InternalProcessingItem.Delete(_configuration, _userId);
                }
                if (_configuration.ItemExportDelay > 0)
                {
                    // Joining the current thread with a timeout blocks it for ItemExportDelay
                    // milliseconds, which spaces out saves.
                    Thread.CurrentThread.Join(_configuration.ItemExportDelay);
                }
                // Each branch throws CoreExportException when the field for its type is null;
                // unknown types return false without saving.
                switch (_messageType)
                {
                    case MessageType.Mail:
                        return SaveMessage(allowModification);
                    case MessageType.Appointment:
                        if (_appointmentMessage == null)
                        {
                            throw new CoreExportException(Resources.MissingMessageAppointmentNotSaved);
                        }

                        return _appointmentMessage.Save();
                    case MessageType.Document:
                        if (_document == null)
                        {
                            throw new CoreExportException(Resources.MissingMessageDocumentNotSaved);
                        }

                        return SaveDocument(dbAccess);
                    case MessageType.ChatMessage:
                        if (_chatMessage == null)
                        {
                            throw new CoreExportException(Resources.MessageChatMessageNotSaved);
                        }

                        return _chatMessage.Save();
                    case MessageType.Other:
                        if (_site == null)
                        {
                            throw new CoreExportException(Resources.MissingMessageOtherNotSaved);
                        }

                        return _site.Save();
                    case MessageType.Contact:
                        if (_contact == null)
                        {
                            throw new CoreExportException(Resources.MissingMessageContactsNotSaved);
                        }

                        // An empty DisplayName is filled from BuildDisplayName before the contact
                        // is saved.
                        if (string.IsNullOrEmpty(_contact.DisplayName))
                        {
                            _contact.DisplayName = _contact.BuildDisplayName();
                        }
                        return _contact.Save();
                    case MessageType.Group:
                        if (_group == null)
                        {
                            throw new CoreExportException(Resources.MissingMessageGroupNotSaved);
                        }

                        return _group.Save();
                    case MessageType.Task:
                        if (_taskMessage == null)
                        {
                            throw new CoreExportException("Missing task message, not saved.");
                        }

                        return SaveTask();
                    case MessageType.Note:
                        if (_note == null)
                        {
                            throw new CoreExportException(Resources.MissingMessageNoteNotSaved);
                        }

                        return _note.Save();
                    default:
                        return false;
                }
            }
            finally
            {
                // Whole milliseconds since construction, truncated from the double
                // TotalMilliseconds.
                long _endTime = (long)(DateTime.Now - _startTime).TotalMilliseconds;
                // These dictionaries are static and shared by all exporters, so they are changed
                // under a lock.
                lock (typeMigrationCount)
                {
                    if (typeMigrationCount.ContainsKey(_messageType))
                    {
                        typeMigrationCount[_messageType]++;
                    }
                    else
                    {
                        typeMigrationCount.Add(_messageType, 1);
                    }

                    if (typeMigrationTime.ContainsKey(_messageType))
                    {
                        typeMigrationTime[_messageType] += _endTime;
                    }
                    else
                    {
                        typeMigrationTime.Add(_messageType, _endTime);
                    }
                    // Logs the running average for this type. After saves of 100 ms and 300 ms the
                    // total is 400 over a count of 2, logged as 200 by integer division.
                    logger.Debug(Resources.MigratedItemInTime, _messageId, _endTime, typeMigrationTime[_messageType] / typeMigrationCount[_messageType]);
                }
                // FlushMemory(false) runs after every save; ProcessAttachment calls it with true
                // after dropping attachments.
                MemoryUtils.FlushMemory(false);
            }
        }

        /// <summary>
        /// Exported size is counted only when the save succeeds and IsExchangeWsImport holds.
        /// </summary>
        private bool SaveTask()
        {
            bool ret = _taskMessage.Save();
            if (ret && _configuration.IsExchangeWsImport())
            {
                TotalStatisticsManager.GetInstance(_configuration).IncrementSizeExported(_taskMessage.MessageSize);
            }
            return ret;
        }

        /// <summary>
        /// Mail path of Save. It throws on a missing message and returns false for messages
        /// excluded by header regex. It may rewrite headers, recipients and Message-ID, then
        /// serializes the message, records the label and saves. Exported size is counted only when
        /// Save succeeds.
        /// </summary>
        private bool SaveMessage(bool allowModification)
        {
            if (_emailMessage == null)
            {
                throw new CoreExportException(Resources.MissingMessageNotSaved);
            }

            if (ShouldSkipRegexMatchedMessage(_emailMessage))
            {
                return false;
            }

            // !allowModification is the indication that we arfe overwriting an existing message
            if (allowModification)
            {
                bool recipientModified = false;
                // For Google Apps imports of ordinary user mailboxes, sent mail may have its From
                // rewritten. A true recipientModified then skips the FromAddress domain
                // replacement below.
                if (!_user.IsGroupOrPublicFolder() && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
                {
                    recipientModified = ModifySent();
                }
                // These header steps run in this order. AddDateHeaders and AddOriginalFromHeader
                // both work on the Constants.HEADER_ORIGINAL_DATE header, so what AddDateHeaders
                // leaves decides what AddOriginalFromHeader finds.
                AddReceivedHeaders(_emailMessage);
                AddDateHeaders(_emailMessage);
                AddOriginalFromHeader(_emailMessage);
                if (_configuration.IsExchangeWsImport() && _configuration.ExchangeWsStripReceivedHeaders)
                {
                    // When received headers are stripped for Exchange WS imports, the value of
                    // that header is added again with the Constants.IS_EDITED_BY_MELVEVIA prefix.
                    // If the header is missing, it is first created from EmailDate.
                    string firstReceivedHeader = UseFirstReceivedHeader(_emailMessage);
                    _emailMessage.AddHeaderField(Constants.HEADER_ORIGINAL_DATE, Constants.IS_EDITED_BY_MELVEVIA + firstReceivedHeader);
                }
                // DomainReplacementEmail rewrites the domain of every To, CC and Bcc address, and
                // also the From address unless ModifySent handled it.
                if (_configuration.DomainReplacementEmail)
                {
                    AddDomain(_emailMessage.NumTo, _emailMessage.GetToName, _emailMessage.GetToAddr, _emailMessage.AddTo, _emailMessage.ClearTo);
                    AddDomain(_emailMessage.NumCC, _emailMessage.GetCcName, _emailMessage.GetCcAddr, _emailMessage.AddCC, _emailMessage.ClearCC);
                    AddDomain(_emailMessage.NumBcc, _emailMessage.GetBccName, _emailMessage.GetBccAddr, _emailMessage.AddBcc, _emailMessage.ClearBcc);
                    if (!recipientModified)
                    {
                        string emailAddress = _emailMessage.FromAddress;
                        DomainReplacer.ReplaceDomainAddreses(ref emailAddress, DomainReplacementType.Email,
                            _configuration, null);
                        _emailMessage.FromAddress = emailAddress;
                    }
                }
                // Google targets get an angle-bracketed Message-ID with a domain. "abc" becomes
                // "<abc", then "<abc>", then "<abc@" + ImportDomain + ">" by inserting before the
                // final '>'. An id already in "<a@b>" form is left unchanged.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                    _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
                {
                    string messageId = _emailMessage.MessageId;
                    if (!messageId.StartsWith("<"))
                    {
                        messageId = "<" + messageId;
                    }
                    if (!messageId.EndsWith(">"))
                    {
                        messageId += ">";
                    }
                    if (!messageId.Contains("@"))
                    {
                        messageId = messageId.Insert(messageId.Length - 1, "@" + _configuration.ImportDomain);
                    }
                    _emailMessage.MessageId = messageId;
                }
                // Tags the message with the tool's user agent and copies Charset into
                // CharacterSet.
                _emailMessage.AddHeaderField("X-MAPI-MIGRATION", VersionHelper.GetUserAgent());
                _emailMessage.CharacterSet = _emailMessage.Charset;
            }
            // Runs whether or not modification was allowed. Internal fields are set from the final
            // Message-ID before the RFC 822 bytes are produced and the message is updated from
            // them.
            MailMessageUtils.SetInternalFields(_emailMessage, _emailMessage.MessageId);
            MailMessageUtils.SaveRfc822BytesAndUpdateMessage(_configuration, _emailMessage);
            // Creates the folder label when configured. The returned name, empty otherwise, is
            // used only for logging here.
            string folderName = SaveLabelWithArchiveStructure(_configuration, _user, _emailMessage, _userId);
            // MessageSize is read after the RFC 822 step, so it is the size of what is about to be
            // saved.
            originalSize += (long)_emailMessage.MessageSize;
            logger.Debug(Resources.SavingEmail, _emailMessage, folderName);
            bool ret = _emailMessage.Save();
            if (ret)
            {
                TotalStatisticsManager.GetInstance(_configuration).IncrementSizeExported(_emailMessage.MessageSize);
            }
            return ret;
        }

        /// <summary>
        /// Add date header for source email as part of generating email headers
        /// </summary>
        /// <param name="emailMessage"></param>
        private static void AddDateHeaders(IInternalMailMessage emailMessage)
        {
            // The header is left alone when it already parses as "ddd, dd MMM yyyy HH:mm:ss zzz"
            // in en-US, whose offset has a colon such as +05:30. Otherwise, including when it is
            // missing, a header built from EmailDate is added.
            if (!DateTime.TryParseExact(
                        emailMessage.GetHeaderField(Constants.HEADER_ORIGINAL_DATE),
                        "ddd, dd MMM yyyy HH:mm:ss zzz",
                        new CultureInfo("en-US"),
                        DateTimeStyles.None,
                        out _))
            {
                emailMessage.AddHeaderField(Constants.HEADER_ORIGINAL_DATE, BuildEmailDateString(emailMessage.EmailDate));
            }
        }

        /// <summary>
        /// Returns true if a header of the message matches one of the
        /// excluded header regular expressions
        /// </summary>
        /// <param name="message"></param>
        protected bool ShouldSkipRegexMatchedMessage(IInternalMailMessage message)
        {
            // No configured patterns means nothing is excluded.
            if (_configuration.ExcludeEmailHeaderRegex == null || _configuration.ExcludeEmailHeaderRegex.Count == 0)
            {
                return false;
            }

            // Each pair is a header name and a pattern; pairs with an empty side are skipped. The
            // first header whose non-empty value matches its pattern logs the message and causes
            // the skip. An absent header never matches.
            foreach (NameValueStringPair regexStringPair in _configuration.ExcludeEmailHeaderRegex)
            {
                string headerKey = regexStringPair.Name;
                string regexPattern = regexStringPair.Value;
                if (string.IsNullOrEmpty(headerKey) || string.IsNullOrEmpty(regexPattern))
                {
                    continue;
                }

                string headerValue = message.GetHeaderField(headerKey);
                if (!string.IsNullOrEmpty(headerValue) && Regex.IsMatch(headerValue, regexPattern))
                {
                    logger.Info(Resources.MessageNotSavedHeaderRegexFormat, message.GetHeaderField("message-id"), message.EmailDateStr, message.Subject, regexPattern, headerKey);
                    return true;
                }
            }

            return false;
        }

        private void AddReceivedHeaders(IInternalMailMessage o)
        {
            // Only Exchange WS imports are checked. Each value of each header is limited to 32768
            // characters, except the date header, Subject and Keywords. With
            // ExchangeWsTrimOversizedHeaders set, longer values are cut to exactly 32768;
            // otherwise their header names are collected and one exception lists them all.
            if (!_configuration.IsExchangeWsImport())
            {
                return;
            }

            HashSet<string> knownOversizedHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Constants.HEADER_ORIGINAL_DATE,
                "Subject",
                "Keywords"
            };
            // Headers are parsed into a collection where one name can carry several values;
            // GetValues(i) visits each value.
            NameValueCollection headers = StringUtil.GetMessageHeaderCollection(o.Header, true);
            HashSet<string> overSizedHeaders = new HashSet<string>();

            for (int i = 0; i < headers.Count; i++)
            {
                string headerName = headers.GetKey(i);
                if (!knownOversizedHeaders.Contains(headerName))
                {
                    foreach (string value in headers.GetValues(i))
                    {
                        if (value.Length > 32768)
                        {
                            if (_configuration.ExchangeWsTrimOversizedHeaders)
                            {
                                logger.Debug("MessageId {0}: Trimming oversized header {1}", o.MessageId, headerName);
                                string trimmedValue = value.Substring(0, 32768);
                                o.AddHeaderField(headerName, trimmedValue);
                            }
                            else
                            {
                                logger.Warn("MessageId {0}: Header {1} is oversized at {2} bytes", o.MessageId, headerName, value.Length);
                                overSizedHeaders.Add(headerName);
                            }
                        }
                    }
                }
            }
            if (overSizedHeaders.Count > 0)
            {
                throw new OversizedHeaderValueException("Found over sized header values: " + string.Join(", ", overSizedHeaders) + ". For large group mailbox migrations, please set ExchangeWsTrimOversizedHeaders flag to true.");
            }
            // After the per-value checks, the whole header text as read here is limited to 262144
            // characters; anything longer throws OversizedHeaderException.
            if (o.Header.Length > 262144)
            {
                logger.Warn("MessageId {0}: Total header is oversized at {1} bytes.", o.MessageId, o.Header.Length);
                throw new OversizedHeaderException($"Oversized header at {o.Header.Length} bytes for MessageId {o.MessageId}. (Known Oversized Headers are Subject and Keywords)");
            }
        }

        /// <summary>
        /// Returns the current value of the date header. When it is missing or empty, it is first
        /// created from EmailDate and read back, so the caller gets the value stored on the
        /// message.
        /// </summary>
        private static string UseFirstReceivedHeader(IInternalMailMessage o)
        {
            string receivedHeader = o.GetHeaderField(Constants.HEADER_ORIGINAL_DATE);
            if (string.IsNullOrEmpty(receivedHeader))
            {
                o.AddHeaderField(Constants.HEADER_ORIGINAL_DATE, BuildEmailDateString(o.EmailDate));
                receivedHeader = o.GetHeaderField(Constants.HEADER_ORIGINAL_DATE);
            }
            return receivedHeader;
        }

        /// <summary>
        /// Formats the date in local time with the en-US pattern, then removes the last ':', the
        /// one inside the zzz offset. So "+05:30" ends as "+0530", the offset form mail Date
        /// headers use.
        /// </summary>
        private static string BuildEmailDateString(DateTime emailDate)
        {
            string formattedDate = emailDate.ToLocalTime().ToString("ddd, dd MMM yyyy HH:mm:ss zzz", new CultureInfo("en-US"));
            int tzSemicolon = formattedDate.LastIndexOf(':');
            if (tzSemicolon != -1)
            {
                formattedDate = formattedDate.Remove(tzSemicolon, 1);
            }

            return formattedDate;
        }

        private void AddDomain(int n, RecipientAccessor getName, RecipientAccessor getAddr, RecipientAdder add, RecipientClearer clear)
        {
            // An n of zero does nothing, so an empty list is never cleared. Otherwise all n
            // addresses are read and rewritten first, and only then is the list cleared and
            // refilled, which keeps each name paired with its new address.
            if (n > 0)
            {
                // Load recipients into a temporary list of name/value pairs
                List<NameValueStringPair> recipients = new List<NameValueStringPair>();

                for (int i = 0; i < n; i++)
                {
                    string addr = getAddr(i);

                    // Try replacing the domain of the recipient's email address.  If the replacement
                    // fails because the address is invalid, just use the original address.
                    try
                    {
                        string orig = addr;
                        DomainReplacer.ReplaceDomainAddreses(ref addr, DomainReplacementType.Email, _configuration, null);
                        logger.Debug("To address replaced domain {OriginalAddress} with {AddressNew}", orig, addr);
                    }
                    catch (Exception)
                    {
                        logger.Warn("Unable to replace serialized address {Address}.", addr);
                    }

                    // Discard duplicates
                    if (recipients.Any(recipient => recipient.Value.Equals(addr,
                        StringComparison.OrdinalIgnoreCase)))
                    {
                        logger.Warn("Failed to replace {address}. It already present.", addr);
                    }
                    else
                    {
                        recipients.Add(new NameValueStringPair { Name = getName(i), Value = addr });
                    }
                }

                // Delete the old list of recipients and add the new list back
                clear();
                recipients.ForEach(o => add(o.Name, o.Value));
            }
        }

        /// <summary>
        /// Marks a removal by adding a zero-byte attachment named after the removed one plus the
        /// extension, so report.pdf becomes report.pdf.removed. The message is also labelled when
        /// LabelModifiedMessages and a label are configured. A null message or empty name does
        /// nothing.
        /// </summary>
        protected void AddRemovedAttachment(IInternalMailMessage emailMessage, string name, string extension = ".removed")
        {
            if (emailMessage != null && !string.IsNullOrEmpty(name))
            {
                byte[] fileBytes = new byte[] { };
                emailMessage.AddDataAttachment(name + extension, fileBytes);
                logger.Debug("MessageId {0} labeled as modified", _messageId);

                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }
            }
        }

        /// <summary>
        /// originalSize grows before the save, so it includes failed attempts. Exported size is
        /// counted only on success, through a statistics manager tied to dbAccess when one is
        /// passed.
        /// </summary>
        protected bool SaveDocument(IDbAccess dbAccess = null)
        {
            originalSize += _document.FileSize;
            logger.Debug("Exporting Document, total processed TB = {0}.", originalSize);
            bool success = _document.Save();
            if (success)
            {
                TotalStatisticsManager.GetInstance(_configuration, dbAccess).IncrementSizeExported(_document.FileSize);
            }
            return success;
        }

        /// <summary>
        /// Case-insensitive comparison; a null on either side gives false.
        /// </summary>
        public static bool IsAppointmentOwner(string from, string owner)
        {
            if (from == null || owner == null)
                return false;

            return from.Equals(owner, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Return true to allow the owner to migrate
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="from"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static bool AllowOwnerMigration(Configuration configuration, string from, string owner, string userId, bool knownInternal)
        {
            // Only the two owned-appointment modes can refuse; any other mode allows. An
            // appointment whose from equals owner, or where either is null, passes.
            // OwnedAppointmentsOnly refuses a different organizer. OwnedAppointmentsAndExternal
            // refuses a different organizer when knownInternal is set or its domain is internal.
            if (configuration.OwnedAppointmentsOnlyMigration == OwnedAppointmentsOnlyMigration.OwnedAppointmentsOnly ||
                configuration.OwnedAppointmentsOnlyMigration == OwnedAppointmentsOnlyMigration.OwnedAppointmentsAndExternal)
            {
                logger.Debug("Value of configuration FromAddress ={0}", from);
                logger.Debug("Value of configuration OwnerAddress ={0}", owner);
                if (from != null && owner != null && !from.Equals(owner, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (configuration.OwnedAppointmentsOnlyMigration == OwnedAppointmentsOnlyMigration.OwnedAppointmentsOnly)
                    {
                        logger.Debug("Appointment not migrated because only ownedAppointmentsOnly and the From address is not the same as the owner.");
                        return false;
                    }
                    else if (configuration.OwnedAppointmentsOnlyMigration == OwnedAppointmentsOnlyMigration.OwnedAppointmentsAndExternal)
                    {
                        if (knownInternal)
                        {
                            logger.Debug("Appointment not migrated because only ownedAppointmentsAndExternal which disallows internal appointments.");
                            return false;
                        }

                        logger.Debug("Checking the organizer against the internal appointment domains.");
                        // In this mode an empty InternalAppointmentDomains list refuses every
                        // organizer that differs from the owner.
                        if (configuration.InternalAppointmentDomains.Count == 0)
                        {
                            logger.Debug("Appointment not migrated because no internal appointment domains are specified.");
                            return false;
                        }
                        foreach (string internalDomain in configuration.InternalAppointmentDomains)
                        {
                            if (from.EndsWith(internalDomain, StringComparison.InvariantCultureIgnoreCase))
                            {
                                logger.Debug("Appointment not migrated because the organizer domain matches an internal appointment domain.");
                                return false;
                            }
                        }
                        logger.Debug("External organizer is allowed to migrate.");
                    }
                }
                logger.Debug("Allowing appointment organizer to migrate");
            }
            return true;
        }

        public void PostProcessMessage(
            IUserStatistics statistics,
            UserConfiguration userConfiguration,
            bool fromAttachment = false)
        {
            // Prepares mail before saving. It runs the attachment and size pipeline, then the
            // From, domain and Message-ID rewrites that SaveMessage also applies, but not the
            // received-header and date-header steps. Nothing happens without an email message or
            // in deprovisioning mode.
            if (_emailMessage == null || _configuration.IsDeprovisioningMode)
            {
                return;
            }

            ProcessMessage(statistics, _emailMessage, fromAttachment);
            // Messages taken from attachments may lack a Message-ID; one is generated here, before
            // the Google normalization below reads it.
            if (fromAttachment && string.IsNullOrEmpty(_emailMessage.MessageId))
            {
                _emailMessage.MessageId = MessageIdHelper.AutoGenerateId();
            }

            bool recipientModified = false;
            if (!_user.IsGroupOrPublicFolder() && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
            {
                recipientModified = ModifySent();
            }
            AddOriginalFromHeader(_emailMessage);
            if (_configuration.DomainReplacementEmail)
            {
                AddDomain(_emailMessage.NumTo, _emailMessage.GetToName, _emailMessage.GetToAddr, _emailMessage.AddTo, _emailMessage.ClearTo);
                AddDomain(_emailMessage.NumCC, _emailMessage.GetCcName, _emailMessage.GetCcAddr, _emailMessage.AddCC, _emailMessage.ClearCC);
                AddDomain(_emailMessage.NumBcc, _emailMessage.GetBccName, _emailMessage.GetBccAddr, _emailMessage.AddBcc, _emailMessage.ClearBcc);
                if (!recipientModified)
                {
                    string emailAddress = _emailMessage.FromAddress;
                    DomainReplacer.ReplaceDomainAddreses(ref emailAddress, DomainReplacementType.Email,
                        _configuration, null);
                    _emailMessage.FromAddress = emailAddress;
                }
            }
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                string messageId = _emailMessage.MessageId;
                if (!messageId.StartsWith("<"))
                {
                    messageId = "<" + messageId;
                }
                if (!messageId.EndsWith(">"))
                {
                    messageId += ">";
                }
                if (!messageId.Contains("@"))
                {
                    messageId = messageId.Insert(messageId.Length - 1, "@" + _configuration.ImportDomain);
                }
                _emailMessage.MessageId = messageId;
            }
            _emailMessage.CharacterSet = _emailMessage.Charset;

            // InternalMessageId takes the final, normalized Message-ID.
            _emailMessage.InternalMessageId = _emailMessage.MessageId;
            logger.Debug("EmailMessage details are {0}", _emailMessage);
            // Adds the message's Size property to the same running total that SaveMessage adds
            // MessageSize to.
            originalSize += (long)_emailMessage.Size;
        }

        private void ProcessMessage(
            IUserStatistics statistics,
            IInternalMailMessage message,
            bool fromAttachment = false)
        {
            // Also skipped for cloud storage imports. Excluded attachments are dropped first so
            // they are not exported. Attachments are exported next, never for attachment-derived
            // messages or without statistics. Then the size limit is enforced, and only the
            // remaining attachments get bad-extension renaming.
            if (message == null || _configuration.IsDeprovisioningMode || _configuration.IsCloudStorageImport())
            {
                return;
            }

            ProcessHeader(message);
            if (!fromAttachment && statistics != null)
            {
                ProcessAttachment(statistics, _user, message);
            }
            ProcessMessageSize(message);
            ProcessAttachmentHeaders(message);
        }

        private void ProcessHeader(IInternalMailMessage message)
        {
            // Drops every attachment whose '*'-prefixed extension is in
            // ExcludedAttachmentExtensions. After a successful drop the for loop breaks and the
            // while loop rescans from index 0, because later attachments have shifted down one
            // index. A full pass with no drop, or no attachments left, ends the loop.
            if (_configuration.ExcludedAttachmentExtensions.Count > 0)
            {
                logger.Debug("MessageID {0}: Exclude Attachment enabled.", message.Id);
                while (message.NumAttachments > 0)
                {
                    int attachmentIndex = 0;
                    for (; attachmentIndex < message.NumAttachments; attachmentIndex++)
                    {
                        string attachmentFileName = message.GetAttachmentFilename(attachmentIndex);
                        string attachmentExtension = StringUtil.GetExtensionSafe(attachmentFileName);
                        if (!string.IsNullOrEmpty(attachmentExtension))
                        {
                            attachmentExtension = "*" + attachmentExtension;
                            if (_configuration.ExcludedAttachmentExtensions.Contains(attachmentExtension))
                            {
                                logger.Debug("Drop attachments intentionally: {0}", attachmentFileName);
                                int originalAttachmentNum = message.NumAttachments;
                                // A drop counts only if the attachment count falls by exactly one;
                                // otherwise a warning is logged and the scan moves on to the next
                                // index.
                                if (message.DropSingleAttachment(attachmentIndex))
                                {
                                    if (message.NumAttachments == originalAttachmentNum - 1)
                                    {
                                        break;
                                    }
                                }
                                logger.Warn("Failed to remove excluded attachment: {0}", attachmentFileName);
                            }
                        }
                    }
                    if (attachmentIndex == message.NumAttachments || message.NumAttachments == 0)
                    {
                        break;
                    }
                }
            }
        }

        private void ProcessAttachment(IUserStatistics statistics, UserConfiguration userConfiguration, IInternalMailMessage message)
        {
            // Returns at once when the exporter's email message has no attachments, and does
            // nothing unless DocumentsMigrationType is Migrate.
            if (_emailMessage.NumAttachments == 0)
            {
                return;
            }
            if (_configuration.DocumentsMigrationType == DocumentMigrationType.Migrate)
            {
                bool allAttachmentsRemoved = false;
                try
                {
                    logger.Debug("Start to process attachments in message {0}", message.Id);
                    bool needToCheckTotalSize = false;
                    // With DocumentsStripAllWhenOversized, a message already over the size limit
                    // has every attachment considered for export, not just those at or above
                    // DocumentsAttachmentsOverSize.
                    if (_configuration.DocumentsStripAllWhenOversized
                        && GetMessageSize(message) > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                    {
                        logger.Debug("Need to check total message size");
                        needToCheckTotalSize = true;
                    }
                    // documentCount keeps rising across rescans, so each exported attachment of
                    // this message gets a distinct stream id suffix.
                    int documentCount = 0;
                    while (message.NumAttachments > 0)
                    {
                        int attachmentNum = 0;
                        for (; attachmentNum < message.NumAttachments; attachmentNum++)
                        {
                            // True means the attachment was exported and dropped. The for loop
                            // then restarts from index 0 because indices shifted, as in
                            // ProcessHeader.
                            allAttachmentsRemoved = ProcessAttachmentStreamsToExport(statistics, message, ref documentCount, attachmentNum,
                                needToCheckTotalSize, userConfiguration);
                            if (allAttachmentsRemoved)
                            {
                                break;
                            }
                        }
                        // A full pass without a drop ends processing; the finally block still runs
                        // on every exit.
                        if (attachmentNum == message.NumAttachments)
                        {
                            break;
                        }
                        if (message.NumAttachments == 0)
                        {
                            return;
                        }
                    }
                }
                finally
                {
                    // Memory is flushed only when the last attachment handled was dropped.
                    if (allAttachmentsRemoved)
                    {
                        MemoryUtils.FlushMemory(true);
                    }
                }
            }
        }

        private bool ProcessAttachmentStreamsToExport(IUserStatistics statistics, IInternalMailMessage message,
            ref int documentCount, int attachmentNum, bool needToCheckTotalSize, UserConfiguration userConfiguration)
        {
            // Exports one attachment as a document when it qualifies by size (every attachment
            // does when needToCheckTotalSize) and DocumentsEmailExtensions holds "*.*" or its
            // '*'-prefixed extension. The drop result is returned only when
            // DocumentsDropAttachments is set. An attachment that is exported but kept, or that
            // does not qualify, returns false.
            string attachmentFileName = message.GetAttachmentFilename(attachmentNum);
            int fileSize = message.GetAttachmentSize(attachmentNum);
            if (needToCheckTotalSize || fileSize >= _configuration.DocumentsAttachmentsOverSize)
            {
                if (_configuration.DocumentsEmailExtensions.Contains("*.*"))
                {
                    logger.Debug("Get attachment {0} for bulk export", attachmentFileName);
                    // The post-increment on the ref parameter passes the current count and
                    // advances the caller's counter: the first export gets 0, and the caller then
                    // holds 1.
                    ExportToMainframonWithFile(attachmentFileName, attachmentNum, statistics, documentCount++, userConfiguration);
                    if (_configuration.DocumentsDropAttachments)
                    {
                        if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                        {
                            message.AddLabel(_configuration.ModifiedMessagesLabel);
                        }
                        bool ret = message.DropSingleAttachment(attachmentNum);
                        logger.Debug("Attachment Dropping {0}:{1}", attachmentFileName, ret);
                        return ret;
                    }
                }
                else
                {
                    string fileExtension = StringUtil.GetExtensionSafe(attachmentFileName);
                    if (!string.IsNullOrEmpty(fileExtension))
                    {
                        fileExtension = "*" + fileExtension;
                        if (_configuration.DocumentsEmailExtensions.Contains(fileExtension))
                        {
                            logger.Debug("Get attachment {0} because of DocumentsEmailExtensions", attachmentFileName);
                            ExportToMainframonWithFile(attachmentFileName, attachmentNum, statistics, documentCount++, userConfiguration);
                            if (_configuration.DocumentsDropAttachments)
                            {
                                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                                {
                                    message.AddLabel(_configuration.ModifiedMessagesLabel);
                                }
                                bool ret = message.DropSingleAttachment(attachmentNum);
                                logger.Debug("Attachment Dropping {0}:{1}", attachmentFileName, ret);
                                return ret;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private void ExportToMainframonWithFile(string attachmentFileName, int attachmentNum, IUserStatistics statistics,
            int documentCount, UserConfiguration userConfiguration)
        {
            logger.Debug("Saving mainframon file...");
            // The stream id is Message-ID, user id and count joined with underscores, such as
            // <m1@x>_u1_0. It is checked before saving, so a rerun does not export the same
            // attachment twice.
            string streamId = string.Format("{0}_{1}_{2}", _emailMessage.MessageId, _userId, documentCount);
            try
            {
                if (!CheckIfMessageDocument(streamId))
                {
                    byte[] attachmentBytes = _emailMessage.GetAttachmentData(attachmentNum);
                    InternalDocument internalDocument = new InternalDocument(_configuration, _userId)
                    {
                        Id = streamId,
                        FileBytes = attachmentBytes,
                        FileSize = attachmentBytes.Length,
                        OriginalLocation = _emailMessage.Id,
                        OriginalUriLocation = _emailMessage.Id
                    };

                    string emailFolder = _emailMessage.FolderName;
                    // With OversizedAttachmentsFolder set, the document goes under the expanded
                    // folder name followed by the mail folder, so Attachments and Inbox give
                    // Attachments/Inbox. Without a mail folder, only the expanded name is used.
                    // Otherwise folder names come from SetFolderNames applied to the mail folder.
                    if (!string.IsNullOrEmpty(_configuration.OversizedAttachmentsFolder))
                    {
                        string parsedAttachmentsFolder = MessageLabelHelper.GetReplacedOversizedAttachmentsFolder(_configuration, _user);
                        if (!string.IsNullOrEmpty(emailFolder))
                        {
                            emailFolder = parsedAttachmentsFolder + @"/" + emailFolder;
                        }
                        else
                        {
                            emailFolder = parsedAttachmentsFolder;
                        }
                        internalDocument.FolderNames = new List<string>() { emailFolder };
                    }
                    else
                    {
                        internalDocument.FolderNames = InternalDocument.SetFolderNames(_configuration,
                            new List<string>() { emailFolder }, userConfiguration);
                    }

                    internalDocument.Title = attachmentFileName;
                    internalDocument.FileName = attachmentFileName;
                    internalDocument.StreamType = DocumentLocationType.EmailAttachment;
                    // Both the created and modified dates take the mail's date.
                    internalDocument.Created = _emailMessage.EmailDate;
                    internalDocument.LastModified = _emailMessage.EmailDate;
                    internalDocument.Save();

                    // Counted in originalSize and exported size, and recorded as a success result
                    // row named after the attachment.
                    originalSize += internalDocument.FileSize;
                    logger.Debug("Creating CdmStream.");
                    TotalStatisticsManager.GetInstance(_configuration).IncrementSizeExported(attachmentBytes.Length);
                    ItemResult.SaveDocumentExportResult(_configuration, statistics, streamId, _userId,
                        "Message Attachment: " + attachmentFileName, null, ItemResult.RESULT_SUCCESS);
                }
                else
                {
                    logger.Debug("The attachment {0} and filename {1} already existed!", streamId, attachmentFileName);
                }

            }
            catch (Exception e)
            {
                // The failure is logged and rethrown, so it propagates out of ProcessAttachment,
                // ProcessMessage and PostProcessMessage.
                logger.Warn(e, "Error saving mainframon file...skipping. The reason is {0}", e.Message);
                throw;
            }
        }

        private static void AddOriginalFromHeader(IInternalMailMessage message)
        {
            // When HasHeaderMatching finds no date header matching "*", the value from
            // UseFirstReceivedHeader (created from EmailDate if needed) is added again with the
            // Constants.IS_EDITED_BY_MELVEVIA prefix.
            if (!message.HasHeaderMatching(Constants.HEADER_ORIGINAL_DATE, "*", true))
            {
                var receivedHeader = UseFirstReceivedHeader(message);
                message.AddHeaderField(Constants.HEADER_ORIGINAL_DATE, Constants.IS_EDITED_BY_MELVEVIA + receivedHeader);
            }
        }

        private bool ModifySent()
        {
            // Applies only to sent mail with ModifySentAddress. An empty From gets the user's
            // import address. A From that differs, ignoring case, becomes "Given Family <address>"
            // when both names are set, else the bare address. A From that already matches is left
            // alone. Every sent message in this mode returns true, even unchanged ones, which
            // tells callers to skip From domain replacement.
            if (_emailMessage.IsSent && _configuration.ModifySentAddress)
            {
                string from = _emailMessage.FromAddress;
                string user_from = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Import);
                if (string.IsNullOrEmpty(from))
                {
                    logger.Debug("User Modification: Add Header {user}", user_from);

                    _emailMessage.AddHeaderField("From", user_from);
                }
                else if (!from.Equals(user_from, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(_user.GivenName) && !string.IsNullOrEmpty(_user.FamilyName))
                    {
                        logger.Debug("User Modification: Append Display Name {user}", user_from);

                        _emailMessage.AddHeaderField("From", _user.GivenName + " " + _user.FamilyName + " <" + user_from + ">");
                    }
                    else
                    {
                        logger.Debug("User Modification: Union Display Name {user}", user_from);

                        _emailMessage.AddHeaderField("From", user_from);
                    }
                }
                return true;
            }
            return false;
        }

        public static string GetMapiPropertyValue(IEnumerable<ExtendedMapiProperty> mapiProperties, string name, params string[] guids)
        {
            string value = null;
            // Takes the first property whose name matches exactly (case-sensitive) and whose GUID
            // is any of guids ignoring case, and returns its value as text. No match gives null;
            // name must not be null.
            ExtendedMapiProperty mapiProperty = mapiProperties.FirstOrDefault(o =>
                name.Equals(o.PropertyName.Name) && guids.Contains(o.PropertyName.Guid, StringComparer.OrdinalIgnoreCase));
            if (mapiProperty != null)
            {
                value = mapiProperty.Value.ToString();
            }

            return value;
        }
        #endregion Public Methods

        /// <summary>
        /// Checks for required fields and modifies the message accordingly. If required fields are missing, the intent is not to fail.
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <param name="domain"></param>
        protected bool CheckRequiredFields(IInternalMailMessage emailMessage, string domain, bool insertedToFromHeaders)
        {

            // Defaults are filled only when ModifyMessages is on and not in deprovisioning mode.
            // An empty Message-ID gets a GUID and an empty From an address built from _userId and
            // domain. When there is no To and the caller did not insert To/From headers, the user
            // is added as To.
            if (_configuration.ModifyMessages && !_configuration.IsDeprovisioningMode)
            {
                if (string.IsNullOrEmpty(emailMessage.MessageId))
                {
                    emailMessage.MessageId = Guid.NewGuid().ToString();
                }

                if (string.IsNullOrEmpty(emailMessage.From))
                {
                    SetDefaultFromAddress(emailMessage, domain);
                }

                if (!_configuration.IsExchangeWsImport())
                {
                    // Outside Exchange WS imports, an invalid From address moves into FromName
                    // with angle brackets removed, so <bob> becomes bob, and the address becomes
                    // Constants.MAPIMAIL_LOCALPART + domain. An empty FromName then falls back to
                    // the address.
                    if (!StringUtil.IsValidEmail(emailMessage.FromAddress))
                    {
                        emailMessage.FromName = emailMessage.FromAddress.Replace("<", string.Empty).Replace(">", string.Empty);
                        emailMessage.FromAddress = Constants.MAPIMAIL_LOCALPART + domain;
                    }
                    if (string.IsNullOrEmpty(emailMessage.FromName))
                    {
                        emailMessage.FromName = emailMessage.FromAddress;
                    }
                }

                if (emailMessage.NumTo == 0 && !insertedToFromHeaders)
                {
                    emailMessage.AddTo(_userId, AsUserEmailHelper.ImportExportAsEmailAddress(_userId, domain, false));
                }
            }


            // These steps run even without ModifyMessages. An InternalDate still at the epoch
            // takes EmailDate, a non-empty Subject is copied, and chat detection runs unless
            // IsChat is already set.
            if (emailMessage.InternalDate == DateTimeUtility.EpochTime)
            {
                emailMessage.InternalDate = emailMessage.EmailDate;
            }

            if (!string.IsNullOrEmpty(emailMessage.Subject))
            {
                emailMessage.InternalSubject = emailMessage.Subject;
            }

            if (!emailMessage.IsChat)
            {
                emailMessage.IsChat = MailFilter.IsChatMail(_configuration, _user.ExportObjectType, emailMessage);
            }

            // The return value only reports whether the message date is inside the configured
            // range; the edits above happen either way.
            return MailFilter.CheckMessageDateIsInRange(_configuration, emailMessage);
        }

        // sets the FromAddress using the UserId as the local part
        private void SetDefaultFromAddress(IInternalMailMessage o, string domain)
        {
            o.FromAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_userId, domain, false);
        }

        private void ProcessMessageSize(IInternalMailMessage message)
        {
            logger.Debug("MessageID {0}: Message Process.", _messageId);
            // A message under the limit for this user kind (group/public folder or not) returns at
            // once. One at or over the limit without ModifyMessages throws
            // MessageTooLargeException.
            if (GetMessageSize(message) < _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
            {
                return;
            }

            if (!_configuration.ModifyMessages && GetMessageSize(message) >= _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
            {
                logger.Warn("MessageID {0}: Unable to save message over the maximum message size.", _messageId);
                throw new MessageTooLargeException("Message too large exception");
            }

            int attachmentDroppedCount = 0;

            // Up to 20 rounds; each drops attachment 0, adds its zero-byte .removed placeholder
            // and re-measures. A message still too large with no attachments throws at once.
            // Reaching 20 rounds or running out of attachments falls through to the final check,
            // which throws if the limit is still reached.
            while (GetMessageSize(message) >= _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()) && attachmentDroppedCount < 20)
            {
                attachmentDroppedCount++;
                logger.Debug("MessageID:{0} The email is too large, so an attachment will be removed.", _messageId);
                if (message.NumAttachments >= 1)
                {
                    string attachmentFileName = message.GetAttachmentFilename(0);
                    message.DropSingleAttachment(0);
                    AddRemovedAttachment(message, attachmentFileName);
                    logger.Debug("MessageID {0}: Removing attachment {1}.", _messageId, attachmentFileName);

                    if (message.NumAttachments != 0)
                    {
                        continue;
                    }
                    break;
                }

                logger.Warn("MessageID:{0} The message can't be modified or saved because the email is too large.", _messageId);
                throw new MessageTooLargeException("The message can't be modified or saved because the email is too large.");
            }

            if (attachmentDroppedCount > 0 && GetMessageSize(message) >= _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
            {
                logger.Warn("MessageID {0}: the email is still too large after attachment removal.", _messageId);
                throw new MessageTooLargeException("the email is still too large after attachment removal.");
            }
        }

        // returns the number of attachments and their cumulative size in bytes
        private (int attachmentCount, int totalAttachmentSize) ProcessAttachmentSize(IInternalMailMessage attachmentMessage)
        {
            // Sums attachment sizes from the last index to the first; sizes 100 and 250 give (2,
            // 350).
            int totalAttachmentSize = 0;
            for (int attachmentIndex = attachmentMessage.NumAttachments - 1; attachmentIndex >= 0; attachmentIndex--)
            {
                totalAttachmentSize += attachmentMessage.GetAttachmentSize(attachmentIndex);
            }
            return new ValueTuple<int, int>(attachmentMessage.NumAttachments, totalAttachmentSize);
        }

        /// <summary>
        /// Size as reported by the message's GetSize; every limit check here compares it with
        /// GetMaxMessageSize.
        /// </summary>
        private int GetMessageSize(IInternalMailMessage message)
        {
            return message.GetSize();
        }

        protected bool IsBadFileExtension(string fileName)
        {
            // setup.exe ends with .exe and returns true. The test is case-sensitive, so callers
            // lowercase names first.
            foreach (string fileExtension in badFileExtensions)
            {
                // Entries begin with "*", so the asterisk is stripped and the name is matched
                // against the ".ext" part.
                if (fileName.EndsWith(fileExtension.Substring(1)))
                {
                    logger.Debug("MessageID {0}: Attachment {1} cannot be processed as it is in the badFileExtension list", _messageId, fileName);
                    return true;
                }
            }

            return false;
        }

        protected bool IsZipFileExtension(string fileName)
        {
            foreach (string fileExtension in badZipFileExtensions)
            {
                // Same suffix test for archive extensions: files.zip matches .zip.
                if (fileName.EndsWith(fileExtension.Substring(1)))
                {
                    logger.Debug("MessageID {0}: Attachment {1} cannot be processed as it is in the badZipFileExtensions list", _messageId, fileName);
                    return true;
                }
            }

            return false;
        }

        protected bool ProcessZipFile(MemoryStream ms)
        {
            logger.Debug("MessageID {0}: Processing a zip file", _messageId);

            // Walks entries until ProcessZipEntry flags one. An archive that cannot be read, or
            // any other exception, gives false, as does an archive with no flagged entry.
            try
            {
                ICSharpCode.SharpZipLib.Zip.ZipInputStream zip = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(ms);
                using (zip)
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;
                    while ((entry = zip.GetNextEntry()) != null)
                    {
                        if (ProcessZipEntry(entry))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        protected bool ProcessZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
        {
            logger.Debug("MessageID {0}: Processing a ZIP file entry", _messageId);
            if (!entry.IsDirectory)
            {
                // Entry names are lowercased so the case-sensitive extension checks match; a
                // nested archive entry is flagged too.
                string fileName = entry.Name.ToLower();
                if (IsBadFileExtension(fileName) || IsZipFileExtension(fileName))
                {
                    return true;
                }
            }

            return false;
        }

        public static string SaveLabelWithArchiveStructure(Configuration configuration, UserConfiguration user, IInternalMailMessage message,
            string userId)
        {
            // Works only when every folder gets a label and labels are not exploded; otherwise it
            // returns an empty string without saving.
            if (configuration.CreateAllFolderLabels && !configuration.ExplodeLabels)
            {
                string folderName = GetFullFolderName(configuration, user, message);
                SaveLabel(configuration, userId, folderName);

                return folderName;
            }

            return string.Empty;
        }

        public static void SaveLabel(Configuration configuration, string userId, string folderName)
        {
            // Empty names are ignored; a label row is inserted only if none exists for the same
            // user and name.
            if (!string.IsNullOrEmpty(folderName))
            {
                InternalLabel label = new InternalLabel(configuration, userId)
                {
                    UserId = userId,
                    LabelName = folderName
                };

                if (!label.Exists())
                {
                    logger.Debug("Saving new Label table entry...{0}", folderName);
                    label.Save();
                }
            }
        }

        public static string GetFullFolderName(Configuration configuration, UserConfiguration user, IInternalMailMessage message)
        {
            // Without ArchiveFolderStructure the message folder is returned unchanged. With it,
            // the expanded archive name gets the first matching suffix of __INBOX, __SENT,
            // __DRAFTS or __TRASH. For non-Google export platforms the message folder is then
            // appended, so Archive plus an inbox message in folder Inbox gives
            // Archive/__INBOX/Inbox.
            string folderName = message.FolderName;
            if (configuration.ArchiveFolderStructure)
            {
                folderName = MessageLabelHelper.GetReplacedArchiveFolderStructureName(configuration, user);
                if (configuration.ArchiveFolderStructure)
                {
                    if (message.IsInbox)
                    {
                        folderName += @"/__INBOX";
                    }
                    else if (message.IsSent)
                    {
                        folderName += @"/__SENT";
                    }
                    else if (message.IsDraft)
                    {
                        folderName += @"/__DRAFTS";
                    }
                    else if (message.IsTrash)
                    {
                        folderName += @"/__TRASH";
                    }
                }
                if (!PlatformHelper.IsGoogleExport(configuration.MigrationPlatform) && !string.IsNullOrEmpty(message.FolderName))
                {
                    folderName = folderName + @"/" + message.FolderName;
                }
            }
            return folderName;
        }

        protected bool CanMigrateContactAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return true;
            }

            foreach (string frequentContactAddress in _configuration.ExcludedFrequentContactAddresses)
            {
                if (frequentContactAddress.StartsWith("@"))
                {
                    if (address.EndsWith(frequentContactAddress.Substring(1),
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
                else if (frequentContactAddress.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private void ProcessAttachmentHeaders(IInternalMailMessage message)
        {
            // Only for Google Apps imports that modify messages and migrate attachments.
            // Attachments with a listed extension, or archives holding such a file or a nested
            // archive, get .wm appended. The name is stored lowercased, so Setup.EXE becomes
            // setup.exe.wm.
            if (_configuration.ModifyMessages && _configuration.MigrateAttachments && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
            {
                logger.Debug("MessageID {0}: Bad attachment checks specified", _messageId);

                for (int i = 0; i < message.NumAttachments; i++)
                {
                    bool renameAttachment = false;
                    string attachmentFileName = message.GetAttachmentFilename(i).ToLower();
                    if (IsBadFileExtension(attachmentFileName))
                    {
                        renameAttachment = true;
                    }
                    else if (IsZipFileExtension(attachmentFileName))
                    {
                        // The archive bytes are loaded into a memory stream so their entries can
                        // be inspected.
                        MemoryStream ms = new MemoryStream(message.GetAttachmentData(i));
                        using (ms)
                        {
                            if (ProcessZipFile(ms))
                            {
                                renameAttachment = true;
                            }
                        }
                    }

                    if (renameAttachment)
                    {
                        attachmentFileName = attachmentFileName + ".wm";
                        message.SetAttachmentFilename(i, attachmentFileName);
                    }
                }
            }
        }

        public static void SaveAddressBook(Configuration configuration, string userId, string name)
        {
            // Upsert by user and name. An unknown address book is inserted; an existing one takes
            // the existing id and is saved through Save(true).
            InternalAddressBook addressBook = new InternalAddressBook(configuration, userId)
            {
                UserId = userId,
                Name = name
            };

            string existingId = addressBook.GetExistingId();
            if (existingId == null)
            {
                addressBook.Save();
            }
            else
            {
                addressBook.Id = existingId;
                addressBook.Save(true);

            }
        }

        #region Protected methods
        /// <summary>
        /// Check item is supposed to be processed or not 
        /// </summary>
        /// <returns></returns>
        public static bool ContinueMigration(Configuration configuration, string id, HybridSet<string> ids, MessageType messageType, UserStatistics statistics, string userId)
        {
            // Checks run in order. A null id is skipped with a warning, and an id already in ids
            // (Add returns false) was seen earlier in this run. An id with a history result
            // records an already-migrated result. Because the id is added to ids before the
            // history check, a later duplicate is skipped without a second history lookup.
            if (id == null)
            {
                logger.Warn("Skipping MessageId is null for: {0}", messageType);
                return false;
            }

            if (ids != null && !ids.Add(id))
            {
                logger.Debug("MessageId {0} been handled during previous attempt", id);
                return false;
            }

            var migrationHistoryManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            if (migrationHistoryManager.HadHistoryResult(configuration, userId, id))
            {
                logger.Debug("MessageId {0} was already migrated", id);
                ItemResult.SaveAlreadyMigratedResult(configuration, statistics, id, userId, messageType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method saves a failed item details to log file or db based on mode selection
        /// </summary>
        public static void SaveItemError(ItemResultExport itemResult, string messageId, MessageType type, Exception ex, UserStatistics statistics = null)
        {
            // Uses code 500 and the exception message as the reason; ex must not be null here.
            SaveItemError(itemResult, messageId, type, 500, ex.Message, ex, statistics);
        }

        /// <summary>
        /// This method saves a failed item details to log file or db based on mode selection
        /// </summary>
        public static void SaveItemError(ItemResultExport itemResult, string messageId, MessageType type, int code, string reason, Exception ex, UserStatistics statistics = null)
        {
            // itemResult must not be null: only the FailedItem step uses ?., and the fields below
            // are set on it directly.
            if (itemResult?.FailedItem != null)
            {
                itemResult.FailedItem = ItemResultsHelper.ProcessFailedItem(itemResult.FailedItem, statistics, true);
            }

            itemResult.Code = code;
            itemResult.DetailedType = type.ToString();
            itemResult.Reason = reason;
            // Details defaults to "Uncategorized Exception" when empty, and the result is then
            // saved with Save(true).
            if (string.IsNullOrEmpty(itemResult.Details))
            {
                itemResult.Details = "Uncategorized Exception";
            }

            itemResult.Save(true);

            // The warning carries the exception when there is one and only the reason otherwise; a
            // null messageId is logged as "null".
            if (ex != null)
            {
                logger.Warn(ex, "Failed to process {0} #{1} with exception '{2}'", messageId ?? "null", type, ex.Message);
            }
            else
            {
                logger.Warn("Failed to process {0} #{1} with reason '{2}'", messageId ?? "null", type, reason);
            }
        }

        public static ItemResultExport GetItemResultExport(Configuration configuration, string id, string userId, MessageType type)
        {
            // Builds the result object without saving it; SaveItemError is what saves such
            // results.
            return new ItemResultExport(configuration, userId)
            {
                Id = id,
                UserId = userId,
                DetailedType = type.ToString()
            };
        }
        #endregion Protected methods


        public const string NO_FAILED_ITEM_DETAILS_MESSAGE = "Unable to obtain details by item id";

        /// <summary>
        /// Create the top level folder container document for root folder
        /// </summary>
        /// <returns></returns>
        public InternalDocument CreateTopLevelDocument(DocumentLocationType streamType, SharePointDocumentLibrary listDetail = null)
        {
            // Builds the folder document for the user's top-level folder. It has _messageId as Id,
            // "root" as parent and the generated top-level id as original location. It also has
            // "/" as URI, no bytes or ACLs, and a library list holding listDetail or nothing. It
            // replaces _document and is returned unsaved.
            string topLevelFolderId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user);
            string folderName = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
            _document = new InternalDocument(_configuration, _userId)
            {
                Title = folderName,
                FileName = folderName,
                ParentFolders = new List<string>() { "root" },
                Id = _messageId,
                OriginalLocation = topLevelFolderId,
                OriginalUriLocation = @"/",
                FileBytes = new byte[] { },
                AclList = new List<AclItem>(),
                StreamType = streamType,
                IsFolder = true,
                SharePointDocumentLibraryTitle = (listDetail == null ? (new List<SharePointDocumentLibrary>(0))
                        : (new List<SharePointDocumentLibrary>() { listDetail })),
                IsTopLevelFolder = true
            };

            return _document;
        }

        public bool ProcessInternalDocument(IUserStatistics statistics, InternalDocument internalDocument, UserConfiguration userConfiguration)
        {
            try
            {
                // Turns this exporter into a Document exporter for the given item, resolves its
                // parent folder ids and folder names, then runs Save. The success counter rises
                // whenever Save returns without throwing, whatever its bool result; any exception
                // counts a failure and returns false.
                _messageId = internalDocument.Id;
                _messageType = MessageType.Document;

                _document = internalDocument;
                InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, userConfiguration);
                _document.FolderNames = InternalDocument.SetFolderNames(_configuration, internalDocument.FolderNames, userConfiguration);

                Save(statistics);
                statistics.DocumentExportSuccess++;
                logger.Debug("Exporting Item {0}", _document);
            }
            catch (Exception e)
            {
                statistics.DocumentExportFailure++;
                logger.Warn(e, "Error exporting Item: {0}...skipping", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create a new entity based on the exported file path
        /// Traverse folder tree and create new entities as needed
        /// Return id of the new entity destination folder
        /// </summary>
        public string GetDestinationFolder(string path)
        {
            try
            {
                // Starts from _topLevelFolderId when set, else "root". That id is both the first
                // parent and the root marker for ProcessExportPath. Errors are logged and give an
                // empty string.
                string id = "root";
                if (!string.IsNullOrEmpty(_topLevelFolderId))
                {
                    id = _topLevelFolderId;
                }

                return ProcessExportPath(path, id, id);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to get destination folder for path {0}: {1}", path, ex.Message);
                return string.Empty;
            }
        }

        protected string ProcessExportPath(string path, string parentID, string rootFolderId)
        {
            // Creates one folder per path segment and recurses on the rest. For A/B/C from root, A
            // is created under root, and because its parent is the root its id becomes
            // _destinationFolderRoot. B goes under A's returned id, C under B's, and C's id is
            // returned. A null or empty path returns an empty string.
            if (path?.Length > 0)
            {
                string[] folders = path.Split('/');
                string id = Guid.NewGuid().ToString();
                // The new Guid is only the folder's provisional id; the id returned by
                // CreateDestinationPathFolder becomes the next parent.
                InternalDocument internalDocument = new InternalDocument()
                {
                    Title = folders[0],
                    FileName = folders[0],
                    ParentFolders = new List<string>() { parentID },
                    Id = id,
                    OriginalLocation = id,
                    IncrementItemStats = false,
                    IsFolder = true,
                    Created = DateTime.UtcNow,
                    LastModified = DateTime.UtcNow,
                    IsDestinationFolderPath = true
                };

                var destinationEntityId = CreateDestinationPathFolder(internalDocument);

                if (string.Equals(parentID, rootFolderId))
                {
                    _destinationFolderRoot = destinationEntityId;
                }

                if (folders.Length > 1)
                {
                    return ProcessExportPath(string.Join("/", folders.Skip(1)), destinationEntityId, rootFolderId);
                }
                else
                {
                    return destinationEntityId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Create the destination path folder in the google drive and return its id
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        protected virtual string CreateDestinationPathFolder(InternalDocument document)
        {
            // The base version creates nothing and returns an empty string; subclasses that create
            // folders override it.
            return string.Empty;
        }

        public InternalDocument SetParentFolders(InternalDocument document, string rootId)
        {
            // Rules run in order. The top-level folder itself is left untouched. The first path
            // folder (_destinationFolderRoot) moves from rootId to the top-level folder when one
            // exists. Otherwise a configured destination replaces rootId, top-level and original
            // top-level parents.
            if (!string.IsNullOrEmpty(_topLevelFolderId) && document.Id.Equals(_topLevelFolderId))
            {
                // Don't do any processing to the destination folder
                return document;
            }

            if (string.Equals(document.Id, _destinationFolderRoot))
            {
                // This is the folder created by path, this is used as the destination instead of root/_totalFolderId
                if (!string.IsNullOrEmpty(_topLevelFolderId))
                {
                    document.ParentFolders.Remove(rootId);
                    document.ParentFolders.Add(_topLevelFolderId);
                }
                return document;
            }

            if (!string.IsNullOrEmpty(_destinationFolder))
            {
                // Replace parent with configured destination
                if (document.ParentFolders.Contains(rootId) || document.ParentFolders.Contains(_topLevelFolderId)
                    || document.ParentFolders.Contains(_topLevelFolderOrig))
                {
                    document.ParentFolders.Remove(rootId);
                    document.ParentFolders.Remove(_topLevelFolderId);
                    document.ParentFolders.Remove(_topLevelFolderOrig);
                    document.ParentFolders.Add(_destinationFolder);
                }
            }

            // Without a destination but with a top-level folder, rootId and original top-level
            // parents become the top-level folder.
            if (string.IsNullOrEmpty(_destinationFolder) && !string.IsNullOrEmpty(_topLevelFolderId))
            {
                // Replace parent with the created top level folder when no custom destination is specified
                if (document.ParentFolders.Contains(rootId) || document.ParentFolders.Contains(_topLevelFolderOrig))
                {
                    document.ParentFolders.Remove(rootId);
                    document.ParentFolders.Remove(_topLevelFolderOrig);
                    document.ParentFolders.Add(_topLevelFolderId);
                }
            }

            if (string.IsNullOrEmpty(_topLevelFolderId))
            {
                if (document.ParentFolders.Any(o => o.Contains("@")))
                {
                    document.ParentFolders.RemoveAll(o => o.Contains("@"));
                    if (!string.IsNullOrEmpty(_destinationFolder))
                    {
                        document.ParentFolders.Add(_destinationFolder);
                    }
                    else
                    {
                        document.ParentFolders.Add(rootId);
                    }
                }
            }

            return document;
        }
    }
}
