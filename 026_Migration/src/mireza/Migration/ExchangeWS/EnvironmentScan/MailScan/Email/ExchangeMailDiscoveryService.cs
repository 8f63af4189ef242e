/*
 * Lists the email messages in one Exchange mailbox or public folder through an authenticated web
 * service and turns each into an EmailScanItem for the environment scan. The constructor keeps
 * only the folders of the email class and builds case-insensitive wildcard include and exclude
 * patterns over item classes from configuration. Find walks each folder the configuration allows,
 * pages through FindItem results 200 at a time, and yields the converted messages lazily. If a
 * page fails, a user-level error is recorded and that folder is abandoned. The other methods query
 * the mailbox type, whether an archive exists and attachment sizes, and they log failures and
 * return empty defaults.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using mireza.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using mireza.Migration.ExchangeWS;
using WildcardRegex = global::mireza.Common.WildcardRegex;
using mireza.Common;
using AttachmentInfo = Independentsoft.Exchange.AttachmentInfo;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Email
{
    public class ExchangeMailDiscoveryService : IEmailDiscoveryService, IMailItemDiscoveryService<EmailScanItem>
    {
        private static readonly Logger log = LogManager.GetLogger("Discovery");
        private readonly ItemToScan user;
        private readonly Core.Configuration config;
        private readonly IAuthenticatedService service;
        private readonly IList<ExchangeScanFolder> folders;
        private readonly List<mireza.Common.WildcardRegex> includedItemTypes;
        private readonly List<mireza.Common.WildcardRegex> excludedItemTypes;
        private readonly IUserErrorTracker tracker;

        public ExchangeMailDiscoveryService(ItemToScan user, Core.Configuration configuration, IAuthenticatedService service, IList<ExchangeScanFolder> folders, IUserErrorTracker errorTracker)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            // Filtering here means folders of any other class never reach Find. A null list
            // throws, while an empty result is accepted and makes Find yield nothing.
            this.folders = folders?.Where(v => v.Class == ExchangeFolderClass.Email)?.ToList() ?? throw new ArgumentNullException(nameof(folders));

            // Each pattern is matched against an item's ItemClass ignoring case. With an empty
            // include list, every item is rejected in Item2EmailScanItem.
            this.includedItemTypes = configuration.ExchangeWsIncludedItemTypes.Select(v => new WildcardRegex(v, RegexOptions.IgnoreCase)).ToList();
            this.excludedItemTypes = configuration.ExchangeWsExcludedItemTypes.Select(v => new WildcardRegex(v, RegexOptions.IgnoreCase)).ToList();
            this.tracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        #region IEmailDiscoveryService

        public IEnumerable<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// As an iterator, none of this body runs until enumeration starts. Cancellation is checked
        /// once up front and once per folder, not between pages of the same folder.
        /// </summary>
        public virtual IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.folders.Any())
            {
                log.Debug("No folders found for user ({0})", this.user);
                yield break;
            }

            foreach (var folder in folders)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!ExchangeFolderHelper.ShouldMigrateFolder(this.config, folder.ToBasicFolderType(), folder.Name))
                {
                    log.Debug("Skipping folder ({0})", folder.Name);
                    continue;
                }

                var moreResults = false;
                // A new page view is made for each folder, so paging starts over for every folder.
                var pageView = new IndexedPageView { MaxEntriesReturned = 200 };
                do
                {
                    FindItemResponse response;
                    try
                    {
                        log.Debug("Fetching next emails batch ({0} items maximum) from folder {1} for user ({2})", pageView.MaxEntriesReturned, folder.Name, this.user);

                        var id = new FolderId(folder.Id);
                        // The configured restriction is applied by the server, and only summary
                        // properties are requested, which keeps pages small.
                        response =  this.service.FindItem(id, PropertyPathSets.GetItemSummaryProperties(), this.config.ToEmailRestriction(), pageView);

                        log.Debug("Fetched {0} emails from folder {1} for user ({2}) starting at ({3})", response.Items.Count, folder.Name, this.user, pageView.Offset);
                    }
                    catch (Exception e)
                    {
                        // The text names the folder, the user and the page offset, so the log and
                        // the tracker show which page failed.
                        var itemName = string.Format("\"{0}\" for user ({1}) with offset ({2})", folder, this.user, pageView.Offset);
                        log.Error(e, itemName);

                        this.tracker.TrackError(this.user, itemName, true);

                        //IMPORTANT: we move to the user error tracker, because it does not make sense to track every folder that contains errors (because we can"t access it).
                        // The right thing is to track and stop the export of the user because it has folders that are not accessible.
                        break;
                    }

                    // Items rejected by type, or that are not messages, come back null and are
                    // dropped, so a page can yield fewer items than Items.Count.
                    for (var index = 0; index < response.Items.Count; index++)
                    {

                        #region YIELD

                        var scanItem = Item2EmailScanItem(response.Items[index], folder);
                        if (scanItem == null) continue;

                        yield return scanItem;

                        #endregion
                    }

                    //EWS doesn't have any property as TotalCount (es.GW) that's why it fetches all emails in the folder even just 10.
                    // That's the reason that we use the property `includesLastItemInRange` to validate if we reached the end of the folder or not.
                    // On the other hand, the `includesLastItemInRange` it is true when the number of result is lower than MaxEntriesReturned.
                    // That's the reason that we validate to the cases when Items count is equal to 0 and when `includesLastItemInRange` it is true.
                    // https://stackoverflow.com/questions/22897828/ews-order-to-paging-incremential-messages
                    moreResults = !response.IncludesLastItemInRange && response.Items.Count != 0;

                    // Example: the first page of 200 items is not the last, so the offset moves to
                    // the value the server returned and the loop repeats. A later page of 37 items
                    // with IncludesLastItemInRange set ends the folder.
                    pageView.Offset = response.IndexedPagingOffset;
                }
                while (moreResults);
            }


        }

        private EmailScanItem Item2EmailScanItem(Item item, ExchangeScanFolder folder)
        {

            // An item must match at least one include pattern and no exclude pattern, so an
            // exclusion wins. For example, with include "*" and an exclude pattern matching a
            // given class, items of that class are logged and skipped.
            if (!includedItemTypes.Any(v => v.IsMatch(item.ItemClass)) || excludedItemTypes.Any(v => v.IsMatch(item.ItemClass)))
            {
                log.Warn("Exchange item skipped ({0}) with type ({1})", item.Subject ?? "[Unknown]", item.ItemClass);
                return null;
            }

            // Items that pass the type filter but are not Message objects are dropped silently,
            // with no warning logged.
            var itemDelegate = item as Message;
            if (itemDelegate == null)
                return default;

            // Each item gets exactly one folder label, built from the folder it was found in, and
            // IsReserved is always false here.
            var ex = new EmailScanFolder
            {
                Key = folder.Id,
                Name = folder.Name,
                IsSubFolderOfInbox = folder.Type == ExchangeFolderType.SubFolderOfInbox,
                IsReserved = false,
            };
            // Drafts take their creation time because they carry no received time. The archive,
            // deleted, junk and public flags come only from the folder's type. ItemID holds the
            // Exchange item id only when the message has attachments and is empty otherwise; that
            // id is what GetAttachmentSize expects.
            var toReturn = new EmailScanItem
            {
                Date = itemDelegate.IsDraft ? itemDelegate.CreatedTime : itemDelegate.ReceivedTime,
                HasAttachments = itemDelegate.HasAttachments,
                IsArchived = folder.Type == ExchangeFolderType.Archive,
                IsDeleted = folder.Type == ExchangeFolderType.DeletedItems,
                IsJunkMail = folder.Type == ExchangeFolderType.Junk,
                IsFromPublicFolder = folder.Type == ExchangeFolderType.PublicFolder,
                Size = itemDelegate.Size,
                FoldersOrLabels = new HashSet<Core.EnvironmentScan.MailScan.Email.EmailScanFolder>(new Core.EnvironmentScan.MailScan.Email.EmailScanFolder[]{ex}),
                ItemID = itemDelegate.HasAttachments ? itemDelegate.ItemId.Id : string.Empty,
            };

            return toReturn;
        }

        /// <summary>
        /// Builds an address from the export user name and the configured domain, resolves it
        /// against Active Directory and returns the first resolution's mailbox type as text. It
        /// returns an empty string when nothing resolves or when any exception occurs.
        /// </summary>
        public string GetMailboxType()
        {
            var asUserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(this.user.ExportUserName, this.config.ExchangeWsDomainName, false);
            try
            {
                var response = this.service.ResolveNames(asUserEmail, true, ResolveNamesSearchScope.ActiveDirectory);
                if (response == null || !response.Resolutions.Any())
                {
                    return string.Empty;
                }

                return response.Resolutions.FirstOrDefault().Mailbox.Type.ToString();
            }
            catch (Exception e)
            {
                log.Error(e, "Fail to GetMailboxType for user ({0})", asUserEmail);
            }

            return string.Empty;
        }

        /// <summary>
        /// An archive counts as present when at least one folder is found under the archive root.
        /// Any exception is logged and reported as false.
        /// </summary>
        public bool HasArchiveMailbox()
        {
            try
            {
                var response = this.service.FindFolder(StandardFolder.ArchiveMessageFolderRoot);
                if (response != null && response.Folders.Any())
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                log.Error(e, "Fail to HasArchiveMailbox for user ({0})", AsUserEmailHelper.ImportExportAsEmailAddress(this.user.ExportUserName, this.config.ExchangeWsDomainName, false));
            }

            return false;
        }

        /// <summary>
        /// Fetches the item and adds up the Size of all its attachments. A null item logs a warning
        /// and an exception logs an error, and both return 0, so 0 also covers failure.
        /// </summary>
        public long GetAttachmentSize(string itemId)
        {
            try
            {
                 var id = new ItemId() { Id = itemId };
                var item = this.service.GetItem(id);
                if (item != null)
                {
                    return item.Attachments.Sum(v => v.Size);
                }
                else
                {
                    log.Warn("No items returned when attempting to GetAttachmentSize for user '{0}'", AsUserEmailHelper.ImportExportAsEmailAddress(this.user.ExportUserName, this.config.ExchangeWsDomainName, false));
                    return 0L;
                }
                

            }
            catch (Exception e)
            {
                log.Error(e, "Fail to GetAttachmentSize for user ({0})", AsUserEmailHelper.ImportExportAsEmailAddress(this.user.ExportUserName, this.config.ExchangeWsDomainName, false));
            }
            return 0L;
        }

        #endregion IEmailDiscoveryService
    }
}
