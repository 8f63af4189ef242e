/*
 * Lists one user's mail over IMAP as scan items. Find logs in with the user's export name and
 * password and lists the mailboxes. It skips mailboxes that are not selectable or that the folder
 * filter rejects, fetches each remaining folder's emails, and yields one EmailScanItem per email.
 * Each item carries its folder plus inbox-subfolder, archive and deleted flags taken from the
 * special folder mappings. Nothing connects until enumeration starts. Login and per-folder
 * failures are logged and sent to the error tracker instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Grpc.Common.Models;
using NLog;

namespace mireza.Migration.Imap.EnvironmentScan.Email
{
    public class GenericImapMailDiscoveryService : IImapMailDiscoveryService
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GenericImapMailDiscoveryService));
        /// <summary>
        /// The same set goes to every FetchEmails call on this instance and is never cleared here,
        /// so whatever it records carries over between folders and between repeated Find calls.
        /// </summary>
        private readonly HashSet<string> _seenIds = new HashSet<string>();
        private readonly string _hostname;
        private readonly ItemToScan _user;
        private readonly Configuration _configuration;
        private readonly Dictionary<ImapSpecialFolderType, string> _specialFolderMappings;
        private readonly IUserErrorTracker _errorTracker;
        private readonly bool _useConfig;

        /// <summary>
        /// Every reference argument is required; a null one fails here with ArgumentNullException
        /// rather than later during enumeration.
        /// </summary>
        public GenericImapMailDiscoveryService(
            string hostname,
            ItemToScan user,
            Configuration configuration,
            Dictionary<ImapSpecialFolderType, string> specialFolderMappings,
            IUserErrorTracker errorTracker, bool useConfig = true)
        {
            _hostname = hostname ?? throw new ArgumentNullException(nameof(hostname));
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _specialFolderMappings = specialFolderMappings ?? throw new ArgumentNullException(nameof(specialFolderMappings));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
            _useConfig = useConfig;

        }

        #region IEmailDiscoveryService implementation

        public IEnumerable<EmailScanItem> Find()
        {
            // default is CancellationToken.None, so this overload cannot be cancelled.
            return Find(default);
        }

        /// <summary>
        /// This is an iterator method: none of the body runs until the first MoveNext, not even the
        /// cancellation check or the login. The finally block runs when the loop ends or the
        /// enumerator is disposed early.
        /// </summary>
        public virtual IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Chilkat.Imap imap = null;

            try
            {
                imap = new Chilkat.Imap();
                // A failed login is tracked with the flag set to true and ends the sequence empty.
                // The finally block still calls Disconnect on the object.
                if (!ImapExtensions.EnsureLoggedIn(imap, _configuration, _hostname, _user.ExportUserName, _user.Password, _useConfig))
                {
                    // Track connection error early to avoid unnecessary processing
                    var errorMessage = $"IMAP connection failed for {_user}.";
                    _logger.Error(errorMessage);
                    _errorTracker.TrackError(_user, errorMessage, true);
                    yield break;
                }
                var mboxes = imap.ListMailboxes("", "*");
                if (mboxes == null)
                {
                    _logger.Warn("No Mailboxes found for {@User}", _user);
                    yield break;
                }

                // Cancellation is checked once per mailbox, not once per email.
                for (var i = 0; i < mboxes.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    IEnumerable<EmailWrapper> emailWrappers = null;
                    string mailBoxName;

                    // C# forbids yield return inside a try that has a catch, so this try covers
                    // only locating and fetching the folder. An exception raised while iterating
                    // emailWrappers below is not caught here and ends the whole enumeration.
                    try
                    {
                        mailBoxName = mboxes.GetName(i);
                        if (!mboxes.IsSelectable(i))
                        {
                            _logger.Debug("MailBox {@User} {MailBoxName} is not selectable", _user, mailBoxName);
                            continue;
                        }

                        if (!ImapFolderHelper.AllowFolderMigration(_configuration, mailBoxName, _specialFolderMappings))
                        {
                            _logger.Debug($"MailBox {_user} {mailBoxName} not included in the migration");
                            continue;
                        }

                        // A null result is skipped quietly, with no error tracked.
                        emailWrappers = ImapExtensions.FetchEmails(imap, _user.ExportUserName, mailBoxName, _configuration, _seenIds);
                        if (emailWrappers == null)
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        // Tracked with the same true flag as a login failure, yet the loop goes on
                        // with the next mailbox.
                        var errorMessage = $"Error on folder {_user} {e.Message}";
                        _logger.Error(e, errorMessage);
                        _errorTracker.TrackError(_user, errorMessage, true);
                        // If failure on folder, continue with the other folders
                        continue;
                    }

                    // One folder object per mailbox, shared by all of its items. Key is the
                    // position in the list, so skipped mailboxes still use up numbers: with INBOX,
                    // an unselectable parent and Sent, Sent gets "2".
                    var emailFolder =
                        new EmailScanFolder
                        {
                            Key = $"{i}",
                            Name = mailBoxName,
                            IsSubFolderOfInbox = IsSubfolderOfInbox(mailBoxName),
                            IsReserved = false
                        };

                    foreach (var email in emailWrappers)
                    {
                        // An empty folder name gives an empty folder set rather than a folder with
                        // no name.
                        yield return new EmailScanItem
                        {
                            Date = EmailUtils.GetEmailDateTimeFromChilkat(email.Email, local: false),
                            Size = email.Email.Size,
                            HasAttachments = email.Email.NumAttachments > 0,
                            FoldersOrLabels = string.IsNullOrEmpty(mailBoxName) ? new HashSet<EmailScanFolder>() : new HashSet<EmailScanFolder> { emailFolder },
                            IsArchived = IsArchived(emailFolder.Name),
                            IsDeleted = IsDeleted(emailFolder.Name)
                        };
                    }
                }
            }
            finally
            {
                if (imap != null && !imap.Disconnect())
                {
                    _logger.Warn("Could not disconnect from {@User} {LastErrorText}", _user, imap.LastErrorText);
                }
            }
        }

        #endregion

        /// <summary>
        /// True only below the mapped inbox. With Inbox mapped to "INBOX", "inbox/Work" matches,
        /// but "INBOX" itself and "INBOXES" do not. A missing mapping or an empty name gives false.
        /// </summary>
        private bool IsSubfolderOfInbox(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            if (!_specialFolderMappings.ContainsKey(ImapSpecialFolderType.Inbox))
            {
                return false;
            }

            // Regex.Escape makes the mapped name match literally, and only "/" counts as the
            // hierarchy separator.
            return Regex.IsMatch(folder, $@"^{Regex.Escape(_specialFolderMappings[ImapSpecialFolderType.Inbox])}\/", RegexOptions.IgnoreCase);
        }

        private bool IsArchived(string folder)
        {
            return IsSpecialFolder(folder, ImapSpecialFolderType.Archive);
        }

        private bool IsDeleted(string folder)
        {
            return IsSpecialFolder(folder, ImapSpecialFolderType.Deleted);
        }

        /// <summary>
        /// Matches the mapped folder or, when includeSubfolders is true (as in both callers),
        /// anything under it. With Archive mapped to "Archive", "archive" and "Archive/2020" match,
        /// while "Archives" does not.
        /// </summary>
        private bool IsSpecialFolder(string folder, ImapSpecialFolderType folderType, bool includeSubfolders = true)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            if (!_specialFolderMappings.ContainsKey(folderType))
            {
                return false;
            }

            if (string.Equals(folder, _specialFolderMappings[folderType], StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return includeSubfolders && Regex.IsMatch(folder, $@"^{Regex.Escape(_specialFolderMappings[folderType])}\/", RegexOptions.IgnoreCase);
        }

        #region IMailDiscoveryService implementation

        /// <summary>
        /// Fixed answers that ignore the account: no mailbox type and no archive mailbox.
        /// </summary>
        public string GetMailboxType()
        {
            return string.Empty;
        }

        public bool HasArchiveMailbox()
        {
            return false;
        }

        #endregion

        #region IMailItemDiscoveryService implementation
        /// <summary>
        /// Always 0, whatever itemId is.
        /// </summary>
        public long GetAttachmentSize(string itemId)
        {
            return 0;
        }

        #endregion
    }
}
