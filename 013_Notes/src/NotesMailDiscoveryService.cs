/*
 * Lazily yields one EmailScanItem per mail document found in a user's Notes mail files. Find opens
 * a session and asks the helper for the user's mailboxes. For each mailbox, ScanEmail opens the
 * database and picks and orders its views. ScanEmailFolder then walks each view's entries,
 * filtering by entry kind, duplicates, form type and date, and ToMailItem builds each result. All
 * three are iterators, so nothing runs until enumeration, and their finally blocks release COM
 * objects when enumeration ends or the enumerator is disposed.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Notes;
using mireza.Migration.Notes.EnvironmentScan;
using mireza.Migration.Notes.EnvironmentScan.Email;
using Domino;
using NLog;
namespace mireza.Migration.Notes;

internal sealed class NotesMailDiscoveryService : INotesMailDiscoveryService
{
    private static readonly NLog.Logger logger = LogManager.GetLogger("NotesMailDiscoveryService");

    private readonly ItemToScan itemToScan;
    private readonly string sourceOfMailsKey;
    private readonly Configuration configuration;
    private readonly NotesMigrationHelper notesDatabaseUtil;
    private readonly IUserErrorTracker userErrorTracker;

    /// <summary>
    /// AllDocuments is listed here but only scanned when MigrationFolders is All; see the filter in
    /// ScanEmail.
    /// </summary>
    private static readonly string[] viewsToScan = new[]
    {
        NotesMailSchema.Special_Views_AllDocuments,
        NotesMailSchema.Special_Views_Inbox,
        NotesMailSchema.Special_Views_Sent,
        NotesMailSchema.Special_Views_JunkMail,
        NotesMailSchema.Special_Views_Archive
    };
    /// <summary>
    /// UniversalIDs already yielded, shared across every mailbox and view of this instance, so a
    /// document seen in several views is returned once. It is never cleared, so a later enumeration
    /// of Find on the same instance skips documents returned earlier.
    /// </summary>
    private readonly HashSet<string> scannedMailIds = new HashSet<string>();


    public NotesMailDiscoveryService(ItemToScan itemToScan, string sourceOfMailsKey, Configuration configuration, IUserErrorTracker userErrorTracker)
    {
        this.itemToScan = itemToScan ?? throw new ArgumentNullException(nameof(itemToScan));
        this.sourceOfMailsKey = sourceOfMailsKey ?? throw new ArgumentNullException(nameof(sourceOfMailsKey));
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.userErrorTracker = userErrorTracker ?? throw new ArgumentNullException(nameof(userErrorTracker));
        // The helper supplies the session, mailbox list, database opening and view access checks
        // used throughout the scan.
        notesDatabaseUtil = new NotesMigrationHelper(configuration);
    }


    public IEnumerable<EmailScanItem> Find() => Find(CancellationToken.None);

    public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
    {
        // Because Find is an iterator, this check runs on the first MoveNext, not when Find is
        // called.
        cancellationToken.ThrowIfCancellationRequested();

        var userSession = notesDatabaseUtil.OpenSession();
        // serverName is filled here and passed unchanged to every ScanEmail call.
        var mailboxes = notesDatabaseUtil.BuildMigrationItems(userSession, itemToScan.ExportUserName, sourceOfMailsKey, out var serverName, null);

        try
        {
            foreach (var mailbox in mailboxes)
            {
                // Cancellation is checked only between mailboxes, not between items inside one
                // mailbox.
                cancellationToken.ThrowIfCancellationRequested();

                foreach (var mailItem in ScanEmail(userSession, mailbox, serverName))
                {
                    yield return mailItem;
                }
            }
        }
        finally
        {
            if (userSession != null)
            {
                // Runs after the last mailbox, or earlier if the consumer stops and disposes the
                // enumerator.
                Marshal.ReleaseComObject(userSession);
            }
        }
    }



    private IEnumerable<EmailScanItem> ScanEmail(NotesSession userSession, MigrationState mailFile, string serverName)
    {
        NotesDatabase mailDb = null;
        try
        {
            mailDb = notesDatabaseUtil.OpenDatabase(userSession, mailFile, ImportMode.Default, serverName);
            // A mailbox that cannot be opened is logged and tracked against itemToScan, yields
            // nothing, and the remaining mailboxes are still scanned.
            if (mailDb == null)
            {
                var errorMessage = $"ScanEmail=Unable to open mail database '{mailFile}', skipping scan";
                logger.Error(errorMessage);
                userErrorTracker.TrackError(itemToScan, errorMessage);
                yield break;
            }

            // If Views is not an object array, the cast gives null instead of throwing.
            var views = mailDb.Views as object[];
            if (views == null)
            {
                // Could happen in a hidden folder
                logger.Warn($"Database: {mailFile} has no views to enumerate. This could be a hidden folder, please check your folder fowarding config. Type was '{mailDb.Views?.GetType()?.FullName ?? "null"}'");
                yield break;
            }

            // Outside All mode only the Inbox, Sent, JunkMail and Archive views are kept by name.
            var sourceFolders = (configuration.MigrationFolders != MigrationFolders.All)
                ? viewsToScan.Where(v => !v.Equals(NotesMailSchema.Special_Views_AllDocuments))
                : viewsToScan;

            // Folders pass whatever their name. Ordering puts folders and other views at 0,
            // Archive at 1 and AllDocuments at 2. Since scannedMailIds dedupes, a message in both
            // Inbox and All Documents is yielded once, tagged Inbox, and AllDocuments only picks
            // up leftovers.
            var notesMailViews = from view in views.OfType<NotesView>()
                                 where view.IsFolder || sourceFolders.Contains(view.Name, StringComparer.InvariantCultureIgnoreCase)
                                 orderby GetFolderSortOrder(view)
                                 select view;

            foreach (var notesView in notesMailViews)
            {
                foreach (var mailItem in ScanEmailFolder(userSession, notesView, mailFile))
                {
                    yield return mailItem;
                }
            }
        }
        finally
        {
            if (mailDb != null)
            {
                Marshal.ReleaseComObject(mailDb);
            }

            // Runs once per mailbox, after its database is released.
            MemoryUtils.FlushMemory(true);
        }
    }

    private IEnumerable<EmailScanItem> ScanEmailFolder(NotesSession userSession, NotesView notesView, MigrationState mailFile)
    {
        // Inaccessible views are skipped without logging here.
        if (!notesDatabaseUtil.IsViewAccessible(notesView))
        {
            yield break;
        }

        var notesViewName = notesView.Name;

        logger.Debug($"ScanEmail=Processing notesView '{notesViewName}'");

        if (string.IsNullOrEmpty(notesViewName))
        {
            logger.Warn("ScanEmail=notesViewName is null or empty, skipping");
            yield break;
        }


        if (notesView.EntryCount == 0)
        {
            logger.Debug($"ScanEmail=NotesView {notesViewName} is empty, skipping scan");
            yield break;
        }

        // For example "Projects\Old" becomes "Projects/Old" before the allow check and as the
        // folder name on items.
        notesViewName = notesViewName.Replace('\\', '/');
        if (!NoteFieldReader.IsFolderAllowed(configuration, notesViewName))
        {
            yield break;
        }
        logger.Debug($"ScanEmail=Processing notesViewName '{notesViewName}'");


        logger.Debug($"ScanEmail=Counting entries in view '{notesView.EntryCount}'");

        NotesViewEntryCollection viewEntryCollection;

        // In date-filtered mode the view lookup applies the date range with exact match off. Both
        // dates are cut to the day and formatted with ToShortDateString, so the current culture's
        // short date format is what Notes parses.
        if (configuration.NotesUseDateFilteredView)
        {
            var notesDateRange = userSession.CreateDateRange();
            notesDateRange.StartDateTime = userSession.CreateDateTime(configuration.EmailFromDate.Date.ToShortDateString());
            notesDateRange.EndDateTime = userSession.CreateDateTime(configuration.EmailToDate.Date.ToShortDateString());


            viewEntryCollection = notesView.GetAllEntriesByKey(notesDateRange, false);                
        }
        else
        {
            viewEntryCollection = notesView.AllEntries;
        }            
        
        NotesViewEntry emailViewEntry = null;
        try
        {
            // Returning here still runs the finally block, which releases the collection.
            if (viewEntryCollection == null || viewEntryCollection.Count <= 0)
            {
                logger.Warn($"ScanEmail=NotesViewEntryCollection is empty for notesViewName '{notesViewName}', skipping scan");                    
                yield break;
            }

            logger.Debug($"ScanEmailScanEmail=Number of entries in filtered view '{viewEntryCollection.Count}'");

            emailViewEntry = viewEntryCollection.GetFirstEntry();

            if (emailViewEntry == null)
            {
                logger.Warn($"ScanEmail=NotesViewEntryCollection.GetFirstEntry() is empty for notesViewName '{notesViewName}', skipping scan");                    
                yield break;
            }

            do
            {
                // The short-circuit means non-document entries are never added to scannedMailIds.
                // Add returns false for an ID already seen.
                if (!emailViewEntry.IsDocument || !this.scannedMailIds.Add(emailViewEntry.UniversalID))
                {
                    var entryReason = emailViewEntry.IsDocument ? "AlreadyScanned" : "NotADocument";
                    logger.Trace($"ScanDocument=Skipping ViewEntry {emailViewEntry.UniversalID} argReason={entryReason}");
                    // In a do-while, continue jumps to the while condition, so the next entry is
                    // still fetched.
                    continue;
                }


                // The FORM item text is compared case-insensitively with the configured form
                // types.
                var entryFormType = NoteFieldReader.GetItemText(emailViewEntry.Document, NotesMailSchema.Document_FORM);
                if (!configuration.NotesMailFormTypes.Contains(entryFormType, StringComparer.InvariantCultureIgnoreCase))
                {
                    var untrackedReason = entryFormType == null ? "Form has no type" : $"Form type '{entryFormType}' is not NotesMail";
                    logger.Debug(untrackedReason);
                    continue;
                }

                //Check if the mail falls in the Date range.
                if (!configuration.NotesUseDateFilteredView)
                {
                    // The date-range check is only done per document when the view lookup did not
                    // already filter by date.
                    var mailDate = NoteFieldReader.GetFirstValidDate(emailViewEntry.Document);
                    if (!MailFilter.CheckMailDateIsInRange(configuration, emailViewEntry.UniversalID, string.Empty, mailDate))
                    {
                        continue;
                    }
                }

                // isArchived needs an exact, case-sensitive match with the Archive view name,
                // unlike the case-insensitive view selection above.
                yield return ToMailItem(emailViewEntry.Document, notesViewName, notesView.UniversalID, string.Equals(notesViewName, NotesMailSchema.Special_Views_Archive));

            } while ((emailViewEntry = viewEntryCollection.GetNextEntry(emailViewEntry)) != null);
        }
        finally
        {
            // After a full walk emailViewEntry is null, so this release applies only when
            // enumeration stops early or an exception occurs.
            if(emailViewEntry != null)
            {
                Marshal.ReleaseComObject(emailViewEntry);
            }

            if(viewEntryCollection != null)
            {
                Marshal.ReleaseComObject(viewEntryCollection);
            }
        }
    }

    /// <summary>
    /// Each item gets exactly one folder, the view it was first found in. Date falls back to
    /// DateTime.MinValue when Created is not a DateTime. IsJunkMail uses an exact, case-sensitive
    /// name match.
    /// </summary>
    private EmailScanItem ToMailItem(NotesDocument mailDocument, string folderOrLabelName, string folderKey, bool isArchived)
    {
        var folderOrLabel = new EmailScanFolder
        {
            Key = folderKey,
            Name = folderOrLabelName,
            IsSubFolderOfInbox = false,
            IsReserved = false
        };

        var mailItem = new EmailScanItem
        {
            Date = (mailDocument.Created is DateTime createdDateValue) ? createdDateValue : DateTime.MinValue,
            FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { folderOrLabel }),
            Size = (long)mailDocument.Size,
            HasAttachments = mailDocument.HasEmbedded,
            IsDeleted = mailDocument.IsDeleted,
            IsJunkMail = string.Equals(folderOrLabelName, NotesMailSchema.Special_Views_JunkMail),
            IsArchived = isArchived,
            IsEncrypted = mailDocument.IsEncrypted
        };




        return mailItem;

    }

    /// <summary>
    /// Lower values sort first, so Archive and AllDocuments are scanned after all other selected
    /// views.
    /// </summary>
    private int GetFolderSortOrder(NotesView view)
    {

        switch (view.Name)
        {
            case NotesMailSchema.Special_Views_AllDocuments:
                return 2;
            case NotesMailSchema.Special_Views_Archive:
                return 1;
            default:
                return 0;
        }
    }
}
