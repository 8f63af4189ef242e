/*
 * Lists every public folder in the tree, together with its path. Find fetches the public folders
 * root, using the delegation mailbox when one is given. FindChildFolders then recurses depth first
 * and yields each folder before its children, whether or not the folder holds items. Each path is
 * built by joining the parent's path, a separator string and the folder's display name. All of
 * this runs lazily, when the result is enumerated.
 */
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
    ///     Discovery public folders
    /// </summary>
    public class PublicFolderDiscoveryService : IExchangeFolderDiscoveryService
    {
        private static readonly Logger log = LogManager.GetLogger(strings.etrh);

        private readonly string delegationEmail;
        private readonly IAuthenticatedService service;
        private readonly int pageSize;

        #region Constructors

        /// <summary>
        /// The page size defaults to 50 entries when no value is given.
        /// </summary>
        public PublicFolderDiscoveryService(IAuthenticatedService service, int pageSize = 50)
        {
            this.service = service ?? throw new ArgumentNullException(strings.mare);
            this.pageSize = pageSize;
        }

        public PublicFolderDiscoveryService(IAuthenticatedService service, string delegationEmail,
            int pageSize = 50) : this(service, pageSize)
        {
            // If this is null or empty, Find reads the root of the authenticated account instead
            // of the root of this mailbox.
            this.delegationEmail = delegationEmail;
        }

        #endregion

        public IEnumerable<ExchangeScanFolder> Find()
        {
            return Find(CancellationToken.None);
        }

        public IEnumerable<ExchangeScanFolder> Find(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Folder rootFolder;
            try
            {
                log.Debug(strings.mard);

                StandardFolderId f = string.IsNullOrEmpty(delegationEmail)
                    ? new StandardFolderId(StandardFolder.PublicFoldersRoot)
                    : new StandardFolderId(StandardFolder.PublicFoldersRoot, new Mailbox(delegationEmail));

                rootFolder = service.GetFolder(f, FolderPropertyPath.AllPropertyPaths);
            }
            catch (Exception exception)
            {
                // A failure to fetch the root is logged, and the sequence then ends empty without
                // an exception.
                log.Error(exception, strings.maef);
                yield break;
            }

            if (rootFolder == null)
            {
                log.Warn(strings.marg);
                yield break;
            }

            // An empty path marks the top level. FindChildFolders uses this to warn when the root
            // has no children and to leave out the leading separator.
            foreach (var f in FindChildFolders(service, rootFolder.FolderId, cancellationToken, string.Empty))
            {
                yield return f;
            }
        }

        internal IEnumerable<ExchangeScanFolder> FindChildFolders(IAuthenticatedService service, FolderId folderId,
            CancellationToken cancellationToken, string parentPath)
        {
            cancellationToken.ThrowIfCancellationRequested();

            FindFolderResponse folders;
            try
            {
                // Each level makes a single request with no paging. A failure is logged and ends
                // only this branch, so sibling folders are still listed.
                folders = service.FindFolder(folderId);
            }
            catch (Exception exception)
            {
                log.Error(exception, strings.maeh, folderId.Id);
                yield break;
            }

            if (string.IsNullOrEmpty(parentPath) && folders.Folders.Count == 0)
            {
                log.Warn(strings.mari);
                yield break;
            }

            foreach (var folder in folders.Folders)
            {
                // For example, a root child "Sales" gets the path "Sales". Its child "EU" gets
                // "Sales", then the separator string, then "EU".
                var separator = string.IsNullOrEmpty(parentPath) ? string.Empty : strings.slsh;
                var path = parentPath + separator + folder.DisplayName;

                log.Debug(strings.bmsv, path);
                yield return new ExchangeScanFolder(folder, path, ExchangeFolderType.PublicFolder);

                foreach (var x in FindChildFolders(service, folder.FolderId, cancellationToken, path))
                {
                    yield return x;
                }
            }
        }
    }
}
