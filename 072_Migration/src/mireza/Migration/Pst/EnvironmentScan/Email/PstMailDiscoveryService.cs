/*
 * Lazily turns a set of PST files into a stream of EmailScanItem summaries. Find opens each path
 * in order with the configured encoding and passes every top-level folder to GetFolderMessages.
 * That method filters the folder, reads its items ten at a time, and then recurses into
 * subfolders, passing down the parent's comparison name and folder type. Items that pass the type,
 * validity, drafts and date checks are mapped by ToMailboxItem. Failures to open a file or read
 * folders or items are logged and reported to the error tracker for the scanned user instead of
 * ending the scan.
 */
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.Exceptions;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Pst;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace mireza.Migration.Pst.EnvironmentScan.Email
{
    /// <summary>
    /// No file is touched until a Find result is enumerated, because the Find overloads and
    /// GetFolderMessages are all iterators.
    /// </summary>
    public class PstMailDiscoveryService : IPstMailDiscoveryService
    {
        private readonly ItemToScan user;
        private readonly string[] pstFilePaths;
        private readonly Configuration config;
        private readonly IUserErrorTracker errorTracker;
        private static readonly Logger Log = LogManager.GetLogger(nameof(PstMailDiscoveryService));

        public PstMailDiscoveryService(ItemToScan user, string[] filePaths, Configuration configuration, IUserErrorTracker errorTracker)
        {
            // All four dependencies are required, so a null argument fails at construction instead
            // of partway through enumeration.
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.pstFilePaths = filePaths ?? throw new ArgumentNullException(nameof(filePaths));
            this.config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        public IEnumerable<EmailScanItem> Find()
            => Find(CancellationToken.None);

        /// <summary>
        /// Paths are processed in array order. A file that cannot be opened yields nothing, and the
        /// loop moves on to the next path.
        /// </summary>
        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            foreach (var filePath in this.pstFilePaths)
            {
                foreach (var message in Find(filePath, cancellationToken))
                {
                    yield return message;
                }
            }
        }

        public IEnumerable<EmailScanItem> Find(string filePath, CancellationToken cancellationToken)
        {
            // Because this method is an iterator, this check and the file open below run on the
            // first MoveNext, not when Find is called.
            cancellationToken.ThrowIfCancellationRequested();

            PstFile pstFile = null;

            try
            {
                // Encoding.GetEncoding throws for an unknown name, so a bad PstEncoding value is
                // caught below and reported like a file that cannot be opened.
                pstFile = new PstFile(filePath, Encoding.GetEncoding(this.config.PstEncoding));
            }
            catch (Exception exc)
            {
                var message = $"{Constants.ErrorMessages.SourceMailboxNotFoundMessage}{filePath}";
                Log.Error(exc, message);
                this.errorTracker.TrackError(this.user, message, true);
                yield break;
            }

            // The file is disposed when enumeration finishes, or when the consumer disposes the
            // enumerator early, including after a cancellation exception thrown inside the loop.
            using (pstFile)
            {
                Log.Trace("Processing...");

                IList<Folder> folders;

                try
                {
                    folders = pstFile.MailboxRoot.GetFolders(false);
                }
                catch (Exception exc)
                {
                    const string FolderExceptionMessage = "Error getting folders from pst:";
                    var message = $"{FolderExceptionMessage}{filePath}";
                    Log.Error(exc, message);
                    this.errorTracker.TrackError(this.user, message, true);
                    yield break;
                }

                foreach (var folder in folders)
                {
                    // Each top-level folder starts the recursion with an empty parent name and
                    // Root as its parent type. The type worked out here decides the drafts,
                    // deleted and junk handling for that folder's items.
                    var folderType = PstMigrationHelper.GetTopLevelFolderType(this.config, FolderWrapperExtensions.AsWrapper(folder));
                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var message in GetFolderMessages(
                        folder,
                        folderType,
                        string.Empty,
                        PstFolderType.Root,
                        cancellationToken))
                    {
                        yield return message;
                    }
                }
            }
        }

        private IEnumerable<EmailScanItem> GetFolderMessages(
            Folder folder,
            PstFolderType folderType,
            string parentFolderName,
            PstFolderType parentFolderType,
            CancellationToken cancellationToken)
        {
            // A folder with no items and no subfolders can contribute nothing, so it is skipped
            // before the more costly checks.
            if (folder.ItemCount == 0 && !folder.HasSubFolders)
            {
                Log.Trace("{folderName} folder empty, skipping...", folder.DisplayName);
                yield break;
            }

            // Because recursion happens only at the end, an early return at any of these checks
            // also skips every subfolder below this one.
            if (!PstMigrationHelper.IsWrapperFolderValid(this.config, FolderWrapperExtensions.AsWrapper(folder)))
            {
                yield break;
            }

            // This name is built from the parent's comparison name and type, and it becomes the
            // parent name passed to this folder's subfolders.
            var folderName = PstMigrationHelper.BuildSourceComparisonName(this.config, FolderWrapperExtensions.AsWrapper(folder), parentFolderName, parentFolderType);

            if (!PstMigrationHelper.AllowFolderMigration(this.config, folderName, folderType, parentFolderType))
            {
                yield break;
            }

            // Items are read in batches of ten. With ItemCount 25 the calls are GetItems(0,10),
            // (10,20) and (20,30), after which start is 30 and the loop ends.
            var start = 0;
            var limit = start + 10;

            while (start < folder.ItemCount)
            {
                IList<Item> items;

                try
                {
                    items = folder.GetItems(start, limit, false);
                }
                catch (Exception exc)
                {
                    var message = $"{Constants.ErrorMessages.FolderItems}{folder.DisplayName}, Start: {start}, Limit: {limit}";
                    Log.Error(exc, message);
                    this.errorTracker.TrackError(this.user, message, true);
                    continue;
                }
                finally
                {
                    // Advancing in finally means a batch that throws is skipped, not retried.
                    // Without it, the continue above would repeat the failing batch forever.
                    start += 10;
                    limit += 10;
                }

                Log.Trace("Migrating {folderName} folder with {count} items", folder.DisplayName, folder.ItemCount);

                foreach (var item in items)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var message = item as Message;

                    if (message == null)
                    {
                        Log.Trace("{Id} is type of {itemType}. Only migrating type of {ValidMessageClassName}classes and their items. Skipping...", item.Id, Constants.MessageClassName);
                        continue;
                    }

                    if (!PstMigrationHelper.ItemIsValid(item, this.config))
                    {
                        continue;
                    }

                    // Only items whose own folder type is exactly Draft are skipped here.
                    // Subfolders carry whatever GetChildFolderType returns.
                    if (this.config.PstAllowDrafts == false && folderType == PstFolderType.Draft)
                    {
                        // PST Allow drafts is set to skip messages in the drafts folder.
                        continue;
                    }

                    if (!MailFilter.CheckMailDateIsInRange(this.config, item.Id.ToString(), item.Subject, item.ClientSubmitTime))
                    {
                        continue;
                    }

                    yield return this.ToMailboxItem(message, folder, folderType);
                }

                // Runs once per batch, after the consumer has pulled every item yielded from that
                // batch.
                MemoryUtils.FlushMemory(true);
            }

            IList<Folder> subFolders;

            try
            {
                // If listing subfolders fails, the items already yielded from this folder stand,
                // but none of its subfolders are scanned.
                subFolders = folder.GetFolders();
            }
            catch (Exception exc)
            {
                var message = $"{Constants.ErrorMessages.FolderFolders}{folder.DisplayName}";
                Log.Error(exc, message);
                this.errorTracker.TrackError(this.user, message, true);
                yield break;
            }

            foreach (var subFolder in subFolders)
            {
                // Every subfolder gets the same child type, derived from this folder's type.
                var childFolderType = PstMigrationHelper.GetChildFolderType(folderType);

                foreach (var mailboxItem in GetFolderMessages(
                    subFolder,
                    childFolderType,
                    folderName,
                    folderType,
                    cancellationToken))
                {
                    yield return mailboxItem;
                }
            }
        }

        /// <summary>
        /// The scan item lists only its own folder. Deleted status covers DeletedItems and
        /// DeletedItemsSub, while junk and inbox-subfolder status each match a single type.
        /// </summary>
        private EmailScanItem ToMailboxItem(Message item, Folder folder, PstFolderType folderType)
        {
            var folderMetadata = new EmailScanFolder
            {
                Key = folder.Id.ToString(),
                Name = folder.DisplayName,
                IsSubFolderOfInbox = (folderType == PstFolderType.InboxMailSub),
                IsReserved = false
            };

            return new EmailScanItem
            {
                Date = item.ClientSubmitTime,
                HasAttachments = item.HasAttachment,
                IsDeleted = (folderType == PstFolderType.DeletedItems) || (folderType == PstFolderType.DeletedItemsSub),
                IsJunkMail = (folderType == PstFolderType.Junk),
                Size = item.Size,
                FoldersOrLabels = new HashSet<EmailScanFolder> {folderMetadata}
            };
        }

        /// <summary>
        /// Returns a fixed value, as do HasArchiveMailbox and GetAttachmentSize, which ignores
        /// itemId.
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
    }
}
