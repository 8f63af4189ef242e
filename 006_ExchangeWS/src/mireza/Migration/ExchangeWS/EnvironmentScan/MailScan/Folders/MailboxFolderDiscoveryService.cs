using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    /// Yields the mailbox folder tree lazily, so nothing is queried until the caller starts
    /// enumerating and each page is requested only when the previous one is consumed.
    /// </summary>
    public class MailboxFolderDiscoveryService : IExchangeFolderDiscoveryService, IMailItemDiscoveryService<ExchangeScanFolder>
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(MailboxFolderDiscoveryService));

        private readonly ItemToScan _item;
        private readonly Service _service;
        private readonly IUserErrorTracker _usrErrTracker;
        private readonly Core.Configuration _config;
        private readonly string strShortENm;
        private readonly IDictionary<string, ExchangeFolderType> DictSpFldr;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailboxFolderDiscoveryService"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="service">The service.</param>
        /// <param name="errorTracker">The error tracker.</param>
        public MailboxFolderDiscoveryService(ItemToScan user, Core.Configuration configuration, Service service, IUserErrorTracker errorTracker)
        {
            this._item = user ?? throw new ArgumentNullException(nameof(user));
            this._config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this._service = service ?? throw new ArgumentNullException(nameof(service));
            this._usrErrTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
            this.strShortENm = (!Common.StringUtil.IsValidEmail(user.ExportUserName))
                ? user.ExportUserName + "@" + configuration.ExchangeWsDomainNameExport
                : user.ExportUserName;
            // Maps a special folder id to its type. It is filled on every call to Find, so a
            // second enumeration of the same instance would add the same ids again.
            this.DictSpFldr = new Dictionary<string, ExchangeFolderType>();

        }

        /// <summary>
        /// Finds the folders in the provided mail account.
        /// </summary>
        /// <returns>IEnumerable&lt;ExchangeScanFolder&gt;.</returns>
        public virtual IEnumerable<ExchangeScanFolder> Find()
        {
            // Passes a token that is never cancelled, so this overload can only stop on a query
            // failure or the end of the tree.
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// Finds the folders in the provided mail account.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>IEnumerable&lt;Folder&gt;.</returns>
        public virtual IEnumerable<ExchangeScanFolder> Find(CancellationToken cancellationToken)
        {
            // Collect Inbox, SentItems, Drafts, DeletedItems, Archive, Junk Folder ids;
            // So we can classify them later on
            InitSpFolderCollection(this._service);

            //Recursive Loop to get all folders and sub-folder from MailBox.
            StandardFolderId folderId = GetFolderId(StandardFolder.MailBoxRoot);

            // The root is passed as Root, which falls to the default branch of the type lookup, so
            // its direct children are matched against the special folder ids.
            foreach (ExchangeScanFolder item in FindFolderRecursive(folderId, "Mailbox", ExchangeFolderType.Root, this._service, cancellationToken))
            {
                yield return item;
            }
        }

        #region PRIVATE METHODS

        /// <summary>
        /// Collects the ids of the special folders of the target user's mailbox.
        /// </summary>
        /// <param name="service"></param>
        private void InitSpFolderCollection(Service service)
        {
            //Get Inbox special Folder
            GetSpecialFolderJSON(service, StandardFolder.Inbox, ExchangeFolderType.Inbox);

            //Get SentItems special Folder
            GetSpecialFolderJSON(service, StandardFolder.SentItems, ExchangeFolderType.SentItems);

            //Get Drafts special Folder
            GetSpecialFolderJSON(service, StandardFolder.Drafts, ExchangeFolderType.Drafts);

            //Get Archive special Folder
            GetSpecialFolderJSON(service, StandardFolder.Archive, ExchangeFolderType.Archive);

            //Get DeletedItems special - Trash Folder
            GetSpecialFolderJSON(service, StandardFolder.DeletedItems, ExchangeFolderType.DeletedItems);

            //Get Junk special Folder;  
            GetSpecialFolderJSON(service, StandardFolder.JunkEmail, ExchangeFolderType.Junk);
        }

        /// <summary>
        /// Gets the folder from Service Query and Adds into Folder Collection.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="sf">The sf.</param>
        /// <param name="eft">The eft.</param>
        private void GetSpecialFolderJSON(Service service, StandardFolder sf, ExchangeFolderType eft)
        {
            // A special folder that is missing or cannot be read is only logged at debug level; it
            // is not classified, and its subfolders end up typed Other.
            try
            {
                StandardFolderId folderId = GetFolderId(sf);

                // Add throws on a duplicate id; the catch below swallows that as well, so the
                // first folder type registered for an id wins.
                Folder folder = service.GetFolder(folderId, new FolderShape(PropertyPathCatalog.GetFolderDefaultPaths()));

                if (folder != null)
                {
                    //Adds to Exchange Special folder Collection
                    this.DictSpFldr.Add(folder.FolderId.Id, eft);
                }
            }
            catch (Exception exc)
            {
                ////log if folder doen't exist or any access issue occurs for the mailbox with respective permissions
                MailboxFolderDiscoveryService.logger.Debug(exc, "Exchange special folder doen't exist => " + sf);
            }
        }


        /// <summary>
        /// Return IEnumerable object containing folder and its sub for given base folder
        /// </summary>
        /// <param name="baseFolderId">Base Folder ID</param>
        /// <param name="service"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>Recursive Method which return IEnumerable of Folder object with its folder type resolved</remarks>
        private IEnumerable<ExchangeScanFolder> FindFolderRecursive(FolderId baseFolderId, string ParentFolderPath, ExchangeFolderType ParentFldrType, Service service, CancellationToken cancellationToken)
        {
            //Initialize to Max value
            IndexedPageView pageView = new IndexedPageView
            {
                MaxEntriesReturned = 200
            };
            bool moreFolders;

            // Cancellation is checked once per page, and again in every nested call, so a cancel
            // request stops the walk before the next server query.
            do
            {
                //We use the cancellation token to throw OperationCanceledException, if requested.
                cancellationToken.ThrowIfCancellationRequested();

                //Folder Failure should not impact Other Folder:
                FindFolderResponse findFolderResponse;
                try
                {
                    MailboxFolderDiscoveryService.logger.Debug("Get SubFolder from Exchange for => " + ParentFolderPath + " , Folder with Offset => ");
                    findFolderResponse = service.FindFolder(baseFolderId, pageView, FolderQueryTraversal.Shallow);
                }
                catch (Exception exc)
                {
                    //Track Error if any Folder failed.
                    string strErrMsg = "SubFolder Query failed in Exchange for = " + ParentFolderPath + " and skipped with offset = ";

                    MailboxFolderDiscoveryService.logger.Error(exc, strErrMsg);

                    //Add to Report:
                    this._usrErrTracker.TrackError(this._item, strErrMsg);

                    // A failed page ends this branch only. Folders already yielded stay yielded,
                    // later pages of this parent are skipped, and sibling branches continue.
                    yield break;
                }

                if (findFolderResponse == null)
                {
                    MailboxFolderDiscoveryService.logger.Warn($"Empty ExchangeFolder Response excecution skipped for baseFoder: {ParentFolderPath}");
                    yield break;
                }

                MailboxFolderDiscoveryService.logger.Debug($"[FindFolderResponse] -> Found {findFolderResponse.Folders.Count} for => {ParentFolderPath}, current Offset = {pageView.Offset}");

                //Loop Folder and SubFolder then return IEumerable<Folder>
                for (int iFldrIndex = 0; iFldrIndex < findFolderResponse.Folders.Count; iFldrIndex++)
                {
                    Folder f = findFolderResponse.Folders[iFldrIndex];

                    // The type is worked out before the item count check, so even an empty folder
                    // passes its type down to its subfolders.
                    ExchangeFolderType ParentFldrTypeCurrent = ParentFLdrTypeDiscover(f, ParentFldrType);

                    //Return the Folder only if it has items.
                    if (f.TotalCount > 0)
                    {
                        MailboxFolderDiscoveryService.logger.Trace("ProcessingFolder=[" + f.DisplayName + "] and Item Count = ");

                        // Only folders holding items are reported, but the walk goes into every
                        // subfolder either way, because an empty folder can still have subfolders
                        // that hold items.
                        yield return new ExchangeScanFolder(f, ParentFldrTypeCurrent);

                        ////Now get SubFolder for the current folder
                        foreach (ExchangeScanFolder item in FindFolderRecursive(f.FolderId, f.DisplayName, ParentFldrTypeCurrent, service, cancellationToken))
                            yield return item;

                    }
                    else
                    {
                        //Get SubFolder for folder even if parent has no item.
                        foreach (ExchangeScanFolder item in FindFolderRecursive(f.FolderId, f.DisplayName, ParentFldrTypeCurrent, service, cancellationToken))
                            yield return item;
                    }
                }

                //Set the break condition once Target Exchange returned the last sub folder of the range.
                moreFolders = (findFolderResponse.IncludesLastItemInRange || findFolderResponse.Folders.Count == 0);

                //IndexedPageView.IndexedPagingOffset to get more data
                pageView.Offset = findFolderResponse.IndexedPagingOffset;

            } while (!moreFolders);

        }

        /// <summary>
        /// Parents the FLDR type.
        /// </summary>
        /// <param name="f">The f.</param>
        /// <param name="ParentFldrType">Type of the parent FLDR.</param>
        private ExchangeFolderType ParentFLdrTypeDiscover(Folder f, ExchangeFolderType ParentFldrType)
        {
            ExchangeFolderType FldrType;

            // Below Inbox, Sent Items, Deleted Items or a public folder, the parent type is
            // inherited at any depth, so Inbox/A/B is SubFolderOfInbox. Below Drafts, Archive,
            // Junk or Other, each child is looked up by id again.
            switch (ParentFldrType)
            {
                //Parent is Public Folder SubFolder
                case ExchangeFolderType.PublicFolder:
                    FldrType = ExchangeFolderType.PublicFolder;
                    break;
                //Parent is SpecialFolder Inbox or its subfolder
                case ExchangeFolderType.Inbox:
                case ExchangeFolderType.SubFolderOfInbox:
                    FldrType = ExchangeFolderType.SubFolderOfInbox;
                    break;
                //Parent is SpecialFolder SEntItems or its subfolder
                case ExchangeFolderType.SentItems:
                case ExchangeFolderType.SubFolderOfSentItems:
                    FldrType = ExchangeFolderType.SubFolderOfSentItems;
                    break;
                //Parent is SpecialFolder DeleteItems or its subfolder
                case ExchangeFolderType.DeletedItems:
                case ExchangeFolderType.SubFolderOfDeletedItems:
                    FldrType = ExchangeFolderType.SubFolderOfDeletedItems;
                    break;

                //Rest of the folder will be discovered- and if matching, will be set as special/user folder
                default:
                    // An id not found among the special folders becomes Other.
                    FldrType = (this.DictSpFldr.ContainsKey(f.FolderId.Id)) ? this.DictSpFldr[f.FolderId.Id] : ExchangeFolderType.Other;
                    break;
            }

            return FldrType;
        }

        /// <summary>
        /// Gets the folder identifier for the standard folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>StandardFolderId.</returns>
        private StandardFolderId GetFolderId(StandardFolder folder)
        {
            //MailboxFolderDiscovery is tightly coupled to Domain User. so setting mail box of other user is quiet transparent here:
            if (!string.IsNullOrEmpty(this.strShortENm))
            {
                // When a mailbox is given, the folder id points at that user's mailbox and not the
                // mailbox of the signed-in account. Since the constructor always builds an
                // address, this branch is the one taken.
                return new StandardFolderId(folder, new Mailbox(this.strShortENm));
            }

            return new StandardFolderId(folder);
        }

        #endregion
    }
}
