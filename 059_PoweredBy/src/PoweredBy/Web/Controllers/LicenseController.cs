/*
 * Serves HTTP endpoints that read, check, apply and refresh a migration license, and turns the
 * license manager's LicenseInfo into a LicenseInfoModel for the browser. Configuration-scoped
 * actions find the project through the configuration provider and take the domain and platforms
 * from that configuration. Project-scoped actions take them from the destination platform
 * connection of the project's first connection. Every action except the limit notification ends in
 * the static MapLicenseInfoModel, which uses the shared ValidateConfiguration instance to derive
 * state and message. Exceptions are caught inside each action, logged, and returned as an
 * unsuccessful Status carrying a localized generic error instead of being rethrown; all but the
 * refresh and notification actions also audit them.
 */
using MelveVia.Grpc.Common.Extensions;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Server;
using MelveVia.Grpc.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using NLog;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using System;
using System.Linq;
using System.Web.Http;
using MelveVia.Grpc.Common.Interfaces;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user and adds its own AuthorizeAction level on top;
    /// CheckLicense also needs the Admin role.
    /// </summary>
    [Authorize]
    public class LicenseController : BaseApiController
    {
        private static readonly Logger Logger = LogManager.GetLogger("LicenseController");
        /// <summary>
        /// Built once per controller instance and passed to every MapLicenseInfoModel call, so all
        /// actions judge license state by the same validator.
        /// </summary>
        private readonly ValidateConfiguration _validateConfiguration;
        /// <summary>
        /// Pushes the license-applied event to the browser; only UpdateProjectLicense raises it.
        /// </summary>
        private readonly IWebEventsToBrowser _webEventsToBrowser;

        /// <summary>
        /// A null user manager or null event sink fails construction at once; the user manager is
        /// used only to build ValidateConfiguration and is not kept in a field.
        /// </summary>
        public LicenseController(IConfigControllerDependencies dependencies, IUserManager userManager, IWebEventsToBrowser eventsToBrowser) 
            : base(dependencies.CommonDependencies)
        {
            if (userManager == null)
            {
                throw new ArgumentNullException("userManager");
            }

            _webEventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException("eventsToBrowser");
            _validateConfiguration = new ValidateConfiguration(dependencies, userManager);
        }

        /// <summary>
        /// Reads the stored license of the project that owns the configuration and maps it against
        /// that configuration's import domain, source platform and import platform. On success only
        /// Value is filled and Status keeps the result's default.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Configuration)]
        public ActionResult<LicenseInfoModel> GetLicense([ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            var result = new ActionResult<LicenseInfoModel>();

            try
            {
                var configurationProvider = Dependencies.ConfigurationProvider.GetConfigurationData(configurationId);
                // Called without a second argument, unlike RefreshLicense, which passes true to
                // re-read the license.
                var licenseInfo = Dependencies.LicenseManager.GetLicenseInfo(configurationProvider.ProjectId);

                // licenseInfo.Value may be null; MapLicenseInfoModel then reports an undefined
                // license with State None instead of throwing.
                result.Value = MapLicenseInfoModel(configurationProvider.Configuration.ImportDomain, configurationProvider.Configuration.MigrationPlatform, configurationProvider.Configuration.MigrationPlatformImport, licenseInfo.Value, _validateConfiguration, Dependencies.LocalizationProvider);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to get license info. Error message: {0}");
                Dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.License_Get_Info_Action, ex);

                // Value stays unset on failure, so clients must check Status.Success before
                // reading it.
                result.Status = new Status { Success = false, Message = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED) };
            }

            return result;
        }

        /// <summary>
        /// Project-level read. There is no configuration here, so the domain and destination
        /// platform come from the first project connection, and no source platform is passed, which
        /// makes the trial check match on destination only.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Project)]
        public ActionResult<LicenseInfoModel> GetLicenseByProject([ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            var result = new ActionResult<LicenseInfoModel>();

            try
            {
                var licenseInfo = Dependencies.LicenseManager.GetLicenseInfo(projectId);

                // The lookup is limited to the current user's customer, so a project of another
                // customer yields no connections and the request fails.
                var projects = Dependencies.ProjectConnectionRepository.GetProjectConnectionOverviewData(projectId, _dependencies.UserContext.CustomerId);
                if (projects != null && projects.Count() > 0)
                {
                    // Only the first connection counts; with several connections, the order
                    // returned by the repository decides which domain and platform are validated.
                    var firstPlatformConnection = Dependencies.PlatformConnectionRepository.GetById(projects.First().DestinationConnectionId);

                    // The connection's Platform value is cast straight to MigrationPlatformImport,
                    // so its numbers must match that enum's values.
                    result.Value = MapLicenseInfoModel(firstPlatformConnection.Domain, null, (MigrationPlatformImport)firstPlatformConnection.Platform, licenseInfo.Value, _validateConfiguration, Dependencies.LocalizationProvider);
                    result.Status = new Status { Success = true };
                }
                else
                {
                    // Thrown so that the shared catch block logs, audits and returns the generic
                    // error status.
                    throw new Exception("There are no project connections");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to get license info. Error message: {0}");
                Dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.License_Get_Info_Action, ex);

                result.Status = new Status { Success = false, Message = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED) };
            }

            return result;
        }

        /// <summary>
        /// Admin-only check of a key against a domain and destination platform sent by the caller,
        /// with no project involved. Unlike the other actions it always returns a Value: State None
        /// when the input is incomplete or an exception occurs.
        /// </summary>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.None)]
        public ActionResult<LicenseInfoModel> CheckLicense(LicenseCheckParameters parameters)
        {
            var result = new ActionResult<LicenseInfoModel>();
            string tempMes;

            // ValidateCheckLicense returns true for unusable input, so this branch is the
            // rejection path and the license manager is not called.
            if (ValidateCheckLicense(parameters))
            {
                tempMes = Dependencies.LocalizationProvider.Get(LocalizationConstants.LICENSE_KEY_IS_UNDEFINED);
                result.Status = new Status { Success = false, Message = tempMes };
                result.Value = new LicenseInfoModel { State = LicenseStatus.None, LicenseMessage = tempMes };
                return result;
            }
            
            try
            {
                var licenseInfo = Dependencies.LicenseManager.CheckLicense(parameters.Key);
                // The numeric DestinationPlatform of the request is cast to DestinationPlatform
                // and then converted to the import enum; negative values were already rejected
                // above.
                var destinationPlatform = PlatformsConverter.MapMigrationPlatformImportByDestinationPlatform((DestinationPlatform)parameters.DestinationPlatform);

                result.Value = MapLicenseInfoModel(parameters.Domain, null, destinationPlatform, licenseInfo.Value, _validateConfiguration, Dependencies.LocalizationProvider);

                // When the server does not know the key, the domain breakdown and the summary text
                // are cleared, so only state and message reach the browser.
                if (result.Value.State == LicenseStatus.NotFoundOnServer)
                {
                    result.Value.Data = null;
                    result.Value.DomainInfo = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to get license info. Error message: {0}");
                Dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.License_Check_License_Action, ex);

                // Both Status and Value carry the error text, so a client reading either one sees
                // it.
                tempMes = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED);
                result.Status = new Status { Success = false, Message = tempMes };
                result.Value = new LicenseInfoModel { State = LicenseStatus.None, LicenseMessage = tempMes };
            }

            return result;
        }

        /// <summary>
        /// Applies a new key to the project that owns the configuration, maps the returned license
        /// with the configuration's domain and platforms, and passes the manager's message through
        /// beside it.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Update_License_Action")]
        public NotificationActionResult<LicenseUpdateResultModel> UpdateLicense([FromBody][ConfigBinding(ColumnRole.Model)] LicenseUpdateParameters parameters)
        {
            var result = new NotificationActionResult<LicenseUpdateResultModel>();

            try
            {
                var configurationProvider = Dependencies.ConfigurationProvider.GetConfigurationData(parameters.ConfigurationId);
                var updateResult = Dependencies.LicenseManager.UpdateLicense(configurationProvider.ProjectId, parameters.Key);

                result.Value = new LicenseUpdateResultModel
                {
                    LicenseInfo = MapLicenseInfoModel(configurationProvider.Configuration.ImportDomain, configurationProvider.Configuration.MigrationPlatform, configurationProvider.Configuration.MigrationPlatformImport, updateResult.LicenseInfo, _validateConfiguration, Dependencies.LocalizationProvider),
                    Message = updateResult.Message,
                };

                result.Status = new Status { Success = true };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to get license info. Error message: {0}");
                Dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.License_Apply_Action, ex);

                result.Status = new Status { Success = false, Message = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED) };
            }

            return result;
        }

        /// <summary>
        /// Project-level update. The key is applied, the first project connection supplies domain
        /// and destination platform for mapping, the browser is told whether a valid license was
        /// applied, and NotFoundOnServer clears the domain details as in CheckLicense.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Project)]
        [AuditAction("Audit_Update_License_Action")]
        public NotificationActionResult<LicenseUpdateResultModel> UpdateProjectLicense([FromBody][ConfigBinding(ColumnRole.Model)] ProjectLicenseUpdateParameters parameters)
        {
            var result = new NotificationActionResult<LicenseUpdateResultModel>();

            try
            {
                // The update runs before the connection lookup, so with no connections the key has
                // already gone to the manager when the action reports an error.
                var updateResult = Dependencies.LicenseManager.UpdateLicense(parameters.ProjectId, parameters.Key);

                var projects = Dependencies.ProjectConnectionRepository.GetProjectConnectionOverviewData(parameters.ProjectId, _dependencies.UserContext.CustomerId);
                if (projects != null && projects.Count() > 0)
                {
                    var firstPlatformConnection = Dependencies.PlatformConnectionRepository.GetById(projects.First().DestinationConnectionId);
                    var licenseInfo = MapLicenseInfoModel(firstPlatformConnection.Domain, null, (MigrationPlatformImport)firstPlatformConnection.Platform, updateResult.LicenseInfo, _validateConfiguration, Dependencies.LocalizationProvider);

                    result.Value = new LicenseUpdateResultModel
                    {
                        Message = updateResult.Message,
                        LicenseInfo = licenseInfo
                    };

                    // A Valid state sends true with the validation message; any other state sends
                    // false with an empty message.
                    if (result.Value.LicenseInfo != null&& result.Value.LicenseInfo.State == LicenseStatus.Valid)
                    {
                        _webEventsToBrowser.OnLicenseApplied(true, licenseInfo.LicenseMessage);
                    }
                    else
                    {
                        _webEventsToBrowser.OnLicenseApplied(false, string.Empty);
                    }
                    // licenseInfo and result.Value.LicenseInfo are the same object, so clearing
                    // through either reference changes the response; the browser event above used
                    // only state and message.
                    if (licenseInfo.State == LicenseStatus.NotFoundOnServer)
                    {
                        result.Value.LicenseInfo.Data = null;
                        result.Value.LicenseInfo.DomainInfo = null;
                    }

                    result.Status = new Status { Success = true };
                }
                else
                {
                    // The browser is told that no license was applied before the throw hands
                    // control to the catch block.
                    _webEventsToBrowser.OnLicenseApplied(false, string.Empty);
                    throw new Exception("There are no project connections");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to update license info. Error message: {0}");
                Dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.License_Apply_Action, ex);

                result.Status = new Status { Success = false, Message = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED) };
            }

            return result;
        }

        /// <summary>
        /// Same shape as UpdateLicense, but it re-reads the license by calling GetLicenseInfo with
        /// true instead of applying a key, and the message comes from the returned status. Failures
        /// are logged only.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        public NotificationActionResult<LicenseUpdateResultModel> RefreshLicense([FromBody][ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            var result = new NotificationActionResult<LicenseUpdateResultModel>();

            try 
            {
                var configurationProvider = Dependencies.ConfigurationProvider.GetConfigurationData(configurationId);
                var updateResult = Dependencies.LicenseManager.GetLicenseInfo(configurationProvider.ProjectId, true);

                result.Value = new LicenseUpdateResultModel
                {
                    LicenseInfo = MapLicenseInfoModel(configurationProvider.Configuration.ImportDomain, configurationProvider.Configuration.MigrationPlatform, configurationProvider.Configuration.MigrationPlatformImport, updateResult.Value, _validateConfiguration, Dependencies.LocalizationProvider),
                    Message = updateResult.Status.Message,
                };

                result.Status = new Status { Success = true };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to update license info. Error message: {0}");

                result.Status = new Status { Success = false, Message = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED) };
            }

            return result;
        }


        /// <summary>
        /// Publishes a warning notification to the current user when fewer than 20 domain licenses
        /// remain. Example: MaxCount 100 and UsedCount 85 leave 15, so a warning is sent; UsedCount
        /// 80 leaves exactly 20, so none is sent. Nothing is returned, so the outcome shows only as
        /// the notification or the log.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        public void NotificationApproachingLicenseLimit([FromBody][ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            var result = new NotificationActionResult<LicenseUpdateResultModel>();

            try
            {
                var configurationProvider = Dependencies.ConfigurationProvider.GetConfigurationData(configurationId);

                var updateResult = Dependencies.LicenseManager.GetLicenseInfo(configurationProvider.ProjectId);
                // A missing license value or DomainLicense throws here, and the catch block only
                // logs it.
                if (updateResult.Value.DomainLicense.MaxCount - updateResult.Value.DomainLicense.UsedCount < 20)
                {
                    // Title and description are passed as localization keys wrapped in
                    // NotificationMessage, and the notification goes to the user from
                    // UserInfoProvider with warning level.
                    _dependencies.NotificationManager
                        .CreateBuilder(_dependencies.UserInfoProvider)
                        .Create(NotificationMessage.Create(LocalizationConstants.LICENCE_CLOSE_TO_EXCEEDING_TITLE), NotificationMessage.Create(LocalizationConstants.LICENCE_CLOSE_TO_EXCEEDING_DES), MetaType.None, NotificationLevel.Warning, NotificationType.User)
                        .Publish();

                    result.Status = new Status { Success = true };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Controller has generated a error while trying to update license info. Error message: {0}");

                result.Status = new Status { Success = false, Message = Dependencies.LocalizationProvider.Get(LocalizationConstants.ERROR_OCCURRED) };
            }
        }

        /// <summary>
        /// Converts a LicenseInfo into the browser model. A null license or an empty key yields
        /// only State None and the undefined-license message. Otherwise ValidateConfiguration
        /// supplies State and LicenseMessage, and Trial comes from the license type of the matching
        /// platform entry. When a DomainLicense exists, its platform entries are listed newest
        /// expiry first with a localized used and max summary.
        /// </summary>
        public static LicenseInfoModel MapLicenseInfoModel(
            string destinationDomain,
            MigrationPlatformExport? sourcePlatform,
            MigrationPlatformImport destinationPlatform,
            LicenseInfo licenseInfo,
            ValidateConfiguration validateConfiguration,
            ILocalizationProvider localizationProvider)
        {
            var result = new LicenseInfoModel();

            if (licenseInfo == null || string.IsNullOrEmpty(licenseInfo.Key))
            {
                result.LicenseMessage = localizationProvider.Get(LocalizationConstants.UNDEFINED_LICENSE);
                result.State = LicenseStatus.None;
            }
            else
            {

                result.Key = licenseInfo.Key;

                Utils.LicenseValidationResult licenseValidationResult = validateConfiguration.CheckLicense(
                                destinationDomain,
                                sourcePlatform,
                                destinationPlatform,
                                licenseInfo);

                result.State = licenseValidationResult.Status;
                result.LicenseMessage = licenseValidationResult.Message;

                // With a real source platform, Trial comes from the first entry matching both the
                // source and destination names; DummyPlatform or no source falls back to matching
                // the destination name only.
                if (sourcePlatform.HasValue && sourcePlatform != MigrationPlatformExport.DummyPlatform)
                {
                    string sourcePlatformString = PlatformDataConstants.ExportPlatformMap[sourcePlatform.Value];
                    string destinationPlatformString = PlatformDataConstants.ImportPlatformMap[destinationPlatform];

                    var licenseType = licenseInfo.DomainLicense
                        ?.Platforms
                        ?.FirstOrDefault(e => e.Source == sourcePlatformString && e.Destination == destinationPlatformString)?.LicenseType;

                    // A missing DomainLicense, Platforms list or matching entry leaves licenseType
                    // null, which counts as not trial.
                    result.Trial = licenseType == LicenseType.StandardTrial || licenseType == LicenseType.FlamingoTrial;
                }
                else
                {
                    string destinationPlatformString = PlatformDataConstants.ImportPlatformMap[destinationPlatform];

                    var licenseType = licenseInfo.DomainLicense
                        ?.Platforms
                        ?.FirstOrDefault(e => e.Destination == destinationPlatformString)?.LicenseType;

                    result.Trial = licenseType == LicenseType.StandardTrial || licenseType == LicenseType.FlamingoTrial;
                }

                if (licenseInfo.DomainLicense != null)
                {
                    result.Data = new LicenseDomainInfo
                    {
                        Domain = licenseInfo.DomainLicense.Domain,
                        MaxCount = licenseInfo.DomainLicense.MaxCount,
                        UsedCount = licenseInfo.DomainLicense.UsedCount,
                        Platforms = licenseInfo.DomainLicense.Platforms
                            .Select<PlatformData, LicensePlatformInfo>(e => {
                                // ExpiryTicks are read as UTC ticks and compared with the current
                                // UTC time, so an entry expiring exactly now already counts as
                                // expired.
                                DateTime expiry = new DateTime(e.ExpiryTicks, DateTimeKind.Utc);

                                var platformInfo = new LicensePlatformInfo
                                {
                                    Destination = ConvertPlatformId(e.Destination, localizationProvider),
                                    Source = ConvertPlatformId(e.Source, localizationProvider),
                                    Expiry = expiry,
                                    IsExpired = expiry <= DateTime.UtcNow,
                                    LicenseType = e.LicenseType,
                                };

                                // When a side's detail equals MigrationServiceDetail,
                                // MigrationServiceAddition is appended to that side's display
                                // name; source and destination are checked separately.
                                if (PlatformDataConstants.MigrationServiceDetail.Equals(e.DetailSource))
                                    platformInfo.Source += PlatformDataConstants.MigrationServiceAddition;
                                if (PlatformDataConstants.MigrationServiceDetail.Equals(e.DetailDestination))
                                    platformInfo.Destination += PlatformDataConstants.MigrationServiceAddition;

                                return platformInfo;
                            })
                                .OrderByDescending(e => e.Expiry)
                                .ToList()
                    };

                    // The localized format string receives the domain, the used count and the max
                    // count as arguments 0, 1 and 2.
                    result.DomainInfo = string.Format(localizationProvider.Get(LocalizationConstants.LICENSE_INFORATION), licenseInfo.DomainLicense.Domain, licenseInfo.DomainLicense.UsedCount, licenseInfo.DomainLicense.MaxCount);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the request is unusable: null parameters, a blank key or domain, or a
        /// negative destination platform. The caller treats true as a rejection.
        /// </summary>
        private bool ValidateCheckLicense(LicenseCheckParameters e)
        {
            if (e == null || string.IsNullOrWhiteSpace(e.Key) || string.IsNullOrWhiteSpace(e.Domain) || e.DestinationPlatform < 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a server platform id to its display name, and returns the localized
        /// unknown-platform text for any id missing from ServerPlatformMap.
        /// </summary>
        private static string ConvertPlatformId(string sourcePlatformId, ILocalizationProvider localizationProvider)
        {
            if (!PlatformDataConstants.ServerPlatformMap.ContainsKey(sourcePlatformId))
            {
                return localizationProvider.Get(LocalizationConstants.PLATFORM_UNKNOWN);
            }

            return PlatformDataConstants.ServerPlatformMap[sourcePlatformId];
        }
    }
}
