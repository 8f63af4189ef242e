/*
 * Base for Web API controllers that turns outcomes into NotificationActionResult objects and
 * publishes user-facing notifications along the way. Every helper reaches the notification
 * manager, localization provider, user info provider and audit manager through the single
 * ICommonWebDependencies instance set in the constructor. The string overloads wrap their keys
 * with NotificationMessage.Create and forward to the NotificationMessage overloads. Those
 * overloads publish an error notification before they build the result, so each such error
 * response also sends a notification. Success helpers either attach a notification the caller
 * already has or carry none. Model validation errors are flattened into one string and returned as
 * a failed status.
 */
using Autofac.Core;
using MelveVia.Grpc.Common.Models;
using Newtonsoft.Json;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public abstract class BaseApiController : ApiController
    {
        #region Protected Properties

        /// <summary>
        /// This and ServerErrorMessageKey are resource keys rather than display text;
        /// CreateDefaultErrorResponse hands them to NotificationMessage.Create, and the message key
        /// is localized into Status.Message by CreateErrorResponse.
        /// </summary>
        protected string ServerErrorTitleKey
        {
            get { return "Misc.Error_Notification_Title"; }
        }
        protected string ServerErrorMessageKey
        {
            get { return "Misc.Error_Notification_Content"; }
        }
        /// <summary>
        /// Unlike its neighbours this is literal English text, not a resource key.
        /// </summary>
        protected string ServiceAuthenticationFileErrorMsg
        {
            get { return "The service authentication file could not be stored."; }
        }
        protected string ServiceCommunicationErrorMessageKey
        {
            get { return "Configuration.ServiceCommunicationErrorMessageKey"; }
        }

        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        protected ICommonWebDependencies Dependencies { get { return _dependencies; } }

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Builds the model invalid response.
        /// </summary>
        /// <returns></returns>
        protected NotificationActionResult BuildModelInvalidResponse()
        {
            // The errors are collected once because the same text feeds both the published
            // notification and Status.Message.
            var errors = GetValidationErrors();

            // The joined validation text is passed to NotificationMessage.Create as it stands,
            // where the other calls pass resource keys such as Misc.Error. The notification is
            // published before the result exists, so it is sent even if the caller discards the
            // result.
            return new NotificationActionResult(PublishUserErrorNotification(NotificationMessage.Create("Misc.Error"), NotificationMessage.Create(errors)),
                _dependencies.LocalizationProvider)
            {
                // Status.Message holds the raw joined errors without localization, for example
                // "Name: Required.".
                Status = new Status()
                {
                    Success = false,
                    Message = errors
                }
            };
        }

        /// <summary>
        /// Uses the same builder flow as the user publish methods below, but at Customer level and
        /// with a meta type the caller can choose. SaveSettings and SaveConnection use it for their
        /// success messages.
        /// </summary>
        protected PoweredBy.Domain.Models.Notification.INotification PublishCustomerInfoNotification(PoweredBy.Domain.Localization.NotificationMessage title, PoweredBy.Domain.Localization.NotificationMessage message,
            PoweredBy.Common.Notification.MetaType metaType = PoweredBy.Common.Notification.MetaType.Default)
        {
            var notification = this.Dependencies
                .NotificationManager
                .CreateBuilder(this.Dependencies.UserInfoProvider)
                .Create(title, message, metaType, MelveVia.Grpc.Common.Models.Enums.NotificationLevel.Customer, PoweredBy.Common.Notification.NotificationType.Message);

            // Publishing happens here, before any caller wraps the notification, so a result built
            // from it refers to a notification that has already been sent.
            notification.Publish();

            return notification;
        }

        /// <summary>
        /// Creates the default error response.
        /// </summary>
        /// <returns></returns>
        protected NotificationActionResult CreateDefaultErrorResponse()
        {
            // Publishes a user error notification with the generic title and content keys and
            // returns a failed, non-generic result.
            return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
        }

        /// <summary>
        /// Creates the default error response.
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        protected NotificationActionResult<TResult> CreateDefaultErrorResponse<TResult>()
        {
            // Typed variant of the above; the result's Value is default(TResult).
            return this.CreateErrorResponse<TResult>(ServerErrorTitleKey, ServerErrorMessageKey);
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="title">The title.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        protected NotificationActionResult<TResult> CreateErrorResponse<TResult>(string title, string errorMessage)
        {
            // Wraps both strings as messages and forwards; the publishing side effect comes from
            // the overload below.
            return this.CreateErrorResponse<TResult>(NotificationMessage.Create(title), NotificationMessage.Create(errorMessage));
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="title">The title.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        protected NotificationActionResult<TResult> CreateErrorResponse<TResult>(PoweredBy.Domain.Localization.NotificationMessage title,
            PoweredBy.Domain.Localization.NotificationMessage errorMessage)
        {
            // The notification is published first, inside the constructor argument. Status.Message
            // is the error message localized with the same provider the result receives. Value is
            // default(TResult): null for reference types and 0 for int.
            return new NotificationActionResult<TResult>(PublishUserErrorNotification(title, errorMessage),
                this.Dependencies.LocalizationProvider)
            {
                Status = new Status()
                {
                    Success = false,
                    Message = errorMessage.Localize(this.Dependencies.LocalizationProvider)
                },
                Value = default(TResult)
            };
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="notification">The notification.</param>
        /// <returns></returns>
        protected NotificationActionResult<TResult> CreateErrorResponse<TResult>(PoweredBy.Domain.Models.Notification.INotification notification)
        {
            // Wraps a notification the caller already holds and does not publish again; Status
            // keeps whatever its parameterless constructor sets.
            return new NotificationActionResult<TResult>(notification, _dependencies.LocalizationProvider)
            {
                Status = new Status()
                {

                },
                Value = default(TResult)
            };
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        protected NotificationActionResult CreateErrorResponse(PoweredBy.Domain.Localization.NotificationMessage title, PoweredBy.Domain.Localization.NotificationMessage errorMessage)
        {
            // Non-generic twin of the typed overload: it publishes first, then sets Status through
            // the constructor with success false and the localized message.
            return new NotificationActionResult(PublishUserErrorNotification(title, errorMessage),
                _dependencies.LocalizationProvider)
            {
                Status = new Status(false, errorMessage.Localize(this.Dependencies.LocalizationProvider))
            };
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        protected NotificationActionResult CreateErrorResponse(string title, string errorMessage)
        {
            // Used with key pairs such as ServerErrorTitleKey and ServerErrorMessageKey; each call
            // publishes through the overload above.
            return this.CreateErrorResponse(NotificationMessage.Create(title), NotificationMessage.Create(errorMessage));
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <param name="notification">The notification.</param>
        /// <returns></returns>
        protected NotificationActionResult CreateErrorResponse(PoweredBy.Domain.Models.Notification.INotification notification)
        {
            // Same as the typed notification overload: no publishing, and the Status object is
            // default-constructed.
            return new NotificationActionResult(notification, this.Dependencies.LocalizationProvider)
            {
                Status = new Status()
                {

                }
            };
        }

        /// <summary>
        /// Creates the success response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        protected NotificationActionResult<TResult> CreateSuccessResponse<TResult>(TResult result, PoweredBy.Domain.Models.Notification.INotification notification)
        {
            // The caller supplies the notification, typically one returned from a Publish method.
            // Status carries success true and a null message.
            return new NotificationActionResult<TResult>(notification, this.Dependencies.LocalizationProvider)
            {
                Status = new Status(true, null),
                Value = result
            };
        }

        /// <summary>
        /// Creates the success response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        protected NotificationActionResult<TResult> CreateSuccessResponse<TResult>(TResult result)
        {
            // Carries only the value and a success status; no notification or localization
            // provider is passed.
            return new NotificationActionResult<TResult>()
            {
                Status = new Status(true, null),
                Value = result
            };
        }

        /// <summary>
        /// Creates the success response.
        /// </summary>
        /// <returns></returns>
        protected NotificationActionResult CreateSuccessResponse()
        {
            // Bare success with no value and no notification.
            return new NotificationActionResult()
            {
                Status = new Status(true, null)
            };
        }

        /// <summary>
        /// Creates the success response.
        /// </summary>
        /// <param name="notification">The notification.</param>
        /// <returns></returns>
        protected NotificationActionResult CreateSuccessResponse(PoweredBy.Domain.Models.Notification.INotification notification)
        {
            // Success with a notification the caller has already published, and no value.
            return new NotificationActionResult(notification, this.Dependencies.LocalizationProvider)
            {
                Status = new Status(true, null)
            };
        }

        /// <summary>
        /// Publishes the error notification.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        protected PoweredBy.Domain.Models.Notification.INotification PublishUserErrorNotification(PoweredBy.Domain.Localization.NotificationMessage title, PoweredBy.Domain.Localization.NotificationMessage message)
        {
            // Unlike the other publish methods, this one goes through CreateErrorNotification,
            // which takes no meta type or notification type; the level is UserEdit. Every error
            // response in this class, and the failure paths of SaveSettings and SaveConnection,
            // route through here.
            var notification = this.Dependencies
                .NotificationManager
                .CreateBuilder(this.Dependencies.UserInfoProvider)
                .CreateErrorNotification(title, message, MelveVia.Grpc.Common.Models.Enums.NotificationLevel.UserEdit);

            notification.Publish();          

            return notification;
        }        

        /// <summary>
        /// Publishes the warning notification.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        protected PoweredBy.Domain.Models.Notification.INotification PublishUserWarningNotification(PoweredBy.Domain.Localization.NotificationMessage title, PoweredBy.Domain.Localization.NotificationMessage message)
        {
            // Builds a Warning-type notification at UserEdit level with the default meta type,
            // then publishes it before returning it.
            var notification = this.Dependencies
                .NotificationManager
                .CreateBuilder(this.Dependencies.UserInfoProvider)
                .Create(title, message, PoweredBy.Common.Notification.MetaType.Default, MelveVia.Grpc.Common.Models.Enums.NotificationLevel.UserEdit, 
                         PoweredBy.Common.Notification.NotificationType.Warning);
            
            notification.Publish();

            return notification;
        }        

        /// <summary>
        /// Publishes the information notification.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        protected PoweredBy.Domain.Models.Notification.INotification PublishUserInfoNotification(PoweredBy.Domain.Localization.NotificationMessage title, PoweredBy.Domain.Localization.NotificationMessage message)
        {
            // Builds a Message-type notification at UserEdit level, the user-level counterpart of
            // PublishCustomerInfoNotification.
            var notification = this.Dependencies
                .NotificationManager
                .CreateBuilder(this.Dependencies.UserInfoProvider)
                .Create(title, message, PoweredBy.Common.Notification.MetaType.Default, MelveVia.Grpc.Common.Models.Enums.NotificationLevel.UserEdit,
                         PoweredBy.Common.Notification.NotificationType.Message);

            notification.Publish();

            return notification;
        }

        /// <summary>
        /// Publishes the success notification.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        protected PoweredBy.Domain.Models.Notification.INotification PublishUserSuccessNotification(PoweredBy.Domain.Localization.NotificationMessage title, PoweredBy.Domain.Localization.NotificationMessage message)
        {
            // Builds a Success-type notification at UserEdit level with the default meta type.
            var notification = this.Dependencies
                .NotificationManager
                .CreateBuilder(this.Dependencies.UserInfoProvider)
                .Create(title, message, PoweredBy.Common.Notification.MetaType.Default, MelveVia.Grpc.Common.Models.Enums.NotificationLevel.UserEdit,
                         PoweredBy.Common.Notification.NotificationType.Success);

            notification.Publish();

            return notification;
        }

        /// <summary>
        /// Audits the action.
        /// </summary>
        /// <param name="messageKey">The message key.</param>
        protected void AuditAction(string messageKey)
        {
            // Each link of the context chain is null-checked and falls back to an empty string, so
            // the audit call still receives non-null controller and action names.
            var controller = this.ControllerContext?.ControllerDescriptor?.ControllerName ?? string.Empty;
            var actionName = this.ActionContext?.ActionDescriptor?.ActionName ?? string.Empty;
            // The argument dictionary is serialized as a JSON object keyed by parameter name, for
            // example {"id":5}. With no action context, parameters stays null rather than becoming
            // the text "null".
            var args = ActionContext?.ActionArguments;
            var parameters = args == null ? null : JsonConvert.SerializeObject(args);

            // messageKey is wrapped as an AuditMessage, just as notification keys are wrapped with
            // NotificationMessage.Create.
            _dependencies.AuditManager.AuditAction(AuditMessage.Create(messageKey), controller, actionName, parameters);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        /// <returns></returns>
        private string GetValidationErrors()
        {
            // Only ModelState entries with at least one error are kept, and each becomes "key:
            // msg1,msg2.". For example, key "model.Name" with errors "Required" and "Too long"
            // gives "model.Name: Required,Too long.".
            var items = this.ModelState
                .Where(item => item.Value.Errors.Count > 0)
                .Select(item => $"{item.Key}: {string.Join(",", item.Value.Errors.Select(y => y.ErrorMessage).ToArray())}.");

            // Entries are joined with a single space; when ModelState has no errors the result is
            // an empty string.
            return string.Join(" ", items);
        }

        #endregion Private Methods

        #region Fields
        /// <summary>
        /// Protected so derived controllers use the same dependencies directly; it is set once in
        /// the constructor and is readonly afterwards.
        /// </summary>
        protected readonly ICommonWebDependencies _dependencies;
        #endregion Fields

        #region C-Tors
        protected BaseApiController(ICommonWebDependencies dependencies)
        {
            // Rejecting null here lets every helper dereference _dependencies without further
            // checks.
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            _dependencies = dependencies;
        }
        #endregion  C-Tors
    }
}
