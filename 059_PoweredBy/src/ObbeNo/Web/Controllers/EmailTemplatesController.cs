/*
 * Serves the email-template configuration screen. It lists the projects the current user may see,
 * picks a current project, and returns that project's notification templates mapped to view
 * models, along with the parameters of the selected template type. GetData and GetEmailTemplates
 * both build their result through GetEmailNotificationsModel. ChangeEnable flips a template's
 * enabled flag, and SaveEmailTemplate validates and stores an edited address, subject, body and
 * type-specific data. After each store, the gRPC email notifications service is told to reload the
 * template, and every action turns exceptions into a logged, audited, generic error response.
 */
using NLog;
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Common.User;

using PoweredBy.DataAccess.Models;
using EmailNotificationType = PoweredBy.Common.Models.EmailNotificationType;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.EmailNotifications;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;

using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;


namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public partial class EmailTemplatesController : BaseApiController
    {
        /// <summary>
        /// Used only for the localization provider handed to GetParameters.
        /// </summary>
        private readonly ICommonWebDependencies _commonDependencies;
        private readonly IEmailNotificationsManager _emailNotificationsManager;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        /// <summary>
        /// Supplies the current user and the user's default project through CommonDependencies.
        /// </summary>
        private readonly IConfigControllerDependencies _dependencies;
        private readonly IEmailNotificationsService _emailNotificationsService;
        public EmailTemplatesController(ICommonWebDependencies commonDependencies, IEmailNotificationsManager emailNotificationsManager, IDataAccessDependencies dataAccessDependencies, IConfigControllerDependencies dependencies, IGrpcClientsFactory grpcClientsFactory) : base(dependencies.CommonDependencies)
        {
            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }
            if (emailNotificationsManager == null)
            {
                throw new ArgumentNullException(nameof(emailNotificationsManager));
            }
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }
            // The gRPC client is built once here and kept for the controller's lifetime.
            _emailNotificationsService = grpcClientsFactory.BuildEmailNotificationsClientService();
            _commonDependencies = commonDependencies;
            _emailNotificationsManager = emailNotificationsManager;
            _dataAccessDependencies = dataAccessDependencies;
            _dependencies = dependencies;
        }
        private static readonly Logger Logger = LogManager.GetLogger(nameof(EmailTemplatesController));

        /// <summary>
        /// Public and static so it can serve as a method group in the Select below; a null entry
        /// throws instead of producing an empty model.
        /// </summary>
        public static ProjectModel MapProjectModel(ProjectEntry project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            return new ProjectModel
            {
                Id = project.Id,
                Domain = project.Domain
            };
        }

        /// <summary>
        /// Name comes from GetEmailTypeName, which throws for any type it has no case for, so one
        /// such stored template makes the whole listing fail into the generic error response.
        /// </summary>
        private EmailTemplateModel MapEmailTemplateModel(EmailNotificationModel e)
        {
            return new EmailTemplateModel
            {
                Id = e.Id,
                Address = e.Address,
                Subject = e.Subject,
                Body = e.Body,
                Enable = e.Enable,
                Type = ToTemplateType(e.Type),
                Name = GetEmailTypeName(ToTemplateType(e.Type)),
                Data = GetDataByType(e)
            };
        }

        /// <summary>
        /// Returns the type-specific Data payload only when the converted type and the runtime
        /// class agree, for example UserSummary with MigrationSummaryEmailNotificationModel.
        /// ScheduledUserSummary, Welcome and any mismatch give null.
        /// </summary>
        private object GetDataByType(EmailNotificationModel e)
        {
            object data = null;
            switch (ToTemplateType(e.Type))
            {
                case EmailNotificationType.UserSummary:
                    if (e is MigrationSummaryEmailNotificationModel migrationSummaryEmailNotification)
                    {
                        data = migrationSummaryEmailNotification.Data;
                    }
                    break;
                case EmailNotificationType.ScheduledMigration:
                    if (e is ScheduledEmailNotificationModel scheduledEmailNotification)
                    {
                        data = scheduledEmailNotification.Data;
                    }
                    break;
                case EmailNotificationType.UserCompleted:
                    if (e is MigrationItemCompletedEmailNotificationModel itemCompletedEmailNotification)
                    {
                        data = itemCompletedEmailNotification.Data;
                    }
                    break;
                case EmailNotificationType.UserFailed:
                    if (e is MigrationItemFailedNotificationModel itemFailedNotification)
                    {
                        data = itemFailedNotification.Data;
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// Display names are looked up by passing these fixed strings as keys to the localization
        /// provider.
        /// </summary>
        private string GetEmailTypeName(EmailNotificationType e)
        {
            switch (e)
            {
                case EmailNotificationType.ScheduledMigration:
                    return Dependencies.LocalizationProvider.Get("Résumé de migration planifiée");
                case EmailNotificationType.UserFailed:
                    return Dependencies.LocalizationProvider.Get("Échec de l'utilisateur");
                case EmailNotificationType.ScheduledUserSummary:
                    return Dependencies.LocalizationProvider.Get("Résumé de l'utilisateur planifié");
                case EmailNotificationType.Welcome:
                    return Dependencies.LocalizationProvider.Get("Message de bienvenue");
                case EmailNotificationType.UserSummary:
                    return Dependencies.LocalizationProvider.Get("Résumé de l'utilisateur");
                case EmailNotificationType.UserCompleted:
                    return Dependencies.LocalizationProvider.Get("Utilisateur Terminé");
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With no type argument the model always opens on the ScheduledMigration template.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        public NotificationActionResult<EmailTemplatesModel> GetData(Guid? projectId)
        {
            try
            {
                var model = GetEmailNotificationsModel(projectId);
                return CreateSuccessResponse(model);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                Dependencies.AuditManager.AuditError(Messages.Audit_List_Email_Templates_Action, e);
                return CreateErrorResponse<EmailTemplatesModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        private EmailTemplatesModel GetEmailNotificationsModel(Guid? projectId, EmailNotificationType type = EmailNotificationType.ScheduledMigration)
        {
            var result = new EmailTemplatesModel
            {
                Projects = new List<ProjectModel>()
            };

            var user = _dependencies.CommonDependencies.UserInfoProvider.CurrentUser;

            var customerId = user.CustomerId;

            // An admin with an empty customer id sees every project; everyone else sees only the
            // projects of their customer. Sorting by Domain fixes which project counts as first
            // below.
            var projectEntries = (customerId == Guid.Empty && user.Role == UserRole.Admin
                ? _dataAccessDependencies.ProjectRepository.GetAll()
                : _dataAccessDependencies.ProjectRepository.GetProjectsByCustomerId(customerId)).OrderBy(on => on.Domain).ToList();
            if (projectEntries.Count != 0)
            {
                result.Projects = projectEntries.Select(MapProjectModel).ToList();
            }

            // An explicit projectId wins over the user's stored project id. If neither matches,
            // the first project by domain is chosen, so with domains a.com and b.com and an
            // unknown id, a.com becomes current.
            var item = result.Projects.FirstOrDefault(e => e.Id == (projectId ?? _dependencies.CommonDependencies.UserInfoProvider.ProjectId));
            if (item != null)
            {
                item.IsSelected = true;
                result.CurrentProject = item;
            }
            else if (result.Projects.Count > 0)
            {
                result.Projects.First().IsSelected = true;
                result.CurrentProject = result.Projects.First();
            }

            // No visible projects: the model returns with an empty project list and no templates.
            if (result.CurrentProject == null)
            {
                return result;
            }

            var emailTemplateModels = _emailNotificationsManager.Get(result.CurrentProject.Id).Select(MapEmailTemplateModel).ToList();
            result.EmailNotifications = emailTemplateModels.Cast<BaseEmailTemplateModel>().ToList();
            // First throws if the project has no template of the requested type, and the calling
            // action then returns the generic error.
            result.CurrentEmailNotification = emailTemplateModels.First(e => e.Type == type);
            result.CurrentEmailNotification.Parameters = _emailNotificationsManager.GetParameters(_commonDependencies.LocalizationProvider, ToParametersType(type));

            // Only the scheduled-migration view gets the configuration list. An entry with an
            // empty Guid is put at index 0 so it heads the list regardless of the name sort.
            if (type == EmailNotificationType.ScheduledMigration)
            {
                result.ProjectConfigurations = _dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(result.CurrentProject.Id, false).Select(e => new ConfigurationModel
                {
                    Key = e.Id,
                    Value = e.Name
                }).OrderBy(e => e.Value).ToList();
                result.ProjectConfigurations.Insert(0, new ConfigurationModel
                {
                    Key = Guid.Empty,
                    Value = Dependencies.LocalizationProvider.Get("Modèle de migration")
                });
            }

            return result;
        }

        /// <summary>
        /// Needs Elevated access and a non-null project id, unlike GetData, which takes an optional
        /// id at Standard level.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Elevated)]
        public NotificationActionResult<EmailTemplatesModel> GetEmailTemplates([ConfigBinding(ColumnRole.ProjectId)] Guid projectId, EmailNotificationType type)
        {
            try
            {
                var model = GetEmailNotificationsModel(projectId, type);
                return CreateSuccessResponse(model);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                Dependencies.AuditManager.AuditError(Messages.Audit_List_Email_Templates_Action, e);
                return CreateErrorResponse<EmailTemplatesModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Update_Email_Template_Action")]
        public async Task<NotificationActionResult<int>> ChangeEnable([FromBody][ConfigBinding(ColumnRole.Model)] EmailTemplatesChangeEnableModel data)
        {
            try
            {
                // The template is looked up inside the given project's list, so a template id from
                // another project is not found and yields the generic error.
                var emailNotificationEntry = _dataAccessDependencies.EmailNotificationsRepository.Get(data.ProjectId).FirstOrDefault(e => e.Id == data.EmailTemplateId);
                if (emailNotificationEntry != null)
                {
                    // This toggles rather than sets, so two calls in a row restore the original
                    // state.
                    emailNotificationEntry.Enable = !emailNotificationEntry.Enable;
                    _emailNotificationsManager.Update(emailNotificationEntry);

                    // The reload runs after Update, so the service is asked to reload only once
                    // the change is stored.
                    await _emailNotificationsService.ReloadEmailTemplate(emailNotificationEntry.Id);

                    return CreateSuccessResponse(emailNotificationEntry.Id);
                }
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                Dependencies.AuditManager.AuditError(Messages.Audit_Update_Email_Template_Error, e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Update_Email_Template_Action")]
        public async Task<NotificationActionResult<int>> SaveEmailTemplate([FromBody][ConfigBinding(ColumnRole.Model)] EmailTemplateModel data)
        {
            try
            {
                // Looked up by template id alone; an unknown id falls through to the generic error
                // at the end.
                var emailTemplate = _emailNotificationsManager.Get(data.Id);
                if (emailTemplate != null)
                {
                    if (IsEmailTemplateValid(data))
                    {
                        emailTemplate.Address = data.Address;
                        emailTemplate.Body = data.Body;
                        emailTemplate.Subject = data.Subject;
                        emailTemplate.LocalTimeZone = data.LocalTimeZone;

                        // data.Data is serialized to text and read back as the concrete data class
                        // matching the stored template's runtime type; the first matching branch
                        // wins. A null Data throws here and ends in the generic error.
                        if (emailTemplate is MigrationSummaryEmailNotificationModel migrationSummaryEmailTemplate)
                        {
                            migrationSummaryEmailTemplate.Data = JsonConvert.DeserializeObject<MigrationSummaryEmailNotificationData>(data.Data.ToString());
                        }
                        else if (emailTemplate is ScheduledEmailNotificationModel scheduledEmailTemplate)
                        {
                            scheduledEmailTemplate.Data = JsonConvert.DeserializeObject<ScheduledEmailNotificationData>(data.Data.ToString());
                        }
                        else if (emailTemplate is MigrationItemFailedNotificationModel itemFailedNotification)
                        {
                            itemFailedNotification.Data = JsonConvert.DeserializeObject<MigrationItemFailedNotificationData>(data.Data.ToString());
                        }
                        else if (emailTemplate is MigrationItemCompletedEmailNotificationModel itemCompletedNotification)
                        {
                            itemCompletedNotification.Data = JsonConvert.DeserializeObject<UserCompletedEmailNotificationData>(data.Data.ToString());
                        }

                        _emailNotificationsManager.Update(emailTemplate);
                        // The change is already stored when the reloads below run, so an exception
                        // from them gives an error response without undoing the update.
                        var message = PublishUserInfoNotification(NotificationMessage.Create(Messages.Audit_Update_Email_Template_Success), NotificationMessage.Create(Messages.Audit_Update_Email_Template_Success));

                        await _emailNotificationsService.ReloadEmailTemplate(data.Id);

                        // The manager's cached copy is refreshed as well as the remote service's,
                        // unlike ChangeEnable, which reloads only the service.
                        _emailNotificationsManager.ReloadInCache(data.Id);

                        return CreateSuccessResponse(emailTemplate.Id, message);
                    }
                    // Invalid input gets a user-facing error notification rather than the generic
                    // server error.
                    var errorMessage = PublishUserErrorNotification(NotificationMessage.Create(Messages.Audit_Update_Email_Template_Error), NotificationMessage.Create(Messages.Audit_Update_Email_Template_Error));
                    return CreateErrorResponse<int>(errorMessage);
                }
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                Dependencies.AuditManager.AuditError(Messages.Audit_Update_Email_Template_Error, e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Rejects the template when any address is malformed, the subject or body is blank, or
        /// nothing follows the {content} marker. A null Address, Subject or Body throws, and the
        /// caller turns that into the generic error.
        /// </summary>
        private bool IsEmailTemplateValid(EmailTemplateModel e)
        {
            // Local part is dotted word groups, a single letter, or two or more word characters.
            // The domain is either a dotted four-part number with each part up to 255, or dotted
            // labels ending in a label of at least two letters.
            var regex = new Regex("^(([\\w-]+\\.)+[\\w-]+|([a-zA-Z]{1}|[\\w-]{2,}))@((([0-1]?[0-9]{1,2}|25[0-5]|2[0-4][0-9])\\.([0-1]?[0-9]{1,2}|25[0-5]|2[0-4][0-9])\\." +
                                  "([0-1]?[0-9]{1,2}|25[0-5]|2[0-4][0-9])\\.([0-1]?" +
                                  "[0-9]{1,2}|25[0-5]|2[0-4][0-9]))|([a-zA-Z0-9-]+\\.)+([a-zA-Z]{2,}|net|com|org))$");
            var emailAddresses = e.Address.Split(';');
            if (emailAddresses.Any(s => !regex.IsMatch(s.Trim())))
            {
                return false;
            }
            if (e.Subject.Trim() == string.Empty)
            {
                return false;
            }
            if (e.Body.Trim() == string.Empty)
            {
                return false;
            }
            if (e.Body.Contains("{content}"))
            {
                // A brace not followed by a count is literal in .NET regex, so this splits on the
                // plain marker text. parts[1] is the text between the first marker and any next
                // one.
                var parts = Regex.Split(e.Body, "{content}");
                // "Hi {content}<p></p>" leaves "<p></p>", which becomes empty once removed, so the
                // template is rejected; a marker at the very end is rejected too.
                if ((parts[1]?.Replace("<p></p>", string.Empty)) == string.Empty)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
