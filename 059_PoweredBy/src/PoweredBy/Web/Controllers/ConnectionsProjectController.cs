/*
 * Serves the project and connection screens through Web API actions. These actions list migration
 * projects with their source and destination connections, create and switch the active project,
 * mark projects for deletion, store draft setup data and accept uploaded configurations. Most
 * actions read the caller's customer id and active project from the current user info and query
 * repositories. They wrap results in notification responses, and on failure they log and audit the
 * error. Maintenance actions build a tools request for one project, send it to the gRPC tools
 * client through the service caller, and report the outcome only through the notification they
 * attach. Download actions return files as attachments; two of them check an anti-forgery cookie
 * against a token passed in the query, and the user-list export drains a static cache that all
 * requests share.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Helpers;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Attributes;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Domain.Utils;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using RestSharp;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller. Each action also adds its own AuthorizeAction
    /// level: Standard for ordinary project work, Elevated for the calls that clear server-side
    /// history, cached tokens and mappings, and Configuration for actions tied to a configuration
    /// id.
    /// </summary>
    [Authorize]
    public class ConnectionsProjectController : BaseApiController
    {
        private readonly IPlatformConnectionRepository _connectionRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        /// <summary>
        /// Built once per controller instance from the injected factory in the constructor. The
        /// project delete and every maintenance action send their requests through this client.
        /// </summary>
        private readonly IToolsService _grpcToolsService;
        /// <summary>
        /// Used only to drop the FullTreeUsers entry of a project after a successful configuration
        /// upload.
        /// </summary>
        private readonly ICacheProvider _cacheProvider;
        /// <summary>
        /// Most actions take ProjectRepository and ConfigurationRepository from this bundle;
        /// GetConnectionsProjectsListData reads projects through _projectRepository instead.
        /// </summary>
        private readonly IDataAccessDependencies _dataAccessDependencies;
        /// <summary>
        /// Supplies CommonDependencies. Its UserInfoProvider holds the caller's customer id and
        /// active project, and its UserContext is the source of every tools request built here.
        /// </summary>
        private readonly IConfigControllerDependencies _configurationControllerDependencies;
        /// <summary>
        /// The only dependency the constructor accepts as null, so DeleteIncompleteProject checks
        /// it before raising the browser event.
        /// </summary>
        private readonly IWebEventsToBrowser _eventsToBrowser;
        /// <summary>
        /// Provides the ServiceCaller that wraps each maintenance call to the tools client and
        /// returns an action result with Success and Status.
        /// </summary>
        private readonly IApiDependencies _apiDependencies;

        /// <summary>
        /// Tests IMAP access for a configuration and turns a folder list into the stream that
        /// DownloadImapFolders sends.
        /// </summary>
        private readonly IImapService _imapService;
        /// <summary>
        /// Produces the stream of configuration users that ExportBatchConfigUsers returns as a
        /// file.
        /// </summary>
        private readonly IUserManager _userManager;
        /// <summary>
        /// Turns an uploaded configuration model into stored configuration and connection data for
        /// the private UploadConfiguration overload.
        /// </summary>
        private readonly IConfigurationToConnectionHelper _configurationToConnectionHelper;
        private static readonly Logger _logger = LogManager.GetLogger("ConnectionsProjectController");
        /// <summary>
        /// Static, so entries outlive the controller instance that handles a single request and are
        /// shared by all requests. Keys are task ids. ExportUserList removes an entry as it reads
        /// it, so each list can be downloaded once. A concurrent dictionary is used because several
        /// requests can touch the cache at the same time.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, List<ActiveDirectoryPrincipal>> Cache = new ConcurrentDictionary<Guid, List<ActiveDirectoryPrincipal>>();

        /// <summary>
        /// Throws ArgumentNullException for a missing dependency, except the browser-events sink,
        /// which is stored as given. The factory is not kept: it is used once to build the tools
        /// client.
        /// </summary>
        public ConnectionsProjectController(IGrpcClientsFactory grpcClientsFactory, ICacheProvider cacheProvider, IPlatformConnectionRepository connectionRepository,
            IProjectRepository projectRepository,
            IConfigControllerDependencies configControllerDependencies,
            IDataAccessDependencies dataAccessDependencies,
            IProjectConnectionRepository projectConnectionRepository,
            IWebEventsToBrowser eventsToBrowser,
            IApiDependencies apiDependencies, IImapService imapService,
            IUserManager userManager, IConfigurationToConnectionHelper configurationToConnectionHelper) : base(configControllerDependencies.CommonDependencies)
        {

            if (grpcClientsFactory == null) { throw new ArgumentNullException("toolsServiceClient"); }
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException("cacheProvider");
            _configurationControllerDependencies = configControllerDependencies ?? throw new ArgumentNullException("configControllerDependencies");
            _dataAccessDependencies = dataAccessDependencies ?? throw new ArgumentNullException("dataAccessDependencies");
            _connectionRepository = connectionRepository ?? throw new ArgumentNullException("connectionRepository");
            _projectRepository = projectRepository ?? throw new ArgumentNullException("projectRepository");
            _apiDependencies = apiDependencies ?? throw new ArgumentNullException("apiDependencies");
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException("projectConnectionRepository");
            _userManager = userManager ?? throw new ArgumentNullException("ldapParser");
            _imapService = imapService ?? throw new ArgumentNullException("imapService");

            _grpcToolsService = grpcClientsFactory.BuildToolsClientService();
            _eventsToBrowser = eventsToBrowser;
            _configurationToConnectionHelper = configurationToConnectionHelper ?? throw new ArgumentNullException("configurationParser");
        }

        /// <summary>
        /// Returns true when the caller's customer already has a connection with the same name,
        /// ignoring case, and of the same connection type. For example, an existing "Main" of one
        /// type makes "main" of that type report true, while "main" of another type reports false.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Standard)]
        public NotificationActionResult<bool> CheckIfConnectionNameExists(string connectionName, PlatformConnectionType connectionType)
        {
            try
            {
                var conns = _connectionRepository.GetByCustomerId(_configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId);
                // A null list from the repository counts as no match, so the answer is false
                // rather than an error.
                bool exists = conns?.Any(e => e.Name.Equals(connectionName, StringComparison.OrdinalIgnoreCase) && e.ConnectionType == connectionType) ?? false;
                return CreateSuccessResponse(exists);
            }
            catch (Exception e)
            {
                // Any repository failure ends here. It is logged and audited, and the caller
                // receives the generic server error title and message keys.
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_check_connection_name_exists", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Reports whether a newer application version has been published. CheckAvailableNewVersion
        /// catches its own failures and returns a default model, so a failed version check still
        /// produces a success response here.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Standard)]
        public NotificationActionResult<ApplicationInfoModel> GetApplicationInfo()
        {
            try
            {
                var applicationInfoModel = CheckAvailableNewVersion();
                return CreateSuccessResponse(applicationInfoModel);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_check_connection_name_exists", e);
                return CreateErrorResponse<ApplicationInfoModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
        /// <summary>
        /// Asks the update endpoint for the latest version string and compares it with the running
        /// version. For example, a body of "2.5.1" against a running "2.4.0" sets
        /// IsNewVersionAvailable to true, while an equal or older published version leaves it
        /// false. Any failure is logged, and the model is returned as constructed, with no flag
        /// set.
        /// </summary>
        private ApplicationInfoModel CheckAvailableNewVersion()
        {
            var availableUpdates = new ApplicationInfoModel();
            try
            {
                // The request carries the user agent string built by VersionHelper.
                var restClient = new RestClient("https://updates.example/latest-version")
                {
                    UserAgent = VersionHelper.GetUserAgent()
                };

                var request = new RestRequest("", Method.GET);
                // RestSharp reports network and HTTP errors in the returned response rather than
                // throwing. Such failures therefore surface when the body is parsed below.
                var response = restClient.Execute(request);
                // Logged at debug level before parsing, so the raw status and body stay on record
                // even when the body then fails to parse.
                _logger.Debug("Available updates: [{0}:{1}]", response.StatusCode, response.Content);

                // System.Version accepts only two to four numeric parts. An empty body, an error
                // page or any other text throws here and falls to the catch below.
                var availableVersion = new System.Version(response.Content);
                availableUpdates.IsNewVersionAvailable = VersionHelper.GetAppVersion() < availableVersion;
            }
            catch (Exception e)
            {
                _logger.Error(e, "No information found about available new version. Error: {0}", e.Message);
            }

            return availableUpdates;
        }

        /// <summary>
        /// Lists one row per pair of project and destination connection for the caller's customer,
        /// sorted by project name. Each row holds every summary entry of its pair, the project's
        /// archived flag and, when a license applies, a usage text. A customer with no entries gets
        /// a success response carrying a null model, not an empty list.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_List_Connection_Projects_Action")]
        public NotificationActionResult<ConnectionsProjectsListModel> GetConnectionsProjectsListData()
        {
            ConnectionsProjectsListModel connectionsProjectsList = null;

            try
            {
                var connProjects = new List<ConnectionsProjectsListItemModel>();
                var userInfo = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                var customerId = userInfo.CustomerId;

                var conProjEntries = _projectConnectionRepository.GetProjectConnectionSummaryListByCustomerId(customerId);
                var uniqueProjectIds = conProjEntries.Select(e => e.ProjectId).Distinct();

                // Loaded once for all rows, so ConvertQueryResultToModel can look up the archived
                // flag in memory instead of querying once per row.
                var allProjectEntries = _projectRepository.GetAll().ToList();

                // Returns before any row is built, while connectionsProjectsList is still null.
                if (conProjEntries.Count() == 0) return CreateSuccessResponse(connectionsProjectsList);

                // Example: entries (P1, destination 5), (P1, destination 5), (P1, destination 7)
                // and (P2, destination 5) give three rows. These are P1/5 with two connection
                // summaries, P1/7 with one and P2/5 with one. A group is never empty, because its
                // keys come from the entries themselves.
                foreach (var projectId in uniqueProjectIds)
                {
                    var uniqueConnectionsPerProj = conProjEntries.Where(e => e.ProjectId == projectId).Select(e => e.DestinationConnectionId)
                        .Distinct();

                    foreach (var connectionId in uniqueConnectionsPerProj)
                    {
                        var filteredEntries = conProjEntries.Where(e => e.DestinationConnectionId == connectionId
                                                                        && e.ProjectId == projectId);

                        connProjects.Add(ConvertQueryResultToModel(filteredEntries, allProjectEntries));
                    }
                }

                // The final order depends only on project name, whatever order the repository
                // returned.
                connectionsProjectsList = new ConnectionsProjectsListModel(connProjects.OrderBy(e => e.ProjectName));
                return CreateSuccessResponse(connectionsProjectsList);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_list_connection_projects", e);
                return CreateErrorResponse<ConnectionsProjectsListModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Lists projects whose setup is unfinished, one row per project. A row has at most one
        /// connection summary, rebuilt from the draft JSON stored on the project. These rows never
        /// carry usage text and are never marked archived. With no incomplete projects, the
        /// response is a success carrying a null model.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Incomplete_Connections_Projects_ListData_Action")]
        public NotificationActionResult<ConnectionsProjectsListModel> GetIncompleteConnectionsProjectsListData()
        {
            ConnectionsProjectsListModel connectionsProjectsList = null;


            try
            {
                var userInfo = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                var customerId = userInfo.CustomerId;

                var incompleteConnProj = _projectConnectionRepository.GetIncompleteProjectConnectionSummaryListByCustomerId(customerId);

                if (incompleteConnProj.Count() != 0)
                {
                    var connProjects = new List<ConnectionsProjectsListItemModel>();

                    foreach (var connectionProject in incompleteConnProj)
                    {
                        IEnumerable<ConnectionSummaryModel> connectionSummaryList = null;
                        // Data holds the JSON written by UpdateIncompleteProjectData. A project
                        // with no saved draft still gets a row, just without connections.
                        if (!string.IsNullOrEmpty(connectionProject.Data))
                        {
                            try
                            {
                                var incompleteData = JsonConvert.DeserializeObject<IncompleteProjectData>(connectionProject.Data);
                                if (incompleteData != null)
                                {
                                    // An id of zero or less means that side was not picked yet. A
                                    // summary is built only when at least one side has been set.
                                    if (incompleteData.SourceConnectionId > 0 || incompleteData.DestinationConnectionId > 0)
                                    {
                                        // The draft's ids are copied onto the entry, so the entry
                                        // reflects the connections chosen so far.
                                        connectionProject.SourceConnectionId = incompleteData.SourceConnectionId;
                                        connectionProject.DestinationConnectionId = incompleteData.DestinationConnectionId;

                                        // Returns null when neither id resolves to a stored
                                        // connection, which leaves connectionSummaryList null for
                                        // this row.
                                        var conSum = ConvertToConnectionSummaryModel(incompleteData);
                                        if (conSum != null)
                                        {
                                            connectionSummaryList = new List<ConnectionSummaryModel>() { conSum };
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Malformed JSON is only logged at debug level. The project still
                                // appears without connections, so one bad draft does not fail the
                                // whole list.
                                _logger.Debug(exception, "Empty json string");
                            }
                        }

                        var serverPlacementModel = new ConnectionsProjectsListItemModel(
                            connectionProject.ProjectId.ToString(),
                            connectionProject.ProjectName,
                            connectionSummaryList,
                            null,
                            false);
                        connProjects.Add(serverPlacementModel);
                    }

                    // Sorted by project name, matching the complete-project list.
                    connectionsProjectsList = new ConnectionsProjectsListModel(connProjects.OrderBy(e => e.ProjectName));
                }

                return CreateSuccessResponse(connectionsProjectsList);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_get_incomplete_connections_projects_listData", e);
                return CreateErrorResponse<ConnectionsProjectsListModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Builds one list row from a group of entries that share a project and a destination
        /// connection. The project id, the name and the destination domain used in the license
        /// check are all read from the first entry. Returns null for an empty group, a case that
        /// GetConnectionsProjectsListData never reaches.
        /// </summary>
        private ConnectionsProjectsListItemModel ConvertQueryResultToModel(IEnumerable<ProjectConnectionSummaryListEntry> connectionsList, List<ProjectEntry> projects)
        {
            if (!connectionsList.Any()) return null;

            var firstItem = connectionsList.FirstOrDefault();

            var connections = new List<ConnectionSummaryModel>();

            foreach (var item in connectionsList)
            {
                var connection = ConvertToConnectionSummaryModel(item);
                connections.Add(connection);
            }

            // A project that is missing from the loaded list counts as not archived, rather than
            // failing on First.
            var isArchived = projects.Exists(project => project.Id == firstItem.ProjectId) && projects.Where(project => project.Id == firstItem.ProjectId).First().IsArchived;

            var licenseInfo = Dependencies.LicenseManager.GetLicenseInfo(firstItem.ProjectId, false).Value;
            string maxUsageInfo = string.Empty;
            // Usage text appears only when the license is tied to a project (non-empty ProjectId)
            // and its domain license matches this row's destination domain, ignoring case.
            // Example: UsedCount 40 and MaxCount 100 give "40/100 used of maximum"; in every other
            // case the text stays empty.
            if (licenseInfo.ProjectId != Guid.Empty && licenseInfo.DomainLicense.Domain.Equals(firstItem.DestinationConnectionDomain, StringComparison.OrdinalIgnoreCase))
            {
                maxUsageInfo = $"{licenseInfo.DomainLicense.UsedCount}/{licenseInfo.DomainLicense.MaxCount} used of maximum";
            }

            var model = new ConnectionsProjectsListItemModel(firstItem.ProjectId.ToString(), firstItem.ProjectName, connections, maxUsageInfo, isArchived);
            return model;
        }

        /// <summary>
        /// Builds a summary from a draft's two connection ids and tolerates either side being
        /// missing. A missing side is filled with id 0, platform 0 and empty strings, so the row
        /// still shows the side that exists. Null is returned only when neither connection is
        /// found.
        /// </summary>
        private ConnectionSummaryModel ConvertToConnectionSummaryModel(IncompleteProjectData source)
        {
            var sourceConnection = _connectionRepository.GetById(source.SourceConnectionId);
            var destinationConnection = _connectionRepository.GetById(source.DestinationConnectionId);

            if (sourceConnection == null && destinationConnection == null)
            {
                return null;
            }
            else if (sourceConnection != null && destinationConnection != null)
            {
                // Destination platforms are read through the import enum and source platforms
                // through the export enum to find their icon attribute. A platform value without
                // the attribute yields a null icon instead of throwing.
                string importIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>((MigrationPlatformImport)destinationConnection.Platform)?.IconUrl;
                string exportIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>((MigrationPlatformExport)sourceConnection.Platform)?.IconUrl;

                return new ConnectionSummaryModel(sourceConnection.Id, sourceConnection.Domain, sourceConnection.Name, sourceConnection.Platform, exportIcon,
                    destinationConnection.Id, destinationConnection.Domain, destinationConnection.Name, destinationConnection.Platform, importIcon);
            }
            else if (sourceConnection == null && destinationConnection != null)
            {
                // Only the destination exists, so the source half of the model is zero and empty
                // values.
                string importIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>((MigrationPlatformImport)destinationConnection.Platform)?.IconUrl;
                return new ConnectionSummaryModel(0, string.Empty, string.Empty, 0, string.Empty,
                    destinationConnection.Id, destinationConnection.Domain, destinationConnection.Name, destinationConnection.Platform, importIcon);
            }
            else if (sourceConnection != null && destinationConnection == null)
            {
                // Only the source exists, so the destination half of the model is zero and empty
                // values.
                string exportIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>((MigrationPlatformExport)sourceConnection.Platform)?.IconUrl;
                return new ConnectionSummaryModel(sourceConnection.Id, sourceConnection.Domain, sourceConnection.Name, sourceConnection.Platform, exportIcon,
                    0, string.Empty, string.Empty, 0, string.Empty);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a stored summary entry directly to a summary model, with no repository lookups. The
        /// local exportConnectionIcon is read through the import enum from the destination platform
        /// and fills the destination icon slot. The local importConnectionIcon is read from the
        /// source platform and fills the source slot.
        /// </summary>
        private ConnectionSummaryModel ConvertToConnectionSummaryModel(ProjectConnectionSummaryListEntry source)
        {
            string exportConnectionIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>((MigrationPlatformImport)source.DestinationConnectionPlatformId)?.IconUrl;
            string importConnectionIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>((MigrationPlatformExport)source.SourceConnectionPlatformId)?.IconUrl;

            var model = new ConnectionSummaryModel(source.SourceConnectionId, source.SourceConnectionDomain, source.SourceConnectionName, source.SourceConnectionPlatformId,
                importConnectionIcon,
                source.DestinationConnectionId, source.DestinationConnectionDomain, source.DestinationConnectionName, source.DestinationConnectionPlatformId,
                exportConnectionIcon);
            return model;
        }

        /// <summary>
        /// Creates a project for the caller's customer and makes it the active project. The name
        /// must not match, ignoring case, the Domain of any project the repository returns. On a
        /// match, the result carries a warning notification and a fresh Status instead of a project
        /// id, and nothing is stored.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Add_Connection_Project_Action")]
        public NotificationActionResult<AddProjectModel> AddConnectionProject([FromBody] NewConnectionsProject data)
        {
            var projectEntryModel = data;
            try
            {
                // Only the incoming name is trimmed for the comparison; Domain is stored with the
                // name exactly as sent. A null name throws here and ends in the generic server
                // error.
                bool isNameExist = _dataAccessDependencies.ProjectRepository.GetAll().ToList().Exists(e => string.Compare(e.Domain, projectEntryModel.Name.Trim(), StringComparison.OrdinalIgnoreCase) == 0);
                if (isNameExist)
                {
                    var userWarning = PublishUserWarningNotification(
                        NotificationMessage.Create("notification_page_migrate"),
                        NotificationMessage.Create("notification_project_name_already_exist", projectEntryModel.Name));

                    // Returned as an ordinary result carrying the warning, not through
                    // CreateErrorResponse.
                    return new NotificationActionResult<AddProjectModel>(userWarning, Dependencies.LocalizationProvider) { Status = new Status() };
                }
                var project = new ProjectEntry
                {
                    Id = Guid.NewGuid(),
                    CustomerId = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId,
                    Domain = projectEntryModel.Name,
                    CreatedBy = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId,
                    CreatedOn = DateTime.Now,
                };

                // Stored before the active project is switched. If the insert throws, the user's
                // active project stays as it was.
                _dataAccessDependencies.ProjectRepository.Insert(project);

                // The same read, change and write-back of the current user that
                // UpdateActiveProject and GetConnectionProjectData use to switch the active
                // project.
                var currentUser = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                currentUser.ConfigurationInfo.ProjectId = project.Id;
                _configurationControllerDependencies.CommonDependencies.UserInfoProvider.SetCurrentUser(currentUser);

                return CreateSuccessResponse(new AddProjectModel() { ProjectId = project.Id });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_add_connection_project", e);
                return CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Stores the given id as the active project exactly as received. An id that matches no
        /// project later makes GetConnectionProjectData, when called with an empty id, return a
        /// null model.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Update_Active_Project_Action")]
        public NotificationActionResult UpdateActiveProject([FromBody] Guid projectId)
        {
            try
            {
                var currentUser = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                currentUser.ConfigurationInfo.ProjectId = projectId;
                _configurationControllerDependencies.CommonDependencies.UserInfoProvider.SetCurrentUser(currentUser);
                return CreateSuccessResponse();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_update_active_project", e);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Returns the main fields of a project. A non-empty id first becomes the active project;
        /// an empty id means the currently active project is read instead. Either way, an id with
        /// no stored project gives a success response carrying a null model, not an error.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Add_Connection_Project_Action")]
        public NotificationActionResult<ProjectModel> GetConnectionProjectData(Guid projectId)
        {
            try
            {
                var userInfo = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;

                if (projectId != Guid.Empty)
                {
                    userInfo.ConfigurationInfo.ProjectId = projectId;
                    _configurationControllerDependencies.CommonDependencies.UserInfoProvider.SetCurrentUser(userInfo);
                }

                // Only an empty id reaches this assignment, and in that case the user info was
                // left unchanged above, so the stored active project is used.
                if (projectId == Guid.Empty) projectId = userInfo.ConfigurationInfo.ProjectId;
                var projectEntry = _dataAccessDependencies.ProjectRepository.GetById(projectId);

                if (projectEntry == null) return CreateSuccessResponse<ProjectModel>(null);

                return CreateSuccessResponse(new ProjectModel
                {
                    Domain = projectEntry.Domain,
                    HasFullDomainStats = projectEntry.HasFullDomainStats,
                    Id = projectEntry.Id,
                    IsArchived = projectEntry.IsArchived,
                    StoreHistoryInSqlite = projectEntry.StoreHistoryInSqlite
                });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_get_connection_project", e);
                return CreateErrorResponse<ProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Marks a project for deletion and asks the tools service to delete it. The steps run in
        /// this order: look up the project (a missing one returns a warning error), audit, set
        /// MarkedForDeletion and save, prepare the success notification, send the delete request,
        /// then notify browsers. If the tools call throws, the flag is already saved and the caller
        /// gets the generic server error.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Permanently_Delete_Incomplete_Project_Action")]
        public NotificationActionResult<bool> DeleteIncompleteProject([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                _logger.Debug("{0} with projectId {1}", "DeleteIncompleteProject", projectId);

                var project = _dataAccessDependencies.ProjectRepository.GetById(projectId);

                if (project == null)
                {
                    var userWarning = PublishUserWarningNotification(
                        NotificationMessage.Create("notification_permanently_delete_title"),
                        NotificationMessage.Create("notification_project_not_found", projectId));

                    return CreateErrorResponse<bool>(userWarning);
                }

                // Audited before the update, so the audit record names the project even if the
                // update then fails.
                Dependencies.AuditManager.AuditInfo(AuditMessage.Create("audit_permanently_delete_project_info", project.Domain));
                project.MarkedForDeletion = true;
                _dataAccessDependencies.ProjectRepository.Update(project);
                var userId = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.ConfigurationId;

                var customerInfo = PublishCustomerInfoNotification(NotificationMessage.Create("notification_permanently_delete_project_title"),
                    NotificationMessage.Create("notification_permanently_delete_project_detail", project.Domain),
                    MetaType.ProjectDeleted);


                _logger.Debug("{0}: Permanently deleting projectId {1}", "DeleteIncompleteProject", projectId);

                // CustomerId is taken from the stored project, and UserId from the request's user
                // context.
                _grpcToolsService.DeleteArchivedProject(new DeleteArchivedProjectEvent()
                {
                    CustomerId = project.CustomerId,
                    ProjectId = projectId,
                    UserId = Dependencies.UserContext.UserId
                });

                // The sink may be null, because the constructor does not require it.
                if (_eventsToBrowser != null)
                    _eventsToBrowser.OnProjectDeleted();

                // True together with the info notification prepared before the delete request was
                // sent.
                return CreateSuccessResponse(true, customerInfo);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_permanently_delete_project", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Saves the in-progress setup state of a project as JSON. The whole object is serialized,
        /// so GetIncompleteConnectionsProjectsListData can read it back as the same type and use
        /// its connection ids. A null body throws at the log call and ends in the generic server
        /// error.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Update_Incomplete_Project_Data_Action")]
        public NotificationActionResult UpdateIncompleteProjectData([FromBody, ConfigBinding(ColumnRole.ProjectId)] IncompleteProjectData incompleteProjectData)
        {
            try
            {
                _logger.Debug("{0} with projectId {1}", "UpdateIncompleteProjectData", incompleteProjectData.ProjectId);

                var incompleteData = JsonConvert.SerializeObject(incompleteProjectData);
                _dataAccessDependencies.ProjectRepository.UpdateIncompleteProjectData(incompleteProjectData.ProjectId, incompleteData);
                return CreateSuccessResponse();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_update_incomplete_project_data", e);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Public entry point for configuration upload, run for the caller's customer. A
        /// notification set by the helper is published here whether the upload succeeded or not. On
        /// success, the FullTreeUsers entry of the resulting project is removed from the cache, so
        /// later reads of that key do not return data from before the upload.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Upload_Configuration_Action")]
        public NotificationActionResult<UploadConfigurationConnectionsResultModel> UploadConfiguration([FromBody] UploadConfigurationModel data)
        {
            try
            {
                NotificationActionResult<UploadConfigurationConnectionsResultModel> result = UploadConfiguration(data, _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId, out var errNotification);

                if (errNotification != null)
                {
                    errNotification.Publish();
                }

                if (result.Success)
                {
                    // The key is "FullTreeUsers_" followed by the project id in the default Guid
                    // text format.
                    _cacheProvider.Remove(string.Format("FullTreeUsers_{0}", result.Value.ProjectId));
                }

                return result;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_upload_configuration", e);
                return CreateErrorResponse<UploadConfigurationConnectionsResultModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Returns the ids and names of an uploaded configuration together with both of its
        /// connections. If the project, the configuration or either connection is missing, the
        /// response is a success carrying a null model. Both connections report Untested, whatever
        /// earlier test results exist.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Add_Connection_Project_Action")]
        public NotificationActionResult<UploadedConfigDataModel> GetUploadedConfigData(Guid configurationId, Guid projectId, int sourceConnectionId, int destinationConnectionId)
        {
            try
            {
                var userInfo = _configurationControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;

                var projectEntry = _dataAccessDependencies.ProjectRepository.GetById(projectId);
                var configEntry = _dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
                var sourceConnectionEntry = _connectionRepository.GetById(sourceConnectionId);
                var destinationConnectionEntry = _connectionRepository.GetById(destinationConnectionId);

                if (projectEntry == null || configEntry == null
                                         || sourceConnectionEntry == null || destinationConnectionEntry == null) return CreateSuccessResponse<UploadedConfigDataModel>(null);

                return CreateSuccessResponse(new UploadedConfigDataModel()
                {
                    ConfigurationId = configEntry.Id,
                    ProjectId = projectEntry.Id,
                    ProjectName = projectEntry.Domain,
                    SourceConnection = new ConnectionsSourceModel()
                    {
                        ConnectionType = sourceConnectionEntry.ConnectionType,
                        CreatedOn = sourceConnectionEntry.CreatedOn,
                        Domain = sourceConnectionEntry.Domain,
                        Id = sourceConnectionEntry.Id,
                        Name = sourceConnectionEntry.Name,
                        NumberOfConnectedProjects = sourceConnectionEntry.NumberOfConnectedProjects,
                        PlatformID = sourceConnectionEntry.Platform,
                        TestStatus = PlatformConnectionStatus.Untested,
                    },
                    DestinationConnection = new ConnectionsDestinationModel()
                    {
                        ConnectionType = destinationConnectionEntry.ConnectionType,
                        CreatedOn = destinationConnectionEntry.CreatedOn,
                        Domain = destinationConnectionEntry.Domain,
                        Id = destinationConnectionEntry.Id,
                        Name = destinationConnectionEntry.Name,
                        NumberOfConnectedProjects = destinationConnectionEntry.NumberOfConnectedProjects,
                        PlatformID = destinationConnectionEntry.Platform,
                        TestStatus = PlatformConnectionStatus.Untested,
                    },
                });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_get_connection_project", e);
                return CreateErrorResponse<UploadedConfigDataModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Delegates the work to the configuration helper. A false return turns the helper's
        /// notification into an error result, and a true return wraps its results. The notification
        /// is set to null first, so the out parameter is assigned on every path, including the
        /// catch. Unlike the public actions, this catch logs the failure but does not audit it.
        /// </summary>
        private NotificationActionResult<UploadConfigurationConnectionsResultModel> UploadConfiguration(UploadConfigurationModel data,
            Guid userCustomerId, out INotification notification, bool validate = false)
        {
            notification = null;
            try
            {
                if (!_configurationToConnectionHelper.CreateConfigurationFromUpload(userCustomerId, data, out notification, out var results))
                    return CreateErrorResponse<UploadConfigurationConnectionsResultModel>(notification);


                return CreateSuccessResponse<UploadConfigurationConnectionsResultModel>(results);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return CreateErrorResponse<UploadConfigurationConnectionsResultModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Asks the tools service to clear a project's migration history. The outcome only decides
        /// the notification: success gives an info message, and failure logs the status message and
        /// gives a warning. Both cases return a success result carrying true. A
        /// ServiceCommunicationException gets its own message key. Any other failure, including a
        /// project id with no stored project at the notification lookup, gets the generic one.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Clear_Migration_History_Action")]
        public NotificationActionResult<bool> ClearMigrationHistory([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                // The request is built from the caller's user context and the project id bound
                // from the body.
                var toolRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<ClearHistoryRequest>(_configurationControllerDependencies.CommonDependencies.UserContext, projectId);

                // SendMessage receives a lambda, so the service caller itself performs the gRPC
                // call and reports its result.
                var resultAction = _apiDependencies.ServiceCaller.SendMessage(() => _grpcToolsService.ClearHistory(toolRequest));

                INotification notification=null;
                if (resultAction.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("notification_service_deleting_migration_history_title"),
                        NotificationMessage.Create("notification_service_deleting_migration_history_description",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    // Logs the failure reason from Status.Message under the label "Error Code".
                    _logger.Warn("Error Code {0}", resultAction.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("notification_service_deleting_migration_history_title"),
                        NotificationMessage.Create("notification_service_deleting_migration_history_failed",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }

                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException e)
            {
                _logger.Error(e, "Service communication issue: ");
                _dependencies.AuditManager.AuditError("logger_clear_migration_history", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_clear_migration_history", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same flow as ClearMigrationHistory, applied to the cached token of this source. On
        /// failure, the warning reuses the failure detail key from the migration-history action.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Clear_Cached_Google_Token_Action")]
        public NotificationActionResult<bool> ClearCacheGoogleToken([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                var toolRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(_configurationControllerDependencies.CommonDependencies.UserContext, projectId);

                var resultAction = _apiDependencies.ServiceCaller.SendMessage(() => _grpcToolsService.ClearCacheGoogleToken(toolRequest));

                INotification notification;
                if (resultAction.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_title"),
                        NotificationMessage.Create("notification_service_deleting_cached_sources_description",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    _logger.Warn("Error Code {0}", resultAction.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_title"),
                        NotificationMessage.Create("notification_service_deleting_migration_history_failed",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }

                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException e)
            {
                _logger.Error(e, "Service communication issue: ");
                _dependencies.AuditManager.AuditError("logger_clear_cache_google_token", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_clear_cache_google_token", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same flow as ClearMigrationHistory. Here the failure uses its own title and detail keys
        /// for cached sources.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Clear_Cached_Office365_Token_Action")]
        public NotificationActionResult<bool> ClearCacheOffice365Token([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                var toolRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(_configurationControllerDependencies.CommonDependencies.UserContext, projectId);

                var resultAction = _apiDependencies.ServiceCaller.SendMessage(() => _grpcToolsService.ClearCacheOffice365Token(toolRequest));

                INotification notification;
                if (resultAction.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_title"),
                        NotificationMessage.Create("notification_service_deleting_cached_sources_description",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    _logger.Warn("Error Code {0}", resultAction.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_failed"),
                        NotificationMessage.Create("notification_service_deleting_cached_sources_detail",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }

                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException e)
            {
                _logger.Error(e, "Service communication issue: ");
                _dependencies.AuditManager.AuditError("logger_clear_cache_office_365_token", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_clear_cache_office_365_token", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same flow as ClearMigrationHistory, with description and failure keys specific to this
        /// source.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Clear_Cached_Box_Token_Action")]
        public NotificationActionResult<bool> ClearCacheBoxToken([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                var toolRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(_configurationControllerDependencies.CommonDependencies.UserContext, projectId);

                var resultAction = _apiDependencies.ServiceCaller.SendMessage(() => _grpcToolsService.ClearCacheBoxToken(toolRequest));

                INotification notification;
                if (resultAction.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_title"),
                        NotificationMessage.Create("notification_service_deleting_cached_box_description",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    _logger.Warn("Error Code {0}", resultAction.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_failed"),
                        NotificationMessage.Create("notification_service_deleting_cached_box_failed",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }

                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException e)
            {
                _logger.Error(e, "Service communication issue: ");
                _dependencies.AuditManager.AuditError("logger_clear_cache_box_token", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_clear_cache_box_token", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same flow as ClearMigrationHistory, clearing the stored drive mappings of the project.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Clear_Google_Drive_Mapping_Action")]
        public NotificationActionResult<bool> ClearGoogleDriveMappings([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                var toolRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(_configurationControllerDependencies.CommonDependencies.UserContext, projectId);

                var resultAction = _apiDependencies.ServiceCaller.SendMessage(() => _grpcToolsService.ClearGoogleDriveMappings(toolRequest));

                INotification notification;
                if (resultAction.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("notification_service_deleting_cached_drive_mapping_title"),
                        NotificationMessage.Create("notification_service_deleting_cached_drive_mapping_description",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    _logger.Warn("Error Code {0}", resultAction.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_failed"),
                        NotificationMessage.Create("notification_service_deleting_cached_drive_mapping_failed",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }

                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException e)
            {
                _logger.Error(e, "Service communication issue: ");
                _dependencies.AuditManager.AuditError("logger_clear_google_drive_mapping", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_clear_google_drive_mapping", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same flow as ClearMigrationHistory, clearing the stored vault mappings of the project.
        /// </summary>
        [HttpPost, AuthorizeAction(AccessLevel.Elevated)]
        [AuditAction("Audit_Clear_Google_Vault_Mapping_Action")]
        public NotificationActionResult<bool> ClearGoogleVaultMappings([FromBody, ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                var toolRequest = MigrationRequestHelper.BuildDomainToolServiceRequest<DomainToolsRequest>(_configurationControllerDependencies.CommonDependencies.UserContext, projectId);

                var resultAction = _apiDependencies.ServiceCaller.SendMessage(() => _grpcToolsService.ClearGoogleVaultMappings(toolRequest));

                INotification notification;
                if (resultAction.Success)
                {
                    notification = PublishCustomerInfoNotification(NotificationMessage.Create("notification_service_deleting_cached_vault_mapping_title"),
                        NotificationMessage.Create("notification_service_deleting_cached_vault_mapping_description",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }
                else
                {
                    _logger.Warn("Error Code {0}", resultAction.Status.Message);
                    notification = PublishUserWarningNotification(NotificationMessage.Create("notification_service_deleting_cached_sources_failed"),
                        NotificationMessage.Create("notification_service_deleting_cached_vault_mapping_failed",
                            _dataAccessDependencies.ProjectRepository.GetById(projectId).Domain));
                }

                return CreateSuccessResponse(true, notification);
            }
            catch (ServiceCommunicationException e)
            {
                _logger.Error(e, "Service communication issue: ");
                _dependencies.AuditManager.AuditError("logger_clear_google_vault_mapping", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_clear_google_vault_mapping", e);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Tests IMAP access using the stored configuration. Success returns true with an info
        /// notification that names the configuration. Failure returns an error result, also with an
        /// info notification. This action has no catch, so a missing configuration or a failed
        /// deserialization escapes the action as an exception.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Configuration)]
        public ActionResult<bool> TestImapConnection([ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            var connectionEntry = _dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
            var configuration = ConfigurationUtils.DeserializeConfiguration(connectionEntry.Configuration, configurationId, true);

            var isSucceded = _imapService.TestImapConnection(configuration);

            if (isSucceded)
            {
                var customerInfo = PublishCustomerInfoNotification(NotificationMessage.Create("notification_test_result_title"),
                    NotificationMessage.Create("notification_test_imap_ok_detail", connectionEntry.Name));
                return CreateSuccessResponse(isSucceded, customerInfo);
            }
            var info = PublishCustomerInfoNotification(NotificationMessage.Create("notification_test_result_title"),
                NotificationMessage.Create("notification_test_imap_failed_detail", connectionEntry.Name));
            return CreateErrorResponse<bool>(info);
        }

        /// <summary>
        /// Sends the IMAP folder list of a configuration as a text attachment. The anti-forgery
        /// token arrives as the token query value and is checked against the anti-forgery cookie
        /// before any other work. A failed check returns 401 with "ERROR_ACCESS_MISSING".
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Get_Imap_Folders_Action")]
        public HttpResponseMessage DownloadImapFolders([ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId, string token)
        {
            HttpResponseMessage response;
            string cookieToken = null;
            // Without the cookie, cookieToken stays null and null is what reaches Validate.
            CookieHeaderValue cookie = Request.Headers.GetCookies(AntiForgeryConfig.CookieName).FirstOrDefault();
            if (cookie != null)
            {
                cookieToken = cookie[AntiForgeryConfig.CookieName].Value;
            }

            try
            {
                AntiForgery.Validate(cookieToken, token);
            }
            catch (System.Web.Mvc.HttpAntiForgeryException e)
            {
                _logger.Error(e);
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "ERROR_ACCESS_MISSING");
            }

            response = new HttpResponseMessage();
            try
            {
                // The file name comes from ConfigurationName of the active configuration in the
                // user info, not from the configurationId argument.
                var userInfo = Dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo;
                // The tools service reads the folders for configurationId. The list in the
                // result's Value is then handed to the IMAP service, which renders it as a stream.
                var result = _grpcToolsService.GetImapFolders(MigrationRequestHelper.BuildBaseToolServiceRequest(_configurationControllerDependencies.CommonDependencies.UserContext, configurationId));
                var stream = _imapService.GenerateImapFolderStream(result.Value);
                // The stream becomes the response body and is read when the response is written
                // out.
                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = $"ImapFolders_{userInfo.ConfigurationName}.txt";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                var serverError = "logger_get_imap_folders";
                _dependencies.AuditManager.AuditError("logger_get_imap_folders", e);
                response.Content = new StringContent(serverError);
                response.StatusCode = HttpStatusCode.InternalServerError;
                // On failure the caller receives a 500 error response carrying the log key as its
                // message.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, serverError);
            }

            return response;
        }

        /// <summary>
        /// Exports the users of a batch configuration as a text attachment. The file name, built
        /// from the configuration name, passes through StringUtil.CleanFileName. Unlike the other
        /// two downloads here, this action has no anti-forgery check. On failure, the response is a
        /// bare 500 with no content.
        /// </summary>
        [HttpGet, AuthorizeAction(AccessLevel.Configuration)]
        [Marker]
        [AuditAction("Audit_Exported_Users_Action")]
        public HttpResponseMessage ExportBatchConfigUsers([ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            var response = new HttpResponseMessage();
            try
            {
                var configurationData = Dependencies.ConfigurationProvider.GetConfigurationData(configurationId);
                var configuration = configurationData.Configuration;
                var configurationName = configurationData.Name;

                var conn = _userManager.ExportToFile(configuration, configurationId);


                // StreamContent reads from the stream's current position. ExportToFile must
                // therefore return the stream positioned at its start for the file to be complete.
                response.Content = new StreamContent(conn);
                response.StatusCode = HttpStatusCode.OK;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = StringUtil.CleanFileName("Users_Export_" + configurationName + ".txt");
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_export_users", e);
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        /// <summary>
        /// Downloads a parsed principal list that was cached under taskId, as a semicolon-separated
        /// CSV. The anti-forgery check works as in DownloadImapFolders. The entry is removed as it
        /// is read, so a second request for the same task finds nothing.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Export_User_List_Action")]
        public HttpResponseMessage ExportUserList(Guid taskId, string token)
        {
            HttpResponseMessage response;
            string cookieToken = null;
            CookieHeaderValue cookie = Request.Headers.GetCookies(AntiForgeryConfig.CookieName).FirstOrDefault();
            if (cookie != null)
            {
                cookieToken = cookie[AntiForgeryConfig.CookieName].Value;
            }
            try
            {
                AntiForgery.Validate(cookieToken, token);
            }
            catch (System.Web.Mvc.HttpAntiForgeryException e)
            {
                _logger.Error(e);
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "ERROR_ACCESS_MISSING");
            }
            response = new HttpResponseMessage();
            try
            {

                // With no entry for the task, principals is null. WriteToStream then throws in its
                // loop, and the response becomes a bare 500.
                Cache.TryRemove(taskId, out List<ActiveDirectoryPrincipal> principals);

                var stream = WriteToStream(principals);
                stream.Position = 0;

                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                // A fixed file name, whatever the task.
                response.Content.Headers.ContentDisposition.FileName = "LdapParsedData.csv";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("logger_export_user_list", e);
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        /// <summary>
        /// Writes one line per principal in the form Id;Address. For example, Id 12 with Address x
        /// gives the line "12;x". Encoding.UTF8 makes the writer begin the stream with a byte order
        /// mark. The stream is returned rewound to its start.
        /// </summary>
        private Stream WriteToStream(List<ActiveDirectoryPrincipal> principals)
        {
            MemoryStream levels = new MemoryStream();
            // leaveOpen is true, so disposing the writer in finally leaves the MemoryStream open
            // for the caller. Without it, the returned stream would already be closed. The writer
            // buffers 1024 characters.
            StreamWriter writer = new StreamWriter(levels, UTF8Encoding.UTF8, 1024, true);

            try
            {

                foreach (ActiveDirectoryPrincipal item in principals)
                {
                    writer.WriteLine(item.Id + ";" + item.Address);
                }

                // Flushed before rewinding, so every buffered line is already in the stream when
                // the position is reset.
                writer.Flush();
                levels.Position = 0;
            }
            finally
            {
                writer.Dispose();
            }

            return levels;
        }
    }
}
