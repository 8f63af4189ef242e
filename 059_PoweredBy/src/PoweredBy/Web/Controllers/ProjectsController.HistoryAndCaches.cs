/*
 * Serves project maintenance actions that ask the domain tools service to clear history, token
 * caches or Google mappings, or to export history, and report the outcome to the user. It also
 * holds private helpers that load a stored migration configuration, serialize it to a rewound
 * in-memory stream and build an export file name from it. Most actions build a request from the
 * current user context and the project id, send it through serviceCaller to toolsService, and turn
 * the result into an info or warning notification. Communication failures and other exceptions are
 * logged, audited and mapped to error responses with different message keys.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;


namespace PoweredBy.Web.Controllers
{
    public partial class ProjectsController : BaseApiController
    {
        #region Private functions

        /// <summary>
        /// Looks up the stored configuration entry for configurationId and deserializes it. A missing entry
        /// throws FileNotFoundException rather than returning null, so callers never get a null
        /// configuration. Inside the actions below, that exception would land in the general catch
        /// and be reported as a generic server error.
        /// </summary>
        private mireza.Migration.Core.Configuration LoadConfiguration(Guid configurationId)
        {
            ConfigurationEntry entry = this.dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
            if (entry == null)
                throw new FileNotFoundException(string.Format("Can't find configuration file for the project {0}.", configurationId));
            return PoweredBy.Domain.ConfigurationManagment.ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, true);
        }

        /// <summary>
        /// Loads the configuration by id and serializes it. The FileNotFoundException from
        /// LoadConfiguration for a missing entry reaches the caller unchanged.
        /// </summary>
        private Stream OpenConfigurationStream(Guid configurationId)
        {
            return this.OpenConfigurationStream(this.LoadConfiguration(configurationId));
        }

        /// <summary>
        /// Writes the configuration into a new MemoryStream and returns it. The caller owns the
        /// stream and must dispose it.
        /// </summary>
        private Stream OpenConfigurationStream(mireza.Migration.Core.Configuration configuration)
        {
            MemoryStream stream = new MemoryStream();
            configuration.Save(stream);
            // Save leaves the position at the end of the written data. Rewinding to zero lets the
            // caller read the whole content; without it, a read would return nothing.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Derives the download name from the configuration. The invariant culture on the timestamp
        /// keeps its digits the same whatever culture the server runs under.
        /// </summary>
        private string BuildExportFileName(Guid configurationId, mireza.Migration.Core.Configuration configuration)
        {
            // A null or empty ConfigurationName falls back to the GUID text, so the name part is
            // never empty. Either value passes through EnsureSafeFileName before it is placed in
            // the name.
            string fileName = mireza.Common.SafeFileUtils.EnsureSafeFileName(string.IsNullOrEmpty(configuration.ConfigurationName) ? configurationId.ToString() : configuration.ConfigurationName);
            // An epoch LastMigrationStartTime acts as the "never started" marker. Only
            // configurations that have a real start time get the time in the name. For example, a
            // configuration named "Acme" that has run becomes "MigrationConfiguration_Acme_" followed
            // by its start time (yyyyMMdd_HHmmss) and ".xml". One that never ran becomes
            // "MigrationConfiguration_Acme.xml".
            if (configuration.LastMigrationStartTime != DateTimeUtility.EpochTime)
                return string.Format("MigrationConfiguration_{0}_{1}.xml", fileName, configuration.LastMigrationStartTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            // Both forms carry the prefix and the ".xml" extension.
            return "MigrationConfiguration_" + fileName + ".xml";
        }

        #endregion

        /// <summary>
        /// Asks the domain tools service to clear the project's migration history. When no
        /// exception escapes, the payload is always true. The service's success or failure shows
        /// only in whether an info or a warning notification is published.
        /// </summary>
        [System.Web.Http.HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Migration_History_Action")]
        public NotificationActionResult<bool> ClearMigrationHistory([FromBody] System.Guid projectId)
        {

            try
            {
                // The generic argument picks the request type: ClearHistoryRequest here, while the
                // cache and mapping actions below use DomainToolsRequest. Both are filled from the
                // current user context and the project id.
                var clearHistoryRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<ClearHistoryRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                // The call is passed as a lambda so that serviceCaller performs it. A
                // ServiceCommunicationException from this step is answered with the communication
                // error key, not the generic one.
                var deleteResult = serviceCaller.SendMessage(() => toolsService.ClearHistory(clearHistoryRequest));
                INotification notification;
                if (deleteResult.Success)
                {
                    // The project is looked up only after the service call, to put its Domain into
                    // the message. If this lookup or the publish throws, the general catch returns
                    // a server error even though the history was already cleared.
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Migration_History_Action_Successfull_Title"),
                           NotificationMessage.Create("Notification_Clear_Migration_History_Action_Successfull_Message",
                               dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    // The service's status message goes only to the log. The user sees the
                    // localized failure text, not this detail.
                    logger.Warn("Failed to clear migration history with message - {0}", deleteResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Migration_History_Action_Failed_Title"),
                           NotificationMessage.Create("Notification_Clear_Migration_History_Action_Failed_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                // Both branches reach this line, so a failed clear still yields a success
                // response. Clients must read the notification to tell the two outcomes apart.
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                // This catch must stay ahead of the general Exception catch, because C# rejects a
                // catch for a derived type placed after one for its base type.
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Both catch blocks audit under the same key, so the audit trail does not separate
                // communication failures from other errors. Only the response message key differs.
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Starts an export of the project's migration history. Unlike the clear actions, it sets
        /// CustomerId from the current user directly instead of using MigrationRequestHelper, and
        /// it publishes no notification.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Export_Migration_History_Action")]
        public NotificationActionResult<bool> ExportMigrationHistory([System.Web.Http.FromBody] Guid projectId)
        {
            try
            {
                var exportMigrationHistoryRequest = new ExportMigrationHistoryRequest()
                {
                    CustomerId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId,
                    ProjectId = projectId
                };

                // SendCommand yields no result, so success here means only that the command was
                // sent without an exception. The state action below is the shown way to query the
                // export afterwards.
                serviceCaller.SendCommand(() => toolsService.ExportMigrationHistory(exportMigrationHistoryRequest));

                return CreateSuccessResponse(true);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx,"Can't process the request. Can't connect with the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
        /// <summary>
        /// Reads the export state from the service. It takes no project id and needs only Read
        /// access, while every other action here needs Write access.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Read)]
        [AuditAction("Audit_Check_State_Of_Export_Migration_History_Action")]
        public NotificationActionResult<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryState()
        {
            try
            {
                // GetExportMigrationHistoryState is passed as a method group so that serviceCaller
                // invokes it. The returned state becomes the response payload as it is.
                var state = serviceCaller.SendMessage(GetExportMigrationHistoryState);
                return CreateSuccessResponse( state);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect with the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<ExportMigrationHistoryFromRedisToSqliteState>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<ExportMigrationHistoryFromRedisToSqliteState>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Clears the project's cached Google token through the domain tools service. It follows
        /// the same build, send, notify and return-true flow as ClearMigrationHistory.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Cached_Google_Token_Action")]
        public NotificationActionResult<bool> ClearCacheGoogleToken([FromBody] System.Guid projectId)
        {
            try
            {
                var request = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                var clearTokenActionResult = serviceCaller.SendMessage(() => toolsService.ClearCacheGoogleToken(request));

                INotification notification;
                // Success publishes an info notification to the customer and failure a user
                // warning. The title keys are shared with the Office 365 action; only the message
                // keys name the provider.
                if (clearTokenActionResult.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Cached_Token_Action_Successfull_Title"),
                        NotificationMessage.Create("Notification_Clear_Cached_Google_Token_Action_Successfull_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    logger.Warn("Failed to clear cached token with message - {0}", clearTokenActionResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Cached_Token_Action_Failed_Title"),
                        NotificationMessage.Create("Notification_Clear_Cached_Google_Token_Action_Failed_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same flow as ClearCacheGoogleToken, aimed at the Office 365 token cache. It reuses the
        /// generic cached-token title keys, so the two actions differ to the user only in the
        /// message text.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Cached_Office365_Token_Action")]
        public NotificationActionResult<bool> ClearCacheOffice365Token([FromBody]Guid projectId)
        {
            try
            {
                var request = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                var clearTokenActionResult = serviceCaller.SendMessage(() => toolsService.ClearCacheOffice365Token(request));

                INotification notification;
                if (clearTokenActionResult.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Cached_Token_Action_Successfull_Title"),
                        NotificationMessage.Create("Notification_Clear_Cached_Office365_Token_Action_Successfull_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    logger.Warn("Failed to clear cached token with message - {0}", clearTokenActionResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Cached_Token_Action_Failed_Title"),
                        NotificationMessage.Create("Notification_Clear_Cached_Office365_Token_Action_Failed_Message",dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                // As in the other clear actions, a failed service result still returns true here.
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Clears the cached Dropbox token. Unlike the Google and Office 365 actions, its
        /// notification titles use Dropbox-specific keys.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Cached_Dropbox_Token_Action")]
        public NotificationActionResult<bool> ClearCacheDropboxToken([FromBody] System.Guid projectId)
        {
            try
            {
                var request = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                var clearTokenActionResult = serviceCaller.SendMessage(() => toolsService.ClearCacheDropboxToken(request));

                INotification notification;
                if (clearTokenActionResult.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Dropbox_Token_Action_Successfull_Title"),
                        NotificationMessage.Create("Notification_Clear_Dropbox_Token_Action_Successfull_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    // A failure reported by the service is logged as a warning and not audited.
                    // Only the exception paths below call AuditError.
                    logger.Warn("Failed to clear cached dropbox token with message - {0}", clearTokenActionResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Dropbox_Token_Action_Failed_Title"),
                        NotificationMessage.Create("Notification_Clear_Dropbox_Token_Action_Failed_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Clears the cached Box token with its own title and message keys. The flow matches the
        /// Dropbox action.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Cached_Box_Token_Action")]
        public NotificationActionResult<bool> ClearCacheBoxToken([FromBody] System.Guid projectId)
        {
            try
            {
                var request = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                // Each clear action calls exactly one toolsService method with the same
                // DomainToolsRequest type. Which cache is cleared depends only on the method the
                // lambda calls.
                var clearTokenActionResult = serviceCaller.SendMessage(() => toolsService.ClearCacheBoxToken(request));

                INotification notification;
                if (clearTokenActionResult.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Box_Token_Action_Successfull_Title"),
                        NotificationMessage.Create("Notification_Clear_Box_Token_Action_Successfull_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    logger.Warn("Failed to clear cached box token with message - {0}", clearTokenActionResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Box_Token_Action_Failed_Title"),
                        NotificationMessage.Create("Notification_Clear_Box_Token_Action_Failed_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Asks the service to clear the project's Google Drive mappings and reports the result
        /// through notifications, like the token actions.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Google_Drive_Mapping_Action")]
        public NotificationActionResult<bool> ClearGoogleDriveMappings([FromBody]Guid projectId)
        {
            try
            {
                var request = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                var clearMappingsActionResult = serviceCaller.SendMessage(() => toolsService.ClearGoogleDriveMappings(request));
                INotification notification;
                if (clearMappingsActionResult.Success)
                {
                    // The Drive and Vault actions share the Google mapping title keys and differ
                    // only in the message key.
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Google_Mapping_Action_Successfull_Title"),
                       NotificationMessage.Create("Notification_Clear_Google_Mapping_Action_Successfull_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    logger.Warn("Failed to clear google drive mapping with message - {0}", clearMappingsActionResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Google_Mapping_Action_Failed_Title"),
                       NotificationMessage.Create("Notification_Clear_Google_Mapping_Action_Failed_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));

                }
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Clears the Google Vault mappings. Apart from the toolsService method and the message
        /// keys, it matches ClearGoogleDriveMappings.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        [AuditAction("Audit_Clear_Google_Vault_Mapping_Action")]
        public NotificationActionResult<bool> ClearGoogleVaultMappings([FromBody]Guid projectId)
        {
            try
            {
                var request = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(configDependencies.CommonDependencies.UserContext, projectId);
                var clearMappingsActionResult = serviceCaller.SendMessage(() => toolsService.ClearGoogleVaultMappings(request));
                INotification notification;
                if (clearMappingsActionResult.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Clear_Google_Mapping_Action_Successfull_Title"),
                        NotificationMessage.Create("Notification_Clear_Google_Vault_Mapping_Action_Successfull_Message",dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    logger.Warn("Failed to clear google drive mapping with message - {0}", clearMappingsActionResult.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("Notification_Clear_Google_Mapping_Action_Failed_Title"),
                        NotificationMessage.Create("Notification_Clear_Google_Vault_Mapping_Action_Failed_Message", dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                // Reached on both outcomes, so the payload is true unless an exception was caught.
                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException sceEx)
            {
                logger.Error(sceEx, "Can't process the request. Can't connect to the domain tools service.");
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", sceEx);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a failure in the project lookup or in publishing
                // the notification, gets the generic server error message key.
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Error_Domain_Tools_Service", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
    }
}
