/*
 * Scans one Gmail account over IMAP and yields one EmailScanItem per message, holding its date,
 * size, attachment flag and labels. Find logs in through LoginGmail, lists every mailbox, picks
 * the first selectable one and streams messages from it through ImapExtensions.GetEmails. Each
 * message's Gmail labels then decide whether it is skipped, whether it counts as archived or
 * deleted, and which folders it is listed under. Find is an iterator, so nothing runs until the
 * caller enumerates it. The finally block disconnects the session when enumeration ends or the
 * enumerator is disposed.
 */
using MelveVia.Grpc.Common.Models;
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Google.Export;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.Imap.EnvironmentScan.Email
{
    /// <summary>
    /// Each instance serves a single user, because the user, password and folder mappings are fixed
    /// at construction, and every Find call opens its own IMAP session.
    /// </summary>
    public class GmailImapMailDiscoveryService : IImapMailDiscoveryService
    {
        private readonly ItemToScan _user;
        private readonly string _password;
        private readonly Configuration _configuration;
        /// <summary>
        /// Maps special folder kinds to label names. Only the Deleted entry is read directly here,
        /// and the whole map is passed to ImapFolderHelper to filter labels.
        /// </summary>
        private readonly Dictionary<ImapSpecialFolderType, string> _specialFolderMappings;
        private readonly IUserErrorTracker _userErrorTracker;

        private static readonly Logger _logger = LogManager.GetLogger(nameof(GmailImapMailDiscoveryService));

        /// <summary>
        /// Initializes a new instance of the <see cref="GmailImapMailDiscoveryService" /> class.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="specialFolderMappings"></param>
        /// <param name="errorTracker"></param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public GmailImapMailDiscoveryService(ItemToScan user, Configuration configuration,
            Dictionary<ImapSpecialFolderType, string> specialFolderMappings,
            IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));

            // The password is read from the user once, so giving user.Password a new value later
            // does not change this instance.
            _password = user.Password;

            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this._specialFolderMappings = specialFolderMappings ?? throw new ArgumentNullException(nameof(specialFolderMappings));
            this._userErrorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        /// <summary>
        /// Finds the emails.
        /// </summary>
        /// <returns>IEnumerable&lt;EmailScanItem&gt;.</returns>
        public IEnumerable<EmailScanItem> Find()
        {
            // A default CancellationToken can never be cancelled, so this overload runs to the end
            // unless the consumer stops enumerating.
            var cancellationToken = new CancellationToken();
            return Find(cancellationToken);
        }

        /// <summary>
        /// Finds the emails.
        /// </summary>
        /// <returns>IEnumerable&lt;EmailScanItem&gt;.</returns>
        public virtual IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            // Because Find is an iterator, this check runs on the first MoveNext, not at the
            // moment Find is called.
            cancellationToken.ThrowIfCancellationRequested();

            var selectableFolder = string.Empty;
            // Declared outside the try so that the finally block can disconnect whatever session
            // was created, even after a failed login.
            Chilkat.Imap gmailImap = null;
            try
            {
                gmailImap = new Chilkat.Imap();
                //Login
                if (!gmailImap.LoginGmail(_configuration, _user.ExportUserName, _password))
                {
                    // A failed login is logged and recorded against the user, and the sequence
                    // ends empty; the finally block still disconnects.
                    var message = string.Format(Resources.LogCannotConnect, _user);
                    _logger.Error(message);
                    _userErrorTracker.TrackError(_user, message);
                    yield break;
                }

                //List Mailboxes
                var mailboxes = gmailImap.ListMailboxes("", "*");
                // If there are no mailboxes at all, the scan yields nothing and records an error
                // for the user.
                if (mailboxes.Count < 1)
                {
                    var message = string.Format(Resources.LogNoMailboxes, _user);
                    _logger.Error(message);
                    _userErrorTracker.TrackError(_user, message);
                    yield break;
                }

                // Only the first selectable mailbox is used, and all messages are read through it;
                // each message's folders then come from its labels.
                for (var index = 0; index < mailboxes.Count; index++)
                {
                    if (mailboxes.IsSelectable(index))
                    {
                        selectableFolder = mailboxes.GetName(index);
                        _logger.Debug(string.Format(Resources.LogSelectableMailbox, _user, selectableFolder));
                        break;
                    }
                }

                // If no mailbox is selectable, the scan ends with only a warning, and unlike the
                // two cases above nothing goes to the error tracker.
                if (string.IsNullOrEmpty(selectableFolder))
                {
                    _logger.Warn(string.Format(Resources.LogNoSelectableMailboxes, _user));
                    yield break;
                }

                foreach (var email in ImapExtensions.GetEmails(gmailImap, _user.ExportUserName, selectableFolder, _configuration, null))
                {
                    // Cancellation is checked once per message, so a cancelled scan stops between
                    // messages and the finally block still disconnects.
                    cancellationToken.ThrowIfCancellationRequested();
                    var email2 = email.Email;
                    // Date, size and attachment flag are set before the label lookup, so they are
                    // kept even when that lookup fails below.
                    var item = new EmailScanItem()
                    {
                        Date = email2.EmailDate,
                        Size = email2.Size,
                        HasAttachments = email2.NumAttachments > 0
                    };

                    try
                    {
                        var messageLabels = gmailImap.GetMessageLabels(email.Id).ToList();
                        // Add "" at the end, because the inbox is always in there unless the user has archived it.
                        if (!messageLabels.Any()) messageLabels.Add("");
                        // A message is dropped when none of its labels passes
                        // AllowFolderMigration. For example, an empty label list becomes [""], and
                        // the message is then kept only if the empty label is allowed.
                        if (!messageLabels.Any(AllowFolderMigration))
                        {
                            // The header is read only for the log line, and a null value shows as
                            // [n/a].
                            var msgId = email2.GetHeaderField(SusanConstants.MAIL_LEGACY_ID_HEADER);
                            _logger.Debug(string.Format(Resources.LogExcludingLabelMessage, _user, msgId ?? "[n/a]", StringUtil.GetListString(messageLabels)));
                            continue;
                        }

                        // Empty labels are left out, so a message whose only label is "" gets an
                        // empty FoldersOrLabels. The query is lazy and runs when the HashSet is
                        // built.
                        var emailFolderOrLabels = messageLabels.Where(labelId =>
                                !string.IsNullOrEmpty(labelId))
                            .Select(labelId =>
                                new EmailScanFolder()
                                {
                                    Key = labelId,
                                    Name = labelId,
                                    IsSubFolderOfInbox = false,
                                    IsReserved = false
                                });

                        // A message counts as archived when it has no non-empty label: [""] gives
                        // IsArchived = true, while ["Work"] gives false.
                        item.IsArchived = messageLabels.Any(labelId => !string.IsNullOrEmpty(labelId)) == false;
                        // IsInTheDeletedFolder checks that a Deleted mapping exists before
                        // IsDeleteFolder reads it, so a map without Deleted gives false instead of
                        // a KeyNotFoundException.
                        item.IsDeleted = IsInTheDeletedFolder(messageLabels);
                        item.FoldersOrLabels = new HashSet<EmailScanFolder>(emailFolderOrLabels);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while handling labels still yields the item, filed under the
                        // selected mailbox name. The flags keep whatever was set before the
                        // failure.
                        var errormessage = string.Format(Resources.LogManyLabelIds, _user, email.Id);
                        _logger.Warn(ex, errormessage);
                        _userErrorTracker.TrackError(_user, errormessage);

                        var errorLabelItem = new EmailScanFolder()
                        {
                            Key = selectableFolder,
                            Name = selectableFolder,
                            IsSubFolderOfInbox = false,
                            IsReserved = false
                        };

                        item.FoldersOrLabels = new HashSet<EmailScanFolder>(
                            new[] { errorLabelItem });
                    }

                    // Messages excluded by continue never reach this line; every other message is
                    // yielded, including ones whose label handling failed.
                    yield return item;
                }
            }
            finally
            {
                // gmailImap is null only if the Chilkat constructor threw. A failed Disconnect is
                // logged with LastErrorText and is not thrown.
                if (gmailImap != null)
                {
                    if (!gmailImap.Disconnect())
                    {
                        _logger.Warn(string.Format(Resources.LogDisconnectFailed, _user, gmailImap.LastErrorText));
                    }
                }
            }
        }

        /// <summary>
        /// True only when a Deleted mapping exists and at least one label equals it, ignoring case.
        /// </summary>
        private bool IsInTheDeletedFolder(IEnumerable<string> messageLabels) =>
            _specialFolderMappings.ContainsKey(ImapSpecialFolderType.Deleted) &&
            messageLabels.Any(IsDeleteFolder);

        /// <summary>
        /// Hands the per-label allow rule to ImapFolderHelper, together with this instance's
        /// configuration and mappings.
        /// </summary>
        private bool AllowFolderMigration(string label) =>
            ImapFolderHelper.AllowFolderMigration(_configuration, label, _specialFolderMappings);

        /// <summary>
        /// Compares case-insensitively with the invariant culture, so "TRASH" matches a mapping of
        /// "Trash".
        /// </summary>
        private bool IsDeleteFolder(string label) =>
            string.Equals(label, _specialFolderMappings[ImapSpecialFolderType.Deleted],
                StringComparison.InvariantCultureIgnoreCase);

    }
}
