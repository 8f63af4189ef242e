/*
 * Serves folder browsing over two HTTP GET actions: one returns a page of folders with a total
 * count, the other returns a root id. Both actions build their request through the same private
 * helper. The helper adds the configuration id and the caller's context, taken from the current
 * user provider. It then awaits the injected folder explorer service. Any exception is logged,
 * audited under the action's name and turned into an error response instead of being rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common.Constants;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Notifications;

namespace PoweredBy.Web.Controllers
{
    public class FolderExplorerController : BaseApiController
    {
        private readonly IFolderExplorerService folderExplorerService;
        private readonly PoweredBy.Common.User.IUserInfoProvider userManager;
        private readonly Domain.Interfaces.IAuditManager auditManager;

        private static readonly Logger logger = LogManager.GetLogger("FolderExplorer");

        public FolderExplorerController(ICommonWebDependencies dependencies, IFolderExplorerService folderExplorerService) : base(dependencies)
        {
            // The folder service is the only argument checked here; the user provider and audit
            // manager are read from the shared dependencies without a null check.
            if (folderExplorerService == null)
            {
                throw new ArgumentNullException("folderExplorerService");
            }

            this.userManager = dependencies.UserInfoProvider;
            this.auditManager = dependencies.AuditManager;
            this.folderExplorerService = folderExplorerService;
        }

        [HttpGet]
        public async Task<NotificationActionResult<FolderListModel>> List(string user, UserType userType, int pageNumber, int pageSize, string folderId = null, string subrootId = null, bool isSource = true)
        {
            // Request building is inside the try, so a failure while reading the current user also
            // ends as an audited error response.
            try
            {
                ListFoldersRequest request = GetListFoldersRequest(folderId, subrootId, user, userType, isSource, pageNumber, pageSize);

                ListFoldersResult result = await folderExplorerService.ListFoldersAsync(request);

                // Paging is not applied here: Items and TotalCount come straight from the service
                // result, with TotalCount presumably counting all matches rather than just this
                // page.
                var responseObject = new FolderListModel
                {
                    Folders = result.Items,
                    TotalCount = result.TotalCount
                };

                return CreateSuccessResponse(responseObject);
            }

            catch (System.Exception ex)
            {
                logger.Error(ex);
                // Audit entries are keyed by the action name, so List and GetRootId failures can
                // be told apart.
                this.auditManager.AuditError(nameof(List), ex);
                
                return this.CreateErrorResponse<FolderListModel>(nameof(List), ServerErrorMessageKey);
            }
        }

        [HttpGet]
        public async Task<NotificationActionResult<string>> GetRootId(string user, UserType userType, bool isSource = true)
        {
            try
            {
                // Reuses the list request shape with no folder, subroot or paging values (page
                // number and size both 0).
                ListFoldersRequest request = GetListFoldersRequest(null, null, user, userType, isSource, 0, 0);

                var result = await folderExplorerService.GetRootId(request);

                return CreateSuccessResponse(result);
            }

            catch (System.Exception ex)
            {
                logger.Error(ex);
                this.auditManager.AuditError(nameof(GetRootId), ex);

                // Unlike List, the first argument here is the shared server error title key rather
                // than the action name.
                return this.CreateErrorResponse<string>(this.ServerErrorTitleKey, this.ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Reads the configuration id and the current user's context at call time, so each request
        /// reflects whoever is calling. ApplicationName is simply the configuration id's string
        /// form.
        /// </summary>
        private ListFoldersRequest GetListFoldersRequest(string folderId, string subrootId, string user, UserType userType, bool isSource, int pageNumber, int pageSize)
        {
            var configurationId = this.userManager.ConfigurationId;
            var userContext = this.userManager.CurrentUser.UserContext;

            return new ListFoldersRequest
            {
                ConfigurationId = configurationId,
                ApplicationName = configurationId.ToString(),
                FolderId = folderId,
                SubrootId = subrootId,
                User = user,
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                UserType = userType,
                IsSource = isSource,
                PageNumber = pageNumber,
                PageSize = pageSize,
            };
        }
    }
}
