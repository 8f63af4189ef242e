/*
 * Scans one user's IMAP mailbox and yields a scan item for each message in folders that are
 * selectable and allowed for migration. Find logs in through EnsureLoggedIn, lists every mailbox,
 * and for each folder asks GetEmails for header-only messages. Each message becomes an
 * EmailScanItem tagged with its folder, plus inbox-subfolder, archived and deleted flags worked
 * out from the special-folder mappings. Login failures and per-folder setup errors go to the error
 * tracker, and the connection is closed when enumeration ends.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Chilkat;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;

namespace mireza.Migration.Imap.EnvironmentScan.Email
{
    public class GenericImapMailDiscoveryService : IImapMailDiscoveryService
    {
        private readonly string _hostname;
        private readonly ItemToScan _user;
        private readonly Configuration _configuration;
        private readonly Dictionary<ImapSpecialFolderType, string> _specialFolderMappings;
        private readonly IUserErrorTracker _errorTracker;
        private readonly bool _useConfig;
        /// <summary>
        /// Set of Message-IDs already yielded, shared by all folders and by every Find call on this
        /// instance, so a message seen in one folder is skipped in later ones.
        /// </summary>
        private readonly HashSet<string> _additionalLabelsSet = new HashSet<string>();

        /// <summary>
        /// useConfig is passed through to EnsureLoggedIn, where false means SSL on port 993 instead
        /// of the configured port and timeouts.
        /// </summary>
        public GenericImapMailDiscoveryService(string hostname, ItemToScan user, Configuration configuration,
            Dictionary<ImapSpecialFolderType, string> specialFolderMappings, IUserErrorTracker errorTracker,
            bool useConfig = true)
        {
            _hostname = hostname ?? throw new ArgumentNullException(nameof(hostname));
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _specialFolderMappings =
                specialFolderMappings ?? throw new ArgumentNullException(nameof(specialFolderMappings));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
            _useConfig = useConfig;
        }

        private static readonly NLog.Logger Log = LogManager.GetLogger(nameof(GenericImapMailDiscoveryService));

        /// <summary>Finds all IMAP folders and downloads.</summary>
        public IEnumerable<EmailScanItem> Find() => Find(CancellationToken.None);

        /// <summary>
        /// Iterator method: the cancellation check, login and folder listing run on the first
        /// MoveNext, not when Find is called; cancellation is checked again before each folder, not
        /// between messages.
        /// </summary>
        public virtual IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            Chilkat.Imap imap = null;
            try
            {
                imap = new Chilkat.Imap();

                // A failed login is logged, tracked against the user and ends the scan with no
                // items; the finally block still disconnects.
                if (!imap.EnsureLoggedIn(_configuration, _hostname, _user.ExportUserName, _user.Password, _useConfig))
                {
                    var message = string.Format(StringConstants.Imap4LoginFailMessageFormat, _user);
                    Log.Error(message);
                    _errorTracker.TrackError(_user, message);
                    yield break;
                }

                // An empty reference and the * wildcard list every mailbox at every level of the
                // hierarchy.
                var mailboxes = imap.ListMailboxes(string.Empty, "*");

                if (mailboxes == null)
                {
                    Log.Warn(string.Format(StringConstants.Imap4FolderListingFailedLogFormat, _user));
                    yield break;
                }

                for (int currentFolderId = 0; currentFolderId < mailboxes.Count; currentFolderId++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    string folderName = null;
                    EmailScanFolder currentFolder = null;

                    // Try - catch all per folder

                    IEnumerable<EmailWrapper> emails = null;
                    // This catch covers only naming and filtering the folder and creating the
                    // iterator. Because GetEmails is lazy, its examine, search and fetch run in
                    // the foreach below, and C# forbids a yield return inside a try that has a
                    // catch. So errors there end the whole Find instead of one folder.
                    try
                    {
                        folderName = mailboxes.GetName(currentFolderId);

                        if (!mailboxes.IsSelectable(currentFolderId))
                        {
                            Log.Debug(string.Format(StringConstants.Imap4LogFolderSkipping, _user, folderName));
                            continue;
                        }

                        if (!ImapFolderHelper.AllowFolderMigration(_configuration, folderName,
                            _specialFolderMappings))
                        {
                            Log.Debug(string.Format(StringConstants.Imap4LogFolderSkippingAsNotMigratedNode, _user,
                                folderName));
                            continue;
                        }

                        // Examine and fetch
                        emails = imap.GetEmails(_user.ExportUserName, folderName, _configuration,
                            _additionalLabelsSet);

                        if (emails == null)
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        var message = string.Format(StringConstants.Imap4EmailCollectionFormat, _user, e.Message);

                        Log.Error(e, message);
                        _errorTracker.TrackError(_user, message);
                        continue;
                    }

                    // Folder
                    currentFolder = new EmailScanFolder
                    {
                        Key = currentFolderId.ToString(),
                        Name = folderName,
                        IsSubFolderOfInbox = IsSubFolderOfInbox(folderName),
                        IsReserved = false
                    };

                    foreach (var emailMessage in emails)
                    {
                        var email = new EmailScanItem
                        {
                            Date = emailMessage.Email.EmailDate,
                            Size = emailMessage.Email.Size,
                            HasAttachments = emailMessage.Email.NumAttachments > 0,
                            FoldersOrLabels = !string.IsNullOrEmpty(folderName)
                                ? new HashSet<EmailScanFolder> {currentFolder}
                                : new HashSet<EmailScanFolder>(),
                            IsArchived = IsArchived(currentFolder.Name),
                            IsDeleted = IsDeleted(currentFolder.Name)
                        };

                        yield return email;
                    }
                }
            }
            finally
            {
                // Disconnect from the IMAP server

                if (imap != null && !imap.Disconnect())
                {
                    Log.Warn(string.Format(StringConstants.Imap4LogDisconnectWarning, _user, imap.LastErrorText));
                }
            }
        }

        /// <summary>
        /// True when the name matches, case-insensitively, the pattern built from the start and end
        /// constants around the escaped inbox name; false for empty names or when no inbox mapping
        /// exists.
        /// </summary>
        private bool IsSubFolderOfInbox(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }

            if (!_specialFolderMappings.ContainsKey(ImapSpecialFolderType.Inbox))
            {
                return false;
            }

            // Is the folder name a sub-folder of INBOX ?
            return Regex.IsMatch(
                folderName,
                StringConstants.Imap4InboxSubFolderRegexStart
                + Regex.Escape(_specialFolderMappings[ImapSpecialFolderType.Inbox])
                + StringConstants.Imap4InboxSubFolderRegexEnd,
                RegexOptions.IgnoreCase);
        }


        private bool IsDeleted(string folderName)
        {
            return IsSpecialFolder(folderName, ImapSpecialFolderType.Trash, true);
        }

        private bool IsArchived(string folderName)
        {
            return IsSpecialFolder(folderName, ImapSpecialFolderType.Spam, true);
        }

        /// <summary>
        /// Checks for an exact case-insensitive match with the mapped name first. With
        /// validateSubFolder it then applies the same pattern shape as IsSubFolderOfInbox, built
        /// around the special folder's escaped name so characters such as dots match literally.
        /// </summary>
        private bool IsSpecialFolder(string folderName, ImapSpecialFolderType specialFolder,
            bool validateSubFolder = true)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }

            if (!_specialFolderMappings.ContainsKey(specialFolder))
            {
                return false;
            }

            // Is the folder name a top level folder?
            if (string.Equals(folderName, _specialFolderMappings[specialFolder],
                StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (!validateSubFolder)
            {
                return false;
            }

            // Is the folder name a sub-folder of INBOX ?
            return Regex.IsMatch(
                folderName,
                StringConstants.Imap4InboxSubFolderRegexStart
                + Regex.Escape(_specialFolderMappings[specialFolder])
                + StringConstants.Imap4InboxSubFolderRegexEnd,
                RegexOptions.IgnoreCase);
        }
    }
}
