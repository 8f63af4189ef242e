/*
 * A Web API controller that saves a connection's general migration settings and maps each export
 * or import platform to its pair of advanced settings types. SaveGeneralSettings checks the posted
 * body and model state, then passes the id and model to the generic SaveSettings. Any failure in
 * that path goes through HandleSaveSettingsException, which notifies the user, logs, audits and
 * returns a failed status. The other helpers use reflection over attributes: one counts localized
 * properties to decide whether a platform has visible advanced settings, and one writes values of
 * properties marked with FileAttribute through the configuration file manager.
 */
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.HiddenConfigSettings;
using PoweredBy.Common.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Resources;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Connections.Batches;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace PoweredBy.Web.Controllers.Connections
{
    /// <summary>
    /// Every action requires an authenticated caller; SaveGeneralSettings also demands write access
    /// and is audited.
    /// </summary>
    [Authorize]
    public class BatchConfigSettingsController : BaseConfigApiController
    {
        #region Protected

        protected const string PASSWORD_PLACEHOLDER = "ad47\u00A0612a2a";

        #endregion

        #region Private

        private readonly IConfigurationRepository configurationRepository;
        private readonly IResourcesManager resourcesManager;
        /// <summary>
        /// Read from the shared dependencies in the constructor rather than injected on its own.
        /// </summary>
        private readonly IFeaturesConfiguration featuresConfiguration;

        #endregion

        #region Constants

        /// <summary>
        /// One static logger per class, named after the controller, so trace and error entries can
        /// be filtered by it.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(nameof(BatchConfigSettingsController));

        #endregion

        #region Constructor

        /// <summary>
        /// The repository and resources manager are required and throw ArgumentNullException when
        /// null.
        /// </summary>
        public BatchConfigSettingsController(ICommonWebDependencies dependencies, IConfigurationRepository configurationRepository, IResourcesManager resourcesManager) : base(dependencies)
        {
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.resourcesManager = resourcesManager ?? throw new ArgumentNullException(nameof(resourcesManager));
            this.featuresConfiguration = _dependencies.FeaturesConfiguration;
        }

        #endregion

        #region Actions

        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Save_General_Settings_Action")]
        public NotificationActionResult SaveGeneralSettings([FromBody] BatchConfigGeneralSettingsModel settingsModel)
        {
            // This check sits outside the try block, so a missing body throws to the caller
            // instead of turning into the error notification.
            ThrowIf.Argument.IsNull(settingsModel, nameof(settingsModel));

            try
            {
                logger.Trace("SaveGeneralSettings", settingsModel.Id);

                // An invalid model returns the validation response and nothing is saved.
                if (!ModelState.IsValid)
                {
                    return BuildModelInvalidResponse();
                }

                // The first type argument is the web model and the second the domain settings
                // type. The string labels this save step.
                return SaveSettings<BatchGeneralMigrationModel, BatchGeneralMigration>(settingsModel.Id, settingsModel.Model, "Save General Migration Settings");
            }
            catch (Exception exception)
            {
                // Every exception from validation or saving ends here, tagged with the action's
                // method name for the audit.
                return HandleSaveSettingsException(exception, "SaveGeneralSettings");
            }
        }

        /// <summary>
        /// Publishes a user error notification, logs the exception and records it in the audit
        /// under auditAction. It then returns a result whose Status is false and carries the
        /// localized notification title as its message.
        /// </summary>
        private NotificationActionResult HandleSaveSettingsException(Exception e, String auditAction)
        {
            INotification message;

            message = PublishUserErrorNotification(
                NotificationMessage.Create("Notification_Error_SavingSettings_Title"),
                NotificationMessage.Create("Notification_Error_SavingSettings_Description"));

            logger.Error(e);
            _dependencies.AuditManager.AuditError(auditAction, e);

            // The title is cast to NotificationMessage so it can be localized for the status text.
            return new NotificationActionResult(message, Dependencies.LocalizationProvider)
            {
                Status = new MelveVia.Grpc.Common.Models.Status(false, ((NotificationMessage)message.Title).Localize(Dependencies.LocalizationProvider))
            };
        }

        /// <summary>
        /// Builds the advanced export model for a platform by choosing the matching model and
        /// domain type pair for GetModel. Several enum values share one pair: Exchange,
        /// Exchange2007 and Exchange2013 all use ExchangeExportAdvancedNewModel. SharePoint2010 and
        /// SharePoint also share a pair. HostedExchange has its own model but the same
        /// ExchangeNewVersionExportAdvanced domain type as Exchange.
        /// </summary>
        private Object GetPlatformExportAdvancedModel(MigrationPlatformExport platform, Configuration domain)
        {
            switch(platform)
            {
                case MigrationPlatformExport.AmazonStorage:
                    return GetModel<AmazonStorageExportAdvancedModel, AmazonStorageExportAdvanced>(domain);
                case MigrationPlatformExport.AzureStorage:
                    return GetModel<AzureStorageExportAdvancedModel, AzureStorageExportAdvanced>(domain);
                case MigrationPlatformExport.Box:
                    return GetModel<BoxExportAdvancedSettingsModel, BoxExportAdvancedSettings>(domain);
                case MigrationPlatformExport.Dropbox:
                    return GetModel<DropBoxExportAdvancedSettingsModel, DropBoxExportAdvancedSettings>(domain);
                case MigrationPlatformExport.Exchange:
                case MigrationPlatformExport.Exchange2007:
                case MigrationPlatformExport.Exchange2013:
                    return GetModel<ExchangeExportAdvancedNewModel, ExchangeNewVersionExportAdvanced>(domain);
                case MigrationPlatformExport.FileSystem:
                    return GetModel<FileSystemExportAdvancedModel, FileSystemExportAdvanced>(domain);
                case MigrationPlatformExport.GoogleAppsMigration:
                    return GetModel<GoogleAppsExportAdvancedModel, GoogleAppsExportAdvanced>(domain);
                case MigrationPlatformExport.GoogleCloudStorage:
                    return GetModel<GoogleCloudStorageExportAdvancedModel, GoogleCloudStorageExportAdvanced>(domain);
                case MigrationPlatformExport.GoogleTakeout:
                    return GetModel<GoogleTakeoutExportAdvancedSettingsModel, GoogleTakeoutExportAdvancedSettings>(domain);
                case MigrationPlatformExport.GoogleVault:
                    return GetModel<GoogleVaultSettingsExportAdvancedModel, GoogleVaultSettingsExportAdvanced>(domain);
                case MigrationPlatformExport.HostedExchange:
                    return GetModel<HostedExchangeExportAdvancedModel, ExchangeNewVersionExportAdvanced>(domain);
                case MigrationPlatformExport.Imap:
                    return GetModel<ImapExportAdvancedModel, ImapExportAdvanced>(domain);
                case MigrationPlatformExport.MailArchive:
                    return GetModel<MailArchiveExportAdvancedSettingsModel, MailArchiveExportAdvancedSettings>(domain);
                case MigrationPlatformExport.Office365:
                    return GetModel<OfficeExportAdvancedModel, OfficeExportAdvanced>(domain);
                case MigrationPlatformExport.OracleCommunications:
                    return GetModel<OracleCommunicationsExportAdvancedModel, OracleCommunicationsExportAdvanced>(domain);
                case MigrationPlatformExport.Pst:
                    return GetModel<PstExportAdvancedSettingsModel, PstExportAdvancedSettings>(domain);
                case MigrationPlatformExport.Scalix:
                    return GetModel<ScalixSettingsExportAdvancedModel, ScalixSettingsExportAdvanced>(domain);
                case MigrationPlatformExport.SharePoint2010:
                case MigrationPlatformExport.SharePoint:
                    return GetModel<SharePointExportAdvancedModel, SharePointExportAdvanced>(domain);
                case MigrationPlatformExport.Zimbra:
                    return GetModel<ZimbraSettingsExportAdvancedModel, ZimbraSettingsExportAdvanced>(domain);
                case MigrationPlatformExport.DummyPlatform:
                    return GetModel<DummyPlatformAdvancedModel, DummyPlatformAdvanced>(domain);
                // Any platform not listed, including values added to the enum later, throws
                // NotSupportedException, so a new platform needs its own case here.
                default:
                    throw new NotSupportedException(String.Format("Support for platform [{0}] is not implemented", platform));
            }
        }

        /// <summary>
        /// The import side supports fewer platforms than export. PublicFolder is grouped with the
        /// Exchange versions and reads ExchangeNewVersionImportAdvanced, and every other value
        /// throws NotSupportedException.
        /// </summary>
        private Object GetPlatformImportAdvancedModel(MigrationPlatformImport platform, Configuration domain)
        {
            switch (platform)
            {
                case MigrationPlatformImport.AmazonStorage:
                    return GetModel<AmazonStorageImportAdvancedModel, AmazonStorageImportAdvanced>(domain);
                case MigrationPlatformImport.AzureStorage:
                    return GetModel<AzureStorageImportAdvancedModel, AzureStorageImportAdvanced>(domain);
                case MigrationPlatformImport.Exchange2007:
                case MigrationPlatformImport.Exchange:
                case MigrationPlatformImport.Exchange2013:
                case MigrationPlatformImport.PublicFolder:
                    return GetModel<ExchangeImportAdvancedModel, ExchangeNewVersionImportAdvanced>(domain);
                case MigrationPlatformImport.GoogleApps:
                    return GetModel<GoogleAppsImportAdvancedModel, GoogleAppsImportAdvanced>(domain);
                case MigrationPlatformImport.GoogleVault:
                    return GetModel<GoogleVaultImportAdvancedModel, GoogleVaultImportAdvanced>(domain);
                case MigrationPlatformImport.GoogleCloudStorage:
                    return GetModel<GoogleCloudStorageImportAdvancedModel, GoogleCloudStorageImportAdvanced>(domain);
                case MigrationPlatformImport.Office365:
                    return GetModel<OfficeImportAdvancedModel, OfficeImportAdvanced>(domain);
                default:
                    throw new NotSupportedException(String.Format("Support for platform [{0}] is not implemented", platform));
            }
        }

        /*
         * Check if the advanced of a specific platform (as specified by the type)
         * has any publicly accessibel settings.
         */
        private Boolean HasAdvancedSettings(Type advancedType, Int32 totalHiddenSettings)
        {
            // Only public properties marked with LocalizationAttribute count as user-facing
            // settings; properties without it are ignored.
            var publicSettingsCount = advancedType.GetProperties().Count(x => Attribute.IsDefined(x, typeof(LocalizationAttribute)));

            // Both conditions are needed so a type with no localized properties is never reported.
            // For example, 5 localized and 2 hidden gives true, 3 localized and 3 hidden gives
            // false, and 0 localized always gives false.
            return publicSettingsCount > 0 && publicSettingsCount > totalHiddenSettings;
        }
        /// <summary>
        /// Writes each FileAttribute-marked property value of model to a configuration file and
        /// returns the same model instance unchanged. Null values and values whose string form is
        /// empty are skipped, so they never overwrite an existing file entry. A property with a
        /// non-empty value must carry a FileAttribute whose SettingsType equals type, because the
        /// matching attribute's Name is read without a null check.
        /// </summary>
        private T SavePrivateSettingsModelToDisk<T>(T model, SettingsType type)
        {
            foreach (var property in model.GetType().GetProperties().Where(x => Attribute.IsDefined(x, typeof(FileAttribute))).ToList())
            {
                // A property may carry several FileAttributes, one per settings type; this picks
                // the one for the requested type.
                var fileAttribute = GetFileAttributeForDestinationTypeAndProperty(property, type);

                var propertyValue = property.GetValue(model, null);

                if (propertyValue != null && !String.IsNullOrEmpty(propertyValue.ToString()))
                {
                    // The value is stored as its string form under the attribute's Name.
                    Dependencies.ConfigurationFileManager.UpdateConfigurationFile(propertyValue.ToString(), fileAttribute.Name, false);
                }
            }

            return model;
        }

        /// <summary>
        /// Returns every attribute of type TAttribute on the property, or an empty list when there
        /// are none.
        /// </summary>
        private static IList<TAttribute> GetPropertyAttributes<TAttribute>(PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttributes(typeof(TAttribute)).Cast<TAttribute>().ToList();
        }

        private static FileAttribute GetFileAttributeForDestinationTypeAndProperty(PropertyInfo property, SettingsType type)
        {
            // FirstOrDefault gives null when no FileAttribute on the property matches the settings
            // type.
            return property.GetCustomAttributes(typeof(FileAttribute)).Cast<FileAttribute>().FirstOrDefault(x => x.SettingsType == type);
        }

        #endregion
    }
}
