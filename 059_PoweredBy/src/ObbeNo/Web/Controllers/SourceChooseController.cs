/*
 * Reads and changes the source (export) platform of the current configuration. Get reads the
 * MigrationPlatform property and maps it to the SourcePlatform value the client uses. Post maps
 * the client's choice back, saves it, keeps ExchangeVersion in step for Exchange Web Services
 * platforms and publishes a customer notification. Both actions log and audit failures and return
 * an error result instead of throwing.
 */
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Platforms;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using System;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.ExchangeWS;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class SourceChooseController : BaseConfigApiController
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(SourceChooseController));
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IServiceCaller _serviceCaller;

        /// <summary>
        /// Null repository or service caller arguments are rejected with ArgumentNullException, and
        /// dependencies is passed on to the base controller.
        /// </summary>
        public SourceChooseController(ICommonWebDependencies dependencies, IConfigurationRepository configurationRepository, IServiceCaller serviceCaller) : base(dependencies)
        {
            if (configurationRepository == null)
            {
                throw new ArgumentNullException(nameof(configurationRepository));
            }

            if (serviceCaller == null)
            {
                throw new ArgumentNullException(nameof(serviceCaller));
            }

            _configurationRepository = configurationRepository;
            _serviceCaller = serviceCaller;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.NotAudited)]
        public NotificationActionResult<SourcePlatform> Get()
        {
            try
            {
                // The property is read by its name string, so that string must match the
                // configuration's MigrationPlatform member.
                var platFormState = ConfigurationProvider.GetConfigurationProperty<MigrationPlatformExport>("MigrationPlatform");
                var sourcePlatformForClient = platFormState.MapSourcePlatformByMigrationPlatformExport();
                return CreateSuccessResponse(sourcePlatformForClient);
            }
            catch (Exception ex)
            {
                // Any failure is logged, audited under Audit_Load_Source_Migration_Platform and
                // turned into a generic server error result.
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Load_Source_Migration_Platform", ex);
                return this.BuildServerErrorResult<SourcePlatform>();
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.NotAudited)]
        [AuditAction("Audit_Change_Source_Platform_Action")]
        public NotificationActionResult Post([FromBody] SourcePlatform sourcePlatform)
        {
            try
            {
                // Looks up the configuration whose id the user info provider holds; a null result
                // raises an exception that the general catch turns into a server error.
                var configuration = _configurationRepository.GetById(Dependencies.UserInfoProvider.ConfigurationId);

                // Only a Primary configuration may change its source. Any other type gets a failed
                // status with a localized message, and nothing is saved.
                if (configuration.ConfigurationType != PoweredBy.Common.Models.ConfigurationType.Primary)
                {
                    var unassignedConfigMessage = _dependencies.LocalizationProvider.Get("STR_SourceChange_ProjectError");
                    return new NotificationActionResult() { Status = new Status(false, unassignedConfigMessage) };
                }

                var platFormState = PoweredBy.Domain.Platforms.PlatformsConverter.MapMigrationPlatformExportBySourcePlatform(sourcePlatform);

                // MigrationPlatform is saved first, so if saving ExchangeVersion later throws, the
                // new platform stays saved and the caller gets an error result.
                ConfigurationProvider.SaveProperty(platFormState, "MigrationPlatform");
                // For an Exchange Web Services export platform, the matching ExchangeVersion is
                // derived from it and saved as well, so the two properties agree.
                if (platFormState.IsExchangeWSExportPlatform())
                {
                    var exchangeVersion = ExchangeVersionMapper.MapFromExchangeExportPlatform(platFormState);
                    
                    logger.Debug("Changing exchange platform {0} to {1}", platFormState, exchangeVersion);
                    ConfigurationProvider.SaveProperty(exchangeVersion, "ExchangeVersion");
                }

                // The notification's message arguments are the chosen platform's description and
                // the current configuration name, and the published model becomes the response
                // value.
                var model = PublishCustomerInfoNotification(NotificationMessage.Create("STR_SourcePlatformChanged"),
                    NotificationMessage.Create("STR_OptionsWereSaved_Source",
                        new object[]
                        {
                            sourcePlatform.GetDescription(), Dependencies.ConfigurationProvider.CurrentConfigurationName
                        }));

                return CreateSuccessResponse(model);
            }
            catch (ServiceCommunicationException ex)
            {
                // Communication failures get an error in the source-change group with the
                // source-connection message. This catch must come before the general one, which
                // handles every other exception with a generic server error.
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Saving_Source_Change", ex);
                return CreateErrorResponse(CommonConstants.SourcePlatformChangedGroup, this.Dependencies.LocalizationProvider.Get("STR_MigrationSourceConnectionError"));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Saving_Source_Change", ex);
                return this.BuildServerErrorResult();
            }
        }
    }
}
