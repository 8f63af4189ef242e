/*
 * Turns a user's selected Zimbra folders into a lazily produced stream of email scan items, one
 * for each message found in the configured date range. Find walks the folders in order and skips
 * those the user does not own, unless incoming shared folders are enabled. It pages through each
 * remaining folder with ZimbraFolder.GetItems, using a date-bounded search query. CreateEmailItem
 * reduces each returned item to its date, its size and a single folder descriptor. Because Find is
 * an iterator, no server call and no cancellation check happens until the caller enumerates the
 * result, although the constructor rejects null arguments at once.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;

namespace mireza.Migration.Zimbra.EnvironmentScan.Email
{
    public class ZimbraMailDiscoveryService : IZimbraMailDiscoveryService
    {
        private readonly ItemToScan _user;
        private readonly ZimbraService _service;
        private readonly IList<ZimbraFolder> _folders;
        private readonly Configuration _configuration;
        private readonly IUserErrorTracker _errorTracker;

        public ZimbraMailDiscoveryService(ItemToScan user, ZimbraService service,
            IList<ZimbraFolder> folders,
            Configuration configuration, IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _folders = folders ?? throw new ArgumentNullException(nameof(folders));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public IEnumerable<EmailScanItem> Find() => Find(CancellationToken.None);

        /// <summary>
        /// When fetching one folder fails, the error is logged and recorded against the user, and
        /// only that folder's paging stops; the loop then moves on to the next folder. Cancellation
        /// is checked once per folder, not between pages.
        /// </summary>
        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            foreach (var folder in _folders)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A folder without a name is reported by its folder type instead.
                var folderName = string.IsNullOrEmpty(folder.Name) ? folder.FolderType.ToString() : folder.Name;
                Logger.Debug("Getting folder contents - " + folderName);

                // A folder is skipped only when both hold: shared incoming folders are disabled
                // and the user does not own the folder.
                if (!_configuration.ZimbraIncomingMailFolders && !folder.IsOwnedBy(_user.ExportUserName))
                {
                    Logger.Debug("Skipping folder as it's not owned by user: " + folder.Name);
                    continue;
                }

                var moreSoItems = true;
                var startIndex = 0;
                while (moreSoItems)
                {
                    // The range is widened by one day on each side of the configured From and To
                    // dates before each is formatted as yyyy/MM/dd.
                    var query = $"in:{folder.FolderId} after:\"{_configuration.EmailFromDate.AddDays(-1).ToZimbraDateString()}\" before:\"{_configuration.EmailToDate.AddDays(1).ToZimbraDateString()}\"";
                    IEnumerable<ZimbraItem> soItems = null;
                    try
                    {
                        // Passing zero for both auth and session ids makes GetItems take its
                        // CreateAccount branch. GetItems updates moreSoItems from the response's
                        // more attribute, and a false value ends the paging loop.
                        soItems = folder.GetItems(_service, startIndex, 0, 0, query, ref moreSoItems);
                    }
                    catch (Exception e)
                    {
                        var message = $"Failed to get folder {folderName} contents. Error: {e.Message}";
                        Logger.Error(message);
                        _errorTracker.TrackError(_user, message);
                        break;
                    }

                    if (soItems is null)
                    {
                        break;
                    }

                    foreach (var so in soItems)
                    {
                        var emailItem = CreateEmailItem(so, folder);
                        yield return emailItem;
                    }
                    // get next page
                    startIndex += 25;
                }

                // Runs after every folder that was not skipped, whether its paging finished or
                // stopped on an error.
                MemoryUtils.FlushMemory(true);
            }
        }

        /// <summary>
        /// Each item is tied to exactly one folder. IsShared is the inverse of ownership,
        /// IsSubFolderOfInbox is true only for the Inbox folder type itself, and IsReserved is
        /// always false.
        /// </summary>
        private EmailScanItem CreateEmailItem(ZimbraItem item, ZimbraFolder folder)
        {
            var folderInfo = new EmailScanFolder()
            {
                Key = folder.FolderId,
                Name = folder.Path,
                IsSubFolderOfInbox = folder.FolderType.Equals(BasicFolderType.Inbox),
                IsReserved = false,
                IsShared = !folder.IsOwnedBy(_user.ExportUserName)
            };

            var result = new EmailScanItem
            {
                Date = item.Date,
                FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { folderInfo }),
                Size = item.Size,
            };

            return result;
        }
    }
}
