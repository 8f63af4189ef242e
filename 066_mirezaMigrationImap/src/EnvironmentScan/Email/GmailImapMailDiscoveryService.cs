/*
 * Scans one Gmail account over IMAP and lazily yields one EmailScanItem per message, holding its
 * date, size, attachment flag, labels and archived and deleted flags. Find logs in, lists
 * mailboxes, and takes the first selectable one as the source for fetching. For each fetched
 * message it asks for its Gmail labels and skips the message unless at least one label passes
 * ImapFolderHelper.AllowFolderMigration. Login, mailbox and label failures are logged and reported
 * to the error tracker instead of thrown. The connection is closed in the finally block when
 * enumeration ends or the enumerator is disposed.
 */
namespace mireza.Migration.Imap.EnvironmentScan.Email {

  using Chilkat;

  using mireza.Common;
  using mireza.Migration.Core;
  using mireza.Migration.Core.EnvironmentScan.MailScan;
  using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
  using mireza.Migration.Google.Export;

  using MelveVia.Grpc.Common.Models;

  using NLog;

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;

  public class GmailImapMailDiscoveryService : IImapMailDiscoveryService {
    private readonly ItemToScan user;
    private readonly string password;
    private readonly Configuration configuration;
    /// <summary>
    /// Maps special folder types to label names; read by IsDeleted and passed to the shared folder
    /// filter.
    /// </summary>
    private readonly Dictionary<ImapSpecialFolderType, string> specialFolderMappings;
    private readonly IUserErrorTracker errorTracker;
    public GmailImapMailDiscoveryService(
      ItemToScan user,
      Configuration configuration,
      Dictionary<ImapSpecialFolderType, string> specialFolderMappings,
      IUserErrorTracker errorTracker) {
      this.user = user ?? throw new ArgumentNullException(nameof(user));
      this.password = user.Password;
      this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
      this.specialFolderMappings = specialFolderMappings ?? throw new ArgumentNullException(nameof(specialFolderMappings));
      this.errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
    }

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    public IEnumerable<EmailScanItem> Find() {
      return Find(CancellationToken.None);
    }

