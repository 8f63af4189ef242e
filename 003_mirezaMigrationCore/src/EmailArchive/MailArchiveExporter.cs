/*
 * Reads mail messages out of MBOX-style archives, from a file path or from a supplied stream, and
 * queues each one for export into a user's mailbox. Both entry points optionally open the label
 * cache database, build a parser and pass it to one loop that pulls raw message bytes until the
 * parser returns nothing. Each message is parsed as MIME and given a per-user id. It is then
 * filtered by the duplicate set, the date range and the migration history, and given a folder,
 * labels and special flags from the configured destination mode. It is checked against the folder
 * migration rules and, if allowed, saved to the export queue cache. The platform-specific settings
 * chosen in the constructor and the in-memory id set are shared by every file processed through
 * one instance.
 */
namespace mireza.Migration.Core.EmailArchive
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using mireza.Common;

    /// <summary>
    /// Exports MBOX files found in the local app drive as MIME messages in the Gmail account.
    /// </summary>
    public class MailArchiveExporter : IMailArchiveExporter
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("MailExporter");

        /// <summary>
        /// Optimization: In-memory list of processed emails ids
        /// </summary>
        private readonly HybridSet<string> _emailIdCache = new HybridSet<string>(false);

        /// <summary>
        /// Shared with subclasses; the filters, history checks and queue saves in this class all
        /// read the global settings through it.
        /// </summary>
        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;

        protected readonly UserStatistics _statistics;
        protected readonly IImportMonitor _monitor;

        /// <summary>
        /// Read by index: entry 0 is treated as inbox, 1 as drafts, 2 as sent and 3 as trash, so
        /// the list needs at least four entries before any rule or special-folder check that
        /// indexes it runs.
        /// </summary>
        private readonly List<string> _specialFolderNames;
        /// <summary>
        /// When true, a message without a Message-ID header gets a generated id instead of being
        /// recorded as an export failure.
        /// </summary>
        private readonly bool _autoGenerateMessageId;
        /// <summary>
        /// When true, the folder migration check always uses the X-Gmail-Labels header and ignores
        /// the message's folder name.
        /// </summary>
        private readonly bool _useEmailLabelArchiveDestination;
        /// <summary>
        /// Assigned per file only when cached labels are requested; GetLabelsFromObjectDatabase
        /// uses it and is only reached in that same case.
        /// </summary>
        private IDbAccess _objectsCacheDatabase;
        /// <summary>
        /// Incremented for each message the queue cache saves successfully.
        /// </summary>
        private int _statisticsEmailQueued;

        /// <summary>
        /// Creates a new instance of <see cref="MailArchiveExporter"/>
        /// </summary>
        /// <param name="configuration">The global configuration</param>
        /// <param name="userConfiguration">The configuration of the user to whom the emails will be restored</param>
        /// <param name="statistics">Statistics that will be updated as emails are exported</param>
        public MailArchiveExporter(Configuration configuration, UserConfiguration userConfiguration,
            IUserStatistics statistics, IImportMonitor monitor)
        {
            ThrowIf.Argument.IsNull(configuration,nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            // Because of the cast, a statistics object that is not a UserStatistics is rejected
            // here as if it were null.
            ThrowIf.Argument.IsNull(statistics as UserStatistics, nameof(statistics));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _statistics = statistics as UserStatistics;
            // The monitor is optional; SaveMailToExport checks it for null before using it.
            _monitor = monitor;

            // Google Vault uses its own special folder names, message id setting and destination
            // type; every other platform value falls to the file system archive settings.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                _specialFolderNames = _configuration.GoogleVaultArchiveSpecialFolderNames;
                _autoGenerateMessageId = _configuration.GoogleVaultArchiveAutoMessageIds;
                _useEmailLabelArchiveDestination =
                    _configuration.GoogleVaultArchiveDestinationFolderType ==
                    GoogleVaultArchiveDestinationFolderType.EmailLabel;
            }
            else
            {
                _specialFolderNames = _configuration.FileSystemArchiveSpecialFolderNames;
                _autoGenerateMessageId = _configuration.FileSystemArchiveAutoMessageIds;
                _useEmailLabelArchiveDestination =
                    _configuration.FileSystemArchiveDestinationFolderType ==
                    FileSystemArchiveDestinationFolderType.EmailLabel;
            }

            Logger.Debug("Processing emails in folders named "+_specialFolderNames.GetListString()+" as INBOX, DRAFT, TRASH or SENT");
        }

        /// <summary>
        /// Exports all emails found in the given local file.
        /// </summary>
        /// <param name="filePath">The path to the local file from which emails are being read</param>
        /// <param name="folderName">The name of the local folder where <paramref name="filePath"/> resides</param>
        /// <param name="hasCachedLabels"></param>
        public void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false)
        {
            // An empty path throws here, before any database or file is opened.
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));
            ThrowIf.Argument.IsNull(folderName, nameof(folderName));

            // The parser type for this path is chosen from the configured file system archive
            // format.
            ProcessEmailFiles(filePath, folderName, hasCachedLabels);
        }

        /// <summary>
        /// Exports all emails found in the given stream.
        /// </summary>
        /// <param name="stream">The stream from a local file from which the emails are being read</param>
        /// <param name="filePath">The path to the local file from which emails are being read</param>
        /// <param name="folderName">The name of the local folder where <paramref name="filePath"/> resides</param>
        /// <param name="hasCachedLabels"></param>
        public void ProcessVaultStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false)
        {
            // Only filePath and stream are checked on this path; folderName is passed on
            // unchecked.
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            // The stream path always parses as MboxRd with the given separator identifier,
            // whatever file system format is configured.
            ProcessStream(
                stream,
                filePath,
                folderName,
                hasCachedLabels,
                "FROM "
            );
        }

        private void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels, string identifier)
        {
            Logger.Debug("Processing MBOX file: " + filePath + " in folder: " + folderName);

            if (hasCachedLabels)
            {
                // A new cache database handle is created for each file that asks for cached labels
                // and replaces any handle kept from an earlier file.
                _objectsCacheDatabase = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache),
                    _userConfiguration.ImportName, true, false);
            }

            using (var parser = new MboxoBinaryParser(stream, FileSystemArchiveFormatType.MboxRd, identifier))
            {
                ProcesParser(filePath, folderName, hasCachedLabels, parser);
            }
        }

        private void ProcessEmailFiles(string filePath, string folderName, bool hasCachedLabels)
        {
            Logger.Debug("Processing MBOX file: " + filePath + " in folder: " + folderName);

            if (hasCachedLabels)
            {
                _objectsCacheDatabase = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache),
                    _userConfiguration.ImportName, true, false);
            }

            // The factory picks the parser class from the configured format; an unknown format
            // throws before any message is read.
            using (var parser = MboxBinaryParserFactory.GetParserForSelectedFormat(_configuration.FileSystemArchiveFormatType,filePath))
            {
                ProcesParser(filePath, folderName, hasCachedLabels, parser);
            }
        }

        private void ProcesParser(string filePath, string folderName, bool hasCachedLabels, MboxBinaryParser parser)
        {
            // Starts at 1 so it names the position of the message in progress; after the loop,
            // count - 1 is the number of messages whose processing returned without throwing.
            // Example: with three messages where the second throws, the error reports MessageId =>
            // 2, the third raises count to 3, and the final log reports 2 messages.
            var count = 1;
            byte[] eml;
            var keepFetching = true;
            // The loop ends when the parser returns null or an empty array, or when reading the
            // next message fails.
            while (keepFetching)
            {
                // Reset on each pass so the catch block can tell a read failure (eml still null)
                // from a failure while processing a message already read.
                eml = null;
                try
                {
                    // validate we have memory available
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Logger,
                        "MailArchivePreProcessor: Loop");
                    string originalEmailIdentifier;
                    eml = parser.GetNextEmail(out originalEmailIdentifier);
                    // A null or zero-length result is the end-of-archive signal.
                    if (eml != null && eml.Length > 0)
                    {
                        string folderWhereLabelsAreStored = null;
                        if (hasCachedLabels)
                        {
                            // Looks up labels stored for the directory part of the parser's
                            // identifier; null when nothing is cached for it.
                            folderWhereLabelsAreStored = GetLabelsFromObjectDatabase(originalEmailIdentifier);
                        }

                        ProcessEml(eml, filePath, folderName, originalEmailIdentifier, folderWhereLabelsAreStored);
                        // Incremented only after ProcessEml returns, so messages skipped by a
                        // filter are counted but messages whose processing threw are not.
                        count++;
                    }
                    else
                    {
                        keepFetching = false;
                    }
                }
                catch (ImportThreadException)
                {
                    // Thread-level import exceptions are not recorded as message errors; they
                    // abort the rest of the file and reach the caller.
                    throw;
                }
                catch (Exception exception)
                {
                    // A failure before a message was read means the parser cannot move forward.
                    if (eml == null)
                    {
                        keepFetching = false;
                    }
                    // A failure is logged and recorded against the current count; a failure while
                    // processing a read message lets the loop continue with the next one.
                    Logger.Warn(exception, "Error exporting email: " + filePath + ". Problems: " + exception.Message);
                    // The id in this error text is the message's position in the file, not its
                    // Message-ID header.
                    ItemResult.SaveMessageError(_configuration, _statistics, _userConfiguration.ImportName,
                        string.Format("MessageId => {0}. Problems: {1}", count, exception.Message), exception);
                }
            }
            Logger.Debug(string.Format("Completed processing MBOX file: {0} in folder: {1} successfully with {2} messages", filePath, folderName, count - 1));
        }

        /// <summary>
        /// Parses a MIME message and, when it passes the filters, queues it for export.
        /// </summary>
        /// <param name="contentBytes">The bytes of the mail to send</param>
        /// <param name="filePath">MBox file full path</param>
        /// <param name="folderName">MBox file folder name</param>
        /// <param name="originalEmailIdentifier">The original identifier of the instance to move to Google Mail</param>
        /// <param name="folderWhereLabelsAreStored">The cached labels of the email</param>
        private void ProcessEml(byte[] contentBytes, string filePath, string folderName,
            string originalEmailIdentifier, string folderWhereLabelsAreStored)
        {
            Logger.Trace("Processing email: " + originalEmailIdentifier);

            // A message whose bytes do not parse as MIME throws, which the loop records as a
            // message error before moving on to the next one.
            var mailMessage = new InternalMailMessage(_configuration, _userConfiguration.ImportName);

            if (!mailMessage.SetFromMimeBytes(contentBytes))
            {
                throw new MailArchiveExportException("Can't process eml since mime message are wrong");
            }

            // Always mark as read so the followup import into a user's account is imported as read
            mailMessage.IsRead = true;

            // Null when the header is absent, which is the only case that leads to generation or
            // rejection below.
            var messageId = mailMessage.GetHeaderField("Message-ID");

            // Fix for message-id
            mailMessage.MessageId = messageId;
            if (messageId == null)
            {
                if (_autoGenerateMessageId)
                {
                    // The generated id replaces the missing header value both in MessageId and in
                    // the per-user id built next.
                    messageId = MessageIdHelper.AutoGenerateId(mailMessage);
                    mailMessage.MessageId = messageId;
                }
                else
                {
                    var message = "Eml must have Message-ID header";
                    Logger.Warn(message);

                    // The failure is recorded without a result object, and the message is dropped
                    // without throwing, so the loop continues.
                    ItemResult.RecordItemExportFailure(_configuration, null, this._userConfiguration.ImportName,
                        MessageType.Mail, message, _statistics);
                    return;
                }
            }

            // Append Username to make sure we have a unique ID, since this exporter can export for many users
            messageId = messageId + "@" + _userConfiguration.ImportName;

            // Example: Message-ID abc@host for import user1 becomes abc@host@user1. The id is
            // added before the date, history and folder filters, so a copy skipped by a later
            // filter still causes later copies with the same id to be skipped here.
            if (!_emailIdCache.Add(messageId))
            {
                Logger.Debug("Skipping email: " + messageId +
                             " since it has already been processed. Origin: " +
                             originalEmailIdentifier + ".");
                // A duplicate is skipped quietly; no result or statistic is written for it.
                return;
            }

            // From here on the per-user id, not the raw header, identifies the message in the
            // filters, the history and the queue.
            mailMessage.Id = messageId;

            // The date check needs the parsed email date, so it runs after MIME parsing; messages
            // outside the range are dropped with only a warning.
            if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, mailMessage.Subject, mailMessage.EmailDate))
            {
                Logger.Warn("Skipping email: " + messageId + " because not in defined date range. Origin: " +
                             originalEmailIdentifier + ".");
                return;
            }

            // Must run after IsRead is set, because it may switch the message back to unread. It
            // must also run before ProcessFolder and the folder check, because both read the
            // X-Gmail-Labels header that this call can extend.
            CheckIfCachedLabelsExist(mailMessage, originalEmailIdentifier, folderWhereLabelsAreStored);

            // A message the history already lists for this user is recorded as already migrated
            // and never reaches the queue.
            if ( MigrationHistoryManager.HadHistoryResult(_configuration, _userConfiguration.ImportName, messageId))
            {
                Logger.Debug("Skipping email: " + messageId + " because it had been migrated before. Origin: " +
                             originalEmailIdentifier + ".");

                // mark as processed to user history DB
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, messageId,
                    _userConfiguration.ImportName, MessageType.Mail, true, true, "File must be from MBOX type.");

                return;
            }

            // Example: a path ending in Work.mbox gives Work, which the FileName destination modes
            // use as the folder.
            var folderFileName = Pri.LongPath.Path.GetFileName(filePath);
            var folderFileNameWithOutExtension = folderFileName.GetFileNameWithoutExtensionSafe();

            ProcessFolder(folderFileNameWithOutExtension, folderName, mailMessage);

            // Relies on the FolderName and flags that ProcessFolder has just set, so these two
            // calls must stay in this order.
            var allowFolderMigration = CheckIfMailShouldBeMigratedToFolderName(mailMessage, messageId);

            if (allowFolderMigration)
            {
                SaveMailToExport(mailMessage, messageId);
            }
        }

        /// <summary>
        /// <para>Determines if folder migration is allowed.</para>
        /// <para>
        /// INbox, Sent, Trash, Drafts and custom labels will be migrated only if it match if
        /// they are allowed based on global edmigrate's configuration
        /// </para>
        /// <para>
        /// When using Google Vault: if folderName property is not specified
        /// the check is made using eml X-Gmail-Labels header property.
        /// </para>
        /// </summary>
        /// <param name="mailMessage"> The email. </param>
        /// <param name="messageId"> The message id to log. </param>
        /// <returns> True if folder migration is allowed; otherwise False </returns>
        private bool CheckIfMailShouldBeMigratedToFolderName(InternalMailMessage mailMessage, string messageId)
        {
            var allowFolderMigration = true;

            var mailFolderName = mailMessage.FolderName;
            // In email-label mode the decision rests on the header labels alone, even when a
            // folder name is set.
            if (_useEmailLabelArchiveDestination)
            {
                allowFolderMigration = CheckIfLabelsAreAllowedToBeMigrated(mailMessage, messageId);
            }
            else if (!string.IsNullOrEmpty(mailFolderName))
            {
                Logger.Trace("Checking permissions for email: " + messageId + ". With special folder: '" +
                             mailFolderName +
                             "'");

                // Only the single folder name is checked in this branch; the labels header is not
                // consulted.
                allowFolderMigration = AllowFolderMigration(mailFolderName);

                if (!allowFolderMigration)
                {
                    Logger.Trace("Skipping email: " + messageId + ". With special folder: '" +
                                 mailFolderName + "'");
                }
            }
            else
            {
                // then we use labels in X-Gmail-Labels
                Logger.Trace("Checking permissions for email: " + messageId + ". With no special folder");
                // When the X-Gmail-Labels header is also empty, the label check returns true, so a
                // message with neither folder nor labels passes under every MigrationFolders
                // setting.
                allowFolderMigration = CheckIfLabelsAreAllowedToBeMigrated(mailMessage, messageId);
            }

            return allowFolderMigration;
        }

        /// <summary>
        /// Checks if labels are allowed to be migrated.
        /// </summary>
        /// <param name="mailMessage"> The email. </param>
        /// <param name="messageId"> The message id to log. </param>
        /// <returns> True or Fasle</returns>
        private bool CheckIfLabelsAreAllowedToBeMigrated(InternalMailMessage mailMessage, string messageId)
        {
            var allowFolderMigration = true;

            var folders = mailMessage.GetHeaderField("X-Gmail-Labels");

            Logger.Trace("Checking permissions for email: " + messageId + ". With special Labels: '" + folders + "'");

            if (!string.IsNullOrEmpty(folders))
            {
                // Entries are split on commas without trimming, so a header such as Inbox, Sent
                // yields " Sent" with a leading space, which does not equal a configured name.
                var folderList = folders.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                allowFolderMigration = AllowFolderMigration(folderList);

                if (!allowFolderMigration)
                {
                    Logger.Trace("Skipping email: " + messageId + ". With special Labels: '" +
                                 folderList.GetListString() + "'");
                }
                else
                {
                    Logger.Trace("Skipping email: " + messageId + ". With special Labels: '" +
                                 folderList.GetListString() + "' is allowed");
                }
            }

            return allowFolderMigration;
        }

        /// <summary>
        /// Determines if folder migration is allowed.
        /// </summary>
        /// <param name="folderNames">The list of folder names to evaluate migration.</param>
        /// <returns>True or False</returns>
        public bool AllowFolderMigration(List<string> folderNames)
        {
            // Any label naming the errored-messages folder, compared ignoring case, blocks the
            // message whatever the other rules say.
            if (folderNames.Any(
                i => i.Equals(TemporaryDirectory.FolderWhereErroredMessagesAreStoredDefaultValue,
                    StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // One excluded name among the labels is enough to block; this comparison and every one
            // below are ordinal and case-sensitive.
            if (_configuration.ExcludedFolders.Exists(i => folderNames.Any(
                j => i.Equals(j))))
            {
                return false;
            }

            // Each case returns true only when its condition holds; a failed condition breaks to
            // the false at the end, and so does any MigrationFolders value not listed.
            switch (_configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    return true;

                case MigrationFolders.SpecifiedOnly:
                    // At least one label must appear in IncludedFolders.
                    if (_configuration.IncludedFolders.Exists(i => folderNames.Any(
                        j => i.Equals(j))))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoInbox:
                    // Passes when no label equals entry 0, the inbox name.
                    if (folderNames.All(
                        i => !i.Equals(_specialFolderNames[0])))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoSent:
                    // Passes when no label equals entry 2, the sent name.
                    if (folderNames.All(
                        i => !i.Equals(_specialFolderNames[2])))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoInboxAndSent:
                    // Both the sent name and the inbox name must be absent from every label.
                    if (folderNames.All(
                        i => !i.Equals(_specialFolderNames[2])) &&
                        folderNames.All(
                            i => !i.Equals(_specialFolderNames[0])))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.InboxAndSent:
                    // Either the inbox or the sent label is enough, even with other labels
                    // alongside.
                    if (folderNames.Any(
                           i => i.Equals(_specialFolderNames[0])) ||
                        folderNames.Any(
                           i => i.Equals(_specialFolderNames[2])))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.InboxOnly:
                    // Requires the inbox label, none of the drafts, sent or trash labels, and
                    // fewer than three labels in total. Example: Inbox,Work passes, while
                    // Inbox,Work,Personal fails on the count alone.
                    if (folderNames.Any(
                        i => i.Equals(_specialFolderNames[0])) &&
                        folderNames.All(
                           i => !i.Equals(_specialFolderNames[1])) &&
                        folderNames.All(
                           i => !i.Equals(_specialFolderNames[2])) &&
                        folderNames.All(
                           i => !i.Equals(_specialFolderNames[3])) &&
                        folderNames.Count < 3)
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.SentOnly:
                    // Mirrors InboxOnly with sent as the required label and inbox among the
                    // forbidden ones, under the same limit of fewer than three labels.
                    if (folderNames.Any(
                        i => i.Equals(_specialFolderNames[2])) &&
                        folderNames.All(
                           i => !i.Equals(_specialFolderNames[0])) &&
                        folderNames.All(
                           i => !i.Equals(_specialFolderNames[1])) &&
                        folderNames.All(
                           i => !i.Equals(_specialFolderNames[3])) &&
                        folderNames.Count < 3)
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoDeleted:
                    // Passes when no label equals entry 3, the trash name.
                    if (folderNames.All(
                        i => !i.Equals(_specialFolderNames[3])))
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Determines if folder migration is allowed.
        /// </summary>
        /// <param name="folderName">The folder name to evaluate migration.</param>
        /// <returns>True or False</returns>
        private bool AllowFolderMigration(string folderName)
        {
            // Applies the same rules as the list overload to one folder name, except that
            // InboxOnly and SentOnly need only an exact match and have no count limit.
            if (folderName.Equals(TemporaryDirectory.FolderWhereErroredMessagesAreStoredDefaultValue,
                StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Contains uses the list's default string equality, so exclusion here is also
            // case-sensitive.
            if (_configuration.ExcludedFolders.Contains(folderName))
            {
                return false;
            }

            switch (_configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    return true;

                case MigrationFolders.SpecifiedOnly:
                    if (_configuration.IncludedFolders.Contains(folderName))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoInbox:
                    if (!folderName.Equals(_specialFolderNames[0]))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoSent:
                    if (!folderName.Equals(_specialFolderNames[2]))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoInboxAndSent:
                    if (!folderName.Equals(_specialFolderNames[2]) &&
                        !folderName.Equals(_specialFolderNames[0]))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.InboxAndSent:
                    if (folderName.Equals(_specialFolderNames[0]) ||
                        folderName.Equals(_specialFolderNames[2]))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.InboxOnly:
                    if (folderName.Equals(_specialFolderNames[0]))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.SentOnly:
                    if (folderName.Equals(_specialFolderNames[2]))
                    {
                        return true;
                    }

                    break;

                case MigrationFolders.NoDeleted:
                    if (!folderName.Equals(_specialFolderNames[3]))
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// <para>
        /// Gets the labels cached in the objects cache database for the
        /// directory part of the given email identifier.
        /// </para>
        /// </summary>
        /// <param name="originalEmailIdentifier">The original identifier of the instance to move to Google Mail</param>
        /// <returns></returns>
        private string GetLabelsFromObjectDatabase(string originalEmailIdentifier)
        {
            if (!string.IsNullOrEmpty(originalEmailIdentifier))
            {
                // Example: the identifier folderA/msg1 gives the key folderA. An identifier
                // without a slash, or one that starts with a slash, yields null.
                var myPosition = originalEmailIdentifier.IndexOf("/", StringComparison.Ordinal);

                if (myPosition > -1) //Verify if it has directory to be catalog.
                {
                    var separedDirectory = originalEmailIdentifier.Substring(0, myPosition);

                    if (!string.IsNullOrEmpty(separedDirectory))
                    {
                        // The cache object carries the lookup key: Id is the directory part and
                        // UserId is the import name.
                        var internalObjectCache = new InternalObjectCache(_configuration)
                        { Id = separedDirectory, UserId = _userConfiguration.ImportName };

                        // Reads the stored label string through the handle opened for this file; a
                        // null result means no labels were cached for the directory.
                        var oldLabels = _objectsCacheDatabase.LoadSingleValue(
                             "select x_oldLabels from internalobjectcache", internalObjectCache);
                        if (oldLabels != null)
                        {
                            Logger.Trace(string.Format("Found your directory: {0}, catalog into database: {1} ",
                                oldLabels, originalEmailIdentifier));
                            return oldLabels.ToString();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///  Checks if source CSV file contained labels for this email
        ///  and if so, adds them to the post processed email.
        /// </summary>
        private void CheckIfCachedLabelsExist(InternalMailMessage email, string originalEmailIdentifier,
            string folderWhereLabelsAreStored)
        {
            // Nothing changes when no cached labels were found for the message.
            if (!string.IsNullOrEmpty(folderWhereLabelsAreStored))
            {
                // override, since we have custom created labels in the folder field
                var oldLabels = email.GetHeaderField("X-Gmail-Labels");
                if (!string.IsNullOrEmpty(oldLabels))
                {
                    // Cached labels come first, then the labels already in the header. Example:
                    // cached Work and header Inbox give Work,Inbox.
                    folderWhereLabelsAreStored = folderWhereLabelsAreStored + "," + oldLabels;
                }
                Logger.Trace("Adding label values from CSV. Labels: " + folderWhereLabelsAreStored +
                              ". Email id: " + email.Id + ". Origin: " +
                              originalEmailIdentifier);

                // if the labels are tagged as awaiting, mark it as unread.
                if (folderWhereLabelsAreStored.IndexOf(OldLabels.CaptionForOldLabelsAwaiting, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // The case-insensitive substring test only gates this step; an entry must
                    // equal the awaiting caption exactly and case-sensitively to count. Example:
                    // with Work,A,Inbox, where A is that caption, the message becomes unread and
                    // the list becomes Work,Inbox.
                    var labelNames = folderWhereLabelsAreStored.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (labelNames.Any(i => i.Equals(OldLabels.CaptionForOldLabelsAwaiting)))
                    {
                        email.IsRead = false;

                        folderWhereLabelsAreStored =
                            string.Join(",",
                                labelNames.Where(
                                    i =>
                                        !i.Equals(OldLabels.CaptionForOldLabelsAwaiting)));
                    }
                }

                // The combined list is what ProcessFolder and the label checks read from this
                // header later.
                email.AddHeaderField("X-Gmail-Labels", folderWhereLabelsAreStored);
                Logger.Trace("Added label values from CSV. Labels: " + folderWhereLabelsAreStored +
                              ". Email id: " + email.Id + ". Origin: " +
                              originalEmailIdentifier);
            }
        }

        /// <summary>
        /// Compares source folder and title from MBOX to determine label for email
        /// </summary>
        /// <param name="originalFolderFilename">The source origin file (MBOX)</param>
        /// <param name="originalFolderPath">The source origin directory (MBOX)</param>
        /// <param name="mailMessage">The mail message.</param>
        private void ProcessFolder(string originalFolderFilename, string originalFolderPath,
            InternalMailMessage mailMessage)
        {
            // Sets FolderName, labels or special flags according to the platform's destination
            // folder type. A Google Vault destination type other than the two handled here leaves
            // the message unchanged.
            switch (_configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.GoogleVault:
                    switch (_configuration.GoogleVaultArchiveDestinationFolderType)
                    {
                        case GoogleVaultArchiveDestinationFolderType.SpecifiedLabel:
                            // Every message goes to the one configured label, whatever file or
                            // folder it came from.
                            mailMessage.FolderName = _configuration.GoogleVaultArchiveLabel;
                            break;
                        case GoogleVaultArchiveDestinationFolderType.EmailLabel:
                            string userLabels = mailMessage.GetHeaderField("X-Gmail-Labels");

                            if(!string.IsNullOrEmpty(userLabels))
                            {
                                var allLabels = userLabels.Split(',').Where(i => !string.IsNullOrEmpty(i));

                                // A label naming a special Gmail folder or an old-label caption
                                // becomes a flag through ProcessArchiveSpecialFolder and is not
                                // added. The rest are added as they stand, without the trim used
                                // for the check.
                                foreach(var label in allLabels.Where(i => !ProcessArchiveSpecialFolder(mailMessage, i.Trim(), true)))
                                {
                                    mailMessage.AddLabel(label);
                                }
                            }
                            break;
                    }

                    break;
                default:
                    switch (_configuration.FileSystemArchiveDestinationFolderType)
                    {
                        case FileSystemArchiveDestinationFolderType.SpecifiedLabel:
                            // Every message goes to the one configured label, whatever file or
                            // folder it came from.
                            mailMessage.FolderName = _configuration.FileSystemArchiveLabel;
                            break;
                        case FileSystemArchiveDestinationFolderType.EmailLabel:
                            string userLabels = mailMessage.GetHeaderField("X-Gmail-Labels");

                            if(!string.IsNullOrEmpty(userLabels))
                            {
                                var allLabels = userLabels.Split(',').Where(i => !string.IsNullOrEmpty(i));

                                foreach(var label in allLabels.Where(i => !ProcessArchiveSpecialFolder(mailMessage, i.Trim(), true)))
                                {
                                    mailMessage.AddLabel(label);
                                }
                            }

                            break;
                        case FileSystemArchiveDestinationFolderType.FileName:
                            // A file name equal, ignoring case, to one of the special folder names
                            // sets the matching flag instead of a folder. Example: a file named
                            // like entry 2 marks the message as sent and leaves FolderName unset.
                            if (ProcessArchiveSpecialFolder(mailMessage, originalFolderFilename)) break;

                            mailMessage.FolderName = originalFolderFilename; //File name is converted to folder name
                            break;
                        case FileSystemArchiveDestinationFolderType.FolderName:
                            if (ProcessArchiveSpecialFolder(mailMessage, originalFolderPath)) break;

                            // Backslashes become slashes. Example: Projects\Alpha becomes
                            // Projects/Alpha.
                            mailMessage.FolderName = originalFolderPath.Replace('\\', '/');
                            break;
                        case FileSystemArchiveDestinationFolderType.FileNameAndLabel:
                            if (!ProcessArchiveSpecialFolder(mailMessage, originalFolderFilename))
                            {
                                mailMessage.FolderName = originalFolderFilename;
                            }

                            // The configured label is added in both outcomes, on top of the folder
                            // or the special flag.
                            mailMessage.AddLabel(_configuration.FileSystemArchiveLabel);
                            break;
                        case FileSystemArchiveDestinationFolderType.FolderNameAndLabel:
                            if (!ProcessArchiveSpecialFolder(mailMessage, originalFolderPath))
                            {
                                // Unlike the FolderName case, the path is stored as it stands,
                                // with its backslashes kept.
                                mailMessage.FolderName = originalFolderPath;
                            }

                            mailMessage.AddLabel(_configuration.FileSystemArchiveLabel);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Check if email folder/filename migrated or originally from one of this system folders
        /// </summary>
        /// <param name="email"></param>
        /// <param name="folder"></param>
        /// <param name="checkIfLabel"></param>
        /// <returns></returns>
        private bool ProcessArchiveSpecialFolder(InternalMailMessage email, string folder, bool checkIfLabel = false)
        {
            // With checkIfLabel set, the name is matched against Gmail folder names and old-label
            // captions; otherwise it is matched against the configured special folder names by
            // index. Matching ignores case under the current culture, and the first match sets one
            // flag and returns true.
            if (checkIfLabel)
            {
                if (GmailMailFolders.Inbox.Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsInbox = true;
                    return true;
                }

                if (OldLabels.CaptionForOldLabelsMyDrafts.Equals(folder, StringComparison.CurrentCultureIgnoreCase) ||
                     GmailMailFolders.Draft.Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsDraft = true;
                    return true;
                }

                if (GmailMailFolders.Trash.Equals(folder, StringComparison.CurrentCultureIgnoreCase) ||
                    OldLabels.CaptionForOldLabelsDeleted.Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsTrash = true;
                    return true;
                }

                if (OldLabels.CaptionForOldLabelsMyMessages.Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsSent = true;
                    return true;
                }

                if (OldLabels.CaptionForOldLabelsImportant.Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Only the label path can set the flagged state; no configured special folder
                    // maps to it.
                    email.IsFlagged = true;
                    return true;
                }
            }
            else
            {
                // Entry 0 marks inbox, 1 drafts, 2 sent and 3 trash, checked in that order.
                if (_specialFolderNames[0].Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsInbox = true;
                    return true;
                }
                else if (_specialFolderNames[1].Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsDraft = true;
                    return true;
                }
                else if (_specialFolderNames[2].Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsSent = true;
                    return true;
                }
                else if (_specialFolderNames[3].Equals(folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    email.IsTrash = true;
                    return true;
                }
            }

            // No match leaves the message's flags untouched, and the caller then sets a folder or
            // adds the label itself.
            return false;
        }

        /// <summary>
        /// Adds the given email to the internal export queue.
        /// </summary>
        /// <param name="mail">The MIME message to export</param>
        /// <param name="identifier">The unique message identifier.</param>
        private void SaveMailToExport(InternalMailMessage mail, string identifier)
        {
            Logger.Debug("Saving email to queue to be exported with smart port");

            // Created before the try so the catch block can save an error against the same record.
            var result = new ItemResultExport(_configuration, _userConfiguration.ImportName);
            try
            {
                Logger.Debug("Processing email: " + identifier);

                result.Id = identifier;
                result.UserId = _userConfiguration.ImportName;
                result.Details = string.Format("Date: {0} : Subject: {1}", mail.EmailDate,
                    mail.Subject);

                result.DetailedType = MessageType.Mail.ToString();

                var processed = true;
                // The queue cache entry is keyed by the per-user id and is disposed once the
                // outcome is known.
                using (var queueResult = new ItemExportResultQueueCache(_configuration, _userConfiguration,
                    identifier, MessageType.Mail))
                {
                    // A message already queued for this user is not saved again; it is recorded as
                    // already migrated and still counted as a success below.
                    if (!queueResult.ItemHasBeenProcessed(_userConfiguration.ImportName))
                    {
                        // Lets see how much memory stream we are generating with this item
                        if (queueResult.EvaluateInternalMailMessage(mail, _statistics, 0))
                        {
                            if (queueResult.Save(_statistics, true))
                            {
                                _statisticsEmailQueued++;
                            }
                            else
                            {
                                processed = false;
                            }
                        }
                        else
                        {
                            processed = false;
                        }
                    }
                    else
                    {
                        result.Code = (int)ResultState.AlreadyMigrated;
                        result.Reason = "Email had been exported before";
                    }

                    if (processed)
                    {
                        // The result record is saved for both new and already-queued messages
                        // before the success count rises.
                        result.Save(true);
                        _statistics.EmailExportSuccess++;

                        if (_monitor != null)
                        {
                            // Passes the original size from the queue entry so the monitor can
                            // track progress for this message.
                            _monitor.CheckImport(identifier, queueResult.OriginalSize, _statistics, MessageType.Mail);
                        }
                    }
                }
            }
            catch (ImportThreadException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure counts as an export failure and is saved against the result
                // record; it is not rethrown, so the caller's loop goes on.
                _statistics.EmailExportFailure++;
                ItemExporterBase.SaveItemError(result, _userConfiguration.ImportName, identifier, MessageType.Mail, exception);
            }
        }
    }
}
