/*
 * Reads and changes the destination platform of the current configuration. Get maps the stored
 * import platform to the DestinationPlatform the client sees. Post refuses unless the current
 * configuration is of the Default type, then maps the chosen destination back to an import
 * platform and saves it. For Exchange Web Services import platforms it also saves the matching
 * Exchange request version, and then it publishes a notification. Failures are logged and audited
 * under the platform resources action, and a service communication failure gets its own error
 * message.
 */
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Platforms;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class DestinationChooseController : BaseConfigApiController
    {
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IServiceCaller _serviceCaller;
        private readonly ICacheProvider _cacheProvider;

        public DestinationChooseController(
            ICommonWebDependencies dependencies,
            IConfigurationRepository configurationRepository,
            IServiceCaller serviceCaller,
            ICacheProvider cacheProvider) : base(dependencies)
        {
            // Each dependency is required; a null one fails construction with
            // ArgumentNullException.
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
        }

        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();
        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        public ActionResult<DestinationPlatform> Get()
        {
            try
            {
                // Get has no configuration type check, so it answers for every configuration type.
                var destPlatform = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(ConfigurationProvider.Configuration.MigrationPlatformImport);
                return CreateSuccessResponse(destPlatform);
            }
            catch (Exception exc)
            {
                s_logger.Error(exc);
                _dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.LOAD_PLATFORM_RESOURCES, exc);
                return BuildServerErrorResult<DestinationPlatform>();
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Change_Destination_Platform_Action")]
        public NotificationActionResult Post([FromBody] DestinationPlatform destinationPlatform)
        {
            try
            {
                // The type check reads the configuration from the repository by the current user's
                // configuration id, while the saves below go through ConfigurationProvider.
                var configuration = _configurationRepository.GetById(Dependencies.UserInfoProvider.ConfigurationId);
                if (configuration.ConfigurationType != PoweredBy.Common.Models.ConfigurationType.Default)
                {
                    var localizedError = _dependencies.LocalizationProvider.Get(AuditMessage.CHANGE_PLATFORM_OPERATION_NO_DEFAULT_TYPE_MESSAGE.Key);
                    // A refusal is returned as a failed Status with localized text, not as a
                    // server error, and nothing is saved.
                    return new NotificationActionResult() { Status = new Status(false, localizedError) };
                }
                // (The cached delta count of the DASTImport and OpenDXP platforms is not kept: this
                // build has neither platform, so no count of theirs is cached.)
                // The import platform is saved before the Exchange version, because the version is
                // derived from it.
                var migrationPlatformImport = PoweredBy.Domain.Platforms.PlatformsConverter.MapMigrationPlatformImportByDestinationPlatform(destinationPlatform);
                ConfigurationProvider.SaveProperty(migrationPlatformImport, nameof(MigrationPlatformImport));

                // Other import platforms leave the saved Exchange request version as it was.
                if (PlatformVersionHelper.IsExchangeWSImportPlatform(migrationPlatformImport))
                {
                    var exchVersion = ExchangeVersionMapper.MapFromExchangeImportPlatform(migrationPlatformImport);
                    s_logger.Debug(nameof(migrationPlatformImport) + ":{0}, " + nameof(exchVersion) + ":{1}", migrationPlatformImport, exchVersion);
                    ConfigurationProvider.SaveProperty(exchVersion, nameof(mireza.Migration.Core.Configuration.ExchangeWsRequestVersion));
                }

                // The second message carries the platform's description and the current
                // configuration name.
                var notification = PublishCustomerInfoNotification(NotificationMessage.Create("event-assigned-platform-saved-info-message", null), NotificationMessage.Create("event-iteration-assigned-platform-message", destinationPlatform.GetDescription(), this.Dependencies.ConfigurationProvider.CurrentConfigurationName));
                return CreateSuccessResponse(notification);
            }
            catch (ServiceCommunicationException csc)
            {
                // This handler comes before the general one because its exception type is more
                // specific; it returns the service communication message instead of the generic
                // server error.
                s_logger.Error(csc);
                this.Dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.LOAD_PLATFORM_RESOURCES, csc);
                return CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception exc)
            {
                // The saves are not undone here, so if the version save fails, the new import
                // platform stays saved.
                s_logger.Error(exc);
                _dependencies.AuditManager.AuditError(PoweredBy.Common.AuditAction.LOAD_PLATFORM_RESOURCES, exc);
                return BuildServerErrorResult();

            }
        }
    }
}
