/*
 * Scans one user's GroupWise mailbox, and optionally an archive, and lazily yields one
 * EmailScanItem per accepted mail message. Find logs in through a trusted connection and,
 * depending on ArchiveMigration, walks the live account, the archive account or both through
 * ProcessAccount. ProcessAccount iterates the account's folders and hands each one to
 * ProcessFolder. ProcessFolder filters folders by type and configuration, then enumerates messages
 * through quick messages or a find filter, and both paths convert messages with ProcessItem. COM
 * objects are released in finally blocks, so releases happen as enumeration moves on, finishes or
 * is disposed early.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.GroupWise.MailExport;
using Interop.GroupwareTypeLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace mireza.Migration.GroupWise.EnvironmentScan.Email
{
    /// <summary>
    /// Look for and return emails found in groupwise mailbox.
    /// </summary>
    public class GroupwiseMailDiscoveryService : IGroupwiseMailDiscoveryService
    {
        #region private members        
        /// <summary>
        /// Static, so one logger is shared by every instance of the service.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("GroupwiseMailDiscoveryService");
        private readonly ItemToScan _user;
        private readonly string _archivePath;
        private readonly Configuration _configuration;
        private readonly IUserErrorTracker _errorTracker;
        private readonly GroupWiseTrustedConnection _connection;

        /// <summary>
        /// Message IDs already turned into items by this instance. The set is shared across all
        /// folders and both accounts, so an ID met in the mailbox and again in the archive is
        /// reported once.
        /// </summary>
        private readonly HybridSet<string> _messageIds = new HybridSet<string>(true);
        #endregion       

        /// <summary>
        /// Constructor, injects the user and path to search from.
        /// </summary>
        /// <param name="user">user to look for emails.</param>
        /// <param name="archivePath">Path for user archive migration, if applicable</param>
        /// <param name="configuration">configuration to be used</param>
        /// <param name="errorTracker">Object for callbacks to identify errors found while scanning</param>
        public GroupwiseMailDiscoveryService(ItemToScan user, string archivePath, Configuration configuration, IUserErrorTracker errorTracker)
        {
            // All four arguments are required; archivePath must be non-null even when
            // ArchiveMigration never scans an archive.
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _archivePath = archivePath ?? throw new ArgumentNullException(nameof(archivePath));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));

            // One connection per instance, used by Find to log in and, after a failed login, to
            // read the login error code.
            _connection = new GroupWiseTrustedConnection(_configuration.GroupWiseTrustedAppName, _configuration.GroupWiseTrustedAppKey);
        }

        /// <summary>
        /// Main entry point for discovery service
        /// </summary>
        /// <returns>Email entries found for user</returns>
        public IEnumerable<EmailScanItem> Find() => Find(CancellationToken.None);
        /// <summary>
        /// This is an iterator, so nothing runs until the first MoveNext. Login failures and
        /// cancellation surface at that point, not when Find is called.
        /// </summary>
        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            _logger.Debug("Retrieving GroupWise emails for '" + _user.ExportUserName + "'");

            // Cancellation is checked before login and again inside every folder loop and message
            // loop.
            cancellationToken.ThrowIfCancellationRequested();

            var serverAddress = _configuration.GroupWiseServerAddress;
            var serverPort = _configuration.GroupWiseServerPort;

            Account8 account = null;
            try
            {
                // For example, host gw1 and port 1677 give "/ipa-gw1 /ipp-1677".
                var commandLineParams = $"/ipa-{serverAddress} /ipp-{serverPort}";
                account = _connection.LoginTrusted(
                    _user.ExportUserName,
                    commandLineParams);

                // A null account is turned into an exception so it follows the same
                // report-and-stop path as a failed login.
                if (account == null)
                {
                    throw new Exception("Account could not be resolved from trusted login (returned as null).");
                }
            }
            catch (Exception ex)
            {
                string msg = $"Unable to connect log in to GroupWise server: {serverAddress}:{serverPort}";
                // The login error code is appended only for platforms ordered at or after GSUITE
                // in the Platforms enumeration.
                if (_configuration.MigrationPlatform >= Core.Platforms.GSUITE)
                {
                    msg += $". Code: {_connection.GetLoginError()}";
                }

                _logger.Error(ex, msg);
                _errorTracker.TrackError(_user, msg);

                if (account != null)
                {
                    Marshal.FinalReleaseComObject(account);
                }
                // A login failure is logged and tracked, and the sequence ends empty instead of
                // throwing to the caller.
                yield break;
            }

            try
            {                
                // None and Both scan the live mailbox, and Archive and Both scan the archive. With
                // Both, mailbox items come first, followed by archive items.
                if (_configuration.ArchiveMigration == ArchiveMigration.None ||
                   _configuration.ArchiveMigration == ArchiveMigration.Both)
                {
                    foreach (var email in ProcessAccount(account, cancellationToken))
                        yield return email;
                }

                if (_configuration.ArchiveMigration == ArchiveMigration.Archive ||
                   _configuration.ArchiveMigration == ArchiveMigration.Both)
                {
                    foreach (var email in ScanArchive(account, cancellationToken))
                        yield return email;
                }
            }
            finally
            {
                // Runs when enumeration completes, throws, or the consumer disposes the enumerator
                // early, so the account is released in each of these cases.
                if (account != null) Marshal.FinalReleaseComObject(account);
            }
        }

        /// <summary>
        /// Opens the archive at _archivePath through the live account and yields its messages. A
        /// failure here is tracked and ends only this sequence; mailbox items already yielded stay
        /// valid.
        /// </summary>
        private IEnumerable<EmailScanItem> ScanArchive(Account8 account, CancellationToken cancellationToken)
        {
            _logger.Debug("Account has archive path, attempting to process archive");
            _logger.Debug("Checking archive path: " + _archivePath);

            Account8 archiveAccount;
            try
            {
                // C# does not allow yield return inside a try block that has a catch clause, so
                // the archive account is fetched in its own try/catch before the yielding loop.
                archiveAccount = (Account8)((DIGWAccount8)account).GetArchiveAccount(_archivePath);
            }
            catch (Exception ex)
            {
                string msg = $"Error retrieving archive account for user '{_user}' at path '{_archivePath}'.";
                _logger.Error(ex, msg);
                _errorTracker.TrackError(_user, msg);
                yield break;
            }

            // A null archive account is logged and tracked as an error, and it yields no items.
            if (archiveAccount == null)
            {
                string msg = $"Unable to retrieve archive account for user '{_user}' at path '{_archivePath}'.";
                _logger.Warn(msg);
                _errorTracker.TrackError(_user, msg);
            }
            else
            {
                try
                {
                    foreach (var email in ProcessAccount(archiveAccount, cancellationToken))
                        yield return email;
                }
                finally
                {
                    // Only the archive account is released here; the live account passed in is
                    // released by Find.
                    Marshal.FinalReleaseComObject(archiveAccount);
                }
            }
        }

        /// <summary>
        /// Yields the items of every folder in the account, visiting the folders in collection
        /// order.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessAccount(Account8 account, CancellationToken cancellationToken)
        {
            // The mailbox folder name is passed to GetFullName and also serves as the folder name
            // when GetFullName returns null.
            var mailboxFolderName = ((DIGWFolder)((DIGWAccount8)account).MailBox).Name;

            var folders = ((DIGWAccount8)account).AllFolders;
            if (folders == null)
            {
                _logger.Warn("Unable to retrieve mailbox folders for " + _user.ExportUserName);
                yield break;
            }

            try
            {
                // The COM collection is 1-based: a Count of 3 visits i = 1, 2 and 3. Count is read
                // again on each pass.
                for (var i = 1; i < ((DIGWFolders)folders).Count + 1; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    Folder6 folder = null;
                    try
                    {
                        // The inner try/catch only fetches the folder, because yield cannot sit in
                        // a try that has a catch. A failing index is logged and skipped, and the
                        // outer finally still runs with folder null.
                        try
                        {
                            folder = ((DIGWFolders)folders).Item(i) as Folder6;
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn($"Unable to retrieve folder at index {i}; message is {ex.Message}");
                            continue;
                        }

                        if (folder == null)
                        {
                            _logger.Warn($"Unable to retrieve folder at index {i}. Skipping...");
                            continue;
                        }

                        // GetFullName fills these flags through ref. Only insideMailbox is used
                        // afterwards.
                        var insideMailbox = false;
                        var rootFolder = false;
                        var insideCabinet = false;
                        var folderName = GroupWiseFolder.GetFullName(_configuration, folder, mailboxFolderName, ref insideMailbox, ref rootFolder, ref insideCabinet) ?? mailboxFolderName;

                        // The account's Archived flag is passed down so that each item's
                        // IsArchived follows the account it came from.
                        foreach (var email in ProcessFolder(folder, folderName, insideMailbox, ((DIGWAccount8)account).Archived, cancellationToken))
                            yield return email;
                    }
                    finally
                    {
                        // The folder is released only after all of its items have been yielded, or
                        // when enumeration stops inside it.
                        if (folder != null) Marshal.FinalReleaseComObject(folder);
                    }
                }
            }
            finally
            {
                // folders is known to be non-null here because of the earlier early exit.
                Marshal.FinalReleaseComObject(folders);
            }
        }

        /// <summary>
        /// Applies the folder checks in order: mail folder type, configuration by name, incoming
        /// shared folders, then root folder types. Only then does it choose how to enumerate the
        /// messages.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolder(Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {            
            // Skip any paricular folders
            if (!GroupWiseFolder.IsMailFolder(folder.ObjType))
            {
                yield break; // don't process non-mail folders ('Favorites', 'Document Library', appointment, etc)
            }

            // Lets AllowFolderMigration apply its sent-items rule alongside the folder name and
            // mailbox flag.
            var insideSentItems = folder.ObjType == FolderTypeConstants.olSentItemsFolder;

            // Skip folders based on configuration

            if (!GroupWiseUserExporter.AllowFolderMigration(
                    _configuration,
                    folderName,
                    insideMailbox : insideMailbox,
                    insideSentItems : insideSentItems))
            {
                _logger.Debug($"Folder '{folderName}' ignored due to configuration. Skipping.");
                yield break;
            }

            // Incoming shared folders are skipped unless MigrateSharedFolders is set. Root folders
            // and public root folders are always skipped.
            if (GroupWiseFolder.IsSharedIncomingFolder(folder) && !_configuration.MigrateSharedFolders)
            {
                _logger.Debug($"Ignoring folder '{folderName}' as incoming shared folders are not configured for migration.");
                yield break;
            }
            else if (folder.ObjType == FolderTypeConstants.olRootFolder ||
                folder.ObjType == FolderTypeConstants.olPublicRootFolder)
            {
                _logger.Debug($"Ignoring folder '{folderName}' due to incorrect object type ({folder.ObjType}).");
                yield break;
            }

            IEnumerable<EmailScanItem> scanItems;
            cancellationToken.ThrowIfCancellationRequested();

            // Only QuickMessage and MessageFilter are handled. Any other value skips each folder
            // with a warning, one warning per folder.
            switch (_configuration.AlternateMessageExport)
            {
                case MessageExportMethod.QuickMessage:
                    scanItems = ProcessFolderViaQuickMessages(folder, folderName, insideMailbox, isArchived, cancellationToken);
                    break;
                case MessageExportMethod.MessageFilter:
                    scanItems = ProcessFolderViaFilters(folder, folderName, insideMailbox, isArchived, cancellationToken);
                    break;
                default:
                    _logger.Warn($"Unexpected configuration of message export format: {_configuration.AlternateMessageExport}. Skipping...");
                    yield break;
            }

            // Both helpers are lazy, so messages are fetched only as the consumer pulls items
            // through this loop.
            foreach (var email in scanItems)
                yield return email;
        }

        /// <summary>
        /// Quick message export; provides a full list of messages without any filtering.
        /// </summary>
        /// <param name="folder">Folder to process</param>
        /// <param name="folderName">Folder name</param>
        /// <param name="insideMailbox">Flag denoting if the message is within the 'mailbox'</param>
        /// <param name="isArchived">True if the folder is part of an archive</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private IEnumerable<EmailScanItem> ProcessFolderViaQuickMessages(Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            QuickMessages messages = null;
            try
            {
                // The collection is requested with EmailFromDate, and ProcessItem still applies
                // the full date-range check to each message.
                messages = ((DIGWFolder6)folder).GetQuickMessagesCollection(_configuration.EmailFromDate, QuickMessagesCreationConstants.olQuickMessagesAll);
                _logger.Debug($"Processing {((DIGWQuickMessages)messages).Count} messages from folder");
                // The loop is 1-based like the folder loop, and Count is read again on each pass.
                for (var mailIndex = 1; mailIndex < ((DIGWQuickMessages)messages).Count + 1; mailIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    QuickMessage2 quickMessage = null;
                    Message2 gwMessage = null;
                    EmailScanItem item = null;
                    // A failure on one message is logged, tracked and skipped, and the loop goes
                    // on. The item is yielded outside this try because yield cannot appear in a
                    // try with a catch.
                    try
                    {
                        quickMessage = (QuickMessage2)((DIGWQuickMessages)messages).Item(mailIndex);
                        gwMessage = (Message2)((DIGWQuickMessage2)quickMessage).Message;
                        item = ProcessItem(gwMessage, folder, folderName, insideMailbox, isArchived);
                    }
                    catch (Exception ex)
                    {
                        string msg = $"Unable to get message at position {mailIndex}, message is: {ex.Message}";
                        _logger.Warn(msg);
                        _errorTracker.TrackError(_user, msg);
                    }
                    finally
                    {
                        // Both the quick-message wrapper and its underlying message are released
                        // before the item is yielded.
                        if (quickMessage != null) Marshal.FinalReleaseComObject(quickMessage);
                        if (gwMessage != null) Marshal.FinalReleaseComObject(gwMessage);
                    }

                    // A null item means ProcessItem rejected the message or an exception was
                    // caught above.
                    if (item != null)
                        yield return item;
                }
            }
            finally
            {
                if (messages != null) Marshal.FinalReleaseComObject(messages);
            }
        }

        /// <summary>
        /// Use filtered message usage. This allows for paging and date-filtered messages to be used
        /// for export and subsequent migration.
        /// </summary>
        /// <param name="folder">Folder to process</param>
        /// <param name="folderName">Folder name</param>
        /// <param name="insideMailbox">Flag denoting if the message is within the 'mailbox'</param>
        /// <param name="isArchived">True if the folder is part of an archive</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private IEnumerable<EmailScanItem> ProcessFolderViaFilters(Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            // The filter string is built entirely from configuration and is the same for every
            // folder in a run.
            var filterString = GroupWiseFolder.GetFindMessagesFilter(_configuration);

            _logger.Debug("Using filtered message export. Getting messages with filter: " + filterString);
            MessageList messages = null;
            try
            {
                messages = ((DIGWFolder6)folder).FindMessages(filterString);

                _logger.Debug($"Processing {((DIGWMessageList)messages).Count} messages from folder");
                // This uses the same 1-based indexing as the quick-message path, over the list
                // returned by FindMessages.
                for (var mailIndex = 1; mailIndex < ((DIGWMessageList)messages).Count + 1; mailIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Message2 gwMessage = null;
                    EmailScanItem item = null;
                    // A failure on one message is isolated here, as in the quick-message path.
                    try
                    {
                        gwMessage = (Message2)((DIGWMessageList)messages).Item(mailIndex);
                        item = ProcessItem(gwMessage, folder, folderName, insideMailbox, isArchived);
                    }
                    catch (Exception ex)
                    {
                        string msg = $"Unable to get message at position {mailIndex}, message is: {ex.Message}";
                        _logger.Warn(msg);
                        _errorTracker.TrackError(_user, msg);
                    }
                    finally
                    {
                        // This path holds only one COM object per message, unlike the
                        // quick-message path, which also holds a wrapper.
                        if (gwMessage != null) Marshal.FinalReleaseComObject(gwMessage);
                    }

                    if (item != null)
                        yield return item;
                }
            }
            finally
            {
                if (messages != null) Marshal.FinalReleaseComObject(messages);
            }
        }

        /// <summary>
        /// Convert individual email message to <see cref="EmailScanItem"/>
        /// </summary>
        /// <param name="email">email message</param>
        /// <param name="folder">containing folder instance</param>
        /// <param name="folderName">name of the containing folder</param>
        /// <param name="insideMailbox">true if from mailbox</param>
        /// <param name="isArchived">true if from archive</param>
        /// <returns>converted email message</returns>
        private EmailScanItem ProcessItem(Message2 email, Folder6 folder, string folderName, bool insideMailbox, bool isArchived)
        {
            // GetMessageID returns the literal "Unknown" when it cannot read an ID, and such
            // messages are dropped.
            var id = GroupWiseItemExporter.GetMessageID(email);

            if (id.Equals("Unknown"))
            {
                _logger.Warn("Unable to obtain message ID, cannot process item ");
                return null;
            }

            // Only Mail7 messages are converted, and the pattern variable also gives access to
            // CreationDate, Deleted and Size.
            if (!(email is Mail7 mail))
            {
                _logger.Warn($"Email '{id}' is not of expected type Mail7. Skipping...");
                return null;
            }

            // The cheaper rejections run first and deduplication runs last. As a result, an ID
            // enters _messageIds only when an item is actually produced, so a message rejected
            // here does not block a later copy.
            if (!GroupwiseHelper.CanProcessMailMessage(_configuration, folder, email, _logger))
                return null;

            if (!MailFilter.CheckMailDateIsInRange(_configuration, email.MessageID, email.Subject?.PlainText, mail.CreationDate))
            {
                return null;
            }

            if (!_messageIds.Add(id))
            {
                _logger.Debug($"Message already processed, skipping: {id}");
                return null;
            }

            // IsSubFolderOfInbox is true for folders inside the mailbox except the top folder
            // itself.
            var cloudFolder = new EmailScanFolder
            {
                Key = folder.FolderID,
                Name = folderName,
                IsSubFolderOfInbox = insideMailbox && folder.ObjType != FolderTypeConstants.olTopFolder,
                IsReserved = false,
                IsShared = GroupWiseFolder.IsSharedIncomingFolder(folder),
            };

            // HasAttachments is true when the attachment count is above zero, and each item lists
            // exactly one folder.
            return new EmailScanItem
            {
                Date = mail.CreationDate,
                HasAttachments = ((DIGWAttachments)((DIGWMail7)mail).Attachments).Count > 0,
                IsDeleted = mail.Deleted,
                IsArchived = isArchived,
                Size = mail.Size,
                FoldersOrLabels = new HashSet<EmailScanFolder> { cloudFolder },
            };
        }
    }
}
