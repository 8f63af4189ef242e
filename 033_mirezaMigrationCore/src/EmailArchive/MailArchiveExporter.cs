/*
 * Exports messages from mbox-style archives, given as a file path or a stream, into per-item
 * export records. Each Process call picks a parser, and ReadAllMessages pulls one message at a
 * time into a temp stream, hashes it and fills an internal message. It then hands the message to
 * ImportMboxMessage, which deduplicates, filters by date, history, destination and folder rules,
 * maps labels to a folder and flags, and saves through SaveExportMessage. In deprovisioning mode
 * each message is written encrypted to a backing file and renamed to a target name instead of
 * parsed from memory. The sqlite-backed key set and the optional label cache db stay shared across
 * calls for the exporter's lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.Interfaces;

using Independentsoft.Pst;

using File = System.IO.File;
using Path = System.IO.Path;

using LoggerService = NLog;

namespace mireza.Migration.Core.EmailArchive
{
    /// <summary>
    /// Disposing releases the duplicate-key store, so one instance should handle every file of an
    /// import whose messages must be deduplicated against each other.
    /// </summary>
    public class MailArchiveExporter : IMailArchiveExporter, IDisposable
    {
        private static readonly LoggerService.Logger _logger = LoggerService.LogManager.GetLogger("MailArchiveExporter");

        /// <summary>
        /// Passed only to the stream parser in ProcessStream; ProcessFile passes no separator and
        /// relies on the parser factory.
        /// </summary>
        private const string MboxMessageSeparator = "MESSAGE_SEPARATOR";

        protected readonly Configuration _configuration;

        protected readonly UserConfiguration _userConfiguration;

        protected readonly UserStatistics _statistics;

        protected readonly IImportMonitor _monitor;

        /// <summary>
        /// Keys are Content-Location (or a generated id) joined to the import name. A key is added
        /// before the date, history and folder filters run, so a repeat of a filtered message is
        /// also skipped. Shared by every ProcessFile and ProcessStream call on this instance.
        /// </summary>
        private readonly SqliteBackedDictionary<object> _itemsToExport;

        /// <summary>
        /// Indexed by position throughout: 0 is inbox, 1 drafts, 2 sent, 3 trash, as
        /// SetTargetDestinationMailboxType maps them; the list must hold at least four names or the
        /// folder checks throw ArgumentOutOfRangeException.
        /// </summary>
        private readonly List<string> _archiveSpecialFolderNames;

        /// <summary>
        /// When true, a message without a Content-Location header gets a generated id instead of
        /// being rejected.
        /// </summary>
        private readonly bool _archiveHasAutoMessageIds;

        /// <summary>
        /// True when the destination folder type is FolderPath;
        /// ShouldConvertInternalMessageToExportFormat then filters on the whole X-Forwarded label
        /// list instead of the single folder name.
        /// </summary>
        private readonly bool _archiveHasFlatFileStructure;

        /// <summary>
        /// Label cache connection, assigned only by ImportContents when cached labels are requested
        /// and read by GetFolderLabelsFromCacheOrFile; it stays null otherwise.
        /// </summary>
        private IDbAccess db;

        /// <summary>
        /// Incremented only after both WriteItem and Save succeed; this class never reads or resets
        /// it.
        /// </summary>
        private int _exportThreadWorkerCount;

        private bool _isDisposed;

        public MailArchiveExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics statistics,
            IImportMonitor monitor)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            // The check is made on the cast, not on the argument, so any IUserStatistics that is
            // not a UserStatistics is rejected as null; _statistics is used through the concrete
            // type.
            ThrowIf.Argument.IsNull(statistics as UserStatistics, nameof(statistics));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _statistics = statistics as UserStatistics;
            _monitor = monitor;

            _itemsToExport = new SqliteBackedDictionary<object>(configuration);

            // GoogleVault reads the GoogleVault* settings; every other platform, MailArchive
            // included, reads the FileSystem* settings.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                _archiveSpecialFolderNames = _configuration.GoogleVaultArchiveSpecialFolderNames;
                _archiveHasAutoMessageIds = _configuration.GoogleVaultArchiveAutoMessageIds;
                _archiveHasFlatFileStructure = _configuration.GoogleVaultArchiveDestinationFolderType == GoogleVaultArchiveDestinationFolderType.FolderPath;
            }
            else
            {
                _archiveSpecialFolderNames = _configuration.FileSystemArchiveSpecialFolderNames;
                _archiveHasAutoMessageIds = _configuration.FileSystemArchiveAutoMessageIds;
                _archiveHasFlatFileStructure = _configuration.FileSystemArchiveDestinationFolderType == FileSystemArchiveDestinationFolderType.FolderPath;
            }


            _logger.Debug("archiveSpecialFolderNames={archiveSpecialFolderNames}", StringUtil.GetListString(_archiveSpecialFolderNames));
        }

        public void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false)
        {
            // hasCachedLabels becomes loadExportCache downstream: it opens the label cache db and
            // turns on per-message label lookup.
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));
            ThrowIf.Argument.IsNull(folderName, nameof(folderName));

            this.ImportContents(filePath, folderName, hasCachedLabels, isChat);
        }

        public void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false)
        {
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            // The stream route always parses as Mbox with the fixed separator, unlike ProcessFile,
            // which honours FileSystemArchiveFormatType.
            this.ImportContents(stream, filePath, folderName, hasCachedLabels, isChat, MboxMessageSeparator);
        }

        /// <summary>
        /// Processes the archive which is in MBOX format
        /// (SEE: http://en.wikipedia.org/wiki/Mbox)
        /// </summary>
        private void ImportContents(Stream fromStream, string fromName, string toFolderName, bool loadExportCache, bool isChat, string messageSeparator)
        {
            _logger.Debug("ImportContents: {fromName},{toFolderName}", fromName, toFolderName);

            if (loadExportCache)
            {
                // Each call with cached labels reassigns db, replacing any connection from a
                // previous file. It must exist before ReadAllMessages, because label lookup reads
                // it for each message.
                db = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache), _userConfiguration.ImportName, true);
            }

            // The using block disposes the parser once the loop ends or an exception escapes; the
            // stream itself belongs to the caller.
            using (MboxoBinaryParser mboxParser = new MboxoBinaryParser(fromStream, FileSystemArchiveFormatType.Mbox, messageSeparator))
            {
                ReadAllMessages(fromName, toFolderName, loadExportCache, mboxParser, isChat);
            }
        }

        /// <summary>
        /// Processes the archive which is in MBOX format
        /// (SEE: http://en.wikipedia.org/wiki/Mbox)
        /// </summary>
        private void ImportContents(string fromName, string toFolderName, bool loadExportCache, bool isChat)
        {
            _logger.Debug("ImportContents: {fromName},{toFolderName}", fromName, toFolderName);

            if (loadExportCache)
            {
                db = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache), _userConfiguration.ImportName, true);
            }

            // The factory picks a parser from the configured archive format and the file name, and
            // that parser then reads the file.
            using (MboxBinaryParser mboxParser = MboxBinaryParserFactory.GetParserForSelectedFormat(_configuration.FileSystemArchiveFormatType, fromName))
            {
                ReadAllMessages(fromName, toFolderName, loadExportCache, mboxParser, isChat);
            }
        }

        /// <summary>
        /// Loops until the parser yields an empty message. Each pass gets a fresh temp file name
        /// and message object, so nothing carries over between messages. A failure in one message
        /// is logged and recorded without stopping the file, unless it happens before anything was
        /// read.
        /// </summary>
        private void ReadAllMessages(string fromName, string toFolderName, bool loadExportCache, MboxBinaryParser mboxParser, bool isChat)
        {
            bool eol = true;
            // lc is the 1-based number of the current message and goes up only after a non-empty
            // message has passed through import; reading three messages leaves lc at 4, and the
            // closing log reports 3.
            int lc = 1;
            string tempFileName;
            IInternalMailMessage internalMessage;
            Stream tempStream = null;

            while (eol)
            {
                tempFileName = MailMessageUtils.GetTempFileName(_configuration);
                internalMessage = MailMessageFactory.Create(_configuration, _userConfiguration.ImportName);

                bool isDeprovisioningDeletedRecord = false;
                bool emailRead = false;
                try
                {
                    // Runs before every read; if it throws an ordinary exception, emailRead is
                    // still false, so the general handler ends the loop.
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, "ReadAllMessages");

                    string folderName;
                    bool itemIsNotPublicFolder = false;

                    // CreateOutputStream decides the stream type, and the type decides below how
                    // the MD5 hash is taken.
                    tempStream = CreateOutputStream(tempFileName);
                    try
                    {
                        // The parser writes the next message into tempStream and reports its
                        // source folder; an exhausted archive writes nothing and leaves Length at
                        // zero.
                        mboxParser.GetNextEmail(tempStream, out folderName);
                        emailRead = true;

                        // get the MD5 hash from the Rfc822 stream
                        if (tempStream is Rfc822CryptoStream)
                        {
                            var rfc822OutputStream = tempStream as Rfc822CryptoStream;
                            rfc822OutputStream.CompleteWrite(); // this is important; updates the out hash
                            internalMessage.Md5Hash = rfc822OutputStream.GetDestinationHash();
                        }
                        else if (tempStream is MemoryStream)
                        {
                            var memoryStream = tempStream as MemoryStream;
                            using (var md5 = System.Security.Cryptography.MD5.Create())
                            {
                                // GetBuffer with Length hashes only the bytes written; the
                                // underlying buffer can be longer than Length, and ToArray would
                                // copy the data.
                                internalMessage.Md5Hash = StringUtil.ByteArrayToString(md5.ComputeHash(memoryStream.GetBuffer(), 0, (int)memoryStream.Length));
                            }
                        }

                        // Zero length is the end-of-archive signal: eol goes false and the loop
                        // exits after cleanup.
                        if (tempStream != null && tempStream.Length > 0)
                        {
                            if (_configuration.IsDeprovisioningMode)
                            {
                                // In deprovisioning mode the headers come from the crypto stream,
                                // not from parsing MIME bytes. A true result means the target file
                                // already existed, and the message then bypasses both import and
                                // cleanup.
                                isDeprovisioningDeletedRecord = UpdateInternalMessageWithDeprovisioningCloudHeaders(tempFileName, tempStream, internalMessage);
                            }
                            else
                            {
                                // A parse failure throws, so the general handler records it and
                                // the loop moves on to the next message.
                                if (!internalMessage.SetFromMimeBytes(tempStream.CopyAsByteArray(true)))
                                {
                                    throw new MailArchiveExportException("Failed to parse Rfc822 message.");
                                }
                            }

                            // bypass database operation if deprovision mode and flag is on
                            if (!isDeprovisioningDeletedRecord)
                            {
                                // An empty folder, or one equal to StringConstants.MIME in any
                                // case, gives no usable folder. The message's MessageId is then
                                // used as the folder name for label lookup and logs.
                                if (string.IsNullOrEmpty(folderName)
                                    || folderName.Equals(StringConstants.MIME, StringComparison.OrdinalIgnoreCase))
                                {
                                    folderName = internalMessage.MessageId;
                                }

                                // True only when SaveExportMessage stored the message; the value
                                // feeds the cleanup decision below.
                                itemIsNotPublicFolder = this.ImportMboxMessage(internalMessage, fromName, toFolderName, folderName, loadExportCache, isChat);
                            }

                            lc++;
                        }
                        else
                        {
                            eol = false;
                        }
                    }
                    finally
                    {
                        // Disposing here covers both stream types; in deprovisioning mode the
                        // crypto stream may already have been disposed before its file was
                        // renamed.
                        if (tempStream != null)
                        {
                            tempStream.Dispose();
                        }
                    }

                    // Cleanup runs only in deprovisioning mode, and only for a message that was
                    // not exported, that is not the end of the archive and that is not a duplicate
                    // target. Exported files are kept for the next step, and in normal mode the
                    // message lived in a MemoryStream.
                    if (ShouldWriteFileToLocalDrive(eol, itemIsNotPublicFolder) && !isDeprovisioningDeletedRecord)
                    {
                        // remove only if its the top of the loop and the user hasnt written it to a cloud account.
                        AutoDeleteFileStream.Delete(tempFileName);
                        MailMessageUtils.CleanupTempFile(_configuration, internalMessage);
                    }
                }
                catch (OutOfMemoryException ex)
                {
                    // Out-of-memory cleans up this message, records the error and rethrows, which
                    // ends the whole file instead of trying the next message.
                    var messageType = MessageIdHelper.GetMessageTypeName(isChat);

                    _logger.Fatal(ex, "Error processing {fileName}, {messageType}: {exception}", fromName, messageType, ex.Message);

                    AutoDeleteFileStream.Delete(tempFileName);
                    MailMessageUtils.CleanupTempFile(_configuration, internalMessage);
                    ItemResult.SaveMessageError(_configuration, _statistics, _userConfiguration.ImportName, $"Export failed on message #{lc}: {ex.Message}", ex);
                    throw;
                }
                catch (ImportThreadException)
                {
                    // ImportThreadException passes through untouched, with no cleanup or error
                    // record, so the caller's thread handling sees it.
                    throw;
                }
                catch (Exception ex)
                {
                    // A failure before a message was read means the parser cannot move forward.
                    eol = eol && emailRead;
                    // Other failures are logged as warnings and recorded against message number
                    // lc. The temp files are removed, and the loop goes on to the next message
                    // when this one was read.
                    var messageType = MessageIdHelper.GetMessageTypeName(isChat);
                    _logger.Warn(ex, "Error processing {fileName}, {messageType}: {exception}", fromName, messageType, ex.Message);

                    AutoDeleteFileStream.Delete(tempFileName);
                    MailMessageUtils.CleanupTempFile(_configuration, internalMessage);
                    ItemResult.SaveMessageError(_configuration, _statistics, _userConfiguration.ImportName, $"Export failed on message #{lc}: {ex.Message}", ex);
                }
            }

            // lc - 1 is the number of non-empty messages that got through import without an
            // exception.
            _logger.Debug("ImportContents: {fromName},{toFolderName} totalCount={lc}", fromName, toFolderName, lc - 1);
        }

        /// <summary>
        /// ReadAllMessages uses this to decide whether to remove the temp files. Example: with
        /// deprovisioning on, mid-archive, a message skipped as previously exported gives true; the
        /// same message saved successfully gives false, so its file stays.
        /// </summary>
        private bool ShouldWriteFileToLocalDrive(bool eol, bool itemIsNotPublicFolder)
        {
            return _configuration.IsDeprovisioningMode && eol && !itemIsNotPublicFolder;
        }

        /// <summary>
        /// Completes the encrypted backing file and derives the message Id from its headers. It
        /// records the AES key, IV and random block on the message, then renames the temp file to
        /// its Id-based name. Returns true when that name is already taken, which the caller treats
        /// as a duplicate.
        /// </summary>
        private bool UpdateInternalMessageWithDeprovisioningCloudHeaders(string tempFileName, Stream outputStream, IInternalMailMessage internalMessage)
        {
            bool isDeprovisioningDeletedRecord = false;

            // Rfc822CryptoStream file is complete, here we fill/update headers, etc
            var outputCryptoStream = outputStream as Rfc822CryptoStream;
            outputCryptoStream.CompleteWrite();

            var contentLocationHeader = MailMessageUtils.GetHeaderValue(outputCryptoStream.Headers, HeaderConstants.ContentLocation);
            // Without Content-Location the message is rejected, unless auto message ids are on; in
            // that case an id is generated from the stream headers.
            if (null == contentLocationHeader)
            {
                if (!_archiveHasAutoMessageIds)
                {
                    throw new MailArchiveExportException("Missing content-location record.");
                }
                contentLocationHeader = MessageIdHelper.AutoGenerateId(outputCryptoStream.Headers);
            }

            var originalUser = MailMessageUtils.GetHeaderValue(outputCryptoStream.Headers, HeaderConstants.OriginalUser);
            // A SHA1 of the upper-cased original user keeps the same Content-Location from
            // different original users distinct; upper-casing makes the hash ignore case, so "abc"
            // and "ABC" give one id.
            if (!string.IsNullOrEmpty(originalUser))
            {
                contentLocationHeader = contentLocationHeader + StringConstants.PkIdSeparator + StringUtil.SHA1(originalUser.ToUpperInvariant());
            }

            // Id is location, separator, import name. Writing the Content-Location header back
            // means ImportMboxMessage reads the same value, including any user hash.
            internalMessage.Id = contentLocationHeader + StringConstants.PkIdSeparator + _userConfiguration.ImportName;
            internalMessage.AddHeaderField(HeaderConstants.ContentLocation, contentLocationHeader);
            // set and update for next step
            internalMessage.StoreIVBytes = outputCryptoStream.Aes.IV;
            internalMessage.StoreKeyBytes = outputCryptoStream.Aes.Key;
            internalMessage.StoreRandomValue = outputCryptoStream.RandomBlock;
            internalMessage.Md5Hash = outputCryptoStream.GetDestinationHash();

            MailMessageUtils.SetDeprovisioningHeaders(outputCryptoStream.Headers, contentLocationHeader, internalMessage,
                outputCryptoStream.Length, outputCryptoStream.HasAttachments);

            // dispose must be called BEFORE Move else File is always "in use"
            outputCryptoStream.Dispose();

            // The target name is derived from the message, so it depends on the Id set above and
            // must be computed after it.
            var targetFileName = MailMessageUtils.GetTempFileName(_configuration, internalMessage);

            // An existing target means an earlier message produced the same Id; the new temp file
            // is not moved and the message is reported as a duplicate.
            if (File.Exists(targetFileName))
            {
                // filename already used, detect, log, but don't process
                _logger.Warn("duplicate internalId detected={0}:{1}", targetFileName, internalMessage.Id);
                isDeprovisioningDeletedRecord = true;
            }
            else
            {
                // in deprovisioning mode, rename the temp file to its target file name
                File.Move(tempFileName, targetFileName);
                _logger.Trace("rename from={0},to={1}", tempFileName, targetFileName);
            }

            return isDeprovisioningDeletedRecord;
        }

        /// <summary>
        /// In deprovisioning mode the message is written straight to an encrypted, MD5-hashed
        /// backing file at tempFileName; otherwise it is held in memory and the caller hashes it.
        /// </summary>
        private Stream CreateOutputStream(string tempFileName)
        {
            // if deprovisioning, the stream is written encrypted to a backing file
            if (_configuration.IsDeprovisioningMode)
            {
                return new Rfc822CryptoStream(tempFileName, FileHashType.MD5, FileHashUtils.GetImportType(_configuration), BackingFileOperation.Create, false, true, true);
            }

            return new MemoryStream();
        }

        /// <summary>
        /// Runs the per-message pipeline in order: key and duplicate check, date range, migration
        /// history, destination monitor, label merge, destination folder and flags,
        /// recoverable-item flag, folder filter, then save. Returns true only when the message was
        /// saved; every skip returns false without throwing.
        /// </summary>
        private bool ImportMboxMessage(IInternalMailMessage internalMessage, string fromName, string toFolderName, string folderName, bool loadExportCache, bool isChat)
        {
            string loggingSource = isChat ? "Chat message" : "Email message";
            _logger.Trace("ImportMboxMessage: loggingSource={loggingSource}, messageId={messageId}", loggingSource, folderName);

            // Every imported message is marked read here; SetHeaderInternalMessages may clear the
            // flag for messages labelled as spam.
            internalMessage.IsRead = true;
            internalMessage.IsChat = isChat;
            internalMessage.IsVault = _configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault;

            var messageHeaderId = internalMessage.GetHeaderField(HeaderConstants.ContentLocation);

            // uniqueMessageKey keeps the raw header, which is null when the id is generated, and
            // is later the label cache key; a generated id therefore never gets cached labels.
            var uniqueMessageKey = messageHeaderId;
            internalMessage.MessageId = messageHeaderId;
            if (null == messageHeaderId)
            {
                if (_archiveHasAutoMessageIds)
                {
                    messageHeaderId = MessageIdHelper.AutoGenerateId(internalMessage);

                    internalMessage.MessageId = messageHeaderId;
                }
                else
                {
                    // A missing id with auto ids off is recorded as an item export failure of type
                    // Mail, even for chat, and the message is dropped.
                    var errMsg = "Matching item header missing from source file: " + loggingSource;

                    _logger.Warn(errMsg);
                    ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Mail, errMsg, _statistics);

                    return false;
                }
            }

            // Example: header "abc" and import name "user1" give "abc" + PkIdSeparator + "user1",
            // so the same header under another import is a different key.
            messageHeaderId = messageHeaderId + StringConstants.PkIdSeparator + _userConfiguration.ImportName;
            if (_itemsToExport.ContainsKey(messageHeaderId))
            {
                _logger.Debug("Duplicate item={messageHeaderId},folderName={folderName}", messageHeaderId, folderName);
                return false;
            }

            // make pk from message id and user to avoid token conflict from m1
            _itemsToExport.Add(messageHeaderId);
            internalMessage.Id = messageHeaderId;  // used in BuildImportPath and elsewhere

            // The key is already recorded at this point, so a later copy of an out-of-range
            // message counts as a duplicate and is not date-checked again.
            if (!MailFilter.CheckMessageDateIsInRange(_configuration, internalMessage))
            {
                _logger.Debug("Date Outside of export range, id={messageHeaderId},folderName={folderName}", messageHeaderId, folderName);
                return false;
            }

            // History is resolved from the DI container for each message; a hit is saved as an
            // already-migrated result so reports count it.
            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userConfiguration.ImportName, messageHeaderId))
            {
                _logger.Debug("Previously Exported, SKIP:id={messageHeaderId},folderName={folderName}", messageHeaderId, folderName);

                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, messageHeaderId, _userConfiguration.ImportName,
                    MessageType.Mail, message: "Previously Exported, SKIP");

                return false;
            }

            // Items the destination already holds from a previous sync are skipped and recorded
            // the same way as history hits.
            if (_monitor.HadDestinationItem(MessageType.Mail, messageHeaderId))
            {
                _logger.Debug("Previous sync, Skipping msg", messageHeaderId);
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, messageHeaderId, _userConfiguration.ImportName,
                    MessageType.Mail, message: "Previous sync complete, Skipping msg");

                return false;
            }

            // examples: /Drafts/my.msg, /my.msg, ./samples/Inbox.mbox/100000002.msg
            SetHeaderInternalMessages(internalMessage, folderName, loadExportCache, uniqueMessageKey);

            // Path.GetFileName turns "./samples/Inbox.mbox" into "Inbox.mbox" before the extension
            // is stripped; the result is the source folder name for the AutoBestCase modes.
            var importFile = Path.GetFileName(fromName);
            // Source folder name may be different than target folder name
            SetTargetDestinationFolder(importFile.GetFileNameWithoutExtensionSafe(), toFolderName, internalMessage);

            // This must follow SetTargetDestinationFolder, which fills Labels from the X-Forwarded
            // list; with the litigation-hold option on, a Trash label marks the message
            // recoverable.
            if (_configuration.MigrateDeletedItemsToLitigationHold && internalMessage.Labels.Contains(GoogleVaultArchiveLabelsType.Trash.ToString()))
            {
                internalMessage.IsRecoverableItem = true;
            }

            // If we actually need to write the internal format to disk...
            if (ShouldConvertInternalMessageToExportFormat(internalMessage, messageHeaderId))
            {
                // A failed save only logs here; failure counters and error records are handled
                // inside SaveExportMessage.
                var executionResult = SaveExportMessage(internalMessage, messageHeaderId);

                if (executionResult)
                {
                    return true; // if there's no error
                }
                else
                {
                    _logger.Debug("Failed importing messageId={messageHeaderId}, folderName={folderName}", messageHeaderId, folderName);
                }
            }
            else
            {
                _logger.Debug("non-specific message, discard, messageId={messageHeaderId}, folderName={folderName}", messageHeaderId, folderName);
            }

            return false;
        }

        /// <summary>
        /// Chooses what to filter on. A flat structure, or a message without a folder name, is
        /// checked by the full X-Forwarded label list; otherwise the single FolderName set by
        /// SetTargetDestinationFolder goes through CheckShouldMigrate.
        /// </summary>
        private bool ShouldConvertInternalMessageToExportFormat(IInternalMailMessage internalMessage, string messageHeaderId)
        {
            bool isFolderAllowed;

            var folderName = internalMessage.FolderName;

            if (_archiveHasFlatFileStructure)
            {
                isFolderAllowed = IsMigrationFolderAllowedToBeMigrated(internalMessage, messageHeaderId);
            }
            else
            {
                var messageType = GetMessageType(internalMessage);
                if (!string.IsNullOrEmpty(folderName))
                {
                    _logger.Trace("Determine if we should migrate top-level message folder for message-type={message-type},id={messageHeaderId},foldername={folderName})", messageType, messageHeaderId, folderName);
                    isFolderAllowed = CheckShouldMigrate(folderName);

                    if (!isFolderAllowed)
                    {
                        _logger.Trace("FOLDER MIGRATION SKIP: Folder is not allowed to be migrated id={messageHeaderId}, folderName={folderName})", messageHeaderId, folderName);
                    }
                }
                else
                {
                    _logger.Trace("Determine if we should migrate folder-path for messageType={messageType}, id={messageHeaderId})", messageType, messageHeaderId);
                    isFolderAllowed = IsMigrationFolderAllowedToBeMigrated(internalMessage, messageHeaderId);
                }
            }

            return isFolderAllowed;
        }

        /// <summary>
        /// An empty X-Forwarded header allows the message. Otherwise the labels are split on
        /// commas, with empty entries dropped but not trimmed, and passed to AllowFolderMigration.
        /// </summary>
        private bool IsMigrationFolderAllowedToBeMigrated(IInternalMailMessage internalMessage, string messageHeaderId)
        {
            bool isFolderAllowed = true;

            // https://support.google.com/vault/answer/2462365?hl=en

            // http://wiki.dovecot.org/MailboxFormat/Maildir
            // examples: /samples/label.mbox, /label.mbox/100000002.msg
            string sourceFolderList = internalMessage.GetHeaderField(HeaderConstants.XForwarded);
            var messageType = GetMessageType(internalMessage);

            _logger.Trace("Determine if message folder-path should be migrated for messageType={messageType}, id={messageHeaderId},foldername={folderName})", messageType, messageHeaderId, sourceFolderList);

            if (!string.IsNullOrEmpty(sourceFolderList))
            {
                var sourceFolders = sourceFolderList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                isFolderAllowed = this.AllowFolderMigration(sourceFolders);
                if (!isFolderAllowed)
                {
                    _logger.Trace("FOLDER MIGRATION SKIP:id={messageHeaderId},sourceFolder={sourceFolders}", messageHeaderId, StringUtil.GetListString(sourceFolders));
                }
                else
                {
                    _logger.Trace("FOLDER MIGRATION ALLOW:id={messageHeaderId},sourceFolder={sourceFolders}", messageHeaderId, StringUtil.GetListString(sourceFolders));
                }
            }

            return isFolderAllowed;
        }

        /// <summary>
        /// Decides for a set of labels. A spam label follows only the migrate-spam setting, and any
        /// exact match with an excluded folder denies; otherwise the MigrationFolders mode decides.
        /// A mode not listed in the switch falls through to false. All comparisons except the spam
        /// one are case-sensitive ordinal.
        /// </summary>
        public bool AllowFolderMigration(List<string> folderNames)
        {
            if (folderNames.Any(n => n.Equals(ConstantStrings.MboxGmailSpam, StringComparison.OrdinalIgnoreCase)))
            {
                // always skip these, if the toggle is off.
                return _configuration.GoogleVaultMigrateSpam ? true : false;
            }

            // remove/disallow folders we never want to migrate
            if (_configuration.ExcludedFolders.Exists(
                n => folderNames.Any(file => file.Equals(n))))
            {
                return false;
            }

            // Modes use the special-folder positions: 0 is inbox and 2 is sent; InboxOnly and
            // SentOnly also require that the other special folders, 1 and 3 included, are absent.
            switch (_configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    {
                        return true;
                    }
                case MigrationFolders.SpecifiedOnly:
                    {
                        // Allow only listed folders
                        if (_configuration.IncludedFolders
                            .Exists(n => folderNames.Any(file => file.Equals(n))))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoInbox:
                    {
                        if (folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[0])))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoSent:
                    {
                        if (folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[2])))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoInboxAndSent:
                    {
                        if (folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[0])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[2])))
                        {
                            return true;
                        }
                        break;
                    }
                // InboxOnly needs the index-0 name, no drafts, sent or trash name, and fewer than
                // three labels. Example: the inbox name plus "Work" passes; the inbox name plus
                // "Work" and "Later" fails on the count alone.
                case MigrationFolders.InboxOnly:
                    {
                        if (folderNames.Any(n => n.Equals(this._archiveSpecialFolderNames[0])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[1])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[2])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[3])) &&
                            folderNames.Count < 3)
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.SentOnly:
                    {
                        if (folderNames.Any(n => n.Equals(this._archiveSpecialFolderNames[2])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[0])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[1])) &&
                            folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[3])) &&
                            folderNames.Count < 3)
                        {
                            return true;
                        }
                        break;
                    }
                // InboxAndSent allows any list containing either name, whatever other labels it
                // holds.
                case MigrationFolders.InboxAndSent:
                    {
                        if (folderNames.Any(n => n.Equals(this._archiveSpecialFolderNames[0])) ||
                            folderNames.Any(n => n.Equals(this._archiveSpecialFolderNames[2])))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoDeleted:
                    {
                        if (folderNames.All(n => !n.Equals(this._archiveSpecialFolderNames[3])))
                        {
                            return true;
                        }
                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Single-folder version of AllowFolderMigration, used when the message has a FolderName.
        /// Exclusion and inclusion use List.Contains, and InboxOnly and SentOnly just compare the
        /// one name.
        /// </summary>
        private bool CheckShouldMigrate(string folderName)
        {
            if (folderName.Equals(ConstantStrings.MboxGmailSpam, StringComparison.OrdinalIgnoreCase))
            {
                // always skip these, if the toggle is off.
                return _configuration.GoogleVaultMigrateSpam ? true : false;
            }

            // remove/disallow folders we never want to migrate
            if (_configuration.ExcludedFolders.Contains(folderName))
            {
                return false;
            }

            switch (_configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    {
                        return true;
                    }
                case MigrationFolders.SpecifiedOnly:
                    {
                        // Allow only listed folders
                        if (_configuration.IncludedFolders.Contains(folderName))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoInbox:
                    {
                        if (!folderName.Equals(this._archiveSpecialFolderNames[0]))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoSent:
                    {
                        if (!folderName.Equals(this._archiveSpecialFolderNames[2]))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoInboxAndSent:
                    {
                        if (!folderName.Equals(_archiveSpecialFolderNames[2]) && !folderName.Equals(_archiveSpecialFolderNames[0]))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.InboxOnly:
                    {
                        if (folderName.Equals(this._archiveSpecialFolderNames[0]))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.SentOnly:
                    {
                        if (folderName.Equals(this._archiveSpecialFolderNames[2]))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.InboxAndSent:
                    {
                        if (folderName.Equals(this._archiveSpecialFolderNames[0]) || folderName.Equals(this._archiveSpecialFolderNames[2]))
                        {
                            return true;
                        }
                        break;
                    }
                case MigrationFolders.NoDeleted:
                    {
                        if (!folderName.Equals(this._archiveSpecialFolderNames[3]))
                        {
                            return true;
                        }
                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Merges cached labels for the message with its existing X-Forwarded header and writes the
        /// result back; nothing changes when cached labels are off or none were found. The second
        /// parameter receives the parser's folder name, which is only logged.
        /// </summary>
        private void SetHeaderInternalMessages(IInternalMailMessage internalMessage,
            string fromName, bool loadExportCache, string uniqueMessageHeaderKey)
        {
            // Gmail supports multiple labels; the exported data is in predictable format;
            string labelHeaderList = null;
            if (loadExportCache)
            {
                labelHeaderList = GetFolderLabelsFromCacheOrFile(uniqueMessageHeaderKey, fromName);
            }
            if (!string.IsNullOrEmpty(labelHeaderList))
            {
                var mboxStoreFolders = internalMessage.GetHeaderField(HeaderConstants.XForwarded);
                if (!string.IsNullOrEmpty(mboxStoreFolders))
                {
                    labelHeaderList = labelHeaderList + StringConstants.Comma + mboxStoreFolders;
                }
                _logger.Trace("SetHeaderInternalMessages: [{labelHeaderList}],id={Id},filename={fromName}", labelHeaderList, internalMessage.Id, fromName);

                // The case-insensitive IndexOf is a quick pre-check. Only labels exactly equal to
                // the spam name are removed and mark the message unread, so the same name in
                // another casing passes through.
                if (-1 < labelHeaderList.IndexOf(ConstantStrings.MboxGmailSpam, StringComparison.OrdinalIgnoreCase))
                {
                    var mboxFolders = labelHeaderList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (mboxFolders.Any(n => n.Equals(ConstantStrings.MboxGmailSpam)))
                    {
                        internalMessage.IsRead = false;

                        // Example: "A,<spam>,B" becomes "A" and "B" joined with
                        // StringConstants.Comma; RemoveEmptyEntries also drops empty labels.
                        labelHeaderList = string.Join(StringConstants.Comma, mboxFolders.Where(n => n.Equals(ConstantStrings.MboxGmailSpam) == false));
                    }
                }

                // the goal is to lookup these labels for all folder types, for bookeeping purposes
                internalMessage.AddHeaderField(HeaderConstants.XForwarded, labelHeaderList);
                _logger.Trace("SetHeaderInternalMessages: [{labelHeaderList}],id={Id},filename={fromName}", labelHeaderList, internalMessage.Id, fromName);
            }
        }

        /// <summary>
        /// Returns the cached label list for a message, or null when the key is empty or no row
        /// matches. The lookup object's Id is the key followed by PkIdSeparator and is passed to
        /// the named query; db must have been created by ImportContents first.
        /// </summary>
        private string GetFolderLabelsFromCacheOrFile(string uniqueMessageukHeaderKey, string fromName)
        {
            string labelHeaderList = null;
            // When you just read the labels from file is slower than getting from sqlite query
            if (!string.IsNullOrEmpty(uniqueMessageukHeaderKey))
            {
                var loadCache = new InternalObjectCache(_configuration, this._userConfiguration.ImportName)
                {
                    Id = uniqueMessageukHeaderKey + StringConstants.PkIdSeparator,
                    UserId = this._userConfiguration.ImportName
                };
                object valueObj = this.db.LoadSingleValue("ObjectCache_Load_LikePrimaryKey", loadCache);

                if (valueObj != null)
                {
                    _logger.Trace("GetFolderLabelsFromCacheOrFile:[{value}],msgId={msgId},fromName={fromName}", valueObj, uniqueMessageukHeaderKey, fromName);
                    return valueObj.ToString();
                }
            }

            return labelHeaderList;
        }

        /// <summary>
        /// Sets FolderName, special-folder flags and labels from the platform and destination
        /// folder type. Special labels or names become flags through
        /// SetTargetDestinationMailboxType instead of labels or folder names. A destination type
        /// not handled by the switch leaves the message unchanged.
        /// </summary>
        private void SetTargetDestinationFolder(string fromName, string toFolderName,
            IInternalMailMessage internalMessage)
        {
            // hold vault means all messages go into a single folder, and are instead logically arranged/filtered/moved in the mailbox via gmail labels
            if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                // For chat messages, a configured chat label takes precedence over the destination
                // folder type.
                if (internalMessage.IsChat && !String.IsNullOrEmpty(_configuration.GoogleExportChatsLabel))
                {
                    internalMessage.FolderName = _configuration.GoogleExportChatsLabel;
                }
                else
                {
                    switch (_configuration.GoogleVaultArchiveDestinationFolderType)
                    {
                        case GoogleVaultArchiveDestinationFolderType.Label:
                            {
                                internalMessage.FolderName = _configuration.GoogleVaultArchiveLabel;
                                break;
                            }
                        case GoogleVaultArchiveDestinationFolderType.FolderPath:
                            {
                                // this special handling implies that any labels which correspond to an Outlook X-Forward special folder, will be ignored.
                                var labelsList = internalMessage.GetHeaderField(HeaderConstants.XForwarded);
                                if (!String.IsNullOrEmpty(labelsList))
                                {
                                    var labels = labelsList.Split(',');
                                    // The Where calls SetTargetDestinationMailboxType for its side
                                    // effect of setting flags, and the foreach runs it for every
                                    // label. The trimmed label is tested, but the untrimmed one is
                                    // added and compared below.
                                    foreach (var label in labels.Where(n => !string.IsNullOrEmpty(n) && !SetTargetDestinationMailboxType(internalMessage, n.Trim(), true)))
                                    {
                                        internalMessage.AddLabel(label);

                                        // Spam and Trash can replace the folder; if both labels
                                        // reach this loop, the later one in the list wins.
                                        if (_configuration.GoogleVaultMigrateSpam && label == ConstantStrings.MboxGmailSpam)
                                        {
                                            internalMessage.FolderName = ConstantStrings.MboxGmailSpam;
                                        }

                                        if (_configuration.MigrateDeletedItemsToLitigationHold && label == GoogleVaultArchiveLabelsType.Trash.ToString())
                                        {
                                            internalMessage.FolderName = _archiveSpecialFolderNames[3];
                                        }
                                    }
                                }

                                break;
                            }
                    }
                }
            }
            else if (_configuration.MigrationPlatform == MigrationPlatformExport.MailArchive)
            {
                // MailArchive maps labels to flags and labels only and never sets FolderName here.
                var labelsList = internalMessage.GetHeaderField(HeaderConstants.XForwarded);
                if (!String.IsNullOrEmpty(labelsList))
                {
                    var labels = labelsList.Split(',');
                    foreach (var label in labels.Where(n => !string.IsNullOrEmpty(n) && !SetTargetDestinationMailboxType(internalMessage, n.Trim(), true)))
                    {
                        internalMessage.AddLabel(label);
                    }
                }
            }
            else
            {
                // explicitly set the folder name in the core message depending on the configured import settings
                switch (_configuration.FileSystemArchiveDestinationFolderType)
                {
                    case FileSystemArchiveDestinationFolderType.Label:
                        {
                            internalMessage.FolderName = _configuration.FileSystemArchiveLabel;
                            break;
                        }
                    case FileSystemArchiveDestinationFolderType.FolderPath:
                        {
                            var mboxStoreFolders = internalMessage.GetHeaderField(HeaderConstants.XForwarded);
                            if (!String.IsNullOrEmpty(mboxStoreFolders))
                            {
                                var folders = mboxStoreFolders.Split(',')
                                    .Where(n => !string.IsNullOrEmpty(n));

                                foreach (var label in folders.Where(n => !SetTargetDestinationMailboxType(internalMessage, n.Trim(), true)))
                                {
                                    internalMessage.AddLabel(label);
                                }
                            }

                            break;
                        }
                    case FileSystemArchiveDestinationFolderType.AutoBestCase:
                        {
                            // AutoBestCase uses the archive file name without its extension,
                            // unless that name is a special folder, which sets the flag instead.
                            if (!SetTargetDestinationMailboxType(internalMessage, fromName))
                            {
                                internalMessage.FolderName = fromName;
                            }
                            break;
                        }
                    case FileSystemArchiveDestinationFolderType.SingleFolder:
                        {
                            if (!SetTargetDestinationMailboxType(internalMessage, toFolderName))
                            {
                                // SingleFolder turns backslashes into forward slashes, e.g.
                                // "Archive\Old" into "Archive/Old"; AllSingleFolder below keeps
                                // the name as given.
                                internalMessage.FolderName = toFolderName.Replace('\\', '/');
                            }
                            break;
                        }
                    case FileSystemArchiveDestinationFolderType.AllSingleFolder:
                        {
                            // if not a special mailbox, just use the folder name
                            if (!SetTargetDestinationMailboxType(internalMessage, toFolderName))
                            {
                                internalMessage.FolderName = toFolderName;
                            }

                            // by adding a label, the message will additionally put into the specified folder, and other more logically; which is useful
                            // for filtering in the cloud environment
                            internalMessage.AddLabel(_configuration.FileSystemArchiveLabel);
                            break;
                        }
                    case FileSystemArchiveDestinationFolderType.AutoBestCaseWithLabel:
                        {
                            // if not a special mailbox, just use the folder name
                            if (!SetTargetDestinationMailboxType(internalMessage, fromName))
                            {
                                internalMessage.FolderName = fromName;
                            }

                            // by adding a label, the message will additionally put into the specified folder, and other more logically; which is useful
                            // for filtering in the cloud environment
                            internalMessage.AddLabel(_configuration.FileSystemArchiveLabel);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns true and sets one flag when the name is a special mailbox. Header labels are
        /// matched against fixed ConstantStrings names: Drafts and Trash each accept two spellings,
        /// and Starred sets IsFlagged. Folder names are matched against configured positions 0 to
        /// 3. Both use current-culture case-insensitive comparison.
        /// </summary>
        private bool SetTargetDestinationMailboxType(IInternalMailMessage internalMessage, string fromName, bool fromXForwardHeaderLabel = false)
        {
            if (fromXForwardHeaderLabel)
            {
                if (ConstantStrings.MboxInbox.Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsInbox = true;
                    return true;
                }
                if (ConstantStrings.MboxDraft.Equals(fromName, StringComparison.CurrentCultureIgnoreCase) ||
                    ConstantStrings.MboxDrafts.Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsDraft = true;
                    return true;
                }
                if (ConstantStrings.MboxTrash.Equals(fromName, StringComparison.CurrentCultureIgnoreCase) ||
                    ConstantStrings.MboxDeletedItems.Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsTrash = true;
                    return true;
                }
                if (ConstantStrings.MboxSentMail.Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsSent = true;
                    return true;
                }
                if (ConstantStrings.MboxStarred.Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsFlagged = true;
                    return true;
                }
            }
            else
            {
                if (this._archiveSpecialFolderNames[0].Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsInbox = true;
                    return true;
                }
                else if (this._archiveSpecialFolderNames[1].Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsDraft = true;
                    return true;
                }
                else if (this._archiveSpecialFolderNames[2].Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsSent = true;
                    return true;
                }
                else if (this._archiveSpecialFolderNames[3].Equals(fromName, StringComparison.CurrentCultureIgnoreCase))
                {
                    internalMessage.IsTrash = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one export record and its result row; result is created before the try so the
        /// catch can attach the error to it. An item already processed counts as success with code
        /// 201, so it is saved, counted and reported to the monitor like a new export.
        /// </summary>
        private bool SaveExportMessage(IInternalMailMessage internalMessage, string detailedItemId)
        {
            _logger.Trace("SaveExportMessage:");

            // need to create it here, so we can pass special exceptions thru
            var result = new ItemResultExport(_configuration, _userConfiguration.ImportName);

            try
            {
                _logger.Trace("SaveExportMessage: detailedItemId={detailedItemId}", detailedItemId);

                result.Id = detailedItemId;
                result.UserId = _userConfiguration.ImportName;
                result.Details = String.Format("{0}:{1}", internalMessage.EmailDate, internalMessage.Subject);
                result.DetailedType = GetMessageType(internalMessage);

                // even if we can detect it in database, its possible to insert same
                // item in another account.
                var successInsert = true; // detection of item does not cause failure
                using (var target = new ItemExportRecord(_configuration, this._userConfiguration,
                                    detailedItemId, MessageType.Mail))
                {
                    if (target.ItemHasBeenProcessed(this._userConfiguration.ImportName))
                    {
                        result.Code = 201;
                        result.Reason = internalMessage.IsChat ? "Previously exported chat as record" : "Previously exported record";
                    }
                    else
                    {
                        // WriteItem, then Save. If either returns false, successInsert stays
                        // false: the result is not saved, no counter changes, and false is
                        // returned without an error record.
                        successInsert = target.WriteItem(internalMessage, this._statistics, 0);
                        if (successInsert)
                        {
                            successInsert = target.Save(_statistics);
                            if (successInsert)
                            {
                                _exportThreadWorkerCount++;
                            }
                        }
                    }

                    if (successInsert)
                    {
                        result.Save();
                        if (internalMessage.IsChat)
                        {
                            _statistics.ChatMessageExportSuccess++;
                        }
                        else
                        {
                            _statistics.EmailExportSuccess++;
                        }

                        if (_monitor != null)
                        {
                            // The monitor receives the export record's OriginalSize and the item
                            // type, chat or mail.
                            _monitor.CheckImport(detailedItemId, target.OriginalSize, this._statistics, internalMessage.IsChat ? MessageType.ChatMessage : MessageType.Mail);
                        }
                    }

                    return successInsert;
                }
            }
            catch (ImportThreadException)
            {
                throw; // avoid transaction blkck rules that cause ImportThreadException to be wrapped
            }
            catch (Exception exp)
            {
                // Other exceptions count as a chat or email failure and are stored as an item
                // error; the method then returns false.
                if (internalMessage.IsChat)
                {
                    _statistics.ChatMessageExportFailure++;
                }
                else
                {
                    _statistics.EmailExportFailure++;
                }
                ItemExporterBase.SaveItemError(result, detailedItemId, GetMessageTypeName(internalMessage), exp);
            }
            return false;
        }

        /// <summary>
        /// Returns the MessageType name as text, "ChatMessage" or "Mail", for result records and
        /// logs.
        /// </summary>
        private string GetMessageType(IInternalMailMessage internalMessage)
        {
            return Enum.GetName(typeof(MessageType), GetMessageTypeName(internalMessage));
        }

        private MessageType GetMessageTypeName(IInternalMailMessage internalMessage)
        {
            // The chat flag chooses the type; every non-chat message is Mail.
            return internalMessage.IsChat ? MessageType.ChatMessage : MessageType.Mail;
        }

        #region IDisposable Members

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops. Only the sqlite-backed key set is
            // released; the db field is left as it is.
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    this._itemsToExport?.Dispose();
                }

                _isDisposed = true;
            }
        }

        #endregion
    }
}
