/*
 * Archives and restores projects, marks archived projects for deletion, tests an IMAP connection,
 * and serves two file downloads: IMAP folders and a user export. Archiving looks up the project,
 * builds per-configuration service states for its configuration hierarchy, and refuses while any
 * of them is running, queued or scheduled, or is the target of the current environment scan.
 * Archive, restore and delete persist the changed flags on the project entry. Archive and restore
 * then evict the project's cache entry and each of its configurations' cached entries, so later
 * requests read the new state. Both download actions first pair the anti-forgery cookie with the
 * token passed in the query before they build a stream response. Small private helpers at the end
 * write the export lines, check for duplicate domains and map project entries to models.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Helpers;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;

namespace PoweredBy.Web.Controllers
{
    public partial class ProjectsController : BaseApiController
    {
        /// <summary>
        /// Each refusal publishes a user warning and returns an error response instead of throwing.
        /// The checks run in order, and the first that fails ends the request: the project is
        /// missing, a configuration is in progress or queued, a configuration is scheduled, or a
        /// configuration is the target of the running environment scan.
        /// </summary>
        [HttpPost]
        [AuthorizeAction( AccessLevel.Write )]
        [AuditAction( "Audit_Add_Project_To_Archive_Action" )]
        public NotificationActionResult<bool> AddProjectToArchive([FromBody] [ConfigBinding( ColumnRole.ProjectId )] Guid projectId)
        {
            // Any exception from the repositories, the license manager or the service call is
            // logged and audited, then turned into the generic server error response.
            try
            {
                var project = dataAccessDependencies.ProjectRepository.GetById( projectId );
                if (project == null)
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Project_With_Id_Not_Exists_Message, projectId ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }

                // The license info for the project is passed to PopulateProjectDetails, which
                // turns the hierarchy's configurations into the service states tested below.
                var licenseInfo = configDependencies.CommonDependencies.LicenseManager.GetLicenseInfo(projectId);

                var projectsConfigurationModel = GetHierarchyProjectConfigurations(projectId);
                var projectsConfigurationsServiceStates = PopulateProjectDetails(projectsConfigurationModel, licenseInfo.Value);

                // Running or queued work is tested before scheduled work. A project that has both
                // therefore gets the running-scans message.
                if (projectsConfigurationsServiceStates.Where(e => e.InProgress || e.InQueue).Any())
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Change_Project_Status_Is_Running_Scans_Message, project.Domain ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }
                if (projectsConfigurationsServiceStates.Where(e => e.Scheduled ).Any())
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Change_Project_Status_Is_Scheduled_Scans_Message, project.Domain ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }

                // The environment scan state is fetched only when the hierarchy has
                // configurations. SendMessage is called without per-project arguments and returns
                // one scan status model, which is then matched against this project's
                // configuration ids.
                if (!projectsConfigurationModel.IsNullOrEmpty())
                {
                    var scan = serviceCaller.SendMessage<EnvironmentMigrationScanStatusModel>( GetEnvironmentScanState, null, null );
                    // The && means IsScanInProgress runs only after some configuration in the
                    // hierarchy matched the scan's ConfigurationId.
                    if (projectsConfigurationModel.Any(x => x.Id == scan?.ConfigurationId) && IsScanInProgress(scan.Status))
                    {
                        // The matching configuration is looked up again so that its short info can
                        // name the blocking scan in the message.
                        var arhivedProjectConfigurationModel = projectsConfigurationModel.FirstOrDefault(x => x.Id == scan?.ConfigurationId);
                        var configurationShortInfo = dataAccessDependencies.ConfigurationRepository.GetShortInfo(arhivedProjectConfigurationModel.Id);
                        // The message arguments always start with the project domain. The second
                        // argument is a connection name or a configuration name, and the chosen
                        // resource key decides how both are formatted.
                        var projectIdentifierArguments = new List<Object> { project.Domain };
                        var scanName = string.Empty;

                        // Domain scan environments are identified by their source connection. A
                        // null SourceConnectionId is looked up as 0, and a connection that is not
                        // found gives an empty name, so the message is still built.
                        if (configurationShortInfo.DomainScanEnvironment)
                        {
                            var connection = _dependencies.PlatformConnectionRepository.GetById(configurationShortInfo.SourceConnectionId ?? 0);
                            projectIdentifierArguments.Add(connection?.Name ?? string.Empty);

                            scanName = NotificationMessages_EmbeddedResources.I_Connection;
                        }
                        else
                        {
                            projectIdentifierArguments.Add(configurationShortInfo.Name);

                            scanName = NotificationMessages_EmbeddedResources.I_Configuration_Name;
                        }

                        var errorMessage = NotificationMessage.Create(scanName, projectIdentifierArguments.ToArray());
                        var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), errorMessage );
                        return CreateErrorResponse<bool>(errorNotification);
                    }
                }

                // The flag is persisted before the project cache key is removed. A request that
                // reads the cache after the eviction therefore loads the archived state.
                project.IsArchived = true;
                dataAccessDependencies.ProjectRepository.Update(project);
                cacheProvider.Remove(ConfigurationContextFilter.ProjectCacheKey(projectId));

                // The ids are materialized first so the repository query runs once.
                // RemoveCachedConfiguration is then called for every configuration of the project.
                var projectConfigurationIds = dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(projectId, false).Select(e => e.Id).ToList();
                projectConfigurationIds.ForEach( RemoveCachedConfiguration );

                var okNotification = PublishCustomerInfoNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.I_Project_Status_Changed_To_Archived_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.I_Project_Status_Changed_To_Archived_Message, project.Domain ) );

                return CreateSuccessResponse( true, okNotification );
            }
            catch(Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError( AuditMessages_EmbeddedResources.Err_Add_Project_To_Archive_Failed , ex );
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Unlike archiving, restoring does no scan checks, and it does not require the project to
        /// be archived. A non-archived project simply has IsArchived written as false again. The
        /// only refusals are a missing project and a project already marked for deletion.
        /// </summary>
        [HttpPost]
        [AuthorizeAction( AccessLevel.Write )]
        [AuditAction( "Audit_Restore_Project_From_Archive_Action" )]
        public NotificationActionResult<bool> RestoreProjectFromArchive([FromBody] [ConfigBinding( ColumnRole.ProjectId )] Guid projectId)
        {
            try
            {
                var project = dataAccessDependencies.ProjectRepository.GetById( projectId );
                if (project == null)
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Project_With_Id_Not_Exists_Message, projectId ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }
                // MarkedForDeletion is set by PermanentlyDeleteProjectFromArchive below. Once a
                // project is queued for removal, it cannot return from the archive.
                if (project.MarkedForDeletion)
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Project_With_Domain_Marked_For_Removal_Message, project.Domain ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }

                // The order matches archiving: persist the flag, evict the project cache key, then
                // evict each configuration.
                project.IsArchived = false;
                dataAccessDependencies.ProjectRepository.Update(project);
                cacheProvider.Remove(ConfigurationContextFilter.ProjectCacheKey(projectId));

                // This path evicts through RemoveCachedConfigurationKey, while archiving uses
                // RemoveCachedConfiguration.
                dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId( projectId, false ).Select( e => e.Id ).ToList().ForEach( RemoveCachedConfigurationKey );

                var okNotification = PublishCustomerInfoNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.I_Project_Status_Changed_To_Default_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.I_Project_Status_Changed_To_Default_Message, project.Domain )  );

                return CreateSuccessResponse( true, okNotification );
            }
            catch(Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError( AuditMessages_EmbeddedResources.Err_Restore_Project_From_Archive_Failed, ex );
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// The row is not removed here. The method marks the project for deletion, publishes the
        /// success notification, sends a DeleteArchivedProjectEvent to the tools service and tells
        /// browsers that a project was deleted. Only archived projects are accepted.
        /// </summary>
        [HttpPost]
        [AuthorizeAction( AccessLevel.Write )]
        [AuditAction( "Audit_Permanently_Delete_Project_From_Archive_Action" )]
        public NotificationActionResult<bool> PermanentlyDeleteProjectFromArchive([FromBody] [ConfigBinding( ColumnRole.ProjectId )] Guid projectId)
        {
            try
            {
                logger.Debug( AuthProvider_EmbeddedResources.E_Delete_Project_By_Id, LoggingMessages_EmbeddedResources.E_Debug_Migration_CloudServerID, projectId);
                var project = dataAccessDependencies.ProjectRepository.GetById(projectId);
                if (project == null)
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Project_With_Id_Not_Exists_Message, projectId ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }
                // Permanent deletion is allowed only from the archive, so active projects are
                // refused with a warning.
                if (!project.IsArchived)
                {
                    var errorNotification = PublishUserWarningNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Generic_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.E_Project_With_Id_Is_In_Archived_Message, projectId ) );
                    return CreateErrorResponse<bool>(errorNotification);
                }

                // The audit entry records the project domain before the deletion flag is written.
                Dependencies.AuditManager.AuditInfo( AuditMessage.Create( AuditMessages_EmbeddedResources.I_Project_Permanently_Deleted_From_Archive, project.Domain ) );

                project.MarkedForDeletion = true;
                dataAccessDependencies.ProjectRepository.Update(project);
                
                // In the shown code, this value is used only by the SignalR debug log before the
                // browser event.
                var configurationId = configDependencies.CommonDependencies.UserInfoProvider.ConfigurationId; //  We must save configurationId, because the project will be removed before we try to get it

                // The success notification is published before the tools service call. If that
                // call throws, the catch returns a server error, even though the project is
                // already marked for deletion and the notification has gone out.
                var okNotification = PublishCustomerInfoNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.I_Project_Status_Changed_To_Delete_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.I_Project_Status_Changed_To_Delete_Message, project.Domain ) );

                logger.Debug( ProjectsService_EmbeddedResources.I_Call_Grpc_Delete_Archived_Project__Info_Message, ProjectsService_EmbeddedResources.I_Call_Grpc_Delete_Archived_Project_Method_Name, projectId);
                // The event carries the customer, the project and the acting user. Any further
                // removal work happens behind toolsService.
                toolsService.DeleteArchivedProject(new DeleteArchivedProjectEvent()
                {
                    CustomerId = project.CustomerId,
                    ProjectId  = projectId,
                    UserId = Dependencies.UserContext.UserId
                });

                logger.Debug( SignalRHub_EmbeddedResources.I_Send_SignalR_Notification__Project_Deleted_Message, projectId, configurationId);
                // The browser event takes no arguments, so clients learn only that some project
                // was deleted.
                webEventsToBrowser.OnProjectDeleted();

                return CreateSuccessResponse<bool>(true, okNotification);
            }
            catch(Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError( AuditMessages_EmbeddedResources.Err_Permanently_Delete_Project_From_Archive , ex );
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// This action has no try/catch, unlike the archive actions. An exception from the
        /// configuration lookup, from deserialization or from the IMAP test leaves this method
        /// unhandled.
        /// </summary>
        [HttpGet]
        [AuthorizeAction( AccessLevel.Read )]
        public ActionResult<bool> TestImapConnection([ConfigBinding( ColumnRole.ConfigurationId )] Guid configurationId)
        {
            var configurationEntry = dataAccessDependencies.ConfigurationRepository.GetById( configurationId );
            var configuration = ConfigurationUtils.DeserializeConfiguration( configurationEntry.Configuration, configurationId );
            var result = ImapService.TestImapConnection(configuration);

            if (result)
            {
                var sucessNotification = PublishCustomerInfoNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.TestImapConnection_Success_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.TestImapConnection_Success_Message, this.Dependencies.ConfigurationProvider.CurrentConfigurationName ) );
                return CreateSuccessResponse( result, sucessNotification );
            }

            // A failed test is also published as a customer info notification, not as a user
            // warning, but it is returned through CreateErrorResponse.
            var errorNotification = PublishCustomerInfoNotification( NotificationMessage.Create( NotificationMessages_EmbeddedResources.TestImapConnection_Error_Title ), NotificationMessage.Create( NotificationMessages_EmbeddedResources.TestImapConnection_Error_Message, this.Dependencies.ConfigurationProvider.CurrentConfigurationName ) );

            return CreateErrorResponse<bool>(errorNotification);
        }

        /// <summary>
        /// The token query parameter must match the anti-forgery cookie, otherwise the response is
        /// 401. On success the response is a JSON attachment listing the configuration's IMAP
        /// folders.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction( AccessLevel.Read )]
        [AuditAction( "Audit_Get_Imap_Folders_Action" )]
        public HttpResponseMessage DownloadImapFolders([ConfigBinding( ColumnRole.ConfigurationId )] Guid configurationId, string token)
        {
            var cookieToken = string.Empty;
            var formToken = string.Empty;

            // If the cookie is missing, cookieToken stays empty, and Validate rejects the pair.
            var cookieHeaderValue = Request.Headers.GetCookies(AntiForgeryConfig.CookieName).FirstOrDefault();
            if (cookieHeaderValue != null)
            {
                cookieToken = cookieHeaderValue[AntiForgeryConfig.CookieName].Value;
            }

            formToken = token;

            try
            {
                // Only HttpAntiForgeryException is caught here. Any other exception from Validate
                // leaves this method.
                AntiForgery.Validate(cookieToken, formToken);
            }
            catch (System.Web.Mvc.HttpAntiForgeryException ex)
            {
                logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, NotificationMessages_EmbeddedResources.Anti_Forgery_Token_Validation_Error_Message);
            }

            var result = new HttpResponseMessage();

            try
            {
                // The current user's configuration info is read only to name the downloaded file.
                var info = Dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo;

                // The tools request is built from the user context and the configuration id. The
                // folder data in response.Value becomes the response body through ImapService.
                var response = toolsService.GetImapFolders(MigrationRequestHelper.BuildBaseToolServiceRequest(configDependencies.CommonDependencies.UserContext, configurationId));
                var stream = ImapService.GenerateImapFolderStream(response.Value);

                result.Content = new StreamContent(stream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue( "application/jsonfile" );
                // The attachment disposition makes the browser save the body. For a configuration
                // named Main, the file name is imap_folders_Main.json.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue( "attachment" );
                result.Content.Headers.ContentDisposition.FileName = $"imap_folders_{info.ConfigurationName}.json";
                result.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // On failure, the error is logged and audited, and the client gets a 500 response
                // carrying this localized message.
                var errorMessage = NotificationMessages_EmbeddedResources.Error_Get_Imap_Folders_Message;
                Dependencies.AuditManager.AuditError( AuditMessages_EmbeddedResources.Err_Get_Imap_Folders_Failed, ex );
                result.Content = new StringContent(errorMessage);
                result.StatusCode = HttpStatusCode.InternalServerError;
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, errorMessage);
            }

            return result;
        }

        /// <summary>
        /// This action uses AccessLevel.None, so the anti-forgery pair below is its only check. The
        /// export is the list of principals held in PrincipalsCache under the given task id.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction( AccessLevel.None )]
        [AuditAction( "Audit_Export_User_List_Action" )]
        public HttpResponseMessage ExportUserList(Guid taskId, string token)
        {
            var cookieToken = string.Empty;
            var formToken = string.Empty;

            var cookieHeaderValue = Request.Headers.GetCookies(AntiForgeryConfig.CookieName).FirstOrDefault();
            if (cookieHeaderValue != null)
            {
                cookieToken = cookieHeaderValue[AntiForgeryConfig.CookieName].Value;
            }

            formToken = token;

            try
            {
                AntiForgery.Validate(cookieToken, formToken);
            }
            catch (System.Web.Mvc.HttpAntiForgeryException ex)
            {
                logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, NotificationMessages_EmbeddedResources.Anti_Forgery_Token_Validation_Error_Message);
            }

            var result = new HttpResponseMessage();

            try
            {
                // Removing the entry instead of reading it means a task's principals are handed
                // out once. The return value is not checked, so a missing task id is handled by
                // the catch below.
                PrincipalsCache.TryRemove(taskId, out var openedListOfEntry);
                var stream = WritePrincipalsToStream(openedListOfEntry);

                //  Reset position
                stream.Position = 0;

                result.Content = new StreamContent(stream);
                // The content type is the same as the IMAP download, but the body is
                // semicolon-separated lines saved as a .csv file.
                result.Content.Headers.ContentType =new MediaTypeHeaderValue( "application/jsonfile" );
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue( "attachment" );
                result.Content.Headers.ContentDisposition.FileName = "saved_user_export.csv";
                result.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError( AuditMessages_EmbeddedResources.Err_Export_User_List_Failed, ex );
                // Unlike DownloadImapFolders, a failure here returns a 500 response with no body.
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }

        
        private Stream WritePrincipalsToStream(List<ActiveDirectoryPrincipal> openedListOfEntry)
        {
            var stream = new MemoryStream();
            using (var sw = new StreamWriter( stream, Encoding.UTF8, 1024, true ))
            {
                foreach (var entry in openedListOfEntry)
                {
                    sw.WriteLine($"{entry.Id};{entry.Address}");
                }

                // The flush must come before the position reset. Otherwise the writer's dispose
                // would write its buffered bytes after Position was set to 0, over the start of
                // the stream.
                sw.Flush();

                stream.Position = 0;
            }

            return stream;
        }

        /// <summary>
        /// Returns true if any configuration of the project that is neither marked for deletion nor
        /// deleted has this domain, compared case-insensitively. For example, ABC.example matches
        /// abc.example.
        /// </summary>
        private bool ProjectHasConfigurationNamed(Guid projectId, string domain) => dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId( projectId, false ).Any( configuration => !configuration.MarkedForDeletion &&
                                                                                                                                                                  !configuration.IsDeleted &&
                                                                                                                                                                  string.Equals( configuration.Domain, domain, StringComparison.OrdinalIgnoreCase ) );

        /// <summary>
        /// The current user's customer id limits the search to that customer's projects. No project
        /// is filtered out, so archived projects and projects marked for deletion also count as
        /// taken domains.
        /// </summary>
        private bool DomainExistsForCustomer(string domain)
        {
            var customerId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId;
            return dataAccessDependencies.ProjectRepository
                                  .GetProjectsByCustomerId( customerId )
                                  .Any( project => string.Compare( project.Domain, domain, StringComparison.OrdinalIgnoreCase ) == 0 );
        }

        /// <summary>
        /// A null entry throws ArgumentNullException instead of producing a null model. Five fields
        /// are copied across.
        /// </summary>
        private static ProjectModel ToProjectModel(ProjectEntry projectEntry)
        {
            if (projectEntry == null)
            {
                throw new ArgumentNullException( nameof( projectEntry ) );
            }

            return new ProjectModel
            {
                Id                   = projectEntry.Id,
                Domain               = projectEntry.Domain,
                IsArchived           = projectEntry.IsArchived,
                StoreHistoryInSqlite = projectEntry.StoreHistoryInSqlite,
                HasFullDomainStats   = projectEntry.HasFullDomainStats
            };
        }


    }
}
