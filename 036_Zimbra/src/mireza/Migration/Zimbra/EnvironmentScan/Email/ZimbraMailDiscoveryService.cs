/*
 * Lists a user's mail items for an environment scan by paging through a given set of Zimbra
 * folders with a date-bounded search and turning each returned item into a scan record with its
 * date, size and one folder entry. Find is a lazy iterator, so no folder is queried until the
 * caller enumerates it, and folders are handled one at a time in list order. A read error is
 * logged and reported to the error tracker for the user, then that folder is abandoned and the
 * next one is tried.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using MelveVia.Grpc.Common.Models;

using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

using NLog;

namespace mireza.Migration.Zimbra.EnvironmentScan.Email
{
    public class ZimbraMailDiscoveryService
        : IZimbraMailDiscoveryService
    {
        readonly ItemToScan user;
        readonly ZimbraService zimbraService;
        readonly IList<ZimbraFolder> folders;
        readonly Configuration configuration;
        readonly IUserErrorTracker errorTracker;

        /// <summary>
        /// All five dependencies are required; a null argument throws ArgumentNullException here
        /// rather than failing during enumeration.
        /// </summary>
        public ZimbraMailDiscoveryService(ItemToScan user, ZimbraService service, IList<ZimbraFolder> folders, Configuration configuration, IUserErrorTracker errorTracker)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.zimbraService = service ?? throw new ArgumentNullException(nameof(service));
            this.folders = folders ?? throw new ArgumentNullException(nameof(folders));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        private static readonly Logger logger = LogManager.GetLogger("ZimbraEnvironmentScan");

        public IEnumerable<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            foreach (var zimbraFolder in folders)
            {
                // Cancellation is checked once per folder, so a request made partway through a
                // folder takes effect only when the next folder starts.
                cancellationToken.ThrowIfCancellationRequested();

                string zimbraQuery;

                var folderName = string.IsNullOrEmpty(zimbraFolder.Name) ? zimbraFolder.FolderType.ToString() : zimbraFolder.Name;

                logger.Debug($@"Finding items for folder path: {folderName}");

                // When incoming-mail folders are disabled, folders owned by anyone other than the
                // export user are skipped entirely, including the memory flush at the end of the
                // loop.
                if (!configuration.ZimbraIncomingMailFolders && !zimbraFolder.IsOwnedBy(user.ExportUserName))
                {
                    logger.Debug($@"Exclude Folder {zimbraFolder.Name} cause zimbraIncomingMail is false and owner is not the exportusername");
                    continue;
                }

                var hasMore = true;
                var offset = 0;

                while (hasMore)
                {
                    // The configured range is widened by one day on each side, so a from date of
                    // day N becomes after: day N-1 and a to date of day M becomes before: day M+1,
                    // both in dd MMM yyyy form.
                    zimbraQuery = @"in:" + zimbraFolder.FolderId + @" after:" + configuration.EmailFromDate.AddDays(-1).ToZimbraDateString() + @" before:" + configuration.EmailToDate.AddDays(1).ToZimbraDateString();

                    IEnumerable<ZimbraItem> items = null;

                    try
                    {
                        items = zimbraFolder.GetItems(zimbraService, offset, 0, 0, zimbraQuery, ref hasMore);
                    }
                    catch (Exception ex)
                    {
                        var logMessage = $@"Error reading folder items folder '{folderName}': {ex.Message}";
                        logger.Error(logMessage);
                        errorTracker.TrackError(user, logMessage, true);
                    }


                    // Items stays null when GetItems throws, so a failed page ends this folder
                    // after the error is tracked, while items from earlier pages have already been
                    // yielded.
                    if (items == null) { break; }

                    foreach (var item in items)
                    {
                        var emailItem = GenerateEmailScanItem(item, zimbraFolder);

                        yield return emailItem;
                    }

                    offset += 25;
                }

                // force garbage collection
                MemoryUtils.FlushMemory(true);
            }
        }

        private EmailScanItem GenerateEmailScanItem(ZimbraItem zimbraItem, ZimbraFolder zimbraFolder)
        {
            // Each item is tagged with exactly one folder; IsSubFolderOfInbox is true only for the
            // Inbox folder type itself, and IsShared is the inverse of ownership by the export
            // user.
            var folder = new EmailScanFolder()
            {
                Key = zimbraFolder.FolderId,
                Name = zimbraFolder.Path,
                IsSubFolderOfInbox = zimbraFolder.FolderType.Equals(BasicFolderType.Inbox),
                IsReserved = false,
                IsShared = !zimbraFolder.IsOwnedBy(user.ExportUserName)
            };

            var item = new EmailScanItem()
            {
                Date = zimbraItem.Date,
                FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { folder }),
                Size = zimbraItem.Size
            };

            return item;
        }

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
