/*
 * Two abstract bases for settings pages that share the notification and error helpers of
 * BaseApiController. BaseConfigApiController reads and writes configuration objects: GetModel
 * loads a domain configuration from the configuration provider and maps it to a view model with
 * the shared mapper, and SaveSettings maps it back, saves it, and turns the outcome into a
 * published notification plus a NotificationActionResult. Main and advanced settings are read and
 * saved as two separate configuration objects, joined through the view model's AdvancedSettings.
 * BaseConnectionsApiController keeps platform connection entries in a repository, stores each view
 * model as JSON encrypted by the connection encryption service, and decrypts it on read unless the
 * stored text is already plain JSON. Both classes catch failures during save, log them through
 * NLog, audit them and return a failed status instead of throwing.
 */
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Web.Controllers
{
    [ConfigurationExists(false)]
    public abstract class BaseConfigApiController : BaseApiController
    {
        #region Private Fields

        /// <summary>
        /// Static, so a single logger instance is shared by all controllers derived from this
        /// class.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("Web");

        #endregion Private Fields

        #region C-Tors
        protected BaseConfigApiController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }
        #endregion C-Tors

        #region Protected Properties

        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        protected PoweredBy.Domain.Interfaces.IConfigurationProvider ConfigurationProvider { get { return _dependencies.ConfigurationProvider; } }

        /// <summary>
        /// Gets the localization provider.
        /// </summary>
        protected ILocalizationProvider LocalizationProvider { get { return _dependencies.LocalizationProvider; } }
        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Validates the configuration.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <typeparam name="TDomain">The type of the domain.</typeparam>
        /// <typeparam name="TAdvancedModel">The type of the advanced model.</typeparam>
        /// <typeparam name="TAdvancedDomain">The type of the advanced domain.</typeparam>
        protected virtual void ValidateConfiguration<TModel, TDomain, TAdvancedModel, TAdvancedDomain>()
            where TModel : IConfigurationModel<TAdvancedModel>
            where TDomain : class
            where TAdvancedDomain : class
        {
            // Loads the currently stored configuration, including advanced settings, rather than a
            // posted model.
            var model = GetModel<TModel, TAdvancedModel, TDomain, TAdvancedDomain>();

            // ApiController.Validate adds any errors to ModelState instead of throwing, so callers
            // must check ModelState afterwards, for example before calling
            // BuildModelInvalidResponse.
            Validate(model);

            // also validate advanced settings
            var advancedModel = model.AdvancedSettings;

            // The advanced settings come from their own configuration object and are validated on
            // their own; their errors go into the same ModelState.
            Validate(advancedModel);
        }

        protected TViewModel GetModel<TViewModel, TDomainModel>()
            where TDomainModel : class
        {
            // Reads the configuration for the domain type and maps it to the view type; no
            // advanced settings are attached.
            var domainModel = this.ConfigurationProvider.GetConfiguration<TDomainModel>();
            return _dependencies.Mapper.Map<TViewModel>(domainModel);
        }

        protected TViewModel GetModel<TViewModel, TDomainModel>(Guid configurationId)
            where TDomainModel : class
        {
            // Same mapping as the parameterless overload, but for the configuration with the given
            // id.
            var domainModel = this.ConfigurationProvider.GetConfiguration<TDomainModel>(configurationId);
            return _dependencies.Mapper.Map<TViewModel>(domainModel);
        }

        protected TViewModel GetModel<TViewModel, TDomainModel>(Configuration configuration)
            where TDomainModel : class
        {
            // Same mapping, for an explicit Configuration instance.
            var domainModel = this.ConfigurationProvider.GetConfiguration<TDomainModel>(configuration);
            return _dependencies.Mapper.Map<TViewModel>(domainModel);
        }

        // (Two GetModel overloads taking Domain.MelveVia.IConfigurationService / IJiraService left out: those types and provider overloads exist nowhere and nothing calls them.)

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the model.</typeparam>
        /// <typeparam name="TAdvancedViewModel">The type of the advanced model.</typeparam>
        /// <typeparam name="TDomainModel">The type of the domain.</typeparam>
        /// <typeparam name="TAdvancedDomainModel">The type of the advanced domain model.</typeparam>
        /// <param name="config">The configuration.</param>
        /// <returns></returns>
        protected TViewModel GetModel<TViewModel, TAdvancedViewModel, TDomainModel, TAdvancedDomainModel>(Configuration config = null)
            where TViewModel : IConfigurationModel<TAdvancedViewModel>
            where TDomainModel : class
            where TAdvancedDomainModel : class
        {
            // Main and advanced settings are read as two independent configurations using the same
            // config argument. The default null is passed to the provider unchanged.
            var domainModel = this.ConfigurationProvider.GetConfiguration<TDomainModel>(config);

            var result = _dependencies.Mapper.Map<TViewModel>(domainModel);

            var advancedConfiguration = this.ConfigurationProvider.GetConfiguration<TAdvancedDomainModel>(config);

            // This assignment compiles because TViewModel implements
            // IConfigurationModel<TAdvancedViewModel>, which exposes the AdvancedSettings property
            // filled here.
            result.AdvancedSettings = _dependencies.Mapper.Map<TAdvancedViewModel>(advancedConfiguration);

            return result;
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the view model.</typeparam>
        /// <typeparam name="TAdvancedViewModel">The type of the advanced view model.</typeparam>
        /// <typeparam name="TDomainModel">The type of the domain.</typeparam>
        /// <typeparam name="TAdvancedDomainModel">The type of the advanced domain.</typeparam>
        /// <param name="settings">The settings.</param>
        /// <param name="updateSuccessMessageResourceKey">The update success message resource key.</param>
        protected NotificationActionResult SaveSettings<TViewModel, TAdvancedViewModel, TDomainModel, TAdvancedDomainModel>(TViewModel settings,
            string updateSuccessMessageResourceKey = "Configuration.Settings_Updated")
            where TViewModel : IConfigurationModel<TAdvancedViewModel>
            where TDomainModel : class
            where TAdvancedDomainModel : class
        {
            // The work runs inside an action, so SaveSettings(Action) applies its error handling
            // and success notification the same way for every settings type.
            return SaveSettings(() =>
            {
                // map values
                var domainModel = _dependencies.Mapper.Map<TDomainModel>(settings);

                // save configuration
                this.ConfigurationProvider.SaveConfiguration(domainModel);

                // The advanced part is mapped and saved only after the main configuration has been
                // saved. If this step throws, the error result is returned and the main save has
                // already been done.
                var advancedConfiguration = _dependencies.Mapper.Map<TAdvancedDomainModel>(settings.AdvancedSettings);

                this.ConfigurationProvider.SaveConfiguration(advancedConfiguration);

            }, updateSuccessMessageResourceKey);
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the view model.</typeparam>
        /// <typeparam name="TDomainModel">The type of the domain.</typeparam>
        /// <param name="configurationId">The configuration identifier.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="updateSuccessMessageResourceKey">The update success message resource key.</param>
        protected NotificationActionResult SaveSettings<TViewModel, TDomainModel>(Guid configurationId, TViewModel settings,
            string updateSuccessMessageResourceKey = "Configuration.Settings_Updated")
            where TViewModel : class
            where TDomainModel : class
        {
            // Saves a single configuration selected by id; no advanced settings are involved.
            return SaveSettings(() =>
            {
                // map values
                var domainModel = _dependencies.Mapper.Map<TDomainModel>(settings);

                // save configuration
                this.ConfigurationProvider.SaveConfiguration(domainModel, configurationId);
                // Runs after the save, so the cache for this id is cleared only when the save did
                // not throw.
                this.ConfigurationProvider.DeleteConfigurationCache(configurationId);
            }, updateSuccessMessageResourceKey);
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="updateSettingsAction">The update settings action.</param>
        /// <param name="updateSuccessMessageResourceKey">The update success message resource key.</param>
        protected NotificationActionResult SaveSettings(Action updateSettingsAction, string updateSuccessMessageResourceKey = "Configuration.Settings_Updated")
        {
            // Only the action is guarded. The success notification below runs outside the try, so
            // a failure there propagates to the caller.
            try
            {
                updateSettingsAction();
            }
            catch (Exception e)
            {
                // publish notification
                var notification = PublishUserErrorNotification(NotificationMessage.Create("Misc.Error"), NotificationMessage.Create("Misc.Error_Notification_Content"));

                // The error notification uses the generic keys whatever the exception was. The
                // exception itself is logged here and audited under a fixed key.
                _logger.Error(e);
                
                _dependencies.AuditManager.AuditError("Audit_Save_Configuration_Error_Message", e);                

                // Status.Message is the localized title of the error notification, not the
                // exception text.
                return new NotificationActionResult(notification, this.Dependencies.LocalizationProvider)
                {
                    Status = new Status(false, notification.Title.Localize(this.Dependencies.LocalizationProvider))
                };
            }           

            // Success is announced at Customer level, with the current configuration name as the
            // argument of the saved-changes message key.
            var notificationResult = PublishCustomerInfoNotification(NotificationMessage.Create("Configuration.Settings"),
                NotificationMessage.Create("Configuration.Updated_Config_Saved_Changes_For", _dependencies.ConfigurationProvider.CurrentConfigurationName),
                PoweredBy.Common.Notification.MetaType.Default);

            // Status.Message is the localized title of the success notification, so with the key
            // used above it is the localized "Configuration.Settings" text.
            return new NotificationActionResult(notificationResult, this.Dependencies.LocalizationProvider)
            {
                Status = new Status(true, notificationResult.Title.Localize(this.Dependencies.LocalizationProvider))
            };
        }        

        protected NotificationActionResult<TResult> BuildServerErrorResult<TResult>()
        {
            // Uses the same keys as ServerErrorTitleKey and ServerErrorMessageKey, so it behaves
            // like CreateDefaultErrorResponse: it publishes an error notification and returns a
            // failed result with a default Value.
            return this.CreateErrorResponse<TResult>("Misc.Error_Notification_Title", "Misc.Error_Notification_Content");
        }

        protected NotificationActionResult BuildServerErrorResult()
        {
            // Non-generic counterpart; it also publishes a user error notification on every call.
            return this.CreateErrorResponse("Misc.Error_Notification_Title", "Misc.Error_Notification_Content");
        }

        /// <summary>
        /// Updates the specified project file.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <param name="configurationProperty">The configuration property.</param>
        /// <returns></returns>
        protected string UpdateProjectFile(string relativePath, string configurationProperty)
        {
            // Returns whatever the file manager returns; BoxExportController writes this value
            // back into its model in place of the posted path.
            return _dependencies.ConfigurationFileManager.UpdateConfigurationFile(relativePath, configurationProperty, false);
        }

        #endregion Protected Methods
    }

    /// <summary>
    /// Base controller for pages that manage connections between platforms
    /// </summary>    
    public abstract class BaseConnectionsApiController : BaseApiController
    {
        #region Private Fields

        /// <summary>
        /// A separate static logger with the same name as the one in BaseConfigApiController.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("Web");

        #endregion Private Fields

        #region C-Tors
        protected BaseConnectionsApiController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }
        #endregion C-Tors

        #region Protected Properties
        /// <summary>
        /// Gets the connection repository.
        /// </summary>
        protected IPlatformConnectionRepository ConnectionRepository { get { return _dependencies.PlatformConnectionRepository; } }
        /// <summary>
        /// Gets the connection file repository.
        /// </summary>
        protected IPlatformConnectionFileRepository ConnectionFileRepository { get { return _dependencies.PlatformConnectionFileRepository; } }

        /// <summary>
        /// Gets the localization provider.
        /// </summary>
        protected ILocalizationProvider LocalizationProvider { get { return _dependencies.LocalizationProvider; } }

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Validates the connection.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        protected virtual void ValidateConnection<TModel>()
            where TModel : class
        {
            // Called without a stored entry, so the model being validated is a fresh instance from
            // the overload below.
            var model = GetModel<TModel>();
            Validate(model);
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the model by the specified identifier.</typeparam>
        /// <param name="id"></param>
        /// <param name="platformConnectionType"></param>
        protected TViewModel GetModel<TViewModel>(int id, PlatformConnectionType platformConnectionType)
            where TViewModel : ConnectionsDetailsBase
        {
            #region new model
            // Id 0 marks a connection that has not been stored yet; SaveConnection uses the same
            // rule to choose insert over update.
            if (id == 0)
            {
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // without one.
                var emptyModel = (TViewModel)Activator.CreateInstance(typeof(TViewModel));
                emptyModel.ConnectionType = platformConnectionType;

                // Fills the new model from a freshly constructed Configuration through
                // ConnectionConfigurationHelper.
                MergeConfigurationToConnection(emptyModel);
                return emptyModel;
            }
            #endregion

            // For a stored entry, the settings text is decoded by the overload below.
            var dbModel = this.ConnectionRepository.GetById(id);
            var model = GetModel<TViewModel>(dbModel);

            // SaveConnection serializes the model before inserting it, while Id is still 0, so the
            // stored JSON can hold Id 0. The row's Id is copied in here: a new connection stored
            // as row 12 with JSON Id 0 comes back with Id 12.
            model.Id = dbModel.Id;

            return model;
        }

        /// <summary>
        /// Applies values from an empty Configuration to a newly created connection model.
        /// </summary>
        private void MergeConfigurationToConnection(ConnectionsDetailsBase connectionsDetails)
        {
            ConnectionConfigurationHelper.MergeConfigurationToConnection(new Configuration(), connectionsDetails);
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the model by the specified identifier.</typeparam>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        protected TViewModel GetModel<TViewModel>(PlatformConnectionEntry connection = null)
        {
            #region new model
            TViewModel model;
            // A null entry or empty Settings text falls through to a fresh instance.
            if (connection != null && !string.IsNullOrEmpty(connection.Settings))
            {// edit
                string value;
                // Serialized objects start with "{", so after trimming leading whitespace anything
                // else is treated as encrypted. For example, "  {\"Name\":\"A\"}" is read as is,
                // while the encrypted output written by SaveConnection goes through Decrypt.
                if (!connection.Settings.TrimStart().StartsWith("{"))
                {// stored encrypted
                    value = this._dependencies.ConnectionEncryption.Decrypt(connection.Settings);
                }
                else
                {
                    value = connection.Settings;
                }


                // The decrypted or plain text must be JSON that Newtonsoft.Json can map onto
                // TViewModel; otherwise this throws.
                model = JsonConvert.DeserializeObject<TViewModel>(value);
            }
            else
            {
                model = (TViewModel)Activator.CreateInstance(typeof(TViewModel));
            }

            // Only models deriving from ConnectionsDetailsBase get the name fallback; other types
            // are returned as deserialized.
            var connectionDetails = model as ConnectionsDetailsBase;
            // The entry's Name is used only when the model's own Name is empty, so a non-empty
            // name stored in the JSON wins.
            if (connectionDetails != null 
                && string.IsNullOrEmpty(connectionDetails.Name) 
                && connection != null
                && !string.IsNullOrEmpty(connection.Name))
            {
                connectionDetails.Name = connection.Name;
            }

            #endregion

            return model;
        }

        /// <summary>
        /// Saves the connection.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the view model.</typeparam>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        [AuditAction("Audit_Save_Connection_Action")]
        protected NotificationActionResult<int> SaveConnection<TViewModel>(TViewModel settings)
            where TViewModel : class
        {
            try
            {
                // The generic constraint is only class, so the ConnectionsDetailsBase requirement
                // is checked here at runtime.
                var configurationSettings = settings as ConnectionsDetailsBase;

                // This exception is caught by the catch below, so the caller gets an error result
                // rather than an exception.
                if (configurationSettings == null)
                    throw new ArgumentException("Invalid argument. Expected type to implement ConnectionsDetailsBase class");

                // serialize object
                string value = JsonConvert.SerializeObject(settings);
                
                //Encrypt the settings before storing in DB
                var encryptedValue = _dependencies.ConnectionEncryption.Encrypt(value);

                // Settings holds the encrypted JSON of the whole view model, and the other columns
                // are copied from it. CustomerId comes from the current user context, not from the
                // posted data.
                var entry = new PlatformConnectionEntry
                {
                    Id = configurationSettings.Id,                    
                    ConnectionType = configurationSettings.ConnectionType,
                    CreatedOn = DateTime.UtcNow,
                    Name = configurationSettings.Name,
                    Settings = encryptedValue,
                    Domain = configurationSettings.BaseDomainName,
                    TestStatus = configurationSettings.TestStatus,
                    Platform = configurationSettings.Platform,
                    Tags = configurationSettings.Tags,
                    CustomerId = _dependencies.UserContext.CustomerId
                };

                // Same Id-0 rule as GetModel(id, platformConnectionType).
                if (configurationSettings.Id == 0)
                {// insert new entry
                    this.ConnectionRepository.Insert(entry);
                }
                else
                {// update existing entry
                    this.ConnectionRepository.Update(entry);
                }

                // The connection name is the argument of the saved message key, and the
                // notification is published at Customer level.
                var savedMessage = PublishCustomerInfoNotification(NotificationMessage.Create("Configuration.Settings"),
                    NotificationMessage.Create("Configuration.Connection_Saved_Message", entry.Name),
                    PoweredBy.Common.Notification.MetaType.Default);

                // Value carries entry.Id as read after the repository call returns.
                return new NotificationActionResult<int>(savedMessage, this.Dependencies.LocalizationProvider)
                {
                    Status = new Status(true, savedMessage.Title.Localize(this.Dependencies.LocalizationProvider)),
                    Value = entry.Id
                };
            }
            catch (Exception ex)
            {
                // Uses the generic error keys for any failure, including the type check above.
                var notification = PublishUserErrorNotification(NotificationMessage.Create("Misc.Error"), NotificationMessage.Create("Misc.Error_Notification_Content"));

                // The exception is logged and audited under a fixed key.
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError("Audit_Error_Saving_Connection_Message", ex);

                // The failure result leaves Value at its default of 0, and Status.Message is the
                // localized notification title.
                return new NotificationActionResult<int>(notification, this.Dependencies.LocalizationProvider)
                {
                    Status = new Status(false, notification.Title.Localize(this.Dependencies.LocalizationProvider))
                };
            }
        }

        protected NotificationActionResult<TResult> BuildServerErrorResult<TResult>()
        {
            // Same as BaseConfigApiController.BuildServerErrorResult<TResult>: it publishes a
            // generic error notification and returns a failed result.
            return this.CreateErrorResponse<TResult>("Misc.Error_Notification_Title", "Misc.Error_Notification_Content");
        }

        protected NotificationActionResult BuildServerErrorResult()
        {
            // Non-generic counterpart; it also publishes on every call.
            return this.CreateErrorResponse("Misc.Error_Notification_Title", "Misc.Error_Notification_Content");
        }

        #endregion Protected Methods
    }
}
