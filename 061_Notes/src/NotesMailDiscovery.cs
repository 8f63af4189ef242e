/*
 * Scans a user's Notes mail databases lazily and yields one EmailScanItem for each message that
 * qualifies. Find opens a session and resolves the mail sources. For each source it opens the
 * database, picks every folder plus a fixed set of system views, and walks each view's entries. A
 * set of universal IDs, shared by all views and databases this instance reads, drops documents
 * already yielded, so a message filed in several views is reported once, under the first view
 * reached. COM objects are released in finally blocks when enumeration ends or the caller disposes
 * the enumerator early.
 */
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Notes.EnvironmentScan.Email;
using mireza.Migration.Notes;
namespace mireza.Migration.Notes;

internal sealed class NotesMailDiscovery : INotesMailDiscoveryService
{
    private readonly ItemToScan userToScan;
    private readonly string userServer;
    private readonly Configuration configuration;
    private readonly NotesSessionHelper mailViewHelper;
    private readonly IUserErrorTracker userErrorTracker;
    /// <summary>
    /// Holds the universal IDs of every document already yielded. It lives as long as the instance
    /// and is shared across all views and all databases.
    /// </summary>
    private readonly HashSet<string> uniqueMessageIds = new HashSet<string>();

    public NotesMailDiscovery(ItemToScan userToScan,
                              string userServer,
                              Configuration configuration,
                              IUserErrorTracker _userErrorTracker)
    {
        this.userToScan     = userToScan ?? throw new ArgumentNullException(nameof(userToScan));
        this.userServer     = userServer ?? throw new ArgumentNullException(nameof(userServer));
        this.configuration  = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.userErrorTracker = _userErrorTracker ?? throw new ArgumentNullException(nameof(_userErrorTracker));

        mailViewHelper = new NotesSessionHelper(this.configuration);
    }

    /// <summary>
    /// Lists the system views that are scanned in addition to any folder, matched by name without
    /// regard to case. "Archive Folder" is dropped unless MigrationFolders is All.
    /// </summary>
    private static readonly string[] MailViewFilter = {
        "($All)",
        "($Inbox)",
        "($Sent)",
        "($Drafts)",
        "Archive Folder"
    };

    private static readonly NLog.Logger logger = LogManager.GetLogger(nameof(NotesMailDiscovery));

    public IEnumerable<EmailScanItem> Find()
    {
        return Find(CancellationToken.None);
    }

    /// <summary>
    /// As an iterator, none of this runs until the first MoveNext, not even the cancellation check
    /// or opening the session. Cancellation is checked before the session opens and once per mail
    /// source, not per message.
    /// </summary>
    public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var session = mailViewHelper.OpenNotesSession();
        // The resolved userMailFilePath is handed to each database open in the loop below.
        var mailSources = mailViewHelper.ResolveArchiveSources(session, userToScan.ExportUserName, userServer, out var userMailFilePath, null);

