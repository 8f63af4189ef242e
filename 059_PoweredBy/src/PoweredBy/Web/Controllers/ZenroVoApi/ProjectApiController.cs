/*
 * Exposes an authenticated REST API for projects: paging through them, reading details, creating
 * one with a license, changing its license, deleting, archiving, restoring, clearing history and
 * purging from the archive. Every action reaches storage and services through the shared
 * `_dependencies` object, throws `RFC7807Exception` for client-facing failures, and logs then
 * rethrows anything that escapes. Destructive actions first load the project and return 404 when
 * it is missing. Deletion and archiving also refuse while a migration of any of the project's
 * configurations is running.
 */
namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Http;

    using NLog;

    using PoweredBy.DataAccess.Models;
    using PoweredBy.Web.ZenroVoApi;
    using PoweredBy.Web.ZenroVoApi.Attributes;
    using PoweredBy.Web.Models.ZenroVoApi.Projects;
    using PoweredBy.Web.RFC7807;

    using System;
    using System.Net;
    using System.Net.Http;

    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    using Newtonsoft.Json;

    using PoweredBy.Domain;

    /// <summary>
    /// Action routes are appended to this prefix, so `{id:guid}/archive` answers at
    /// `api/v1/automation/projects/{id}/archive`, and `{id:guid}` only matches GUID-shaped
    /// segments.
    /// </summary>
    [RoutePrefix("api/v1/automation/projects")]
    [AuthAccessTokenApi]
    [ApiControllerConfig]
    [RFC7807ExceptionFilter("ProjectApi/ProjectApi_")]
    public class ProjectApiController : BaseApiController
    {
        /// <summary>
        /// The injected dependencies are kept by the base class and reached in every action as
        /// `_dependencies`.
        /// </summary>
        public ProjectApiController(IApiDependencies apiDependencies) : base(apiDependencies)
        {
        }

        /// <summary>
        /// One static logger is shared by all requests. Each action logs its failure here and then
        /// rethrows with `throw;`, so the original stack trace and exception still reach the RFC
        /// 7807 exception filter.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("ProjectApiController");

        [Route]
        [HttpGet]
        public ListProjectModel ListProjects(int pageNumber = 1, int pageSize = 20)
        {
            try
            {
                // Both values are normalized before they are used, so the repository query and the
                // paging data echoed in the response use the same numbers.
                pageNumber = PagerHelper.NormalizePageNumber(pageNumber);
                pageSize = PagerHelper.NormalizePageSize(pageSize);

                var pagedEntries = _dependencies.ProjectRepository.GetPaged(pageNumber, pageSize);
                // Because of the null-conditional, a result with null `Items` yields a null
                // project list instead of throwing.
                var mappedProjects = pagedEntries.Items?.Select(e => new ProjectModel
                {
                    Id = e.Id,
                    Domain = e.Domain
                }).ToList();
                // The page count comes from the repository's total count across all pages, not
                // from how many items this page returned.
                var totalPages = PagerHelper.CalculateTotalPages(pagedEntries.TotalCount, pageSize);

                return new ListProjectModel(mappedProjects, pagedEntries.TotalCount, totalPages, pageNumber, pageSize);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to list projects");
                throw;
            }
        }

        [Route("{id:guid}")]
        [HttpGet]
        public ProjectDetailsModel ProjectDetails(Guid id)
        {
            try
            {
                // An unknown id ends the request with 404 before any configuration or license
                // lookup runs.
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound);

                // The project's configurations, excluding domain environment scan configurations,
                // are exposed to the client as its migrations, with only id and name.
                var configurations = _dependencies.ConfigurationRepository
                    .GetConfigurationsByProjectId(project.Id, includeDomainEnvScanConfigs: false)
                    .Select(e => new ProjectMigrationModel
                    {
                        Id = e.Id,
                        Name = e.Name
                    })
                    .ToList();

                var projectDetailsModel = new ProjectDetailsModel
                {
                    Domain = project.Domain,
                    Id = project.Id,
                    IsArchived = project.IsArchived,
                    Migrations = configurations
                };

                // License data is optional in the response. When the lookup returns null or is
                // unsuccessful, `LicenseKey` and `DomainLicense` stay unset and the details are
                // still returned.
                var licenseInfo = _dependencies.LicenseManager.GetLicenseInfo(id, false);
                if (licenseInfo != null && licenseInfo.Success)
                {
                    projectDetailsModel.LicenseKey = licenseInfo.Value.Key;
                    projectDetailsModel.DomainLicense = licenseInfo.Value.DomainLicense;
                }

                return projectDetailsModel;

            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to get target configuration");
                throw;
            }

        }
        [Route]
        [HttpPost]
        public ProjectDetailsModel CreateProject(CreateProjectModel createProjectModel)
        {
            try
            {
                // Rejects the request with 400 when model binding or validation failed, before any
                // lookup or write.
                if (!ModelState.IsValid)
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, "ErrorBadRequest");

                var userIdentity = GetUserIdentity();

                // The duplicate check uses the trimmed domain, while the stored domain is also
                // lowercased below.
                var domain = createProjectModel.Domain.Trim();
                var existingProject = _dependencies.ProjectRepository.GetByDomain(domain);
                // An existing project with this domain ends the request with 409 before anything
                // is written.
                if (existingProject != null)
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, title: "ErrorConflict"));

                var project = new ProjectEntry
                {
                    Id = Guid.NewGuid(),
                    CustomerId = userIdentity.CustomerId,
                    Domain = domain.ToLower(),
                    CreatedBy = userIdentity.UserId,
                    CreatedOn = DateTime.Now
                };

                // The project row and its license row share one connection and one transaction,
                // and both are committed together only at the end.
                using (var connection = _dependencies.ConnectionFactory.CreateConnection())
                {                    
                    connection.Open();
                    var transaction = connection.BeginTransaction();

                    // The insert runs before the license is checked. A license failure below
                    // throws before `Commit`, so the inserted project is never committed.
                    _dependencies.ProjectRepository.Insert(project, connection, transaction);

                    // This message is logged before the commit, so it can appear even when the
                    // license check below then rejects the request.
                    Logger.Debug("The new project {Domain} is successfully created!", project.Domain);

                    var licenseResult = _dependencies.LicenseManager.CheckLicense(createProjectModel.LicenseKey);
                    if (!licenseResult.Success)
                        throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, title: "ErrorLicenseBadRequest") { Detail = licenseResult.Status.Message });

                    // A license tied to a domain must name the project's domain, compared
                    // case-insensitively; for example "example.com" matches "Example.COM". A
                    // license with no `DomainLicense` is accepted for any domain.
                    if (licenseResult.Value.DomainLicense != null && !project.Domain.Equals(licenseResult.Value.DomainLicense.Domain, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, title: "ErrorLicenseBadRequest"));
                    }

                    // `Data` holds the domain license serialized by Json.NET. When `DomainLicense`
                    // is null, the stored text is the JSON literal `null`.
                    var licenseDetails = new ProjectLicenseEntry
                    {
                        ProjectId = project.Id,
                        UpdatedOn = DateTime.UtcNow,
                        LicenseKey = createProjectModel.LicenseKey,
                        Data = JsonConvert.SerializeObject(licenseResult.Value.DomainLicense)
                    };

                    _dependencies.ProjectRepository.SetLicense(licenseDetails, connection, transaction);
                    transaction.Commit();

                    // The response is built from the values just written and from the license
                    // check result, without reading the project back.
                    return new ProjectDetailsModel
                    {
                        Domain = project.Domain,
                        Id = project.Id,
                        LicenseKey = licenseResult.Value.Key,
                        DomainLicense = licenseResult.Value.DomainLicense
                    };
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to create a new project");
                throw;
            }

        }

        [Route("{id:guid}")]
        [HttpPatch]
        public ProjectDetailsModel UpdateProjectLicense(Guid id, string key)
        {
            try
            {
                // An empty or missing key is rejected with 400 before the project lookup.
                if (string.IsNullOrEmpty(key))
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, "ErrorBadRequest");

                // check that the project is present
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound, null, $"/api/v1/automation/projects/{id}");

                // Validation and storage of the new key are delegated to the license manager. A
                // null `LicenseInfo` means the key was refused, and the manager's message becomes
                // the problem detail.
                var result = _dependencies.LicenseManager.UpdateLicense(id, key);

                if (result.LicenseInfo == null)
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, title: "ErrorLicenseBadRequest") { Detail = result.Message });

                return new ProjectDetailsModel
                {
                    Domain = project.Domain,
                    Id = project.Id,
                    LicenseKey = result.LicenseInfo.Key,
                    DomainLicense = result.LicenseInfo.DomainLicense
                };

            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to create a new project");
                throw;
            }
        }

        [Route("{id:guid}")]
        [HttpDelete]
        public async Task DeleteProject(Guid id)
        {
            try
            {
                // An unknown id returns 404 before any configuration or migration lookup.
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound);

                var configurations = _dependencies.ConfigurationRepository.GetConfigurationsByProjectId(id, includeDomainEnvScanConfigs: false);

                // Running migrations come back keyed by configuration id as a string. If any of
                // this project's configuration ids, as `Guid.ToString()`, is among the keys,
                // deletion is refused with 409.
                var result = await _dependencies.MigrationService.GetRunningOverallMigrations();
                if (result != null && result.Count > 0 && configurations.Any(e => result.Keys.Contains(e.Id.ToString())))
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, title: "ErrorConflict"));                

                // Each configuration and all of its related data are removed before the project
                // row itself is deleted.
                configurations.ToList().ForEach(DeleteParentConfigurationAllRelatedData);
                
                _dependencies.ProjectRepository.Delete(id);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to delete the project");
                throw;
            }

        }

        [Route("{id:guid}/archive")]
        [HttpPost]
        public async Task ArchiveProject(Guid id)
        {
            try
            {
                // Archiving requires an existing project that is not already archived; an archived
                // one gets 409.
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound);

                if (project.IsArchived)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict,
                        title: "ErrorProjectIsAlreadyArchived"));
                }

                var configurations = _dependencies.ConfigurationRepository.GetConfigurationsByProjectId(id, includeDomainEnvScanConfigs: false);

                // This is the same running-migration check that deletion uses, but it reports its
                // own conflict title.
                var result = await _dependencies.MigrationService.GetRunningOverallMigrations();
                if (result != null && result.Count > 0 && configurations.Any(e => result.Keys.Contains(e.Id.ToString())))
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, title: "ErrorOverallProjectIsInProgress"));

                // Any scheduled task for the project also blocks archiving with 409.
                var scheduledTasks = _dependencies.SchedulingRepository.Get(projectId: id);
                if (scheduledTasks != null && scheduledTasks.Any())
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, title: "ErrorOverallProjectScheduledMigration"));

                // Archiving only sets the flag and saves the project; its configurations are left
                // untouched.
                project.IsArchived = true;
                _dependencies.ProjectRepository.Update(project);
                
                Logger.Debug("The project {Domain} is successfully archived", project.Domain);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to archive the project");
                throw;
            }

        }

        [Route("{id:guid}/restore")]
        [HttpPost]
        public void RestoreProject(Guid id)
        {
            try
            {
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound);

                // Restoring is allowed only for an archived project; otherwise the request gets
                // 409.
                if (!project.IsArchived)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, title: "ErrorProjectIsAlreadyRestored"));
                }

                // Restoring only clears the flag, the reverse of archiving.
                project.IsArchived = false;
                _dependencies.ProjectRepository.Update(project);
                
                Logger.Debug("The project {Domain} is successfully restored", project.Domain);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to restore the project");
                throw;
            }

        }

        [Route("{id:guid}/clearhistory")]
        [HttpPost]
        public void ClearHistory(Guid id)
        {
            try
            {
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound);

                // The caller's identity supplies the customer and user ids recorded with the
                // clear-history request.
                var userIdentity = GetUserIdentity();

                // The user agent and IP address are read through null-conditionals, so they are
                // null when there is no current HTTP request.
                var result = _dependencies.ToolsService.ClearHistory(new ClearHistoryRequest
                {
                    ProjectId = id,
                    UserAgent = HttpContext.Current?.Request?.UserAgent,
                    IpAddress = HttpContext.Current?.Request?.UserHostAddress,
                    CustomerId = userIdentity.CustomerId,
                    UserId = userIdentity.UserId
                });

                // A failed result from the tools service becomes a 500 response whose detail is
                // the service's status message.
                if (!result.Success)
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.InternalServerError) { Detail = result.Status.Message });

                Logger.Debug("The project {Domain} history is successfully cleared!", project.Domain);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to clear the project history");
                throw;
            }

        }

        [Route("{id:guid}/purge")]
        [HttpPost]
        public HttpResponseMessage PermanentlyDeleteProjectFromArchive(Guid id)
        {
            try
            {
                var project = _dependencies.ProjectRepository.GetById(id);
                if (project == null)
                    throw new RFC7807Exception(HttpStatusCode.NotFound);

                // Purging is allowed only for an archived project. The conflict title is a
                // localized template with the project's domain filled in.
                if (!project.IsArchived)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict,
                        title: string.Format(_dependencies.LocalizationProvider.Get("ErrorProjectIsNotArchived"),
                            project.Domain)));
                }

                // The project is flagged and saved before the deletion event is sent. The deletion
                // itself is left to the tools service, so the project still exists when this
                // action returns.
                project.MarkedForDeletion = true;
                _dependencies.ProjectRepository.Update(project);

                var userIdentity = GetUserIdentity();

                _dependencies.ToolsService.DeleteArchivedProject(new DeleteArchivedProjectEvent()
                {
                    CustomerId = project.CustomerId,
                    ProjectId = id,
                    UserId = userIdentity.UserId
                });

                Logger.Debug(string.Format(_dependencies.LocalizationProvider.Get("InformationArchivedProjectMarkedForDeletion"), project.Domain));

                // The 202 Accepted status reports that the deletion was handed off rather than
                // completed.
                return new HttpResponseMessage(HttpStatusCode.Accepted);

            }
            catch (Exception exception)
            {
                // The error message is taken from the localization provider, not a fixed string.
                Logger.Error(exception, _dependencies.LocalizationProvider.Get("ErrorFailedToDeleteArchivedProject"));
                throw;
            }

        }

        /// <summary>
        /// Its `ConfigurationEntry` parameter lets it be passed straight to `List.ForEach`. It
        /// forwards only the configuration id, together with the fixed value 1, to the repository.
        /// </summary>
        private void DeleteParentConfigurationAllRelatedData(ConfigurationEntry e)
        {
            _dependencies.ConfigurationRepository.DeleteParentConfigurationWithAllRelatedData(e.Id, 1);
        }        
    }
}
