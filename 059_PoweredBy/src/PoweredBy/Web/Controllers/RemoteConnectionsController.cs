/*
 * Serves the web UI's remote-machine screens over Web API. It lists the servers connected to the
 * primary migration service as a sorted, paged data table and fills project and configuration
 * drop-downs for the current customer. It also streams log archives and remote desktop files as
 * attachments and turns centralised logging on or off. Server data and log bytes come from gRPC
 * clients built by the injected factory, while projects, configurations and connections come from
 * repositories. The primary migration and tools clients are built once in the constructor and kept
 * for the instance's lifetime. Each public action catches any exception, logs and audits it, and
 * returns an error response instead of throwing.
 */
using AutoMapper;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.RemoteConnections;
using PoweredBy.Web.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using SelectListItem = System.Web.Mvc.SelectListItem;
using ModelBinderAttribute = System.Web.Http.ModelBinding.ModelBinderAttribute;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Requires an authenticated user. Each action also declares its access level with
    /// AuthorizeAction: read-only for the queries and downloads, write for the two centralised
    /// logging changes.
    /// </summary>
    [Authorize]
    public class RemoteConnectionsController : BaseApiController
    {
        private static readonly Logger logger = LogManager.GetLogger("2_Web");

        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;

        /// <summary>
        /// Maps a lower-case sort key from the data table request to the model property used for
        /// ordering. Get lower-cases the requested column before looking it up, so the keys must
        /// stay lower-case and spelled exactly as the client sends them. Uptime is stored as
        /// formatted text, so ordering on it compares strings.
        /// </summary>
        private readonly Dictionary<string, Func<RemoteConnectionModel, Object>> _orderableColumns = new Dictionary<string, Func<RemoteConnectionModel, Object>>
        {
            {"machinename", e => e.MachineName},
            {"uptime", e => e.Uptime},
            {"lastmigrationstarttimeutc", e => e.LastMigrationStartTimeUtc},
            {"numberoftrunningtasks", e => e.NumberOfRunningTasks},
            {"status", e => e.Status},
            {"version", e => e.Version},
            {"pendingoperation", e => e.PendingOperation}
        };

        private readonly IGrpcClientsFactory _grpcClientsFactory;

        private readonly IProjectRepository _projectRepository;

        private readonly IConfigurationRepository _configurationRepository;

        private readonly IServiceCaller _serviceCaller;

        private readonly IPlatformConnectionFileRepository _connectionFileRepository;

        private readonly ICustomerRepository _customerRepository;

        private readonly IToolsService _toolsService;

        /// <summary>
        /// Every injected dependency except the common one is null-checked here. The gRPC clients
        /// are created here rather than per request.
        /// </summary>
        public RemoteConnectionsController(ICommonWebDependencies dependencies,
            IProjectRepository projectRepository,
            IConfigurationRepository configurationRepository,
            IGrpcClientsFactory grpcClientsFactory,
            IPlatformConnectionFileRepository connectionFileRepository,
            ICustomerRepository customerRepository,
            IServiceCaller serviceCaller) : base(dependencies)
        {
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _connectionFileRepository = connectionFileRepository ?? throw new ArgumentNullException(nameof(connectionFileRepository));
            // Uses the field assigned two lines above, so the null check on the factory must run
            // before this call.
            _primaryMigrationServiceClient = _grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
            _customerRepository = customerRepository ?? throw new ArgumentNullException(nameof(customerRepository));
            // Built from the parameter, which has already passed its null check on the earlier
            // line.
            _toolsService = grpcClientsFactory.BuildToolsClientService();
        }

        /// <summary>
        /// Produces one page of connected servers for a data table. It fetches all servers,
        /// projects each into a display model, sorts the whole list in memory, then slices the
        /// requested page. The total and displayed counts are both the full list size, since no
        /// filtering is applied.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public async Task<NotificationActionResult<RemoteConnectionsDataTableModel>> Get([ModelBinder(binderType: typeof(DataTablePagingBinder))] BaseDataTableParameters parameters)
        {
            try
            {
                var resultData = await _primaryMigrationServiceClient.GetConnectedServers();

                // With no requested column, the table opens with the longest-running servers
                // first.
                if (string.IsNullOrEmpty(parameters.SortingColumn))
                {
                    parameters.SortingColumn = "uptime";
                    parameters.SortingDirection = Constants.DescendingSortDirection;
                }

                var items = resultData.Select(e =>
                {
                    // Elapsed time since the server started. With at least one whole day, 1 day 2
                    // h 5 min formats as "1 day(s) 02:05"; under a day only "02:05" is shown.
                    var days = (DateTime.UtcNow - e.StartTime);

                    // The part after the last '@' becomes the displayed name, so "svc@HOST" shows
                    // as "HOST" and a name without '@' stays whole. The last migration start is
                    // converted to the web server's local time.
                    var model = new RemoteConnectionModel
                    {
                        MachineName = e.MachineName.Split('@').Last(),
                        LastMigrationStartTimeUtc = e.LastMigrationStartTimeUtc.ToLocalTime(),
                        NumberOfRunningTasks = e.RunningMigrationsCount,
                        ActiveProcessWorkers = e.ActiveProcessWorkers,
                        Status = e.Status,
                        Version = e.Version,
                        PendingOperation = e.PendingOperation,
                        Uptime = days.Days > 0 ? days.ToString("d' day(s) 'hh\\:mm") : days.ToString("hh\\:mm")
                    };

                    return model;
                }).ToList();

                // Lower-cased so the match against the sort map ignores case.
                var sortIndex = parameters.SortingColumn.ToLower();

                // An unknown column falls back to uptime, but the requested direction is still
                // applied.
                var property = !_orderableColumns.ContainsKey(sortIndex) ?
                                   _orderableColumns["uptime"] :
                                   _orderableColumns[sortIndex];

                // Only the ascending constant sorts ascending; any other direction value sorts
                // descending.
                items = (parameters.SortingDirection == Constants.AscendingSortDirection ?
                            items.OrderBy(property) :
                            items.OrderByDescending(property)).ToList();

                // Taken before slicing so the table can show the total across all pages.
                var count = items.Count;

                // A start that is not on a page boundary is reset to the first page. For example,
                // start 15 with page length 10 leaves remainder 5, so the first page is returned
                // instead.
                if (parameters.DisplayStart != 0 && parameters.DisplayStart % parameters.DisplayLength != 0)
                {
                    parameters.DisplayStart = 0;
                }

                // Clamps the last page to the rows that exist. With 23 items, start 20 and length
                // 10, the sum 30 reaches the count, so GetRange(20, 3) returns the final three
                // rows.
                if (parameters.DisplayStart + parameters.DisplayLength >= items.Count)
                {
                    items = items.ToList().GetRange(parameters.DisplayStart, items.Count - parameters.DisplayStart);
                }
                else
                {
                    items = items.ToList().GetRange(parameters.DisplayStart, parameters.DisplayLength);
                }

                var dataTableData = new RemoteConnectionsDataTableModel()
                {
                    Echo = parameters.Echo,
                    TotalDisplayRecords = count,
                    TotalRecords = count,
                    Items = items
                };

                return CreateSuccessResponse(dataTableData);
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Fetching Connected Remote Machines", e);
                return CreateErrorResponse<RemoteConnectionsDataTableModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Builds both drop-downs for the first screen load. It returns the current customer's
        /// non-archived projects ordered by domain, plus the configurations of the project that
        /// sorts first. With no projects, both lists come back empty.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public NotificationActionResult<ProjectBatchesModel> GetProjectsBatches()
        {
            try
            {
                var response = new ProjectBatchesModel
                {
                    Projects = new List<SelectListItem>(),
                    ConfigBatches = new List<SelectListItem>()
                };

                // Each item's value is the project id as text. The next block parses it back to a
                // Guid.
                _projectRepository.GetProjectsByCustomerIdWithConfigurations(Dependencies.UserInfoProvider.CurrentUser.CustomerId)
                    .Where(e => !e.IsArchived)
                    .OrderBy(e => e.Domain)
                    .ToList()
                    .ForEach(e => { response.Projects.Add(new SelectListItem { Selected = false, Text = e.Domain, Value = e.Id.ToString() }); });

                // Configurations are loaded only for the first project in domain order. Other
                // projects' lists come later from GetConfigBatches.
                if (response.Projects.Count > 0)
                {
                    _configurationRepository.GetConfigurationsByProjectId(Guid.Parse(response.Projects.First().Value), false)
                        .OrderBy(e => e.Name)
                        .ToList()
                        .ForEach(e => { response.ConfigBatches.Add(new SelectListItem { Selected = false, Text = e.Name, Value = e.Id.ToString() }); });
                }

                return CreateSuccessResponse(response);
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Fetching Projects", e);
                return CreateErrorResponse<ProjectBatchesModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Refreshes the configuration drop-down when another project is chosen. Items are ordered
        /// by name, with the configuration id as the value.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public NotificationActionResult<List<SelectListItem>> GetConfigBatches([FromUri] Guid projectId)
        {
            try
            {
                var data = _configurationRepository.GetConfigurationsByProjectId(projectId, false)
                    .OrderBy(e => e.Name)
                    .Select(e => new SelectListItem { Selected = false, Text = e.Name, Value = e.Id.ToString() })
                    .ToList();

                return CreateSuccessResponse(data);
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Fetching Configurations", e);
                return CreateErrorResponse<List<SelectListItem>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Streams a zip of logs fetched from the results logs service on the named machine. The
        /// whole archive is buffered in memory before the response is sent. Validation failures and
        /// exceptions both return a 500 response with plain text rather than a zip.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public async Task<HttpResponseMessage> DownloadLogs(LogType type, string machineName, Guid? configurationId)
        {
            var response = new HttpResponseMessage();

            try
            {
                var user = Dependencies.UserInfoProvider.CurrentUser;

                // The type is tested as a flag, so any value that includes trace logs needs a
                // configuration. A null id becomes Guid.Empty through GetValueOrDefault and is
                // rejected here.
                if ((type & LogType.TraceLogs) == LogType.TraceLogs && configurationId.GetValueOrDefault() == Guid.Empty)
                {
                    response.Content = new StringContent("Invalid configuration Id.");
                    response.StatusCode = HttpStatusCode.InternalServerError;
                    return response;
                }

                // A client is built per call for the target machine, so each download can reach a
                // different server.
                var resultsLogsService = _grpcClientsFactory.BuildResultsLogsServiceClient(machineName);

                var stream = new MemoryStream();
                var parameters = new GetLogsParameters
                {
                    Stream = stream,
                    LogType = type,
                    ConfigurationId = configurationId.GetValueOrDefault().ToString(),
                    CustomerId = user.CustomerId
                };

                // The name is looked up even for user logs. If no configuration is found, the name
                // is empty and the file name below omits it.
                var configInfo = _configurationRepository.GetShortInfo(configurationId.GetValueOrDefault());
                var configName = configInfo?.Name ?? string.Empty;
                // Only exactly UserLogs skips the application and configuration names. Combined
                // flag values take the other branch.
                if (type == LogType.UserLogs)
                {
                    await resultsLogsService.DownloadAsync(parameters);
                }
                else
                {
                    parameters.ApplicationName = configurationId.GetValueOrDefault().ToString();
                    parameters.ConfigurationName = configName;
                    await resultsLogsService.DownloadAsync(parameters);
                }

                // The download leaves the stream positioned at its end. Without rewinding,
                // StreamContent would send an empty body.
                stream.Position = 0;

                // The file name joins the machine, the configuration name when known, and the
                // local time, for example "HOST_Config_<time>.zip".
                string fileName;
                if (string.IsNullOrEmpty(configName))
                {
                    fileName = $"{machineName}_{DateTime.Now}.zip";
                }
                else
                {
                    fileName = $"{machineName}_{configName}_{DateTime.Now}.zip";
                }

                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = fileName;
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Export Remote Machine Logs", e);
                response.Content = new StringContent("An error occured when exporting logs. Please check service log files.");
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        /// <summary>
        /// Downloads logs from the machine that runs this web application, with no configuration.
        /// Requests that include trace logs are therefore refused by the other overload's
        /// configuration check.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public async Task<HttpResponseMessage> DownloadLogs(LogType type)
        {
            var response = new HttpResponseMessage();
            try
            {
                // Environment.MachineName is this server's own name, not a remote one.
                var machineNames = Environment.MachineName;
                // If the name is empty, the freshly created response is returned unchanged: an OK
                // status with no content.
                if (!string.IsNullOrEmpty(machineNames))
                {
                    response = await DownloadLogs(type, machineNames, Guid.Empty);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Export Remote Machine Logs", e);
                response.Content = new StringContent("An error occured when exporting logs. Please check service log files.");
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        /// <summary>
        /// Streams trace logs for one configuration and one exporting user from the named machine.
        /// It can optionally request parallel migration mode and type. The configuration is
        /// resolved first, so an unknown id throws on dereference and the catch returns the 500
        /// text response.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public async Task<HttpResponseMessage> DownloadUserTraceLogs(string machineName, string exportUserId, Guid configurationId, bool parallelMigrationMode = false,
            ParallelMigrationType parallelMigrationType = ParallelMigrationType.None)
        {
            var response = new HttpResponseMessage();
            try
            {
                var user = Dependencies.UserInfoProvider.CurrentUser;
                var configInfo = _configurationRepository.GetShortInfo(configurationId);
                var resultsLogsService = _grpcClientsFactory.BuildResultsLogsServiceClient(machineName);

                var stream = new MemoryStream();

                // As in the trace-log branch of DownloadLogs, both the application name and the
                // configuration id carry the configuration's id.
                var parameters = new GetLogsParameters
                {
                    Stream = stream,
                    LogType = LogType.TraceLogs,
                    ApplicationName = configInfo.ConfigurationId.ToString(),
                    ConfigurationId = configInfo.ConfigurationId.ToString(),
                    ConfigurationName = configInfo.Name,
                    CustomerId = user.CustomerId,
                    ExportUserName = exportUserId,
                    ParallelMigrationMode = parallelMigrationMode,
                    ParallelMigrationType = parallelMigrationType
                };

                await resultsLogsService.DownloadAsync(parameters);

                // Rewinds the buffered zip so the response body starts at its first byte.
                stream.Position = 0;

                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = $"{machineName}_{configInfo.Name}_{DateTime.Now}.zip";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Export Remote Machine Logs", e);
                response.Content = new StringContent("An error occured when exporting logs. Please check service log files.");
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        /// <summary>
        /// Generates a remote desktop file that targets the given machine and asks for credentials
        /// on connect. It writes two settings lines into memory and returns them as an
        /// "MCR_&lt;machine&gt;.rdp" attachment.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.ReadOnly)]
        public HttpResponseMessage DownloadRdc(string machineName)
        {
            var response = new HttpResponseMessage();
            try
            {
                var stream = new MemoryStream();
                // The final true keeps the MemoryStream open when the writer is disposed, because
                // StreamContent still reads from it afterwards. Encoding.Unicode writes UTF-16
                // text with a byte-order mark.
                using (var writer = new StreamWriter(stream, Encoding.Unicode, 4096, true))
                {
                    // The first setting is written without a newline, so the next call's leading
                    // "\r\n" ends that line. The output is "full address:s:HOST", then "prompt for
                    // credentials:i:1", each followed by CRLF.
                    writer.Write("full address:s:{0}", machineName);
                    writer.WriteLine("\r\nprompt for credentials:i:1");
                    writer.Flush();
                }

                stream.Position = 0;

                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/rdp");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = $"MCR_{machineName}.rdp";
                response.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Export Remote Machine Logs", e);
                response.Content = new StringContent("An error occured when exporting logs. Please check service log files.");
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }


        /// <summary>
        /// Removes a centralised logging platform connection by id, then clears the customer's
        /// cloud logging URL on the object the customer repository returns. Each validation failure
        /// throws CentralisedLoggingException, which the catch turns into the generic server error.
        /// The specific message reaches only the log.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        public NotificationActionResult DeleteCentralisedLoggingConnection([FromBody] int id)
        {
            try
            {
                // Zero is treated as no id supplied.
                if (id == 0)
                {
                    throw new CentralisedLoggingException("Fail to load centralised logging connection to delete");
                }

                var connection = _dependencies.PlatformConnectionRepository.GetById(id);
                if (connection == null)
                {
                    var message = ("Invalid centralised logging connection Id to disable");
                    logger.Warn(message);
                    throw new CentralisedLoggingException(message);
                }

                // Check connection type
                if (connection.ConnectionType != PlatformConnectionType.Logging)
                {
                    var message = $"Fail to load centralised logging connection type: {connection.ConnectionType}";
                    logger.Warn(message);
                    throw new CentralisedLoggingException(message);
                }

                // Delete
                _dependencies.PlatformConnectionRepository.Delete(id);
                // Runs only after the connection row has been deleted. The repository is given the
                // current user's customer id.
                var customer = _customerRepository.DeleteCloudLoggingConnectionsByProjectId(Dependencies.UserInfoProvider.CurrentUser.CustomerId);
                customer.CloudLoggingUrl = null;

                // Success carries no payload; the client reloads whatever state it needs.
                return CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Dependencies.AuditManager.AuditError("Exception occurred - disable centralised logging", ex);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Asks the tools service to switch centralised logging on or off for the current customer.
        /// It reports the state the service returns rather than echoing the request.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Write)]
        public NotificationActionResult<CloudLoggingConnectionModel> EnableCentralisedLogging([FromBody] bool enabled)
        {
            try
            {
                var request = new EnableCentralisedLoggingRequest
                {
                    CustomerId = Dependencies.UserInfoProvider.CurrentUser.CustomerId,
                    Enabled = enabled,
                };

                // The gRPC call goes through the service caller, which wraps the request lambda.
                var result = _serviceCaller.SendMessage(() => _toolsService.EnableCentralisedLogging(request));

                // Logging counts as enabled only when the service returns a non-empty URL. A null
                // or empty URL reports disabled, whatever flag was sent.
                var response = new CloudLoggingConnectionModel
                {
                    CloudLoggingEnabled = !string.IsNullOrEmpty(result.CloudLoggingUrl),
                    CloudLoggingUrl = result.CloudLoggingUrl
                };

                return CreateSuccessResponse(response);
            }
            catch (Exception e)
            {
                logger.Error(e);
                Dependencies.AuditManager.AuditError("Exception occurred - Download centralised logging", e);
                return CreateErrorResponse<CloudLoggingConnectionModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Selects the connections of one type, ordered by platform and then by name, and maps them
        /// to the requested model type with AutoMapper. The query is filtered and ordered lazily,
        /// so it is enumerated by Any and again by the mapping.
        /// </summary>
        private List<T> GetPlatformConnectionsList<T>(IEnumerable<PlatformConnectionEntry> query, PlatformConnectionType connectionType) where T : ConnectionsBaseModel
        {
            var result = query.Where(e => e.ConnectionType == connectionType)
                            .OrderBy(ex => ex.Platform)
                            .ThenBy(id => id.Name);

            // An empty selection returns a new empty list without calling the mapper.
            return result.Any() ? _dependencies.Mapper.Map<List<T>>(result)
                : new List<T>();
        }
    }
}
