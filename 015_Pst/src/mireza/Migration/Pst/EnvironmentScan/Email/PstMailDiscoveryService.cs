/*
 * Lazily enumerates the email messages in one or more PST files for one user and turns each kept
 * message into an EmailScanItem. The public Find walks the paths in order and opens each file. It
 * lists the top-level folders under the mailbox root and recurses into each one, reading items in
 * batches of ten before descending into subfolders with the folder path built so far. A failure to
 * open a file, list folders or read a batch is logged and tracked against the user, and only that
 * scope is skipped. Because these are iterators, no file is opened until the caller starts
 * enumerating.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using Independentsoft.Pst;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace mireza.Migration.Pst.EnvironmentScan.Email
{
    public class PstMailDiscoveryService : IPstMailDiscoveryService
    {
        /// <summary>
        /// The user that every tracked error is recorded against.
        /// </summary>
        private readonly ItemToScan _user;
        private readonly string[] _filePaths;
        private readonly Core.Configuration _configuration;
        private readonly IUserErrorTracker _errorTracker;

        public PstMailDiscoveryService(ItemToScan user, string[] filePaths, Core.Configuration configuration, IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _filePaths = filePaths ?? throw new ArgumentNullException(nameof(filePaths));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(PstMailDiscoveryService));

        public IEnumerable<EmailScanItem> Find() => Find(CancellationToken.None);

        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            // Each file is fully enumerated and closed before the next path is opened.
            for (int i = 0; i < _filePaths.Length; i++)
            {
                var t = _filePaths[i];
                foreach (var m in this.Find(t, cancellationToken))
                {
                    yield return m;
                }
            }
        }

        public IEnumerable<EmailScanItem> Find(string filePath, CancellationToken cancellationToken)
        {
            // As this is an iterator, cancellation and open errors surface on the first MoveNext,
            // not when Find is called.
            cancellationToken.ThrowIfCancellationRequested();
            PstFile pst;
            try
            {
                // The encoding comes from configuration by name, so an unknown name also throws
                // inside this try and is reported as a PST read error.
                pst = new PstFile(filePath, Encoding.GetEncoding(_configuration.PstEncoding));
            }
            catch (Exception ex)
            {
                string msg = "Reading PST file error. " + filePath;
                Logger.Error(ex, msg);
                _errorTracker.TrackError(_user, msg);
                yield break;
            }

            // Inside an iterator, the file is disposed when enumeration finishes or when the
            // consumer disposes the enumerator early, for example by breaking out of a foreach.
            using (pst)
            {
                Logger.Trace("Enumerating Folders..");

                System.Collections.Generic.IList<Folder> folders;
                try
                {
                    folders = pst.MailboxRoot.GetFolders(false);
                }
                catch (Exception ex)
                {
                    string msg = "Reading subfolders of PST file error. " + filePath;
                    Logger.Error(ex, msg);
                    _errorTracker.TrackError(_user, msg);
                    yield break;
                }

                foreach (var folder in folders)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Top-level folders start with an empty parent path and a Root parent type,
                    // and their own type is classified from configuration.
                    foreach (var item in this.Find(folder, PstMigrationHelper.GetTopLevelFolderType(_configuration, FolderKeyResolver.ToFolderWrapper(folder)), string.Empty, PstFolderType.Root, cancellationToken))
                    {
                        yield return item;
                    }
                }
            }
        }

        private IEnumerable<EmailScanItem> Find(Folder folder, PstFolderType folderType, string subFolderPath, PstFolderType parentFolderType, CancellationToken cancellationToken)
        {
            // A folder with no items and no subfolders is dropped before any validity or path
            // checks run.
            if (folder.ItemCount == 0 && !folder.HasSubFolders)
            {
                Logger.Trace($"Ignoring empty folder: {folder.DisplayName}");
                yield break;
            }

            if (!PstMigrationHelper.FolderIsValid(_configuration, FolderKeyResolver.ToFolderWrapper(folder)))
                yield break;

            // folderPath is passed to children as their subFolderPath, so nested folder names
            // accumulate down the recursion.
            string folderPath = PstMigrationHelper.BuildSourceFolderName(_configuration, FolderKeyResolver.ToFolderWrapper(folder), subFolderPath, parentFolderType);

            if (!PstMigrationHelper.AllowFolderMigration(_configuration, folderPath, folderType, parentFolderType))
                yield break;

            // Items are requested in windows (0,10), (10,20), and so on, until iStart reaches
            // ItemCount; with 25 items, reads start at 0, 10 and 20.
            int iStart = 0;
            int iEnd = iStart + 10;

            while (iStart < folder.ItemCount)
            {
                System.Collections.Generic.IList<Item> mailItems;
                try
                {
                    mailItems = folder.GetItems(iStart, iEnd, false);
                }
                catch (Exception ex)
                {
                    string msg = $"Reading PST subfolder '{folder.DisplayName}' error reading emails between item starting at {iStart} and ending at {iEnd}";
                    Logger.Error(ex, msg);
                    _errorTracker.TrackError(_user, msg);
                    continue;
                }
                finally
                {
                    // The advance sits in finally so that a failed batch, whose catch continues
                    // the loop, still moves on instead of retrying the same window forever.
                    iStart += 10;
                    iEnd += 10;
                }

                Logger.Trace($"Enumerating subfolder '{folder.DisplayName}' with items={folder.ItemCount}");
                foreach (var mailItem in mailItems)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Only Message items become scan items; other item kinds are traced and
                    // skipped.
                    if (!(mailItem is Message m))
                    {
                        Logger.Trace($"Item id={mailItem.Id} is not supported. Itemtype='{mailItem.GetType()}'");
                        continue;
                    }

                    if (!PstMigrationHelper.ItemIsValid(mailItem, _configuration))
                        continue;

                    // Drafts are excluded only when this folder's own type is exactly Draft.
                    if (!_configuration.PstAllowDrafts)
                        if (folderType == PstFolderType.Draft)
                            continue;
                    if (!MailFilter.CheckMailDateIsInRange(_configuration, mailItem.Id.ToString(), mailItem.Subject, mailItem.ClientSubmitTime))
                        continue;


                    yield return CreateEmailScanItem(m, folder, folderType);
                }
                // Runs after every batch, including batches whose items were all filtered out.
                MemoryUtils.FlushMemory(true);
            }

            System.Collections.Generic.IList<Folder> subFolders;
            try
            {
                // Subfolders are still read when some item batches failed; a failure here ends
                // only this folder's branch, and sibling folders continue.
                subFolders = folder.GetFolders();
            }
            catch (Exception ex)
            {
                string msg = $"Reading PST subfolders error: {folder.DisplayName}";
                Logger.Error(ex, msg);
                _errorTracker.TrackError(_user, msg);
                yield break;
            }


            foreach (Folder subfolder in subFolders)
            {
                // A child's type is derived from this folder's type, and this folder's type
                // becomes the child's parent type.
                foreach (EmailScanItem item in this.Find(subfolder, PstMigrationHelper.GetChildFolderType(folderType), folderPath, folderType, cancellationToken))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Each scan item carries exactly one folder label, built from the PST folder. IsDeleted
        /// covers DeletedItems and its subfolders, IsJunkMail covers only Junk, and
        /// IsSubFolderOfInbox covers only InboxMailSub.
        /// </summary>
        private EmailScanItem CreateEmailScanItem(Message item, Folder folder, PstFolderType folderType)
        {
            var bp = new EmailScanFolder
            {
                Key = folder.Id.ToString(),
                Name = folder.DisplayName,
                IsSubFolderOfInbox = folderType == PstFolderType.InboxMailSub,
                IsReserved = false
            };

            var m = new EmailScanItem
            {
                Date = item.ClientSubmitTime,
                HasAttachments = item.HasAttachment,
                IsDeleted = folderType == PstFolderType.DeletedItems || folderType == PstFolderType.DeletedItemsSub,
                IsJunkMail = folderType == PstFolderType.Junk,
                Size = item.Size,
                FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { bp }),
            };

            return m;
        }
    }
}
