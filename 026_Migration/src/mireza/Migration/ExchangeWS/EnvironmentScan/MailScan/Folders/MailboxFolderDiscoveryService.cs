/*
 * Lists the folders of one user's mailbox for a mail scan, with each folder classified by kind.
 * Find first looks up the IDs of six well-known folders and stores them in a dictionary. It then
 * walks the tree under the message folder root, page by page and depth first, and yields each
 * folder that holds items. The folder type is worked out from the parent's type and from that
 * dictionary. The dictionary is shared state: it must be filled before the walk begins, and the
 * walk begins only once the result is enumerated.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;
using PoweredBy.Localization.Official;
using System;
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    ///     Discovers mailbox folders
    /// </summary>
    public class MailboxFolderDiscoveryService : IExchangeFolderDiscoveryService
    {
        private static readonly Logger log = LogManager.GetLogger(strings.mbdi);

        private readonly ItemToScan user;
        private readonly IAuthenticatedService service;
        private readonly IUserErrorTracker errorTracker;
        private readonly Configuration configuration;

        private readonly string mailboxAddress;
        /// <summary>
        /// Maps a folder ID string to the type of one of the registered well-known folders. It is
        /// filled by RegisterStandardFolders and read by ResolveFolderType in its default case.
        /// </summary>
        private readonly IDictionary<string, ExchangeFolderType> standardFolderTypes;

        public MailboxFolderDiscoveryService(ItemToScan user, Configuration configuration, IAuthenticatedService
            service, IUserErrorTracker errorTracker)
        {
            this.user = user ?? throw new ArgumentNullException("user");
            this.configuration = configuration ?? throw new ArgumentNullException("configuration");
            this.service = service ?? throw new ArgumentNullException("service");
            this.errorTracker = errorTracker ?? throw new ArgumentNullException("errorTracker");

            // If ExportUserName is not already a valid email address, the address is built by
            // joining it with a separator string and the configured export domain.
            mailboxAddress = user.ExportUserName.IsValidEmail()
                ? user.ExportUserName
                : user.ExportUserName + strings.rtgc + configuration.ExchangeWsDomainNameExport;

            standardFolderTypes = new Dictionary<string, ExchangeFolderType>();
        }

        public virtual IEnumerable<ExchangeScanFolder> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// This is an iterator, so nothing is sent to the server until the caller starts
        /// enumerating. Cancellation is checked before each page request.
        /// </summary>
        public virtual IEnumerable<ExchangeScanFolder> Find(CancellationToken cancellationToken)
        {
            // This must run before the walk, because ResolveFolderType depends on the dictionary.
            // If Find is called a second time, Add throws on the existing keys; the exception is
            // caught and logged, and the earlier entries stay in place.
            RegisterStandardFolders(service);
            var rootFolderId = CreateStandardFolderId(Independentsoft.Exchange.StandardFolder.MessageFolderRoot);

            // The root is given the Root type, so its direct children go to the dictionary lookup
            // in ResolveFolderType.
            foreach (var folder in FindFolders(rootFolderId, strings.rtge, ExchangeFolderType.Root, service, cancellationToken))
            {
                yield return folder;
            }
        }

        private void RegisterStandardFolders(IAuthenticatedService authenticatedService)
        {
            RegisterStandardFolder(authenticatedService, Independentsoft.Exchange.StandardFolder.Inbox, ExchangeFolderType.Inbox);
            RegisterStandardFolder(authenticatedService, Independentsoft.Exchange.StandardFolder.SentItems, ExchangeFolderType.SentItems);
            RegisterStandardFolder(authenticatedService, Independentsoft.Exchange.StandardFolder.Drafts, ExchangeFolderType.Drafts);
            RegisterStandardFolder(authenticatedService, Independentsoft.Exchange.StandardFolder.Archive, ExchangeFolderType.Archive);
            RegisterStandardFolder(authenticatedService, Independentsoft.Exchange.StandardFolder.DeletedItems, ExchangeFolderType.DeletedItems);
            RegisterStandardFolder(authenticatedService, Independentsoft.Exchange.StandardFolder.JunkEmail, ExchangeFolderType.Junk);
        }

        private void RegisterStandardFolder(IAuthenticatedService authenticatedService, Independentsoft.Exchange.StandardFolder standardFolder,
            ExchangeFolderType folderType)
        {
            try
            {
                var folderId = CreateStandardFolderId(standardFolder);
                var folder = authenticatedService.GetFolder(folderId, new FolderShape(PropertyPathSets.GetFolderProperties()));
                // A folder that cannot be fetched is skipped, and its type is never registered.
                // Its children and the folder itself then resolve to Other.
                if (folder != null)
                {
                    standardFolderTypes.Add(folder.FolderId.Id, folderType);
                }
            }
            catch (Exception exception)
            {
                log.Debug(exception, strings.rtgf, standardFolder);
            }
        }

        private IEnumerable<ExchangeScanFolder> FindFolders(FolderId folderId, string folderName,
            ExchangeFolderType
                parentFolderType, IAuthenticatedService authenticatedService, CancellationToken cancellationToken)
        {
            // One page view is reused for every request at this level. Only its Offset moves
            // forward, in steps of at most 200 entries.
            var pageView = new IndexedPageView
            {
                MaxEntriesReturned = 200
            };

            var done = false;

            while (!done)
            {
                cancellationToken.ThrowIfCancellationRequested();

                FindFolderResponse response;
                try
                {
                    log.Debug(strings.rtgd, folderName);
                    response = authenticatedService.FindFolder(folderId, pageView, FolderQueryTraversal.Shallow);
                }
                catch (Exception exception)
                {
                    // A failed request is recorded against the user and ends only this folder's
                    // branch. The caller's loop over sibling folders carries on.
                    var message = strings.tnaf + folderName + strings.cmgk;
                    log.Error(exception, message);
                    errorTracker.TrackError(user, message, true);
                    yield break;
                }

                if (response == null)
                {
                    log.Warn(strings.cmfk, folderName);
                    break;
                }

                log.Debug<int, string, int>(strings.cbpi, response.Folders.Count, folderName, pageView.Offset);

                foreach (var f in response.Folders)
                {
                    var folderType = ResolveFolderType(f, parentFolderType);
                    // Only folders that hold items are yielded. Recursion below still runs for
                    // empty folders, so items in nested folders are still found.
                    if (f.TotalCount > 0)
                    {
                        log.Trace(strings.rtgi, f.DisplayName);

                        yield return new ExchangeScanFolder(f, folderType);
                    }

                    foreach (var subFolder in FindFolders(f.FolderId, f.DisplayName, folderType, authenticatedService, cancellationToken))
                    {
                        yield return subFolder;
                    }
                }

                // The loop stops when the server reports the last item of the range or returns an
                // empty page. This guards against looping forever on a server that never sets that
                // flag.
                done = response.IncludesLastItemInRange || response.Folders.Count == 0;
                pageView.Offset = response.IndexedPagingOffset;
            }
        }

        private ExchangeFolderType ResolveFolderType(Independentsoft.Exchange.Folder folder, ExchangeFolderType parentFolderType)
        {
            // The parent's type decides first. For example, a folder under Inbox becomes
            // SubFolderOfInbox, and so does every folder below it. Children of Drafts, Archive or
            // Junk fall through to the dictionary lookup and usually become Other.
            switch (parentFolderType)
            {
                case ExchangeFolderType.PublicFolder:
                    return ExchangeFolderType.PublicFolder;

                case ExchangeFolderType.SubFolderOfInbox:
                case ExchangeFolderType.Inbox:
                    return ExchangeFolderType.SubFolderOfInbox;

                case ExchangeFolderType.SentItems:
                case ExchangeFolderType.SubFolderOfSentItems:
                    return ExchangeFolderType.SubFolderOfSentItems;

                case ExchangeFolderType.DeletedItems:
                case ExchangeFolderType.SubFolderOfDeletedItems:
                    return ExchangeFolderType.SubFolderOfDeletedItems;

                default:
                    return !standardFolderTypes.ContainsKey(folder.FolderId.Id) ? ExchangeFolderType.Other : standardFolderTypes[folder.FolderId.Id];
            }
        }

        private StandardFolderId CreateStandardFolderId(Independentsoft.Exchange.StandardFolder standardFolder)
        {
            // When an address is known, the ID points at that mailbox. Otherwise it refers to the
            // mailbox of the authenticated account.
            return !string.IsNullOrEmpty(mailboxAddress)
                ? new StandardFolderId(standardFolder, new Mailbox(mailboxAddress))
                : new StandardFolderId(standardFolder);
        }
    }
}