    /// <summary>
    /// Being an iterator, nothing here runs until enumeration starts, not even the first
    /// cancellation check or the login.
    /// </summary>
    public virtual IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken) {
      Chilkat.Imap imap = null;
      try {
        cancellationToken.ThrowIfCancellationRequested();
        imap = new Chilkat.Imap();
        // When login returns false the error is tracked and the sequence ends empty.
        if (!imap.LoginGmail(this.configuration, this.user.ExportUserName, this.password)) {
          var errorMessage = $"Connect to Imap failed for user {this.user}";
          logger.Error(errorMessage);
          this.errorTracker.TrackError(this.user, errorMessage, true);
          yield break;
        }

        var mailBOXes = imap.ListMailboxes(ApplicationCoreConstants.REFERENCE_NAME, ApplicationCoreConstants.MAILBOX_NAME_UNSELECTABLE_QUERY);

        if (mailBOXes.Count < 1) {
          var errorMessage = $"Found no mailboxes to scan for user {this.user}";
          logger.Error(errorMessage);
          this.errorTracker.TrackError(this.user, errorMessage, true);
          yield break;
        }

        // Only the first selectable mailbox in listing order is used; folder membership is then
        // worked out from each message's labels, not from this mailbox.
        var selectableMailbox = string.Empty;
        for (var i = 0; i < mailBOXes.Count; i++) {
          if (mailBOXes.IsSelectable(i)) {
            selectableMailbox = mailBOXes.GetName(i);
            logger.Debug("User \"{User}\" use mailbox (folder) \"{mailbox}\"", this.user, selectableMailbox);
            break;
          }
        }
        // Unlike the two failures above, this case is only logged as a warning and not reported to
        // the error tracker.
        if (string.IsNullOrEmpty(selectableMailbox)) {
          logger.Warn("User \"{User}\" no selectable mailbox (label) found", this.user);
          yield break;
        }

        foreach (var email in imap.FetchEmails(this.user.ExportUserName, selectableMailbox, this.configuration, null)) {
          // Cancellation is checked once per message; the exception leaves the iterator through
          // the finally block, so the session is still disconnected.
          cancellationToken.ThrowIfCancellationRequested();

          var eMail = email.Email;
          // The item is built before the label lookup so that the catch branch can still yield it.
          var eMailToexlude = new EmailScanItem() {
            Date = eMail.GetEmailDateTimeFromChilkat(true),
            Size = eMail.Size,
            HasAttachments = eMail.NumAttachments > 0
          };

          try {
            var labels = imap.GetMessageLabels(email.Id).ToList();
            // An empty placeholder lets an unlabeled message still go through the folder check
            // below, e.g. no labels gives [""], and the filter then decides whether "" is allowed.
            if (!labels.Any()) {
              labels.Add(string.Empty);
            }
            if (!labels.Any(this.IsSpecialFolder)) {
              logger.Debug("User \"{User}\" Message: {Id} #{X-GM-MSGID}# ignored becayse it's in no selectable folders/labels {FLabels}", this.user, eMail.GetHeaderField("X-GM-MSGID") ?? "n.a.", labels.GetListString());
              continue;
            }
            // Empty strings are filtered out so the placeholder never becomes a folder; the query
            // is lazy and runs when the HashSet below is built.
            var foldersOrLabels = labels.Where(x => !string.IsNullOrEmpty(x)).Select(f => new EmailScanFolder {
              Key = f,
              Name = f,
              IsSubFolderOfInbox = false,
              IsReserved = false,
            });
            // The placeholder is ignored here, so a message with no real labels counts as archived.
            eMailToexlude.IsArchived = labels.Any(x => !string.IsNullOrEmpty(x)) ? false : true;
            // A match is made case-insensitively against the label mapped to the Deleted folder
            // type.
            eMailToexlude.IsDeleted = this.IsDeleted(labels);
            eMailToexlude.FoldersOrLabels = new HashSet<EmailScanFolder>(foldersOrLabels);
          } catch (Exception e) {
            // The message is still yielded, with only the selected mailbox as its folder; any
            // flags not yet set keep their defaults.
            var errorMessage = $"Quering labels for  user \"{this.user}\" message: {email.Id} failed";
            logger.Warn(e, errorMessage);
            this.errorTracker.TrackError(this.user, errorMessage, true);
            // fallback to use the selected mailbox which is not correct
            eMailToexlude.FoldersOrLabels = new HashSet<EmailScanFolder>(new[] {
            new EmailScanFolder {
              Key = selectableMailbox,
              Name = selectableMailbox,
              IsSubFolderOfInbox = false,
              IsReserved = false
            }});
          }

          yield return eMailToexlude;
        }
      } finally {
        // A failed disconnect is only logged with Chilkat's last error text, so it never replaces
        // an exception already leaving the iterator.
        if (imap != null && !imap.Disconnect()) {
          logger.Warn("User \"{User}\" error disconnect from IMAP {error}", this.user, imap.LastErrorText);
        }
      }
    }

    /// <summary>
    /// Returns false when no Deleted mapping exists; otherwise true if any label equals it ignoring
    /// case, e.g. "Trash" matches "trash".
    /// </summary>
    private bool IsDeleted(IEnumerable<string> labels) {
      return this.specialFolderMappings.ContainsKey(ImapSpecialFolderType.Deleted) && labels.Any(f => string.Equals(f, this.specialFolderMappings[ImapSpecialFolderType.Deleted], StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// These members return fixed values: no mailbox type, no archive mailbox, and attachment size
    /// 0 for any item id.
    /// </summary>
    public string GetMailboxType() => string.Empty;

    public bool HasArchiveMailbox() => false;

    public long GetAttachmentSize(string itemId) => 0;

    private bool IsSpecialFolder(string label) => ImapFolderHelper.AllowFolderMigration(this.configuration, label, this.specialFolderMappings);
  }
}
