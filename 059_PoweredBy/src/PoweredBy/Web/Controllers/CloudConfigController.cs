/*
 * Anonymous endpoints for the installed cloud config client: GetSettings returns the configuration
 * item stored for a project and user, and SetCloudConfigLog records a log entry against that item.
 * Both go through GetCloudConfigAdministrationEntry, which looks the item up by project and by the
 * part of the user id before any '@', then attaches the Office 2010 update URL from application
 * configuration. Failures are logged, audited and answered with a failed ActionResult whose
 * message CreateErrorResultForValue localizes.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using NLog;
using CloudConfig.Common.Models;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Helpers;
using PoweredBy.Domain.Localization;
using DataAccessModel = PoweredBy.DataAccess.Models;
using PoweredBy.Common;
using PoweredBy.Web.Models.Common;
using AutoMapper;

namespace PoweredBy.Web.Controllers
{
    [AllowAnonymous]
    public class CloudConfigController : BaseApiController
    {
        private readonly ICommonDependencies _commonDependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudConfigController");

        /// <summary>
        /// Both arguments are required; dependencies is also handed to the base class.
        /// </summary>
        public CloudConfigController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies): base(dependencies)
        {
            if(dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }

            _commonDependencies = dependencies;
            _dataAccessDependencies = dataAccessDependencies;
        }

        [AuthorizationManagerPermissions]
        [HttpPost]
        [AllowAnonymous]
        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [PoweredBy.Web.Filters.Download]
        public ActionResult<bool> SetCloudConfigLog([FromBody] CloudConfigLogsModel cloudConfigLogsModel)
        {
            try
            {
                // The log is accepted only when an item exists for the project and user; otherwise
                // a failed result is returned and nothing is stored.
                var cloudConfigAdministartionEntry = GetCloudConfigAdministrationEntry(cloudConfigLogsModel.ProjectId, cloudConfigLogsModel.UserId);

                if (cloudConfigAdministartionEntry != null)
                {
                    // Date is server local time and the address is the one the request came from;
                    // both overwrite whatever the mapper copied from the model.
                    var dateTime = DateTime.Now;
                    var ipAddress = HttpContext.Current.Request.UserHostAddress;

                    var cloudConfigLogsEntry = Dependencies.Mapper.Map<DataAccessModel.CloudConfigLogsEntry>(cloudConfigLogsModel);
                    cloudConfigLogsEntry.Date = dateTime;
                    cloudConfigLogsEntry.IpAddress = ipAddress;
                    cloudConfigLogsEntry.ProjectId = cloudConfigLogsModel.ProjectId;
                    // ImportName stores the full UserId as sent, including any part after '@',
                    // although the lookup used only the part before it.
                    cloudConfigLogsEntry.ImportName = cloudConfigLogsModel.UserId;

                    // The item link is set only for a positive Id; otherwise the log keeps
                    // whatever the mapper put there.
                    if (cloudConfigAdministartionEntry.Id > 0)
                    {
                        cloudConfigLogsEntry.CloudConfigAdministrationItemId = cloudConfigAdministartionEntry.Id;
                    }
                    _dataAccessDependencies.CloudConfigLogsRepository.Insert(cloudConfigLogsEntry);
                  
                    return this.CreateSuccessResponse(true);
                }
                else
                {
                    return this.CreateErrorResultForValue<bool>(ServerErrorMessageKey);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                _commonDependencies.AuditManager.AuditError("Failed to get cloud configadministartion item settings.", ex);
                return this.CreateErrorResultForValue<bool>(ServerErrorMessageKey);
            }
        }


        [PoweredBy.Web.Filters.Download]
        [AllowAnonymous]
        [AuthorizationManagerPermissions]
        [HttpGet]
        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        public ActionResult<CloudConfig.Common.Models.CloudConfigAdministartionItemModel> GetSettings(Guid projectId, string userId)
        {
            try
            {
                var cloudConfigAdministartionEntry = GetCloudConfigAdministrationEntry(projectId, userId);

                // When no item is stored, a new empty entry is mapped instead, so the client still
                // gets success with default settings rather than an error.
                if (cloudConfigAdministartionEntry == null)
                {
                    cloudConfigAdministartionEntry = new DataAccessModel.CloudConfigAdministrationItemEntry();
                }

                var cloudConfigAdministartionItemModel = Dependencies.Mapper.Map<CloudConfig.Common.Models.CloudConfigAdministartionItemModel>(cloudConfigAdministartionEntry);
                return this.CreateSuccessResponse(cloudConfigAdministartionItemModel);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                _commonDependencies.AuditManager.AuditError("Failed to get cloud configadministartion item settings.", ex);
                return this.CreateErrorResultForValue<CloudConfig.Common.Models.CloudConfigAdministartionItemModel>(ServerErrorMessageKey);
            }
        }

        private DataAccessModel.CloudConfigAdministrationItemEntry GetCloudConfigAdministrationEntry(Guid projectId, string importName)
        {
            // Everything from the first '@' on is dropped: "name@domain" is searched as "name",
            // and a value without '@' is searched unchanged. A null importName throws here and
            // ends in the caller's catch.
            var importNameToSearch = importName;
            var importNameSplitted = importName.Split('@');
            if (importNameSplitted.Length > 1)
            {
                importNameToSearch = importNameSplitted.First();
            }

            var cloudConfigAdministrationEntry = _dataAccessDependencies.CloudConfigAdministrationRepository.GetByProjectIdAndImportName(projectId, importNameToSearch);

            if(cloudConfigAdministrationEntry != null && string.IsNullOrEmpty(cloudConfigAdministrationEntry.ImportName))
            {
                logger.Warn("The users {user} cloud config missing ImportName property since it was skipped by L4 infrastructure sync: User AC: {UserAC} , Project Id: {ProjectId}, ForceMigration: {ForceMigration}", importName, projectId, cloudConfigAdministrationEntry.EnabledForceMigration);
            }

            if(cloudConfigAdministrationEntry != null)
            {
                // Set on every returned entry, so this value comes from current configuration
                // rather than from the stored item.
                cloudConfigAdministrationEntry.Office365UpdateForOffice2010Url = PoweredBy.Web.Common.ApplicationConfiguration.GetConfiguration()?.Office365UpdateForOffice2010Url;  // no section: no update URL
            }

            return cloudConfigAdministrationEntry;
        }

        private ActionResult<TResult> CreateErrorResultForValue<TResult>(string message)
        {
            // The key is localized with the current localization provider; Value is left at its
            // default, so false for bool and null for the settings model.
            var localizedNotificationMessage = NotificationMessage.Create(message);

            var result = new ActionResult<TResult>
            {
                // set status
                Status = new Status
                {
                    Success = false,
                    Message = localizedNotificationMessage.Localize(Dependencies.LocalizationProvider)
                },
                Value = default(TResult),
            };

            return result;
        }

    }
}
