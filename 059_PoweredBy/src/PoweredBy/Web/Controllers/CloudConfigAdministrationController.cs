/*
 * Serves the administration side of cloud config: listing the projects a user may manage, paging
 * and filtering their configuration items keyed by import name, switching migration and cloud
 * config flags, and building and serving the MSI installer. Every write and the MSI build first
 * pass IsProjectAccessible, which lets a system administrator with no customer reach any project
 * and everyone else only projects of their own customer; Index applies the same rule when choosing
 * which projects to list. Generating an installer runs the input checks, then CreateMsiParameters
 * (which obtains a token from CreateCloudConfigToken), then the migration service. It answers with
 * a link built by GetDownloadCloudConfigMsiUrl that points back at DownloadMsi. Failures are
 * logged and turned into generic error responses instead of propagating.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Security.Claims;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using NLog;
using CloudConfig.Common.Models;
using mireza.Common.Database;
using SortDirection = mireza.Common.Database.SortDirection;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.DataAccess.Models;
using PoweredBy.Common.User;
using PoweredBy.Web.Utils;
using PoweredBy.Web.Models.Admin;
using System.Linq;
using System.Collections.Generic;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller except DownloadMsi, which overrides this with
    /// AllowAnonymous and is reached by fileId alone.
    /// </summary>
    [Authorize]
    public class CloudConfigAdministrationController : BaseApiController
    {
        /// <summary>
        /// One logger shared by all instances; every catch block writes to it before returning an
        /// error response.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudConfigAdministrationController");

        /// <summary>
        /// The same object is handed to the base class; it is kept here to reach the current user,
        /// localization and the audit manager.
        /// </summary>
        private readonly ICommonDependencies _commonDependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly MigrationInterface.IMigrationService _migrationService;
        private readonly IServiceCaller _serviceCaller;
        private readonly ICloudConfigMsiSettingsRepository _cloudConfigMsiSettingsRepository;

        /// <summary>
        /// All five dependencies are required; a null one fails construction with
        /// ArgumentNullException rather than a later NullReferenceException inside an action.
        /// </summary>
        public CloudConfigAdministrationController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies, MigrationInterface.IMigrationService migrationService, IServiceCaller serviceCaller, ICloudConfigMsiSettingsRepository cloudConfigMsiSettingsRepository) : base(dependencies)
        {
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }

            if (migrationService == null)
            {
                throw new ArgumentNullException(nameof(migrationService));
            }

            if (serviceCaller == null)
            {
                throw new ArgumentNullException(nameof(serviceCaller));
            }

            if (cloudConfigMsiSettingsRepository == null)
            {
                throw new ArgumentNullException(nameof(cloudConfigMsiSettingsRepository));
            }

            _commonDependencies = dependencies;
            _dataAccessDependencies = dataAccessDependencies;
            _migrationService = migrationService;
            _serviceCaller = serviceCaller;
            _cloudConfigMsiSettingsRepository = cloudConfigMsiSettingsRepository;
        }

        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [HttpGet]
        public ActionResult<CloudConfigAdministrationIndexModel> Index()
        {
            // Both lists start empty so a user with no projects still gets a valid, empty model;
            // ActionTypes is assigned further down.
            var response = new CloudConfigAdministrationIndexModel
            {
                Projects = new List<CloudConfigSettingsEntry>(),
                CloudConfigItemTypes = new List<ActionTypeModel>()
            };

            try
            {
                var currentUser = _commonDependencies.UserInfoProvider.CurrentUser;
                var customerId = currentUser.CustomerId;
                // A system administrator with no customer sees every project; any other user,
                // including a system administrator tied to a customer, sees only that customer's
                // projects. Either way the list is ordered by Domain.
                var projects = (customerId == Guid.Empty) && currentUser.Role == UserRole.SystemAdmin ? _dataAccessDependencies.ProjectRepository.GetAll().OrderBy(e => e.Domain).ToList() : _dataAccessDependencies.ProjectRepository.GetProjectsByCustomerId(customerId).OrderBy(e => e.Domain).ToList();
                var projectIds = new List<Guid>();

                // The settings lookup is skipped when no project is visible, leaving Projects as
                // the empty list created above.
                if (projects.Count != 0)
                {
                    projectIds = projects.Select(e => e.Id).ToList();
                    response.Projects = _dataAccessDependencies.CloudConfigSettingsRepository.GetAll(projectIds).ToList();
                }
                
                // Preselects the entry for the project in the user's current context; when that
                // project is not among them the first entry is selected instead, and with no
                // entries nothing is.
                var currentProject = response.Projects.FirstOrDefault(IsProjectMatched);
                if (currentProject != null)
                {
                    currentProject.IsSelected = true;
                }
                else if (response.Projects.Count > 0)
                {
                    response.Projects.First().IsSelected = true;
                }

                // The first option, value -1, stands for no action type; real values follow, each
                // labeled with the enum member's description text.
                response.ActionTypes = new List<ActionTypeModel> { new ActionTypeModel { Name = "** NONE **", Value = -1 } };

                // Enum.GetValues returns members sorted by their underlying value, so the option
                // order follows the numbers rather than the declaration order.
                foreach (int actionType in Enum.GetValues(typeof(ActionType)))
                {
                    response.ActionTypes.Add(new ActionTypeModel
                    {
                        Value = actionType,
                        Name = PoweredBy.Common.Helpers.DescriptionAttr<object>((ActionType)actionType)
                    });
                }

                // Unlike action types, item types get no -1 placeholder option.
                foreach (int cloudConfigItemType in Enum.GetValues(typeof(CloudConfigItemType)))
                {
                    response.CloudConfigItemTypes.Add(new ActionTypeModel
                    {
                        Value = cloudConfigItemType,
                        Name = PoweredBy.Common.Helpers.DescriptionAttr<object>((CloudConfigItemType)cloudConfigItemType)
                    });
                }

                return CreateSuccessResponse(response);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Any failure, including a missing current user, yields the localized default
                // error message rather than partial data.
                return this.CreateErrorResponse<CloudConfigAdministrationIndexModel>(ServerErrorTitleKey, _commonDependencies.LocalizationProvider.Get("poweredby.defaultErrorMessage"));
            }
        }


        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [HttpGet]
        public ActionResult<CloudConfigAdministrationDataTableModel> GetUsers([ModelBinder(typeof(CloudConfigAdministrationDataTableParametersModelBinder))] [Filters.ValidateParameter(Filters.ParameterValidation.Required)] CloudConfigAdministrationDataTableParameters parameters)
        {
            try
            {
                // Translates the grid's offset-based request into the repository's Paging. Any
                // direction other than "asc" in any casing, null included, sorts descending.
                var paging = new Paging
                {
                    PageSize = parameters.DisplayLength,
                    SortColumns = new List<SortColumn>
                    {
                        new SortColumn
                        {
                            ColumnName = parameters.SortingColumn,
                            SortDirection = string.Compare(parameters.SortingDirection, "asc", StringComparison.InvariantCultureIgnoreCase) == 0 ? SortDirection.Ascending : SortDirection.Descending
                        }
                    }
                };

                if (parameters.DisplayStart == 0)
                {
                    paging.PageNumber = 0;
                }
                else
                {
                    // The page index is the start offset divided by the page size, rounded up when
                    // the offset is not a multiple of it: start 20, length 10 gives page 2; start
                    // 25, length 10 gives 2 and then 3. A zero length throws here and ends in the
                    // error response.
                    paging.PageNumber = parameters.DisplayStart / parameters.DisplayLength;
                    if ((parameters.DisplayStart != 0) && (parameters.DisplayStart % parameters.DisplayLength > 0))
                    {
                        paging.PageNumber++;
                    }
                }

                // With no sort column requested, the list falls back to ascending ImportName,
                // replacing the direction computed above.
                if (string.IsNullOrEmpty(parameters.SortingColumn))
                {
                    paging.SortColumns[0].ColumnName = "ImportName";
                    paging.SortColumns[0].SortDirection = SortDirection.Ascending;
                }

                var entries = GetCloudConfigAdministrationEntries(parameters.ProjectId, parameters.ConfigurationId, paging, parameters.Search);

                // Both totals carry the same count, so the grid shows no separate filtered and
                // unfiltered figures; Echo goes back unchanged so the client can match the reply
                // to its request.
                var cloudConfigAdministrationModel = new CloudConfigAdministrationDataTableModel
                {
                    Echo = parameters.Echo,
                    TotalDisplayRecords = entries.Total,
                    TotalRecords = entries.Total,
                    Items = entries.Items
                };

                return CreateSuccessResponse(cloudConfigAdministrationModel);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                _commonDependencies.AuditManager.AuditError("Failed to get cloud configadministartion list.", ex);
                return this.CreateErrorResponse<CloudConfigAdministrationDataTableModel>(ServerErrorTitleKey, _commonDependencies.LocalizationProvider.Get("poweredby.defaultErrorMessage"));
            }
        }

        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [HttpPost]
        public NotificationActionResult<bool> CloudConfigChangeSettings([FromBody] CloudConfigSettingsEntry parameters)
        {
            try
            {
                // Checked before any data is read, so a caller cannot change another customer's
                // project; a refusal looks the same as a failure.
                if (!IsProjectAccessible(parameters.ProjectId))
                {
                    return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // The update only runs for a project that already has a settings row; a missing
                // row is reported as an error and not created.
                var cloudConfigSettings = _dataAccessDependencies.CloudConfigSettingsRepository.GetByProjectId(parameters.ProjectId);

                if (cloudConfigSettings == null)
                {
                    return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // Both flags are written together, so the request must carry the current value of
                // the flag that is not being changed.
                _dataAccessDependencies.CloudConfigSettingsRepository.Update(parameters.ProjectId, parameters.EnabledCloudConfig, parameters.EnabledForceMigration);

                return this.CreateSuccessResponse(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Failed change Migrate property.", ex);
                return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        public NotificationActionResult<bool> MigratePropertyChange([FromBody] CloudConfigAdministrationItemMigrationChangeModel parameters)
        {
            try
            {
                if (!IsProjectAccessible(parameters.ProjectId))
                {
                    return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // Sets the Migrate flag of the single item identified by project and import name.
                _dataAccessDependencies.CloudConfigAdministrationRepository.Update(parameters.ProjectId, parameters.ImportName, parameters.Migrate);
                return this.CreateSuccessResponse(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Failed change Migrate property.", ex);
                return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [HttpPost]
        public NotificationActionResult<Dictionary<string, int>> ChangeAllMigrationProperties([FromBody] CloudConfigAdministrationItemsMigrationChangeAllModel parameters)
        {
            try
            {
                if (!IsProjectAccessible(parameters.ProjectId))
                {
                    return this.CreateErrorResponse<Dictionary<string, int>>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                var stringIds = new List<string>();
                var intIds = new List<int>();

                // Each key is an import name and each value its item id; -1 marks an item with no
                // known id, which is then addressed by name. E.g. {"a": -1, "b": 7} sends names
                // ["a"] and ids [7].
                foreach (var item in parameters.ImportNames)
                {
                    if (item.Value == -1)
                    {
                        stringIds.Add(item.Key);
                    }
                    else
                    {
                        intIds.Add(item.Value);
                    }
                }

                // Returned pairs are written back into the request's dictionary, replacing the
                // value for existing keys and adding any new key, and that dictionary is the
                // response. E.g. if "a" comes back as 12, the reply is {"a": 12, "b": 7}.
                var results = _dataAccessDependencies.CloudConfigAdministrationRepository.UpdateAll(parameters.ProjectId, stringIds, intIds, parameters.Migrate);

                foreach (var item in results)
                {
                    parameters.ImportNames[item.Key] = item.Value;
                } 

                return this.CreateSuccessResponse(parameters.ImportNames);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Failed change Migrate property.", ex);
                return this.CreateErrorResponse<Dictionary<string, int>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [Filters.Audit(PoweredBy.Common.AuditAction.View)]
        public NotificationActionResult<Dictionary<string, int>> GetAllCloudConfigAdministrationItemsIds([FromBody] GetCloudConfigAdministrationItemsModel parameters)
        {
            try
            {
                // Returns import name to id pairs for every item matching project, configuration
                // and search, in the same dictionary shape that ChangeAllMigrationProperties
                // takes.
                var ids = _dataAccessDependencies.CloudConfigAdministrationRepository.GetIds(parameters.ProjectId, parameters.ConfigurationId, parameters.Search);
                return this.CreateSuccessResponse(ids);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Failed to get all cloud config administration item's id.", ex);
                return this.CreateErrorResponse<Dictionary<string, int>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [HttpPost]
        public ActionResult<List<ConfigurationEntry>> GetConfigurations([Filters.ValidateParameter(Filters.ParameterValidation.NotEmpty)] [FromBody] Guid projectId)
        {
            try
            {
                var configurations = new List<ConfigurationEntry>();
                // The placeholder with a Guid.Empty id comes first so the client can choose no
                // configuration; GetCloudConfigAdministrationEntries turns that id into a null
                // filter.
                var etAllValueOption = new ConfigurationEntry
                {
                    ProjectId = projectId,
                    Id = Guid.Empty,
                    Name = "** NONE **"
                };

                configurations.Add(etAllValueOption);
                var projectConfigurations = _dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(projectId);
                configurations.AddRange(projectConfigurations);

                return this.CreateSuccessResponse(configurations);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return this.CreateErrorResponse<List<ConfigurationEntry>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Maps Guid.Empty to null so the repository receives no configuration filter; any other id
        /// passes through unchanged.
        /// </summary>
        private TotalCloudConfigAdministrationEntry GetCloudConfigAdministrationEntries(Guid projectId, Guid configurationId, Paging paging, string search)
        {
            Guid? config = null;
            if (configurationId != Guid.Empty)
            {
                config = configurationId;
            }

            return _dataAccessDependencies.CloudConfigAdministrationRepository.GetAll(projectId, config, paging, search);
        }

        [HttpPost]
        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.Edit)]
        public ActionResult<string> GenerateMsi([Filters.ValidateParameter(Filters.ParameterValidation.Required)] BaseCloudConfigMsiParameters parameters)
        {
            try
            {
                // Builds a character class of every character the platform forbids in file names,
                // escaped with Regex.Escape; any one of them in MsiName rejects the request with a
                // file name message.
                var regex = new System.Text.RegularExpressions.Regex("[" + System.Text.RegularExpressions.Regex.Escape(string.Join(string.Empty, Path.GetInvalidFileNameChars())) + "]");
                if (regex.IsMatch(parameters.MsiName))
                {
                    logger.Warn("Could not generate MSI file for name {FileName}.", parameters.MsiName);
                    return this.CreateErrorResponse<string>("poweredby.cloudconfig.generateMsi.fileNameFormat", "poweredby.cloudconfig.generateMsi.fileNameFormat");
                }

                if (!System.Text.RegularExpressions.Regex.IsMatch(parameters.WebApiServiceUrl, @"((http|https)://)(www.)?[a-zA-Z0-9@:%._\+~#?&//=]{1,256}"))
                {
                    logger.Warn("Could not generate MSI file for url {Url}.", parameters.WebApiServiceUrl);
                    return this.CreateErrorResponse<string>("poweredby.cloudconfig.generateMsi.urlMsiFormat", "poweredby.cloudconfig.generateMsi.urlMsiFormat");
                }


                // The format checks run before the access check, so malformed input gets its
                // specific message even for a project the user cannot reach.
                if (!IsProjectAccessible(parameters.ProjectId))
                {
                    return this.CreateErrorResponse<string>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // Token creation happens inside this call and throws FileNotFoundException for an
                // unknown project, which the catch below turns into the generic error.
                var msiParameters = CreateMsiParameters(parameters);
                var msiResult = _migrationService.GenerateCloudConfigMsi(msiParameters);

                switch (msiResult.Status)
                {
                    // The service answers Ok, WixNotFound or Failed (CloudConfigBuildManager); no
                    // answer says "settings saved" or "MSI exists", so those cases are not kept.
                    default:
                        // The installer path the service reports must exist on this server's file
                        // system; otherwise the generic error is returned instead of a link.
                        if (!File.Exists(msiResult.InstallerPath))
                        {
                            throw new FileNotFoundException("Invalid installed file path.");
                        }

                        // On success the value is not the file but a URL to DownloadMsi carrying
                        // the FileId the service returned.
                        return
                            new ActionResult<string>
                                {
                                    Status = new Status(true, null),
                                    Value = GetDownloadCloudConfigMsiUrl(msiResult.FileId)
                                };

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to generate msi file.");
                return this.CreateErrorResponse<string>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        private string GetDownloadCloudConfigMsiUrl(Guid fileId)
        {
            var uriBuilder = new UriBuilder(this.Request.RequestUri);
            return $"{uriBuilder.Scheme}://{uriBuilder.Host}:{uriBuilder.Port}/services/CloudConfigAdministration/DownloadMsi?fileId={fileId}";
        }

        private string CreateCloudConfigToken(Guid projectId)
        {
            // The token is built with the 16 bytes of the owning customer's Guid as its key, so
            // every project of one customer gets the same key; issuer and audience are fixed and
            // the other arguments are null.
            var project = _dataAccessDependencies.ProjectRepository.GetById(projectId);

            if(project != null)
            {
                return PoweredBy.Common.Utils.JwtTokenValidation.GetJwtToken(
                    project.CustomerId.ToByteArray(), // hash key
                    "PoweredBy", // Issuer
                    "PoweredBy API", // Audience
                    null,
                    null,
                    null);
            }

            // A missing project surfaces as FileNotFoundException, which GenerateMsi catches like
            // any other failure.
            throw new FileNotFoundException("Invalid project token.");
        }

        private GenerateCloudConfigMsiParameters CreateMsiParameters(BaseCloudConfigMsiParameters parameters)
        {
            var msiParameters = new GenerateCloudConfigMsiParameters
            {
                ProjectId = parameters.ProjectId,
                MsiName = parameters.MsiName,
                WebApiServiceUrl = string.Format("{0}/Project/api/", parameters.WebApiServiceUrl),
                Token = CreateCloudConfigToken(parameters.ProjectId)
            };

            return msiParameters;
        }

        /// <summary>
        /// Downloads the specified file identifier.
        /// </summary>
        /// <param name="fileId">The file identifier.</param>
        /// <returns>Return the respective file</returns>
        [HttpGet]
        [PoweredBy.Web.Filters.Audit(PoweredBy.Common.AuditAction.View)]
        [PoweredBy.Web.Filters.Download]
        [AllowAnonymous]
        public Task<HttpResponseMessage> DownloadMsi([FromUri]Guid fileId)
        {
            // The response is created before the try so the catch can still set a status on it;
            // any failure returns 500 with no body.
            var result = new HttpResponseMessage();
            try
            {
                // If the lookup returns null, reading MsiFilePath on the next line throws and the
                // catch answers 500.
                var cloudConfigMsiSettingsEntry = _cloudConfigMsiSettingsRepository.GetFileMsiSettings(fileId);
                var fileInfo = new FileInfo(cloudConfigMsiSettingsEntry.MsiFilePath);
                if (fileInfo.Exists)
                {
                    // The stream is not disposed here; StreamContent owns it and closes it with
                    // the response. Read sharing lets several downloads of one file run at once,
                    // and the sequential, asynchronous options suit reading a large file front to
                    // back.
                    var stream = new FileStream(cloudConfigMsiSettingsEntry.MsiFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 64000, FileOptions.SequentialScan | FileOptions.Asynchronous);

                    result.Content = new StreamContent(stream);
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                    // The download is named after the entry's Name, not the file name on disk.
                    result.Content.Headers.ContentDisposition.FileName = $"{cloudConfigMsiSettingsEntry.Name}";
                    result.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    throw new FileNotFoundException($"Not found installer file: {cloudConfigMsiSettingsEntry.MsiFilePath}");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            // The work is synchronous; Task.FromResult only wraps the finished response to fit the
            // Task-returning signature.
            return Task.FromResult(result);
        }

        /// <summary>
        /// Same rule as Index: a system administrator with no customer may reach any project id,
        /// even one with no stored project; anyone else needs an existing project owned by their
        /// own customer.
        /// </summary>
        private bool IsProjectAccessible(Guid projectId)
        {
            var currentUser = _commonDependencies.UserInfoProvider.CurrentUser;
            if (currentUser.CustomerId == Guid.Empty && currentUser.Role == UserRole.SystemAdmin)
            {
                return true;
            }

            var project = _dataAccessDependencies.ProjectRepository.GetById(projectId);
            return project != null && project.CustomerId == currentUser.CustomerId;
        }

        private bool IsProjectMatched(CloudConfigSettingsEntry entry)
        {
            // Compares with the project the user info provider holds for the current request;
            // Index uses this to choose the preselected entry.
            return entry.ProjectId == _commonDependencies.UserInfoProvider.ProjectId;
        }
    }
}
