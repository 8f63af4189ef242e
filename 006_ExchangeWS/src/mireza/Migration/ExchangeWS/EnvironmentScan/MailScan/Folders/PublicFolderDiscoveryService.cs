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
    /// Walks the public folder tree depth first and yields every folder, with a slash-separated
    /// path. Unlike the mailbox scan, failures are only logged and are not added to a report.
    /// </summary>
    public class PublicFolderDiscoveryService : IExchangeFolderDiscoveryService, IMailItemDiscoveryService<ExchangeScanFolder>
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(PublicFolderDiscoveryService));

        private readonly Service Service;
        private readonly string strDelEmailAddr;
        /// <summary>
        /// Stored but never passed to the query, so it has no effect on how many folders one
        /// request returns.
        /// </summary>
        private readonly int pageSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicFolderDiscoveryService" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="pageSize">The page size.</param>
        public PublicFolderDiscoveryService(Service service, int pageSize = 50)
        {
            this.Service = service ?? throw new ArgumentNullException(nameof(service));
            this.pageSize = pageSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicFolderDiscoveryService" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="delegationEmail">Delegation User.</param>
        /// <param name="pageSize">The page size.</param>
        public PublicFolderDiscoveryService(Service service, string delegationEmail, int pageSize = 50) : this(service, pageSize)
        {
            this.strDelEmailAddr = delegationEmail;
        }

        /// <summary>
        /// Finds the folders in the provided mail account.
        /// </summary>
        /// <returns>IEnumerable&lt;ExchangeScanFolder&gt;.</returns>
        public IEnumerable<ExchangeScanFolder> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// Finds the folders in the provided mail account.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>IEnumerable&lt;Folder&gt;.</returns>
        public IEnumerable<ExchangeScanFolder> Find(CancellationToken cancellationToken)
        {
            //We use the cancellation token to throw OperationCanceledException, if requested.
            cancellationToken.ThrowIfCancellationRequested();

            //Get Public Folder Root and subfolders recurcively
            PublicFolderDiscoveryService.logger.Debug("Geting Root Public Folder from Exchange");

            Folder PAFolderRoot = default;
            try
            {
                StandardFolderId folderId;

                // With a delegation address, the public folder root is resolved through that
                // user's mailbox; otherwise the default mailbox of the service is used.
                if (!string.IsNullOrEmpty(this.strDelEmailAddr))
                {
                    folderId = new StandardFolderId(StandardFolder.PublicFoldersRoot, new Mailbox(this.strDelEmailAddr));
                }
                else
                {
                    folderId = new StandardFolderId(StandardFolder.PublicFoldersRoot);
                }
                PAFolderRoot = Service.GetFolder(folderId, FolderPropertyPath.AllPropertyPaths);
            }
            catch (Exception exm)
            {
                PublicFolderDiscoveryService.logger.Error(exm, "Error in geting Public FOlder Root from Exchange");
                // If the root cannot be read, nothing is yielded and the caller sees an empty
                // result, the same as a tree with no folders.
                yield break;
            }

            if (PAFolderRoot == null)
            {
                PublicFolderDiscoveryService.logger.Warn("No Public Folder found to be migrated during the scan.");
                yield break;
            }

            //Get First list of SubFolder for Public FOlder root
            foreach (ExchangeScanFolder item in EnumerateSubFolders(Service, PAFolderRoot.FolderId, cancellationToken, ""))
            {
                yield return item;
            }
        }

        internal IEnumerable<ExchangeScanFolder> EnumerateSubFolders(Service service, FolderId baseFolderRootId, CancellationToken cancellationToken, string parentFldrPath)
        {
            FindFolderResponse findFolderResponse;
            //We use the cancellation token to throw OperationCanceledException, if requested.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Each folder is queried once, with no paging, so only the folders the server
                // returns in one response are walked.
                findFolderResponse = service.FindFolder(baseFolderRootId);
            }
            catch (Exception exc)
            {
                PublicFolderDiscoveryService.logger.Error(exc, "Error in Public Folder Query in Exchage for " + baseFolderRootId.Id);
                yield break;
            }
            // An empty parent path means this is the top level, so the warning is logged once for
            // an empty tree and not for every leaf folder.
            if (string.IsNullOrEmpty(parentFldrPath) && findFolderResponse.Folders.Count == 0)
            {
                PublicFolderDiscoveryService.logger.Warn("No Public Sub Folder found to be migrated during the scan.");
                yield break;
            }

            //Loop through RPublic Folder SubFolder and recursively get its subfolder:
            for (int iSRRIndex = 0; iSRRIndex < findFolderResponse.Folders.Count; iSRRIndex++)
            {
                Folder fldrpublc = findFolderResponse.Folders[iSRRIndex];

                // Top level folders take their name alone and deeper ones add a slash: "Sales"
                // then "Sales/Europe". A display name that has a slash in it cannot be told apart
                // from nesting.
                string scanFolderPath = parentFldrPath + ((string.IsNullOrEmpty(parentFldrPath)) ? fldrpublc.DisplayName : "/" + fldrpublc.DisplayName);

                PublicFolderDiscoveryService.logger.Debug("Public Sub-Folder discovered: " + scanFolderPath);

                //Return Current Folder
                yield return new ExchangeScanFolder(fldrpublc, scanFolderPath, ExchangeFolderType.PublicFolder);

                // The parent is yielded before its subfolders, so a folder always comes ahead of
                // its descendants in the sequence.
                foreach (ExchangeScanFolder item in EnumerateSubFolders(service, fldrpublc.FolderId, cancellationToken, scanFolderPath))
                {
                    yield return item;

                }
            }
        }


    }
}
