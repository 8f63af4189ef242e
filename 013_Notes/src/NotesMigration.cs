/*
 * Converts Domino mail documents into internal mail messages, and Domino task documents into
 * internal tasks, for migration. NotesMailImporter.ImportMessage builds one message in a fixed
 * order: it sets folder flags from the view name, then the read state and internet headers, then
 * the body. The body comes from MIME, converting non-MIME notes through a static temp database
 * when configured, or else from plain Notes fields and attachments. Recipients are then resolved
 * through ResolveRecipientList, ResolveNameEntry and ParseNameAddress, and the message is checked
 * and post-processed. The temp database, its native handle and the address cache are static, so
 * every importer instance shares them. NotesTaskImporter walks the inbox view of each database and
 * saves a task for each document not already present.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Notes;
using Domino;
using NLog;
using NLog.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DocumentFilter = mireza.Migration.Notes.DocumentFilter;
namespace mireza.Migration.Notes;

/// <summary>
/// Each instance carries one message id and type from its constructor, and ImportMessage always
/// builds a message with that id, so importing a different document needs a new instance.
/// </summary>
internal sealed class NotesMailImporter : ItemExporterBase, IDisposable
{
    private readonly NotesSession _session;
    /// <summary>
    /// Created lazily by CreateTempDatabase on the first non-MIME conversion and reused afterwards,
    /// because creation happens only while this is null.
    /// </summary>
    private static NotesDatabase _tempDatabase;
    /// <summary>
    /// Native handle from NSFDbOpen for the same temp database; ConvertToMIME receives it together
    /// with the database object.
    /// </summary>
    private static uint _tempDatabaseHandle;
    private static readonly Logger _logger = LogManager.GetLogger("DominoExporter");
    /// <summary>
    /// Maps trimmed raw address text to the pair resolved by CreateName in ParseNameAddress. The
    /// code here only adds entries and never removes them.
    /// </summary>
    private static readonly Dictionary<string, NameValueStringPair> _cachedAddresses = new Dictionary<string, NameValueStringPair>();

    public NotesMailImporter(Configuration configuration, NotesSession notesSession, UserConfiguration user,
        string messageId, MessageType messageType) : base(configuration)
    {
        _session = notesSession;
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        // Later lookups, log lines and temp file locations all use the user's import name as the
        // user id.
        _userId = _user.ImportName;
    }

    /// <summary>
    /// These accessors let code outside the class read or replace the shared temp database and
    /// handle. CreateTempDatabase builds a new database only while the getter would return null.
    /// </summary>
    public static NotesDatabase GetTempDatabase()
    {
        return _tempDatabase;
    }

    public static void SetTempDatabase(NotesDatabase value)
    {
        _tempDatabase = value;
    }

    public static uint GetTempDatabaseHandle()
    {
        return _tempDatabaseHandle;
    }

    public static void SetTempDatabaseHandle(uint value)
    {
        _tempDatabaseHandle = value;
    }

    /// <summary>
    /// Holds nothing per instance to release. COM objects are released inside the methods that
    /// obtain them, and the static temp database stays open here.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Returns false only when the finished message lacks required fields. Any exception is logged
    /// with the message id and rethrown to the caller. Recipients are resolved after the body
    /// because a MIME body may already have put recipients on the message.
    /// </summary>
    public bool ImportMessage(NotesDocument document, NotesDatabase notesDatabase,
        Dictionary <string, string> databaseReplicaIds, string viewName,
        DateTime importDate, UserStatistics statistics)
    {
        try
        {
            _logger.Debug("Exporting message with id: " + _messageId);

            _emailMessage = new InternalMailMessage(_configuration, _userId)
            {
                Id = _messageId,
                MessageId = _messageId,
                UserId = _userId
            };

            // The four well-known views each set their matching flag and leave the folder unset.
            // Junk mail gets an empty folder name. Any other view name is turned into a folder
            // path.
            switch(viewName)
            {
                case NotesTaskImporter.INBOXVIEW:
                    _emailMessage.IsInbox = true;
                    break;
                case NotesTaskImporter.SENTVIEW:
                    _emailMessage.IsSent = true;
                    break;
                case NotesTaskImporter.DRAFTVIEW:
                    _emailMessage.IsDraft = true;
                    break;
                case NotesTaskImporter.TRASHVIEW:
                    _emailMessage.IsTrash = true;
                    break;
                case NotesTaskImporter.JUNKFOLDER:
                    _emailMessage.FolderName = string.Empty;
                    break;
                default:
                    var postedDate = NoteFieldReader.GetDocumentItemValueDate(document, "PostedDate");
                    var sentDate = NoteFieldReader.GetDocumentItemValueDate(document, "SentDate");
                    // A posted date with no sent date marks a message the user sent, found in an
                    // ordinary folder. For example, PostedDate set and SentDate missing in view
                    // "Archive\Projects" with SentItemsFolder gives folder "Projects" and IsSent.
                    // Any other date combination just keeps the folder.
                    if (postedDate != DateTime.MinValue && sentDate == DateTime.MinValue)
                    {
                        switch (_configuration.NotesSentItemsDestination)
                        {
                            case NotesSentItemsDestination.SentItemsOnly:
                                _emailMessage.IsSent = true;
                                break;
                            case NotesSentItemsDestination.SentItemsFolder:
                                _emailMessage.FolderName = GetViewFolder(viewName);
                                _emailMessage.IsSent = true;
                                break;
                            case NotesSentItemsDestination.OriginalFolder:
                                 _emailMessage.FolderName = GetViewFolder(viewName);
                                break;
                        }
                    }
                    else
                    {
                        _emailMessage.FolderName = GetViewFolder(viewName);
                    }
                    break;
            }

            // Read state comes from the native helper, keyed by the note id rather than by a
            // document field.
            _emailMessage.IsRead = NotesNativeHelper.IsRead(document.NoteID);

            // Internet headers are added before the body, so they are already present when MIME or
            // metadata processing runs.
            ProcessEmailMessageHeaders(document);

            // True only when MIME content was serialized and loaded into the message; false means
            // the plain-field path below fills the message.
            var isMimeMessage = ProcessBody(document, notesDatabase);

            if (!isMimeMessage)
            {
                _logger.Debug("Processing metadata for message with Id :" + _messageId);
                ProcessMessageMetaData(document);
            }

            // The MIME flag becomes replaceRecipients. When MIME bytes were loaded, any To, CC and
            // Bcc already on the message are cleared, then rebuilt from the document fields.
            AssignRecipients(document, databaseReplicaIds, isMimeMessage);

            _emailMessage.SetDate(importDate, true);

            // Attachments are dropped when they are not migrated, and the message can first be
            // labelled as modified if a label is configured.
            if (!_configuration.MigrateAttachments)
            {
                if ( _configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }
                _emailMessage.DropAttachments();
            }

            if (_configuration.NotesRemoveXHeaders)
            {
                _emailMessage.RemoveHeaderField("X-");
            }

            // A message that fails the required-field check is not post-processed and counts as
            // not imported.
            if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false))
            {
                return false;
            }

            PostProcessMessage(statistics, _user, false);

            return true;
        }
        catch (Exception exc)
        {
            _logger.Warn(@"Error exporting Domino message to temp file: " + _messageId + @" : " + exc.Message);
            throw;
        }
    }

    private bool ProcessBody(NotesDocument document, NotesDatabase notesDatabase)
    {
        // Null when the note has rich-text rather than MIME content; that case triggers the
        // optional conversion below.
        var mime = document.GetMIMEEntity(@"Body");
        NotesDocument mimeDocument = null;
        var bMime = false;
        try
        {
            if (( mime == null) && _configuration.NotesConvertToMime)
            {
                _logger.Debug(@"Converting non-mime message to mime message: " + _messageId);

                CreateTempDatabase(notesDatabase);

                // The note is copied so the conversion rewrites only the copy in the temp
                // database, never the source document.
                var copiedDocument = document.CopyToDatabase(_tempDatabase);
                var noteId = copiedDocument.NoteID;

                if (NotesNativeHelper.ConvertToMIME(noteId, _session, _tempDatabase, _tempDatabaseHandle, _userId))
                {
                    _logger.Debug(@"Conversion of message to MIME completed: " + _messageId);

                    // The wrapper for the copy is released, and the note is fetched again by id so
                    // its Body reflects the conversion.
                    Marshal.FinalReleaseComObject(copiedDocument);
                    mimeDocument = _tempDatabase.GetDocumentByID(noteId);

                    mime = mimeDocument.GetMIMEEntity("Body");
                }
                else
                {
                    _logger.Warn(@"conversion of message to mime message has failed: " + _messageId);
                }
            }

            // This covers both native MIME notes and notes just converted. If ProcessMimeMessage
            // fails, bMime stays false and the caller falls back to field metadata.
            if (mime != null)
            {
                _logger.Debug(@"Processing message as Mime message: " + _messageId);
                if (ProcessMimeMessage(document, mime))
                {
                    bMime = true;
                }
            }            

            return bMime;
        }
        catch (Exception exc)
        {
            // Any failure here is logged and turned into false, so the message is still built from
            // plain fields rather than lost.
            _logger.Warn(exc, @"error processing message body document, using non-mime message: " + _messageId + @" : " + exc.Message);
            return false;
        }
        finally
        {
            // The converted copy is removed permanently on every path where it was fetched, so
            // converted notes do not pile up in the shared temp database.
            if (mimeDocument != null)
            {
                mimeDocument.RemovePermanently(true);

                Marshal.FinalReleaseComObject(mimeDocument);
            }
        }
    }

    /// <summary>
    /// Runs its body only once per process, while the static database is null. The file location
    /// comes from the first user that needed a conversion, and later users reuse that database.
    /// </summary>
    private void CreateTempDatabase(NotesDatabase notesDatabase)
    {
        if (_tempDatabase == null)
        {
            var tempDbName = _configuration.StorageContext.Database.GetTempNsfLocation(
                _configuration.ApplicationName, _userId);

            _logger.Debug(@"Creating temp mime database: " + tempDbName);

            // Created with CreateCopy from the database of the message being imported, then opened
            // if the copy is not already open.
            _tempDatabase = notesDatabase.CreateCopy(string.Empty, tempDbName, 0);

            _logger.Debug(@"Created temp mime database: " + tempDbName);

            if (!_tempDatabase.IsOpen)
            {
                _tempDatabase.Open();
            }

            // A native handle is opened on the same file path, because ConvertToMIME works through
            // the native API as well as the COM objects.
            var result = NotesNativeHelper.NSFDbOpen(_tempDatabase.FilePath, out _tempDatabaseHandle);

            _logger.Debug(string.Format(@"NSFDbOpen result:", result));
        }
    }

    /// <summary>
    /// Converts backslashes to slashes and removes every "Archive/" occurrence. For example,
    /// "Archive\Projects\Alpha" becomes "Projects/Alpha", and "Old\Archive\Misc" becomes
    /// "Old/Misc".
    /// </summary>
    private static string GetViewFolder(string viewName)
    {
        var folder = viewName.Replace('\\', '/');
        return folder.Replace(@"Archive/", string.Empty);
    }

    private void ProcessEmailMessageHeaders(NotesDocument document)
    {
        var internetHeaders = NoteFieldReader.GetDocumentItemValue(document, "$InternetHeaders");
        if (!string.IsNullOrEmpty(internetHeaders))
        {
            var headers = StringUtil.GetMessageHeaderList2(internetHeaders);
            // A header key can carry several values; each one is added separately, so repeated
            // headers such as Received are all kept.
            foreach (string key in headers.AllKeys)
            {
                var values = headers.GetValues(key);
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        _emailMessage.AddHeaderField2(key, value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used only when no MIME body was loaded. Mailer, body text and subject come straight from
    /// document items, and the message is flagged only when $FlagStatus is exactly "1".
    /// </summary>
    private void ProcessMessageMetaData(NotesDocument document)
    {
        _emailMessage.Mailer = NoteFieldReader.GetDocumentItemValue(document, "$Mailer");
        _emailMessage.Body = NoteFieldReader.GetDocumentItemValue(document, "Body");
        _emailMessage.Subject = NoteFieldReader.GetDocumentItemValue(document, "Subject");
        _emailMessage.IsFlagged = "1".Equals(NoteFieldReader.GetDocumentItemValue(document, "$FlagStatus"));

        var messageId = NoteFieldReader.GetDocumentItemValue(document, "$MessageID");
        // $MessageID replaces MessageId only when present; Id keeps the value given to the
        // constructor either way.
        if (!string.IsNullOrEmpty(messageId))
        {
            _emailMessage.MessageId = messageId;
        }

        ProcessMessageHeaders(document);

        if (_configuration.MigrateAttachments)
        {
            ProcessMessageAttachments(document);
        }
    }

    /// <summary>
    /// Walks every item of a document that reports embedded content. Attachment items carry the
    /// file name as their first value, and each item's COM wrapper is released whether or not it
    /// was an attachment.
    /// </summary>
    private void ProcessMessageAttachments(NotesDocument document)
    {
        _logger.Debug(@"Checking for attachments");
        if (document.HasEmbedded)
        {
            foreach(NotesItem item in (object[])document.Items)
            {
                if (item != null)
                {
                    if (item.type == IT_TYPE.ATTACHMENT)
                    {
                        var values = (object[]) item.Values;
                        if (values.Length > 0)
                        {
                            ProcessAttachment(document, values[0].ToString());
                        }
                    }
                    Marshal.ReleaseComObject(item);
                }
            }
        }
    }

    /// <summary>
    /// Each attachment goes through its own temp file, which is deleted in the finally block
    /// whether extraction succeeds or not. A failure is logged and that attachment is skipped
    /// without stopping the message.
    /// </summary>
    private void ProcessAttachment(NotesDocument document, string attName)
    {
        _logger.Debug(@"Processing attachment with name: " + attName);

        var tempAttachmentPathname = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
        NotesEmbeddedObject embeddedObject = null;

        try
        {
            embeddedObject = document.GetAttachment(attName);

            _logger.Debug(@"Retrieved attachment.");
            if (embeddedObject != null)
            {
                // With ModifyMessages on, an attachment larger than the user's maximum message
                // size is kept only as an empty placeholder. Its name gets the truncated-file
                // extension, and the file is never extracted.
                if(_configuration.ModifyMessages && embeddedObject.FileSize > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                {
                    attName = attName + ConfigurationSetup.TRUNCATED_FILE_EXTENSION;
                    _emailMessage.AddDataAttachment(attName, new Byte[0]);
                }
                else 
                {
                    embeddedObject.ExtractFile(tempAttachmentPathname);
                    var bytes = File.ReadAllBytes(tempAttachmentPathname);
                    _emailMessage.AddDataAttachment(attName, bytes);
                }
            }
        }
        catch (Exception exc)
        {
            _logger.Warn(exc, @"Unable to extract attachment file: " + exc.Message);
        }
        finally
        {
            if (File.Exists(tempAttachmentPathname))
            {
                File.Delete(tempAttachmentPathname);
            }

            if (embeddedObject != null)
            {
                Marshal.ReleaseComObject(embeddedObject);
            }
        }
    }


    /// <summary>
    /// Copies MIME-MessageId as a header of the same name and $MessageID as the standard Message-ID
    /// header, each only when the item is non-empty.
    /// </summary>
    private void ProcessMessageHeaders(NotesDocument document)
    {
        _logger.Debug( "Message-Id={0}, MessageID={1}", @"MIME-MessageId",@"$MessageID");

        var messageId = NoteFieldReader.GetDocumentItemValue(document, @"MIME-MessageId");
        if (!string.IsNullOrEmpty(messageId))
        {
            _emailMessage.AddHeaderField2(@"MIME-MessageId", messageId);
        }

        if (!string.IsNullOrEmpty(NoteFieldReader.GetDocumentItemValue(document, @"$MessageID")))
        {
            _emailMessage.AddHeaderField("Message-ID", NoteFieldReader.GetDocumentItemValue(document, @"$MessageID"));
        }
    }

    private void AssignRecipients(NotesDocument document, Dictionary<string, string> databaseReplicaIds,
        bool replaceRecipients)
    {
        _logger.Debug("Resetting recipients (if required) process TO");
        if (replaceRecipients)
        {
            _emailMessage.ClearTo();
            _emailMessage.ClearCC();
            _emailMessage.ClearBcc();
        }

        var hashTos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var hashCcs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        _logger.Debug(@"Processing TO");

        var to = GetDocumentItemValue(document, "SendTo",databaseReplicaIds);
        foreach (var nameAddressPair in ResolveRecipientList(_configuration, _session, to,
                                                          _configuration.NotesNameResolutionEmail))
        {
            if ( !string.IsNullOrEmpty(nameAddressPair.Value) && !hashTos.Contains(nameAddressPair.Value))
            {
                hashTos.Add(nameAddressPair.Value);
                _logger.Debug( "Adding to {0}: {1} (len={2})", nameAddressPair.Name, nameAddressPair.Value,nameAddressPair.Value.Length);
                _emailMessage.AddTo(string.IsNullOrEmpty(nameAddressPair.Name) ? string.Empty : nameAddressPair.Name, nameAddressPair.Value);
            }
        }

        _logger.Debug(@"Processing COPYTO");

        to = GetDocumentItemValue(document, "CopyTo",databaseReplicaIds);
        foreach (var nameAddressPair in ResolveRecipientList(_configuration, _session, to,
                                                          _configuration.NotesNameResolutionEmail))
        {
            if (!string.IsNullOrEmpty(nameAddressPair.Value) && !hashTos.Contains(nameAddressPair.Value))
            {
                hashTos.Add(nameAddressPair.Value);
                _logger.Debug( "Adding to {0}: {1} (len={2})", nameAddressPair.Name, nameAddressPair.Value,nameAddressPair.Value.Length);
                _emailMessage.AddTo(string.IsNullOrEmpty(nameAddressPair.Name) ? string.Empty : nameAddressPair.Name, nameAddressPair.Value);
            }
        }

        var ccValue = GetDocumentItemValue(document, "BlindCopyTo", databaseReplicaIds);
        _logger.Debug(@"Processing BLINDCOPYTO");
        foreach (var nameAddressPair in ResolveRecipientList(_configuration, _session, ccValue,
                                                          _configuration.NotesNameResolutionEmail))
        {
            if (!string.IsNullOrEmpty(nameAddressPair.Value) && !hashCcs.Contains(nameAddressPair.Value))
            {
                hashCcs.Add(nameAddressPair.Value);
                _logger.Debug( "Adding cc {0}: {1} (len={2})", nameAddressPair.Name, nameAddressPair.Value,nameAddressPair.Value.Length);
                _emailMessage.AddCC(string.IsNullOrEmpty(nameAddressPair.Name) ? string.Empty : nameAddressPair.Name, nameAddressPair.Value);
            }
        }

         to = GetDocumentItemValue(document, "insiteBCC", databaseReplicaIds);
        _logger.Debug(@"Processing insiteBCC");
        foreach (var nameAddressPair in ResolveRecipientList(_configuration, _session, to,
                                                          _configuration.NotesNameResolutionEmail))
        {
            if (!string.IsNullOrEmpty(nameAddressPair.Value) && !hashCcs.Contains(nameAddressPair.Value))
            {
                hashCcs.Add(nameAddressPair.Value);
                _logger.Debug( "Adding cc {0}: {1} (len={2})", nameAddressPair.Name, nameAddressPair.Value,nameAddressPair.Value.Length);
                _emailMessage.AddCC(string.IsNullOrEmpty(nameAddressPair.Name) ? string.Empty : nameAddressPair.Name, nameAddressPair.Value);
            }
        }

        to = GetDocumentItemValue(document, "From", databaseReplicaIds);  
        _logger.Debug(@"Processing FROM");

        // Only the first resolved entry of From and of Principal is used.
        var fromPair = ResolveRecipientList(_configuration, _session, to, _configuration.NotesNameResolutionEmail).FirstOrDefault();

        to = GetDocumentItemValue(document, "Principal", databaseReplicaIds);
        _logger.Debug(@"Processing Principal");

        var principalPair = ResolveRecipientList(_configuration, _session, to, _configuration.NotesNameResolutionEmail).FirstOrDefault();

        // When Principal resolves, it becomes From and FromName. The From field then goes into
        // Sender as "Name <address>", or as the bare address when there is no name. Without a
        // Principal, the From field becomes the sender directly.
        if (principalPair != null)
        {
            AssignSenderFromNameValue(principalPair);

            if (fromPair != null)
            {
                _emailMessage.Sender = string.IsNullOrEmpty(fromPair.Name) ? fromPair.Value : String.Format("{0} <{1}>", fromPair.Name, fromPair.Value);
            }
        }
        else
        {
            if (fromPair != null)
            {
                AssignSenderFromNameValue(fromPair);
            }
        }
    }

    /// <summary>
    /// An entry in databaseReplicaIds keyed by the item name overrides the document's own item
    /// value.
    /// </summary>
    private static string GetDocumentItemValue(NotesDocument document, string itemName, Dictionary<string, string> databaseReplicaIds)
    {
        if (!databaseReplicaIds.ContainsKey(itemName))
        {
            return NoteFieldReader.GetItemValueStringWorkaround(document, itemName);
        }
        return databaseReplicaIds[itemName];
    }

    private void AssignSenderFromNameValue(NameValueStringPair nameValue)
    {
        _emailMessage.From = nameValue.Value;
        if (!string.IsNullOrEmpty(nameValue.Name))
        {
            _emailMessage.FromName = nameValue.Name;
        }
    }

    /// <summary>
    /// Resolves one raw Notes or SMTP name to a display name and address, and returns empty values
    /// when it cannot. Empty text or "0" gives an empty pair. None keeps the raw text lowercased
    /// but untrimmed. A trimmed, lowercased text that is already a valid email is returned as is.
    /// </summary>
    public static NameValueStringPair ResolveNameEntry(Configuration configuration,
                                                                     NotesSession session, string rawText, NotesNameResolution notesNameResolution)
    {
        _logger.Debug(string.Format(@"Processing rawText [{0}] usingNotesNameResolution [{1}]",rawText, notesNameResolution));
        if (string.IsNullOrEmpty(rawText) || rawText.Equals(@"0"))
        {
            return new NameValueStringPair {Name = String.Empty, Value = String.Empty};
        }
        if (notesNameResolution == NotesNameResolution.None)
        {
            return new NameValueStringPair { Name = String.Empty, Value = rawText.ToLowerInvariant() };
        }

        var email = rawText.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(email) || email.Equals(@"0"))
        {
            _logger.Debug(@"Email is empty");
            return new NameValueStringPair {Name = String.Empty, Value = String.Empty};
        }

        if (StringUtil.IsValidEmail(email))
        {
            _logger.Debug(@"Email is in email form: " + email);
            return new NameValueStringPair {Name = String.Empty, Value = email};
        }

        // Removes the "cn=" and "ou=" markers from the lowercased canonical name. For example,
        // "CN=Help Desk/OU=Sales/O=Org" becomes "help desk/sales/o=org" before the user lookups.
        email = email.Replace("cn=", "").Replace("ou=", "").Replace('<', '/');
        _logger.Debug(@"Extracted the last part of the Notes address: " + email);

        // Both lookups run every time, one in the configured users and one in the user cache. The
        // resolution mode decides which result wins.
        var notesUser = configuration.LocateUserFromObjectRef(email, true);
        var notesCacheUser = UserCache.LocateUserFromObjectRef(email, true);

        _logger.Debug( $"Notes user `{notesUser!=null}`");
        if (notesUser != null)
        {
             _logger.Debug(@"Notes user ObjectRef: " + notesUser.ObjectRef);
         }
        _logger.Debug( $"Notes cache user `{notesCacheUser!=null}`");
        if (notesCacheUser != null)
        {
            _logger.Debug(@"Cache user ObjectRef: " + notesCacheUser.ObjectRef);
        }

        if (notesNameResolution == NotesNameResolution.DestinationSystem)
        {
            // DestinationSystem prefers the configured user over the cached one. The address is
            // built from the import name and the import domain, or the replacement domain when one
            // is set.
            var user = notesUser ?? notesCacheUser;
            if (user != null)
            {
                var domain = configuration.ImportDomain;
                if (!string.IsNullOrEmpty(configuration.NotesDomainReplacement))
                {
                    domain = configuration.NotesDomainReplacement;
                }
                return new NameValueStringPair
                {
                    Name = (user.GivenName + @" " + user.FamilyName).Trim(),
                    Value = EmailAddressUtil.GetEmail(user.ImportName, domain).Trim()
                };
            }
            // When neither lookup matches, the original raw text, not the lowercased form, is
            // parsed through the Notes session.
            return ParseNameAddress(session, rawText);
        }

        // Source will be the user cache
        if (notesCacheUser != null && !string.IsNullOrEmpty(notesCacheUser.OriginalEmail))
        {
            // A cached user counts only when it has an original email; otherwise the configured
            // user below is tried.
            return new NameValueStringPair
                {
                    Name = (notesCacheUser.GivenName + @" " + notesCacheUser.FamilyName).Trim(),
                    Value = notesCacheUser.OriginalEmail
                };
        }

        // Source will be the user provisioning
        if (notesUser != null)
        {
            var domain = configuration.ImportDomain;
            if (!string.IsNullOrEmpty(configuration.NotesDomainReplacement))
            {
                domain = configuration.NotesDomainReplacement;
            }
            return new NameValueStringPair
            {
                Name = (notesUser.GivenName + @" " + notesUser.FamilyName).Trim(),
                Value = EmailAddressUtil.GetEmail(notesUser.ImportName, domain).Trim()
            };
        }

        // Fallback for when neither lookup produced an address.
        return ParseNameAddress(session, rawText);
    }

    /// <summary>
    /// Tries three sources in order. First, a bracketed email in the text supplies the address, and
    /// the rest of the text, trimmed of spaces and quotes, becomes the name. Second, the static
    /// cache is checked. Third, the session's CreateName is used, and its result is cached only
    /// when Addr821 is non-empty. Failed lookups are not cached, so they are retried each time.
    /// </summary>
    public static NameValueStringPair ParseNameAddress(NotesSession session
        , string originalRawResolvedText)
    {
        String name;

        // if it contains an email, use that as it it probably the smtp email
        var emailAddress = string.Empty;
        var originalText = originalRawResolvedText.Trim();
        if (StringUtil.ContainsValidBracketedEmail(originalText, out emailAddress))
        {
            var tempName = originalText.Replace(emailAddress, string.Empty);
            tempName = tempName.Trim().Trim(new[] {'"', '\''});
            // Any angle brackets left on the extracted address are stripped before it is returned.
            emailAddress = emailAddress.Trim(new[] {'<', '>'});
            return new NameValueStringPair() {Name = tempName, Value = emailAddress};
        }

        if (_cachedAddresses.ContainsKey(originalText))
        {
            return _cachedAddresses[originalText];
        }

        try
        {
            var notesName = session.CreateName(originalText, string.Empty);
            if (notesName != null && !string.IsNullOrEmpty(notesName.Addr821))
            {
                name = notesName.Addr822Phrase;
                var resolvedEmail = new NameValueStringPair()
                {
                    Name = name ?? string.Empty, Value = notesName.Addr821
                };
                _cachedAddresses[originalText] = resolvedEmail;
                return resolvedEmail;
            }
        }
        catch (Exception exc)
        {
            _logger.Warn(@"Unable to determine email from notes text: " + originalRawResolvedText + @" : " +
                         exc.Message);
        }

        // The last resort keeps the trimmed text with "cn=" removed as the address and no name.
        // This is not cached.
        return new NameValueStringPair {Name = string.Empty, Value = originalText.Replace(@"cn=", string.Empty)};
    }

    public static List<NameValueStringPair> ResolveRecipientList(Configuration configuration, NotesSession session,
                                                              string value, NotesNameResolution notesNameResolution)
    {
        NameValueStringPair nameEmailPair;

        var emails = new List<NameValueStringPair>();
        if (string.IsNullOrEmpty(value))
        {
            _logger.Debug(@"Skipping - value is empty");
            return emails;
        }

        //The Domino server splits the content of a multi-value field in to an array of single values
        //using a semicolon as the delimiter.
        foreach (var addressComponent in value.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries))
        {
            nameEmailPair = ResolveNameEntry(configuration, session, addressComponent,
                                                           notesNameResolution);
            _logger.Debug(@"Processing pair with name=" + nameEmailPair.Name + @" and email=" + nameEmailPair.Value);
            if (!string.IsNullOrEmpty(nameEmailPair.Value))
            {
                emails.Add(nameEmailPair);
            }
        }

        return emails;
    }

    /// <summary>
    /// The whole MIME tree is serialized into memory and handed to the message in one call. On
    /// failure the entity is released and false is returned, so the caller uses the plain-field
    /// path.
    /// </summary>
    private bool ProcessMimeMessage(NotesDocument document, NotesMIMEEntity entity)
    {                                                        
        try
        {
            using (var mimeStream = new MemoryStream())
            {
                WriteMimeContent(entity, mimeStream, 0);
                _emailMessage.SetFromMimeBytes(mimeStream.ToArray());
                return true;
            }
        }
        catch (Exception exc)
        {
            if (entity != null)
            {
                Marshal.ReleaseComObject(entity);
            }
            _logger.Warn(@"error processing mime message, using normal message: " + exc.Message);
            return false;
        }
    }

    /// <summary>
    /// Siblings are walked in a loop and children by recursion, so each part is written as its
    /// boundary start, headers, preamble, content, nested parts and boundary end. depth is only
    /// passed down.
    /// </summary>
    private void WriteMimeContent(NotesMIMEEntity notesMimeEntity, MemoryStream writer, int depth)
    {
        NotesMIMEEntity nestedNotesMimeEntity;

        while (notesMimeEntity != null)
        {
            WriteMimeBytes(writer, notesMimeEntity.BoundaryStart);

            var replaceMailheaders = false;
            NotesStream notesStream = null;
            try
            {
                notesStream = _session.CreateStream();

                // The part's content is loaded into a Notes stream first, because its size decides
                // truncation before anything is written.
                notesMimeEntity.GetContentAsBytes(notesStream, false);

                // A part is truncated only when documents migrate as files, ModifyMessages is on,
                // and the content is larger than the user's maximum message size. A truncated part
                // keeps its headers but has no content.
                var truncateAttachment = 
                    _configuration.DocumentsMigrationType == DocumentMigrationType.AsFile &&
                    _configuration.ModifyMessages &&
                    notesStream.Bytes > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder());
 
                var headers = notesMimeEntity.Headers;
                if (!string.IsNullOrEmpty(headers))
                {
                    // A part whose headers contain X-Lotus-FromDomain has its content
                    // base64-encoded, and the header itself is renamed to X-WAS-REMOVED. The added
                    // CRLF ends the part's header block.
                    if (headers.IndexOf("X-Lotus-FromDomain:", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        replaceMailheaders = true;
                    }
                    if (truncateAttachment)
                    {
                        headers = GetAttachmentHeaders(headers);
                    }
                    WriteMimeBytes(writer, headers.Replace("X-Lotus-FromDomain:", "X-WAS-REMOVED:") + "\r\n");
                }

                WriteMimeBytes(writer, notesMimeEntity.Preamble);

                if (!truncateAttachment)
                {
                    WriteMimeContentBytes(notesMimeEntity, notesStream, writer, replaceMailheaders);
                }

                var next = notesMimeEntity.GetFirstChildEntity();
                if (next != null)
                {
                    WriteMimeContent(next, writer, depth + 1);
                }

                WriteMimeBytes(writer, notesMimeEntity.BoundaryEnd);
            }
            finally
            {
                Marshal.ReleaseComObject(notesStream);
            }

            // The next sibling is fetched before the current entity is released, because the
            // released wrapper cannot be used afterwards.
            nestedNotesMimeEntity = notesMimeEntity.GetNextSibling();
            Marshal.ReleaseComObject(notesMimeEntity);

            notesMimeEntity = nestedNotesMimeEntity;
        }
    }

    /// <summary>
    /// Only attachment parts have their headers rebuilt, with the truncated-file extension added to
    /// the filename. Other headers are returned unchanged.
    /// </summary>
    private static string GetAttachmentHeaders(string headers)
    {
        var mimeObject = MimeUtils.GetMimeObject(Encoding.UTF8.GetBytes(headers));
        if (mimeObject.IsAttachment())
        {
            mimeObject.Filename = mimeObject.Filename + ConfigurationSetup.TRUNCATED_FILE_EXTENSION;
            headers = mimeObject.GetMime();
        }
        return headers;
    }

    private static void WriteMimeContentBytes(NotesMIMEEntity notesMimeEntity, NotesStream notesStream,
        MemoryStream memoryStream, bool replaceMailheaders)
    {
        // The stream is rewound because GetContentAsBytes leaves its position at the end.
        notesStream.Position = 0;
        var reader = new MemoryStream();
        try
        {
            // The content is read from the stream chunk by chunk into a local buffer before being
            // written out.
            while (!notesStream.IsEOS)
            {
                WriteMimeBytes(reader, notesStream.Read());
            }

            if (replaceMailheaders)
            {
                // GetBuffer can be longer than the data, so only the first Length bytes are used.
                // Base64 turns each 3 bytes into 4 characters, for example 300 bytes into 400
                // characters, written as one unbroken line.
                var bytes = Convert.ToBase64String(reader.GetBuffer(), 0, (int) reader.Length);
                WriteMimeBytes(memoryStream, bytes);                
            }
            else
            {
                memoryStream.Write(reader.GetBuffer(), 0, (int) reader.Length);
            }
        }
        finally
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// Encodes text as UTF-8; null or empty strings write nothing.
    /// </summary>
    private static void WriteMimeBytes(MemoryStream writer, string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return;
        }
        var bytes = Encoding.UTF8.GetBytes(s);
        writer.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// COM reads return a variant array, so its elements are copied into a new byte array before
    /// writing. An empty array writes nothing.
    /// </summary>
    private static void WriteMimeBytes(MemoryStream writer, object buffer)
    {
        byte[] bytes = null;
        if (buffer is Array)
        {
            var three2 = (Array)buffer;
            bytes = new byte[three2.Length];
            three2.CopyTo(bytes, 0);
        }
        else if (buffer is byte[])
        {
            bytes = (byte[])buffer;
        }

        if ((bytes.Length == 0))
            return;

        writer.Write(bytes, 0, bytes.Length);
    }
}

/// <summary>
/// Imports tasks from the inbox view of each database. The view-name constants here also drive
/// folder mapping in NotesMailImporter.
/// </summary>
internal sealed class NotesTaskImporter : CalendarImporterBase
{
    /// <summary>Names of the mail database views that the importers read.</summary>
    public const string INBOXVIEW = "($Inbox)";
    public const string SENTVIEW = "($Sent)";
    public const string DRAFTVIEW = "($Drafts)";
    public const string TRASHVIEW = "($Trash)";
    public const string JUNKFOLDER = "($JunkMail)";

    /// <summary>
    /// Passed to ContinueMigration for every document, along with the statistics and the user id.
    /// </summary>
    private HybridSet<string> _exportedItemIds;
    public NotesTaskImporter(Configuration configuration, NotesSession session,
        UserConfiguration user, UserStatistics userStatistics, IImportMonitor monitor) : base(configuration)
    {
        Session = session;
        _user = user;
        _userId = user.ImportName;
        Statistics = userStatistics;
        Monitor = monitor;
        _exportedItemIds = new HybridSet<string>(true);
    }

    private static Logger _exporterLogger = LogManager.GetLogger("DatabaseExporter");

    /// <summary>
    /// ProcessDatabases calls ExportDatabase for each path in tasks mode. A stop request is logged
    /// and rethrown, and other exceptions pass through unchanged.
    /// </summary>
    public void ImportDatabases(string[] databasePaths)
    {
        try
        {
            ProcessDatabases(databasePaths, ImportMode.Tasks, ExportDatabase);
        }
        catch (ExportStopException dbe)
        {
            _exporterLogger.Warn(dbe, "Unable to export message items.");
            throw;
        }
    }

    private void ExportDatabase(NotesDatabase database, string databaseReplicaId)
    {
        _exporterLogger.Debug(@"exporting database with Title = " + database.Title);

        // Only the inbox view is read. ImportDocument runs per document, and ProcessItem is the
        // builder it calls to create the task.
        ProcessView(database, NotesTaskImporter.INBOXVIEW, ImportDocument, ImportMode.Tasks,
                        ProcessItem, null);
    }

    private InternalTask ProcessItem(NotesDocument document, string messageId)
    {
        return TaskHelper.CreateTask(_configuration, Session, document, messageId, _userId);
    }

    /// <summary>
    /// Returns true only when a new task was saved. When ContinueMigration declines, nothing is
    /// recorded. An existing task gets code 201 and a reason, but success stays false, so that
    /// result is neither saved nor counted.
    /// </summary>
    public bool ImportDocument(NotesDatabase database, NotesDocument document,
                    string viewName, FieldValueGetter processItemDocument)
    {
        var messageId = TaskHelper.BuildTaskId(document, _userId);

        _exporterLogger.Debug(@"exporting document with Id = " + messageId);

        if (!ContinueMigration(_configuration, messageId, _exportedItemIds, MessageType.Task, Statistics, _userId))
        {
            return false;
        }

        var itemResult = GetItemResultExport(_configuration, messageId, _userId, MessageType.Task);

        var success = false;

        try
        {
            if (!ItemAlreadyExists(messageId, _userId))
            {
                // Without a builder callback the task is created directly, in the same way as
                // ProcessItem.
                var task = processItemDocument != null ? (InternalTask)processItemDocument(document, messageId) : TaskHelper.CreateTask(_configuration, Session, document, messageId, _userId);

                if (task != null)
                {
                    itemResult.Details = String.Format(@"Migrated as {0}",task.Title);
                    task.Save();

                    TotalCount++;
                    success = true;
                }
                else
                {
                    _exporterLogger.Debug(@"itemas not been exported: " + messageId);
                }
            }
            else
            {
                itemResult.Code = 201;
                itemResult.Reason = @"success already exists";
            }
        
            // The item result is saved and the success counter raised only after the task itself
            // was saved.
            if (success)
            {
                itemResult.Save(true);
                Statistics.TaskExportSuccess++;
            }
            return success;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (Exception exc)
        {
            Statistics.TaskExportFailure++;
            SaveItemError(itemResult, messageId, MessageType.Task, exc);
            return false;
        }
    }

    /// <summary>
    /// Builds a task carrying only the id and asks it whether it already exists for this user.
    /// </summary>
    private bool ItemAlreadyExists(string Id, String userId)
    {
        var task = new InternalTask(_configuration, userId){Id = Id};
        return task.Exists();
    }
}
