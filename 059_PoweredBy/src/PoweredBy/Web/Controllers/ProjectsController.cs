/*
 * Web API endpoints for the project screens: listing projects, listing a project's configurations
 * and a parent configuration's children, selecting a configuration, reporting current-user
 * details, a new-version check, an Office 365 presence flag and a domain volume cap. Each action
 * wraps its work in try/catch, logs and usually audits the failure, and answers with
 * CreateSuccessResponse or CreateErrorResponse. The two configuration-list actions gather rows,
 * pass them through PopulateProjectDetails, and then share BuildConfigurationsTable. That method
 * filters by state, sorts through the SortSelectors lookup, optionally pins one row to the top,
 * and pages the result. The constructor builds the gRPC client services and the sort lookup once
 * per controller instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Autofac;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using mireza.Migration.ExchangeWS.PowerShell;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.Localization;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Utils;
using Exception = System.Exception;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public partial class ProjectsController : BaseApiController
    {
        /// <summary>
        /// Static, so every controller instance and request writes through the same named logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(nameof(ProjectsController));
        /// <summary>
        /// Static and concurrent, so the same per-Guid lists of directory principals are shared by
        /// every controller instance and every request thread.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, List<ActiveDirectoryPrincipal>> PrincipalsCache = new ConcurrentDictionary<Guid, List<ActiveDirectoryPrincipal>>();

        private readonly IConfigControllerDependencies configDependencies;
        private readonly IDataAccessDependencies dataAccessDependencies;
        private readonly IToolsService toolsService;
        private readonly IPrimaryMigrationServiceClient migrationServiceClient;
        private readonly IServiceCaller serviceCaller;
        private readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);
        private readonly IUserManager UserManager;
        /// <summary>
        /// Maps a lower-cased localized column title to the value rows are ordered by.
        /// BuildConfigurationsTable falls back to ordering by Name for any title missing here.
        /// </summary>
        private readonly Dictionary<string, System.Func<ProjectConfigurationModel, object>> SortSelectors;
        private readonly ValidateConfiguration ConfigurationValidator;
        private readonly IEmailNotificationsService EmailNotificationsService;
        private readonly IEmailNotificationsManager EmailNotificationsManager;
        private readonly IWebEventsToBrowser webEventsToBrowser;
        private readonly ICacheProvider cacheProvider;
        private readonly IVolumeCapRequester VolumeCapRequester;
        private readonly IExchangePowershellUtil ExchangePowershellUtil;
        private readonly IGrpcClientsFactory GrpcClientsFactory;
        private readonly IImapService ImapService;
        private readonly IConnectionFactory ConnectionFactory;
        private readonly IApiDependencies ApiDependencies;
        private readonly IPlatformConnectionRepository PlatformConnectionRepository;
        private readonly IPlatformConnectionFileRepository PlatformConnectionFileRepository;
        private readonly IConnectionConfigurationHelper ConnectionConfigurationHelper;
        private readonly IMicrosoftGraphTokenProvider GraphTokenProvider;
        private readonly IProjectConnectionRepository ProjectConnectionRepository;
        private readonly ICommonWebDependencies CommonWebDependencies;
        public const string GRAPH_POWERSHELL_CLIENT_ID = "<graph-powershell-client-id>";

        /// <summary>
        /// Most dependencies are checked for null up front, so a misconfigured container fails when
        /// the controller is resolved rather than inside an action.
        /// </summary>
        public ProjectsController(IConfigControllerDependencies dependencies, IDataAccessDependencies dataAccessDependencies, IUserManager userManager,
            IGrpcClientsFactory grpcClientsFactory, IEmailNotificationsManager emailNotificationManager, IWebEventsToBrowser eventsToBrowser, ICacheProvider cacheProvider,
            IVolumeCapRequester volumeCapRequester, IExchangePowershellUtil exchangePowershellUtil, IImapService imapService, IApiDependencies apiDependencies,
            IPlatformConnectionRepository connectionRepository, IPlatformConnectionFileRepository connectionFileRepository, IConnectionConfigurationHelper connectionConfigurationHelper,
            IMicrosoftGraphTokenProvider microsoftGraphTokenProvider, IConnectionFactory connectionFactory, IProjectConnectionRepository projectConnectionRepository,
            ICommonWebDependencies commonWebDependencies) : base(dependencies.CommonDependencies)
        {
            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }
            if (userManager == null)
            {
                throw new ArgumentNullException(nameof(userManager));
            }
            if (emailNotificationManager == null)
            {
                throw new ArgumentNullException(nameof(emailNotificationManager));
            }
            if (cacheProvider == null)
            {
                throw new ArgumentNullException(nameof(cacheProvider));
            }
            if (exchangePowershellUtil == null)
            {
                throw new ArgumentNullException(nameof(exchangePowershellUtil));
            }
            if (imapService == null)
            {
                throw new ArgumentNullException(nameof(imapService));
            }
            if (apiDependencies == null)
            {
                throw new ArgumentNullException(nameof(apiDependencies));
            }
            if (connectionRepository == null)
            {
                throw new ArgumentNullException(nameof(connectionRepository));
            }
            if (connectionFactory == null)
            {
                throw new ArgumentNullException(nameof(connectionFactory));
            }
            if (connectionFileRepository == null)
            {
                throw new ArgumentNullException(nameof(connectionFileRepository));
            }
            if (projectConnectionRepository == null)
            {
                throw new ArgumentNullException(nameof(projectConnectionRepository));
            }
            if (commonWebDependencies == null)
            {
                throw new ArgumentNullException(nameof(commonWebDependencies));
            }
            ConnectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            GraphTokenProvider = microsoftGraphTokenProvider ?? throw new ArgumentNullException(nameof(microsoftGraphTokenProvider));
            ApiDependencies = apiDependencies;
            PlatformConnectionRepository = connectionRepository;
            PlatformConnectionFileRepository = connectionFileRepository;
            ConnectionFactory = connectionFactory;
            ProjectConnectionRepository = projectConnectionRepository;
            CommonWebDependencies = commonWebDependencies;

            // The factory is assigned and null-checked before it is used to build the
            // email-notification and tools client services.
            GrpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            EmailNotificationsService = GrpcClientsFactory.BuildEmailNotificationsClientService();
            toolsService = GrpcClientsFactory.BuildToolsClientService();

            configDependencies = dependencies;
            this.dataAccessDependencies = dataAccessDependencies;
            migrationServiceClient = dependencies.MigrationService;
            serviceCaller = dependencies.ServiceCaller;
            UserManager = userManager;
            // The validator receives configDependencies and UserManager, so it must stay after
            // both are assigned or it would be handed nulls.
            ConfigurationValidator = new ValidateConfiguration(configDependencies, UserManager);
            EmailNotificationsManager = emailNotificationManager;
            webEventsToBrowser = eventsToBrowser;
            this.cacheProvider = cacheProvider;
            VolumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
            ExchangePowershellUtil = exchangePowershellUtil;
            // Keys are the resource strings lower-cased under the current culture, matching how
            // BuildConfigurationsTable lower-cases the requested column. If two resources
            // lowercase to the same text, the initializer throws ArgumentException and
            // construction fails.
            SortSelectors = new Dictionary<string, System.Func<ProjectConfigurationModel, object>>
            {
                {Resources.Source.ToLower(), e => e.Source},
                {Resources.UpdatedOn.ToLower(), e => e.State},
                {Resources.LastExecuted.ToLower(), e => e.LastExecutedDate},
                {Resources.CreatedOn.ToLower(), e => e.CreatedAt},
                {Resources.Id.ToLower(), e => e.Id},
                {Resources.Status.ToLower(), e => e.State},
            };
            ImapService = imapService;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        public NotificationActionResult<bool> IsAnyO365Configurations(Guid projectId)
        {
            // Stays false if the lookup throws, so a failure is reported to the caller as a
            // successful "no Office 365 configurations" answer.
            var hasAnyO365Configurations = false;
            try
            {
                // The cache key is per project, so each project's answer is cached and expires
                // independently.
                var cacheKey = String.Format(CacheKeys.CACHE_IS_ANY_O365_CONFIGURATION_IN_PROJECT, projectId);
                // Returns no value on a cache miss. Because a cached false is still a value, a
                // project known to have no Office 365 configurations is not rescanned until the
                // entry expires.
                var isAnyO365Configuration = cacheProvider.GetOrNull<bool>(cacheKey);

                if (isAnyO365Configuration.HasValue)
                {
                    hasAnyO365Configurations = isAnyO365Configuration.Value;
                }
                else
                {
                    var configurations = dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(projectId, false);
                    // Loads each configuration's sources one at a time and stops at the first one
                    // importing from Office 365. A project with no configurations ends with false.
                    foreach (var configItem in configurations)
                    {
                        var configurationSources = configDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(configItem.Id, false);

                        if (configurationSources.MigrationPlatformImport == MigrationPlatformImport.Office365)
                        {
                            hasAnyO365Configurations = true;
                            break;
                        }
                    }

                    // Both true and false results are cached for one day. The entry is only
                    // written when the scan completes without throwing.
                    cacheProvider.Add(cacheKey, hasAnyO365Configurations, DateTime.Now.AddDays(1));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Caught an exception while checking whether any Office 365 configurations exist in ZenroVo database.");
            }

            return CreateSuccessResponse(hasAnyO365Configurations);
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Select_Configuration_Action")]
        public NotificationActionResult<bool> SelectConfiguration([FromBody] [ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            try
            {
                // All the work happens in ProcessConfigurationById. The action itself only turns
                // success into true, or any exception into a logged, audited error response.
                ProcessConfigurationById(configurationId);
                return CreateSuccessResponse(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error caught in SelectConfiguration with parameters: {0}", configurationId);
                Dependencies.AuditManager.AuditError($"select_configuration_error", ex);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Project)]
        public NotificationActionResult<ProjectConfigurationsDataTableModel> GetProjectConfigurations([ModelBinder(typeof(FallbackModelBinder))] [ConfigBinding(ColumnRole.Model)] ProjectConfigurationsDataTableParameters parameters)
        {
            ProjectConfigurationsDataTableParameters tableParameters = parameters;
            try
            {
                // License information is read for the requested project and unwrapped with Value
                // before the rows are populated with it.
                var licenseInfo = configDependencies.CommonDependencies.LicenseManager.GetLicenseInfo(tableParameters.ProjectId, false).Value;
                var projectConfigurations = GetHierarchyProjectConfigurations(tableParameters.ProjectId);
                var filteredByMigrationPlatformImportProjects = PopulateProjectDetails(projectConfigurations, licenseInfo);
                // The search is a case-insensitive substring match on Name. It runs before
                // BuildConfigurationsTable filters by type, sorts and pages, so paging counts only
                // matching rows.
                if (!string.IsNullOrEmpty(tableParameters.Search))
                {
                    filteredByMigrationPlatformImportProjects = filteredByMigrationPlatformImportProjects.FindAll(e => e.Name.IndexOf(tableParameters.Search, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                var dataTableModel = BuildConfigurationsTable(tableParameters, filteredByMigrationPlatformImportProjects, false);
                return CreateSuccessResponse(dataTableModel);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                Dependencies.AuditManager.AuditError($"get_project_configurations_error", exception);
                return CreateErrorResponse<ProjectConfigurationsDataTableModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Configuration)]
        public NotificationActionResult<ProjectConfigurationsDataTableModel> GetChildConfigurations([ModelBinder(typeof(DataTableSortBinder))] [ConfigBinding(ColumnRole.Model)] ParentConfigurationWithChildsDataTableParameters parameters)
        {
            try
            {
                // The parent configuration is loaded first because its ProjectId selects the
                // license and its Id selects the child rows.
                var config = dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);
                var licenseInfo = configDependencies.CommonDependencies.LicenseManager.GetLicenseInfo(config.ProjectId, false).Value;
                var projectConfigurations = GetParentProjectConfigurations(config.Id);
                var filteredByMigrationPlatformImportProjects = PopulateProjectDetails(projectConfigurations, licenseInfo);
                // Passing true makes BuildConfigurationsTable move the row named in the parameters
                // to the top. No search filter is applied in this view.
                var dataTableModel = BuildConfigurationsTable(parameters, filteredByMigrationPlatformImportProjects, true);
                return CreateSuccessResponse(dataTableModel);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                Dependencies.AuditManager.AuditError($"get_project_configurations_error", exception);
                return CreateErrorResponse<ProjectConfigurationsDataTableModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Steps run in this order: filter by state, sort, pin the named row in child view, then
        /// page. Pinning after sorting keeps the row first regardless of sort, and pinning before
        /// paging puts it on the first page. The passed parameters object is modified in place.
        /// </summary>
        private ProjectConfigurationsDataTableModel BuildConfigurationsTable(BaseConfigurationsDataTableParameters tableParameters, List<ProjectConfigurationModel> projectConfigurationModels, bool isChildView)
        {
            // Runs before totalRecords is counted, so the totals reported to the table reflect the
            // state filter.
            projectConfigurationModels = FilterByType(projectConfigurationModels, tableParameters.ProjectType);

            if (string.IsNullOrEmpty(tableParameters.SortingColumn))
            {
                // An empty sort column defaults to the last-executed date, and this default is
                // written back into the parameters.
                tableParameters.SortingColumn = Resources.LastExecuted;
            }

            var column = tableParameters.SortingColumn.ToLower();
            // An unknown column sorts by Name.
            var sortingParam = SortSelectors.ContainsKey(column) ? SortSelectors[column] : item => item.Name;
            // Only the exact string "asc" sorts ascending. Any other value, including null or
            // "ASC", sorts descending.
            projectConfigurationModels = (tableParameters.SortingDirection == "asc"
                ? projectConfigurationModels.OrderBy(sortingParam).ToList()
                : projectConfigurationModels.OrderByDescending(sortingParam).ToList());

            if (isChildView)
            {
                // Only the first row whose Name equals ConfigurationName exactly is moved. If no
                // row matches, the sorted order is left as is.
                var nameIndex = projectConfigurationModels.FindIndex(e => e.Name == tableParameters.ConfigurationName);
                if (nameIndex != -1)
                {
                    var configToMove = projectConfigurationModels[nameIndex];
                    projectConfigurationModels.RemoveAt(nameIndex);
                    projectConfigurationModels.Insert(0, configToMove);
                }
            }

            int totalRecords = projectConfigurationModels.Count;
            // A start that is not on a page boundary, or is past the last row, is reset to the
            // first page. For example, start 15 with length 10 becomes start 0, while start 20 is kept.
            if (tableParameters.DisplayStart != 0 && ((tableParameters.DisplayStart % tableParameters.DisplayLength) != 0 || tableParameters.DisplayStart >= projectConfigurationModels.Count))
            {
                tableParameters.DisplayStart = 0;
            }
            // When the page would run past the end, the remainder is taken instead. For example,
            // with 25 rows, start 20 and length 10, GetRange(20, 5) returns the last five. With 0
            // rows and start 0 it returns an empty list.
            if (tableParameters.DisplayStart + tableParameters.DisplayLength >= projectConfigurationModels.Count)
            {
                projectConfigurationModels = projectConfigurationModels.ToList().GetRange(tableParameters.DisplayStart, projectConfigurationModels.Count - tableParameters.DisplayStart);
            }
            else
            {
                projectConfigurationModels = projectConfigurationModels.ToList().GetRange(tableParameters.DisplayStart, tableParameters.DisplayLength);
            }

            // TotalDisplayRecords equals TotalRecords, because both are the post-filter count
            // taken before paging.
            var dataTableModel = new ProjectConfigurationsDataTableModel
            {
                Echo = tableParameters.Echo,
                Items = projectConfigurationModels,
                TotalRecords = totalRecords,
                TotalDisplayRecords = totalRecords
            };
            return dataTableModel;
        }

        /// <summary>
        /// Checks run in a fixed priority, and the first match wins. For example, a configuration
        /// that is both in the queue and scheduled is reported as InQueue. A configuration with
        /// both an OperationRestricted error and a license-section error is reported as
        /// ConfigurationErrors.
        /// </summary>
        private ProjectConfigurationType GetConfigurationType(ProjectConfigurationModel projectConfigurationModel)
        {
            if (projectConfigurationModel.InProgress)
            {
                return ProjectConfigurationType.InProgress;
            }
            if (projectConfigurationModel.InQueue)
            {
                return ProjectConfigurationType.InQueue;
            }
            if (projectConfigurationModel.Scheduled)
            {
                return ProjectConfigurationType.Scheduled;
            }
            if (projectConfigurationModel.ConfigurationErrors.Any(c => c == ConfigurationError.OperationRestricted))
            {
                return ProjectConfigurationType.ConfigurationErrors;
            }
            if (projectConfigurationModel.ConfigurationErrors.Any(c => c.Section == ConfigurationErrorSection.License))
            {
                return ProjectConfigurationType.LicenseErrors;
            }
            return ProjectConfigurationType.Ready;
        }


        /// <summary>
        /// Returns the input list itself when it is null or empty, or when the filter is All.
        /// Otherwise it returns a new list of the models whose State equals the filter.
        /// </summary>
        private List<ProjectConfigurationModel> FilterByType(List<ProjectConfigurationModel> projectModels, ProjectConfigurationType projectStatuses)
        {
            ProjectConfigurationType filterType = projectStatuses;
            if (projectModels != null && projectModels.Count > 0 && filterType != ProjectConfigurationType.All)
            {
                return projectModels.FindAll(model => model.State == filterType);
            }
            return projectModels;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        public NotificationActionResult<ApplicationInfoModel> GetApplicationInfo()
        {
            try
            {
                // CheckForNewVersion catches its own exceptions, so an unreachable server or an
                // unreadable reply still yields a success response with IsNewVersionAvailable
                // unset.
                ApplicationInfoModel model = CheckForNewVersion();
                return CreateSuccessResponse(model);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                Dependencies.AuditManager.AuditError($"get_application_info_error", exception);
                return CreateErrorResponse<ApplicationInfoModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        public NotificationActionResult<UserInfoModel> GetUserInfo()
        {
            // The model is built up field by field inside the try, so any failure along the way
            // returns the error response rather than a partial model.
            var model = new UserInfoModel();
            try
            {
                model.UserName = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserName;
                model.Login = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.Login;
                // Counts the projects belonging to the current user's customer.
                model.ProjectCount = dataAccessDependencies.ProjectRepository
                    .GetProjectsByCustomerId(configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId)
                    .OrderBy(e => e.Name)
                    .Count();
                model.Role = (int)configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.Role;
                model.UserId = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId;
                var entry = dataAccessDependencies.UserRepository.GetUserByUsername(model.Login);
                StringBuilder sb = new StringBuilder();
                // Initials take the first character of the first name and of the last name, after
                // trimming only space characters. For example, first name "anna" and last name
                // "lee" give "AL" after upper-casing.
                if (!string.IsNullOrEmpty(entry.FirstName))
                {
                    sb.Append(entry.FirstName.Trim(' ').FirstOrDefault());
                }
                if (!string.IsNullOrEmpty(entry.LastName))
                {
                    sb.Append(entry.LastName.Trim(' ').FirstOrDefault());
                }

                // With neither name set, the first character of the login is used. An empty login
                // makes First throw, which the catch turns into the error response.
                if (sb.Length == 0)
                {                    
                    sb.Append(model.Login.First());
                }

                model.Initials = sb.ToString().ToUpper();
                return CreateSuccessResponse(model);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                Dependencies.AuditManager.AuditError($"get_application_info_error", exception);
                return CreateErrorResponse<UserInfoModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Makes a request on every call, with no caching. The reply body is parsed as a Version,
        /// such as "2.5.1", and compared with the running application's version. Any exception,
        /// including a body Version cannot parse, is logged and leaves IsNewVersionAvailable unset.
        /// </summary>
        private ApplicationInfoModel CheckForNewVersion()
        {
            ApplicationInfoModel model = new ApplicationInfoModel();
            try
            {
                var client = new RestSharp.RestClient("https://zenrovo.melvevia.io/")
                {
                    UserAgent = VersionHelper.GetUserAgent(),
                };
                var request = new RestSharp.RestRequest("CurrentVersion.txt");
                RestSharp.IRestResponse restResponse = client.Execute(request);
                logger.Debug("Response Code: {0}; ResponseContent: {1}", restResponse.StatusCode, restResponse.Content);
                Version webVersion = new Version((restResponse.Content));
                // Version compares component by component. For example, an application at 2.4.0
                // against a published 2.5.1 gives true, and against 2.4.0 gives false.
                model.IsNewVersionAvailable = VersionHelper.GetAppVersion() < webVersion;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ResponseContent: {0}; this execption will igrored.", ex.Message);
                return model;
            }

            return model;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        public NotificationActionResult<ProjectIndexModel> Index()
        {
            // Projects starts as an empty list, so the later ForEach and selection logic work even
            // when the user has no projects.
            ProjectIndexModel model = new ProjectIndexModel
            {
                Projects = new List<ProjectModel>()
            };

            try
            {
                var user = configDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                var customerId = user.CustomerId;

                // A system administrator with no customer id sees every project, and everyone else
                // sees only their customer's projects. Either way the list is ordered by name.
                var projects = (customerId == Guid.Empty && user.Role == UserRole.SystemAdmin ?
                        dataAccessDependencies.ProjectRepository.GetAll() :
                        dataAccessDependencies.ProjectRepository.GetProjectsByCustomerId(customerId)
                    )
                    .OrderBy(e => e.Name).ToList();

                if (projects.Count != 0)
                {
                    model.Projects = projects.Select(ToProjectModel).ToList();
                }

                // Marks each project that has an enabled email-notification entry. Projects
                // without an entry, or with only disabled ones, keep IsInErrorList false.
                var emailProjectsList = EmailNotificationsManager.Get().FindAll(e => e.Enable).Select(e => e.ProjectId).ToList();
                model.Projects.ForEach(e => { e.IsInErrorList = emailProjectsList.Contains(e.Id); });

                // The project matching IsCurrentProject is selected. Failing that, the first
                // project by name is selected. With no projects, nothing is selected.
                var currentProject = model.Projects.FirstOrDefault(IsCurrentProject);
                if (currentProject != null)
                {
                    currentProject.IsSelected = true;
                }
                else if (model.Projects.Count > 0)
                {
                    model.Projects.First().IsSelected = true;
                }

                model.ProjectTypes = GetProjectTypeModels();
                return CreateSuccessResponse(model);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                Dependencies.AuditManager.AuditError($"index_error", exception);
                return CreateErrorResponse<ProjectIndexModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }


        [HttpGet]
        [AuthorizeAction(AccessLevel.Project)]
        public NotificationActionResult<VolumeCapModel> GetDomainVolumeCap([ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                // The lookup is delegated to GetDomainVolumeCapInternal, with the project
                // repository and volume-cap requester passed in. A failure here is logged but,
                // unlike most actions in this controller, not audited.
                return CreateSuccessResponse(GetDomainVolumeCapInternal(projectId, dataAccessDependencies.ProjectRepository, VolumeCapRequester));
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Error caught in {nameof(GetDomainVolumeCap)}");
                return CreateErrorResponse<VolumeCapModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
    }
}
