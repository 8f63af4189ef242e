/*
 * Lazily lists a GroupWise user's mail for an environment scan, producing one EmailScanItem per
 * distinct message. Find logs in through a trusted connection and then, depending on the archive
 * setting, walks the live account, the archive account, or both. Each account's folders pass
 * through type and configuration gates, and their messages are read either from a quick-messages
 * collection or from a find filter. Every COM object obtained along the way is released in a
 * finally block, which runs when enumeration completes or the enumerator is disposed. The
 * _messageIds set is shared across all folders and both accounts, so a message seen twice is
 * reported once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using Interop.GroupwareTypeLibrary;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace mireza.Migration.GroupWise.EnvironmentScan.Email
{
    /// <summary>
    /// Because every public Find is an iterator, constructing the service and calling Find do no
    /// GroupWise work; login and scanning happen only as the caller enumerates.
    /// </summary>
    public class GroupwiseMailDiscoveryService : IGroupwiseMailDiscoveryService
    {

        #region Fields

        /// <summary>
        /// The scanned user: ExportUserName is the login name, and the object itself is the key
        /// handed to the error tracker.
        /// </summary>
        private readonly ItemToScan _user;

        /// <summary>
        /// Passed to GetArchiveAccount; it is required even when the archive setting never scans
        /// archives.
        /// </summary>
        private readonly string _archivePath;

        private readonly Core.Configuration _configuration;

        private readonly IUserErrorTracker _errorTracker;
      

        /// <summary>
        /// Built once in the constructor from the configured app name and key; Find uses it both to
        /// log in and to read the login error code.
        /// </summary>
        private readonly GroupWiseTrustedConnection _connection;

        /// <summary>
        /// IDs already reported. Add returns false for a duplicate, which ProcessItem uses to skip;
        /// the set is never cleared, so a second Find on the same instance skips every ID returned
        /// earlier.
        /// </summary>
        private readonly HybridSet<string> _messageIds = new HybridSet<string>(true);

        #endregion

        /// <summary>
        /// All four arguments are required; the connection object is created here but no login
        /// happens until Find is enumerated.
        /// </summary>
        public GroupwiseMailDiscoveryService(ItemToScan user, string archivePath, Core.Configuration configuration, IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException("user");
            _archivePath = archivePath ?? throw new ArgumentNullException("archivePath");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
            _errorTracker = errorTracker ?? throw new ArgumentNullException("errorTracker");
          
            _connection = new GroupWiseTrustedConnection(_configuration.GroupWiseTrustedAppName, _configuration.GroupWiseTrustedAppKey);
        }


        /// <summary>
        /// Same as the cancellable overload with a token that never cancels.
        /// </summary>
        public IEnumerable<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// A failed login is logged and tracked as an error with the flag true, and the sequence
        /// ends empty instead of throwing; cancellation before login does throw.
        /// </summary>
        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            _logger.Debug("Retrieving GroupWise emails for '{UserExportUserName}'", _user.ExportUserName);
            cancellationToken.ThrowIfCancellationRequested();
            var serverAddress = _configuration.GroupWiseServerAddress;
            var serverPort = _configuration.GroupWiseServerPort;

            Account8 account = null;
            try
            {
                // The post office address string: for example, server "gwpo" and port 1677 give
                // "/ipa-gwpo /ipp-1677".
                var poAddress = $"/ipa-{serverAddress} /ipp-{serverPort}";
                account = _connection.LoginTrusted(_user.ExportUserName, poAddress);
                if (account == null)
                {
                    // A null account is turned into an exception so both failure kinds go through
                    // the same catch and message.
                    throw new Exception("Account could not be resolved from trusted login (returned as null).");
                }
            }
            catch (Exception ex)
            {
                var message = $"Unable to connect log in to GroupWise server: {serverAddress}:{serverPort}";
                // The connection's login error code is appended only for platforms at or after
                // GroupWise80 in the enum's order.
                if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
                {
                    message += $". Code: {_connection.GetLoginError()}";
                }

                _logger.Error(ex, message);
                _errorTracker.TrackError(_user, message, true);

                if (account != null)
                {
                    Marshal.FinalReleaseComObject(account);
                }

                yield break;
            }

            // C# forbids yield return inside a try that has a catch, so login is handled in the
            // try/catch above and enumeration here in a try/finally.
            try
            {
                // Ignore or Both scans the live mailbox; OnlyArchive or Both scans the archive
                // afterwards; any other value yields nothing.
                if (_configuration.ArchiveMigration == ArchiveMigration.Ignore ||
                    _configuration.ArchiveMigration == ArchiveMigration.Both)
                {
                    foreach (var item in ProcessAccount(account, cancellationToken))
                    {
                        yield return item;
                    }
                }

                if (_configuration.ArchiveMigration == ArchiveMigration.OnlyArchive ||
                    _configuration.ArchiveMigration == ArchiveMigration.Both)
                {
                    foreach (var item in ScanArchive(account, cancellationToken))
                    {
                        yield return item;
                    }
                }
            }
            finally
            {
                // Releases the account after both passes, and also when the caller stops early and
                // disposes the enumerator.
                if (account != null)
                {
                    Marshal.FinalReleaseComObject(account);
                }
            }
        }

        /// <summary>
        /// Opens the archive account through the live account; a failure or null result is tracked
        /// as an error and yields nothing, and the archive account is released after its folders
        /// are processed.
        /// </summary>
        private IEnumerable<EmailScanItem> ScanArchive(Account8 account, CancellationToken cancellationToken)
        {
            _logger.Debug("Account has archive path, attempting to process archive");
            _logger.Debug("Checking archive path: {ArchivePath}", _archivePath);

            Account8 archiveAccount;
            try
            {
                archiveAccount = (Account8)account.GetArchiveAccount(_archivePath);
            }
            catch (Exception ex)
            {
                var error = $"Error retrieving archive account for user '{_user}' at path '{_archivePath}'.";
                _logger.Error(ex, error);
                _errorTracker.TrackError(_user, error, true);
                yield break;
            }

            // A null archive account is warned about and tracked, but enumeration simply ends
            // without an exception.
            if (archiveAccount == null)
            {
                var error = $"Unable to retrieve archive account for user '{_user}' at path '{_archivePath}'.";
                _logger.Warn(error);
                _errorTracker.TrackError(_user, error, true);
            }
            else
            {
                try
                {
                    foreach (var item in ProcessAccount(archiveAccount, cancellationToken))
                    {
                        yield return item;
                    }
                }
                finally
                {
                    Marshal.FinalReleaseComObject(archiveAccount);
                }
            }
        }

        /// <summary>
        /// The folder collection is indexed from 1, so the loop runs i = 1 through Count; with
        /// Count 3 it visits 1, 2, 3.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessAccount(Account8 account, CancellationToken cancellationToken)
        {
            var mailboxFolderName = account.MailBox.Name;
            var folders = account.AllFolders;
            if (folders == null)
            {
                _logger.Warn("Unable to retrieve mailbox folders for {UserExportUserName}", _user.ExportUserName);
                yield break;
            }

            try
            {
                for (var i = 1; i < folders.Count + 1; i++)
                {
                    // PERF: small tasks such as this one benefit from cancellations. if the task is cancelled skip it
                    cancellationToken.ThrowIfCancellationRequested();
                    // Declared outside the inner try so the finally can release it even when the
                    // loop continues or the caller stops mid-folder.
                    Folder6 folder = null;
                    try
                    {
                        try
                        {
                            folder = folders.Item(i) as Folder6;
                        }
                        catch (Exception ex)
                        {
                            // A folder that cannot be fetched is skipped; continue still runs the
                            // finally below.
                            _logger.Warn("Unable to retrieve folder at index {I}; message is {ExMessage}", i, ex.Message);
                            continue;
                        }

                        if (folder == null)
                        {
                            _logger.Warn("Unable to retrieve folder at index {I}. Skipping...", i);
                            continue;
                        }

                        // GetFullName sets insideMailbox through its ref parameter; the other two
                        // ref outputs are discarded. A null name falls back to the mailbox folder
                        // name.
                        var insideMailbox = false;
                        bool unused1 = false, unused2 = false;
                        var folderName = GroupWiseFolder.GetFullName(_configuration, folder, mailboxFolderName,
                            ref insideMailbox, ref unused1, ref unused2) ?? mailboxFolderName;

                        // account.Archived marks whether the items come from the archive account.
                        foreach (var item in ProcessFolder(folder, folderName, insideMailbox, account.Archived, cancellationToken))
                        {
                            yield return item;
                        }
                    }
                    finally
                    {
                        if (folder != null)
                        {
                            Marshal.FinalReleaseComObject(folder);
                            folder = null;
                        }
                    }
                }
            }
            finally
            {
                // Released only after every folder has been processed or the enumeration is
                // abandoned.
                Marshal.FinalReleaseComObject(folders);
            }
        }

        /// <summary>
        /// Applies gates in order: mail folder type, configuration via AllowFolderMigration, shared
        /// incoming folders, then address books and distribution lists. A folder failing any gate
        /// yields nothing; otherwise the configured export method lists its messages.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolder(Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            if (!GroupWiseFolder.IsMailFolder(folder.ObjType))
            {
                yield break;
            }

            // Passed to AllowFolderMigration as isArchiveFolder; it is true exactly when the
            // object type is eMailFolder.
            var isArchiveFolder = folder.ObjType == FolderTypeConstants.eMailFolder;
            if (!GroupWiseUserExporter.AllowFolderMigration(_configuration, folderName, insideMailbox, isArchiveFolder))
            {
                _logger.Debug("Folder '{FolderName}' ignored due to configuration. Skipping.", folderName);
                yield break;
            }

            if (GroupWiseFolder.IsSharedIncomingFolder(folder))
            {
                _logger.Debug("Ignoring folder '{FolderName}' as incoming shared folders are not configured for migration.", folderName);
                yield break;
            }

            if (folder.ObjType == FolderTypeConstants.eAddressBook || folder.ObjType == FolderTypeConstants.eDistributionListFolder)
            {
                _logger.Debug(
                    "Ignoring folder '{FolderName}' due to incorrect object type ({FolderObjType}).",
                    folderName,
                    folder.ObjType);
                yield break;
            }

            cancellationToken.ThrowIfCancellationRequested();

            IEnumerable<EmailScanItem> messages;
            // An unrecognized export method logs a warning and skips this folder only.
            switch (_configuration.AlternateMessageExport)
            {
                case MessageExportMethod.QuickMessages:
                {
                    messages = ProcessFolderViaQuickMessages(folder, folderName, insideMailbox, isArchived, cancellationToken);
                    break;
                }
                case MessageExportMethod.Filters:
                {
                    messages = ProcessFolderViaFilters(folder, folderName, insideMailbox, isArchived, cancellationToken);
                    break;
                }
                default:
                {
                    _logger.Warn("Unexpected configuration of message export format: {ConfigurationAlternateMessageExport}. Skipping...", _configuration.AlternateMessageExport);
                    yield break;
                }
            }

            // The chosen sequence is lazy, so its COM calls and cleanup run only as this loop
            // pulls items.
            foreach (var message in messages)
            {
                yield return message;
            }
        }

        /// <summary>
        /// Lists messages from EmailFromDate onward, received and sent, through a 1-based
        /// collection.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolderViaQuickMessages(Folder6 folder, string folderName,
            bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {

            QuickMessages messages = null;
            try
            {
                messages = folder.GetQuickMessagesCollection(
                    _configuration.EmailFromDate,
                    QuickMessagesCreationConstants.eMessagesBothReceivedAndSent);

                _logger.Debug("Processing {MessagesCount} messages from folder", messages.Count);

                for (var i = 1; i < messages.Count + 1; i++)
                {
                    // PERF: small tasks such as this one benefit from cancellations. if the task is cancelled skip it
                    cancellationToken.ThrowIfCancellationRequested();

                    QuickMessage2 messageItem = null;
                    Message2 message = null;
                    // item stays null when the message throws, and that message is skipped
                    // without yielding anything.
                    EmailScanItem item = null;
                    // The item is computed inside try/catch and yielded only after the finally,
                    // since yield cannot sit in a try with a catch; both COM objects are therefore
                    // released before the caller receives the item.
                    try
                    {
                        messageItem = (QuickMessage2) messages.Item(i);
                        message = (Message2) messageItem.Message;
                        item = ProcessItem(message, folder, folderName, insideMailbox, isArchived);
                        if (item == null)
                        {
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        var warning = $"Unable to get message at position {i}, message is: {ex.Message}";
                        _logger.Warn(warning);
                        // Per-message failures are tracked with the flag false, unlike login and
                        // archive failures, and the loop moves to the next index.
                        _errorTracker.TrackError(_user, warning, false);
                        continue;
                    }
                    finally
                    {
                        if (messageItem != null)
                        {
                            Marshal.FinalReleaseComObject(messageItem);
                        }

                        if (message != null)
                        {
                            Marshal.FinalReleaseComObject(message);
                        }
                    }

                    yield return item;
                }
            }
            finally
            {
                if (messages != null)
                {
                    Marshal.FinalReleaseComObject(messages);
                }
            }
        }

        /// <summary>
        /// Lists the folder's messages with a filter string built from configuration; the loop,
        /// cleanup and error handling match the QuickMessages path.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolderViaFilters(Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            var filter = GroupWiseFolder.GetFindMessagesFilter(_configuration);
            _logger.Debug("Using filtered message export. Getting messages with filter: {FilterString}", filter);

            MessageList messages = null;
            try
            {
                messages = folder.FindMessages(filter);
                _logger.Debug("Processing {MessagesCount} messages from folder", messages.Count);

                for (var i = 1; i < messages.Count + 1; i++)
                {
                    // PERF: small tasks such as this one benefit from cancellations. if the task is cancelled skip it
                    cancellationToken.ThrowIfCancellationRequested();

                    Message2 message = null;
                    // As in the QuickMessages path, a message that throws is skipped.
                    EmailScanItem item = null;
                    try
                    {
                        message = (Message2) messages.Item(i);
                        item = ProcessItem(message, folder, folderName, insideMailbox, isArchived);
                        if (item == null)
                        {
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        var exMesage = $"Unable to get message at position {i}, message is: {ex.Message}";
                        _logger.Warn(exMesage);
                        _errorTracker.TrackError(_user, exMesage, false);
                        continue;
                    }
                    finally
                    {
                        if (message != null)
                        {
                            Marshal.FinalReleaseComObject(message);
                        }
                    }

                    yield return item;
                }
            }
            finally
            {
                if (messages != null)
                {
                    Marshal.FinalReleaseComObject(messages);
                }
            }
        }

        /// <summary>
        /// Returns null to skip a message. Checks run in order: a known message ID, the Mail7 type,
        /// CanProcessMailMessage, and the date range, and only then the duplicate check. A message
        /// filtered out earlier is therefore never recorded in _messageIds.
        /// </summary>
        private EmailScanItem ProcessItem(Message2 email, Folder6 folder, string folderName, bool insideMailbox, bool isArchived)
        {
            var messageId = GroupWiseItemExporter.GetMessageID(email);
            if (messageId.Equals("Unknown"))
            {
                _logger.Warn("Unable to obtain message ID, cannot process item ");
                return null;
            }
            
            var mail = email as Mail7;
            if (mail == null)
            {
                _logger.Warn("Email '{MessageId}' is not of expected type {MethodName}. Skipping...", messageId, nameof(Mail7));
                return null;
            }

            if (!GroupwiseHelper.CanProcessMailMessage(_configuration, folder, email, _logger))
            {
                return null;
            }

            var subject = email.Subject?.PlainText;
            if (!MailFilter.CheckMailDateIsInRange(_configuration, email.MessageID, subject, mail.CreationDate))
            {
                return null;
            }

            // Add returns false when the ID was seen before, for example the same message in two
            // folders or in both the live and archive accounts; only the first occurrence, with
            // its folder, is reported.
            if (_messageIds.Add(messageId) == false)
            {
                _logger.Debug("Message already processed, skipping: {MessageId}", messageId);
                return null;
            }

            var mailFolder = new EmailScanFolder
            {
                Key = folder.FolderID,
                Name = folderName,
                IsSubFolderOfInbox = insideMailbox && folder.ObjType != FolderTypeConstants.eTrashFolder,
                IsReserved = false,
                IsShared = GroupWiseFolder.IsSharedIncomingFolder(folder)
            };

            // Each item lists a single folder: the one it was found in.
            var item = new EmailScanItem
            {
                Date = mail.CreationDate,
                HasAttachments = mail.Attachments.Count > 0,
                IsDeleted = mail.Deleted,
                IsArchived = isArchived,
                Size = mail.Size,
                FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { mailFolder })
            };

            return item;
        }

        /// <summary>
        /// Returns a fixed empty string regardless of the account.
        /// </summary>
        public string GetMailboxType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Always reports no archive mailbox, even when Find scans archives.
        /// </summary>
        public bool HasArchiveMailbox()
        {
            return false;
        }

        /// <summary>
        /// Always returns 0, whatever itemId is given.
        /// </summary>
        public long GetAttachmentSize(string itemId)
        {
            return 0;
        }

        #region Static Fields

        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GroupwiseMailDiscoveryService));

        #endregion
    }
}