        try
        {
            foreach (var mailSource in mailSources)
            {
                cancellationToken.ThrowIfCancellationRequested();

                foreach (var emailInfo in EnumerateMailDatabaseAllMessagesInfo(session, mailSource, userMailFilePath))
                {
                    yield return emailInfo;
                }
            }
        }
        finally
        {
            // Reached when enumeration completes, throws, or the consumer disposes the enumerator
            // early.
            if (session != null)
                Marshal.ReleaseComObject(session);
        }
    }

    /// <summary>
    /// Opens one mail source, chooses and orders its views, and streams their messages. The
    /// database is released and memory is flushed when this source is finished.
    /// </summary>
    private IEnumerable<EmailScanItem> EnumerateMailDatabaseAllMessagesInfo(NotesSession session, ExportState _mailDatabase, string mailFilePath)
    {
        NotesDatabase mailDatabase = null;
        try
        {
            mailDatabase = mailViewHelper.OpenDatabase(session, _mailDatabase, ImportScope.None, mailFilePath);

            if (mailDatabase is null)
            {
                var dbError = $"Unable to open Mail Database [{_mailDatabase}]";
                logger.Error(dbError);
                // An unopenable source is recorded as a user-level error and yields nothing, and
                // the outer loop moves on to the next source.
                userErrorTracker.TrackError(userToScan, dbError, userLevelError: true);
                yield break;
            }

            // Views is only usable as an object array. Any other shape is logged with its runtime
            // type, and the database is skipped.
            var mailDatabaseViews = mailDatabase.Views as object[];
            if (mailDatabaseViews is null)
            {
                logger.Warn("IEnumerable Views is null on database [{0}] : Type is [{1}]", _mailDatabase, mailDatabase.Views?.GetType().FullName ?? "Unknown");
                yield break;
            }

            IEnumerable<string> validViewList;

            // With any MigrationFolders value other than All, only the four system views remain
            // eligible by name.
            if(configuration.MigrationFolders != MigrationFolders.All)
            {
                validViewList = MailViewFilter.Where(x => x.Equals("Archive Folder") == false);
            }
            else
            {
                validViewList = MailViewFilter;
            }
            

            // Folders pass whatever their name. OrderBy is stable, so ranks 0, 1, 2 keep their
            // original order within each group. For example, views [($Sent), Work, ($Inbox)]
            // become Work, ($Inbox), ($Sent). Because of the duplicate check, a message found in
            // both Inbox and Sent is reported under Inbox.
            var allViews = mailDatabaseViews
                                .OfType<NotesView>()
                                .Where(m => m.IsFolder || validViewList.Contains(m.Name, StringComparer.InvariantCultureIgnoreCase))
                                .OrderBy(NotesViewSorter);

            foreach (var view in allViews)
            {
                foreach (var emailInfo in EnumerateNotesDocumentsInView(session, view, _mailDatabase))
                {
                    yield return emailInfo;
                }
            }
        }
        finally
        {
            if (mailDatabase != null)
                Marshal.ReleaseComObject(mailDatabase);

            //flush memory after every database
            MemoryUtils.FlushMemory(true);
        }
    }

    /// <summary>
    /// Yields nothing for views that are inaccessible, unnamed, empty, or not allowed by
    /// configuration. Otherwise it walks the view's entries and yields each new document whose form
    /// type and date qualify.
    /// </summary>
    private IEnumerable<EmailScanItem> EnumerateNotesDocumentsInView(NotesSession session, NotesView view, ExportState mailDatabase)
    {
        if (!mailViewHelper.IsViewAccessible(view))
        {
            yield break;
        }
        else
        {
            string _viewName = view.Name;
            logger.Debug("View Name  : {0}", _viewName);
            
            if (string.IsNullOrEmpty(_viewName))
            {
                logger.Warn("View Name is Empty.");
                yield break;
            }
            
            if (view.EntryCount == 0)
            {
                logger.Debug("View [{0}] is empty.", _viewName);
                yield break;
            }

            // Folder separators are normalised before the permission check, and the normalised
            // name is also the folder name reported. For example, "Projects\Alpha" becomes
            // "Projects/Alpha".
            _viewName = _viewName.Replace('\\', '/');

            if (!NotesItemHelper.IsFolderAllowed(configuration, _viewName))
                yield break;

            logger.Debug("View [{0}] : Will be used to scan for emails!", _viewName);
            logger.Debug("Document Count for View [{0}] is {1}.", _viewName, view.EntryCount);

            NotesViewEntryCollection entries;
            // In date-filtered mode, entries come from a key lookup against a range built from the
            // configured From and To dates with the time part dropped. The per-document date check
            // below is then skipped.
            if (configuration.NotesUseDateFilteredView)
            {
                var dateRange = session.CreateDateRange();
                dateRange.StartDateTime = session.CreateDateTime(configuration.EmailFromDate.Date.ToShortDateString());
                dateRange.EndDateTime   = session.CreateDateTime(configuration.EmailToDate.Date.ToShortDateString());
                entries                 = view.GetAllEntriesByKey(dateRange, false);

            }
            else
            {
                entries                 = view.AllEntries;
            }

            NotesViewEntry entry = null;

            try
            {
                if (entries is null || entries.Count <= 0)
                {
                    logger.Warn("Unable to get entries for view [{0}]", _viewName);
                    yield break;
                }

                logger.Debug("Document Count is {0}", entries.Count);

                entry = entries.GetFirstEntry();

                if (entry is null)
                {
                    logger.Warn("Unable to get first entry for view [{0}]", _viewName);
                    yield break;
                }

                do
                {
                    // Category and total rows are not documents and are skipped. HashSet.Add
                    // returns false for an ID already seen. In a do-while, continue jumps to the
                    // while condition, so the next entry is still fetched.
                    if (entry.IsDocument == false || uniqueMessageIds.Add(entry.UniversalID) == false)
                    {
                        logger.Trace("Duplicate message found for unique message id [{0}] : Is Document? {1}", entry.UniversalID, entry.IsDocument ? "Yes" : "No");
                        continue;
                    }

                    // The Form item decides whether the document counts as mail. It is compared
                    // against the configured form types without regard to case.
                    var noteType = NotesItemHelper.GetItemText(entry.Document, "Form");

                    if (configuration.NotesMailFormTypes.Contains(noteType, StringComparer.InvariantCultureIgnoreCase) == false)
                    {
                        var traceMessage = noteType != null
                            ? $"Message added to view is not a known email type of [{noteType}], skipping..."
                            : "Message added to view has no email type, skipping...";

                        logger.Debug(traceMessage);

                        continue;
                    }

                    // This check runs only when the view lookup did not already restrict entries
                    // by date.
                    if (configuration.NotesUseDateFilteredView == false)
                    {
                        var mailDate = NotesItemHelper.GetDocumentDate(entry.Document);

                        if(MailFilter.CheckMailDateIsInRange(configuration, entry.UniversalID, string.Empty, mailDate) == false)
                        {
                            continue;
                        }
                     }

                    // The view's UniversalID becomes the folder key, and the source's IsFlagged
                    // result becomes IsArchived.
                    yield return MakeEmailInfoEntryFromNotesDocument(entry.Document, _viewName, view.UniversalID, mailDatabase.IsFlagged());
                }
                while ((entry = entries.GetNextEntry(entry)) != null);  // Do While not entry Is nothing
            }
            finally
            {
                // Runs when the loop ends, on a yield break inside the try, or when the consumer
                // stops early.
                if (entry != null)
                    Marshal.ReleaseComObject(entry);
                if (entries != null)
                    Marshal.ReleaseComObject(entries);
            }
        }
    }

    /// <summary>
    /// Maps one document to a scan item with a single folder. The viewFormat argument receives the
    /// view's UniversalID and is stored as the folder Key.
    /// </summary>
    private EmailScanItem MakeEmailInfoEntryFromNotesDocument(NotesDocument viewEntry, string viewName, string viewFormat, bool isArchived)
    {
        var emailFolder = new EmailScanFolder()
        {
            Key                 = viewFormat,
            Name                = viewName,
            IsSubFolderOfInbox  = false,
            IsReserved          = false
        };

        EmailScanItem emailInfo = new EmailScanItem
        {
            Date = viewEntry.Created as DateTime? ?? DateTime.MinValue,
            FoldersOrLabels = new HashSet<EmailScanFolder> { emailFolder },
            Size = viewEntry.Size,
            HasAttachments = viewEntry.HasEmbedded,
            IsDeleted = viewEntry.IsDeleted,
            IsJunkMail = string.Equals(viewName, @"($Junk)"),
            IsArchived = isArchived,
            IsEncrypted = viewEntry.IsEncrypted
        };

        return emailInfo;

    }

    /// <summary>
    /// Ranks views for ordering: ordinary views and folders come first (0), then Sent (1), then
    /// Archive Folder (2). Name matching here is case-sensitive, unlike the view filter.
    /// </summary>
    private int NotesViewSorter(NotesView mailView)
    {
        switch (mailView.Name)
        {
            case "Archive Folder":
                return 2;
            case "($Sent)":
                return 1;
            default:
                return 0;
        }
    }

    #region IMailDiscoveryService

    /// <summary>
    /// These interface members return fixed values: an empty mailbox type, no archive mailbox, and
    /// an attachment size of zero for any item ID.
    /// </summary>
    public string GetMailboxType()
    {
        return string.Empty;
    }

    public bool HasArchiveMailbox()
    {
        return false;
    }

    public long GetAttachmentSize(string itemId)
    {
        return 0;
    }

    #endregion

}
