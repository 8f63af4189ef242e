/*
 * Serves authenticated web API endpoints that read migration statistics for a customer's projects
 * and return them either as JSON notification results or as CSV downloads. Most endpoints load the
 * project, resolve its domain through GetProjectDomain, and then query DomainStatisticsRepository
 * by that domain. GetProjectDomainStatistics builds the project-wide view from repository data,
 * portal statistics fetched by license key, a total duration and an optional size estimate, and
 * caches the result for 30 seconds. CalculateEstimate stores a new estimate size and removes that
 * cache entry. Estimates also ask the primary migration service over gRPC which migrations are
 * running. Each public action catches exceptions and turns them into an error response or HTTP
 * 500.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Utils;
using PoweredBy.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.DomainStatistics;
using PoweredBy.Web.Models.Notifications;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using System.IO;
using CsvHelper;
using DomainEntry = PoweredBy.DataAccess.Models.ProjectEntry;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Utils;
using mireza.Migration.Core;
using PoweredBy.MigrationInterface;
using ProjectLevelReportEntry = mireza.Migration.Core.ProjectLevelReportEntry;


namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public partial class DomainStatisticsController : BaseApiController
    {
        /// <summary>
        /// Repository bundle used throughout: ProjectRepository for project rows and estimates,
        /// DomainStatisticsRepository for all statistics, and ConfigurationRepository for matching
        /// running migrations.
        /// </summary>
        private readonly IDataAccessDependencies dataAccess;
        /// <summary>
        /// Used only by GetProjectDomain to read the domain from the project's destination
        /// connection.
        /// </summary>
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        /// <summary>
        /// Holds one ProjectStatisticsModel per project under the key from GetStatisticsCacheKey.
        /// It is also passed to DomainStatisticsUtil.GetStatistics when portal statistics are
        /// fetched.
        /// </summary>
        private readonly mireza.Common.ICacheProvider cacheProvider;
        /// <summary>
        /// Built once in the constructor from the gRPC factory and used only by SendGetRunning.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient primaryMigrationServiceClient;
        /// <summary>
        /// Wraps calls to the migration service. CalculateEstimateFromSizeToEstimate catches its
        /// ServiceCommunicationException and carries on without the running-migration flag.
        /// </summary>
        private readonly IServiceCaller serviceCaller;

        /// <summary>
        /// Every dependency is checked for null before any field is assigned, so a missing
        /// registration fails when the controller is created rather than on the first request that
        /// needs it.
        /// </summary>
        public DomainStatisticsController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies, mireza.Common.ICacheProvider cacheProvider,
            IGrpcClientsFactory grpcClientFactory, IServiceCaller serviceCaller, IProjectConnectionRepository projectConnectionRepository, IPlatformConnectionRepository platformConnectionRepository) : base(dependencies)
        {
            mireza.Common.ThrowIf.Argument.IsNull(dataAccessDependencies, nameof(dataAccessDependencies));
            mireza.Common.ThrowIf.Argument.IsNull(cacheProvider, nameof(cacheProvider));
            mireza.Common.ThrowIf.Argument.IsNull(serviceCaller, nameof(serviceCaller));
            mireza.Common.ThrowIf.Argument.IsNull(projectConnectionRepository, nameof(projectConnectionRepository));
            mireza.Common.ThrowIf.Argument.IsNull(platformConnectionRepository, nameof(platformConnectionRepository));

            if (grpcClientFactory == null)
            {
                throw new ArgumentNullException(nameof(IGrpcClientsFactory));
            }

            this.dataAccess = dataAccessDependencies;
            this.cacheProvider = cacheProvider;
            // Only the client built here is kept; the factory itself is not stored, so the same
            // client instance serves every call this controller makes.
            this.primaryMigrationServiceClient = grpcClientFactory.BuildPrimaryMigrationServiceClient(false);
            this.serviceCaller = serviceCaller;

            this._projectConnectionRepository = projectConnectionRepository;
            this._platformConnectionRepository = platformConnectionRepository;
        }

        /// <summary>
        /// Static, so all controller instances write through one logger with this name.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("DomainStatisticsController");

        /// <summary>
        /// Lists the current user's customer projects and marks exactly one of them as selected,
        /// unless the list is empty.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Authenticated)]
        public NotificationActionResult<List<Web.Models.Projects.ProjectModel>> GetProjects(string selectedProjectId)
        {
            try
            {
                Guid tmpSelectedProjectId = Guid.Empty;
                if (!string.IsNullOrEmpty(selectedProjectId))
                {
                    // Guid.Parse throws FormatException for text that is not a GUID. The catch
                    // below turns that into the generic server error response instead of a
                    // bad-request result.
                    tmpSelectedProjectId = Guid.Parse(selectedProjectId);
                }
                UserInfo currentUser = this.Dependencies.UserInfoProvider.CurrentUser;
                var projectEntries = dataAccess.ProjectRepository.GetProjectsByCustomerId(currentUser.CustomerId).ToList();
                var projects = projectEntries.Select(EmailTemplatesController.MapProjectModel).ToList();

                if (projects.Count > 0)
                {
                    // The requested project is preselected when it is in the list. If the id is
                    // empty or matches nothing, the first project is marked instead. An empty list
                    // is returned with nothing selected.
                    var firstAvailableProject =  projects.FirstOrDefault(x =>x.Id == tmpSelectedProjectId) ?? projects.First();
                    firstAvailableProject.IsSelected = true;
                }

                return CreateSuccessResponse(projects);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "FailedGetAllProjects");
                this.Dependencies.AuditManager.AuditError("DstcGetUsersDomainStatistics", ex);
                return CreateErrorResponse<List<Web.Models.Projects.ProjectModel>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Paged, searchable and sortable per-user totals for a project's domain, shaped for a
        /// data-table client. An empty ProjectId skips the repository entirely and returns zero
        /// totals with an empty item list.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        public NotificationActionResult<UsersDomainStatisticsDataTableModel> GetUsersDomainStatistics([ModelBinder(typeof(DataTableRequestBinder))] [ConfigBinding(ColumnRole.Parameters)] UsersDomainStatisticsTableParameters parameters)
        {
            try
            {
                UsersDomainStatisticsModel usersDomainStatisticsModel =
                    new UsersDomainStatisticsModel();

                if (parameters.ProjectId != Guid.Empty)
                {
                    DomainEntry projectEntry = dataAccess.ProjectRepository.GetById(parameters.ProjectId);

                    if (projectEntry == null)
                    {
                        // A missing project is reported as a success with a null value, not as an
                        // error, so the client receives no table data rather than an error
                        // notification.
                        logger.Debug("No project found for {0}", parameters.ProjectId);
                        return CreateSuccessResponse<UsersDomainStatisticsDataTableModel>(null);
                    }

                    string projectDomain = GetProjectDomain(projectEntry);

                    // Converts the row offset sent by the table into a zero-based page index for
                    // the repository. For example, DisplayStart 20 with DisplayLength 10 gives
                    // page 2.
                    int page = parameters.DisplayStart == 0
                    ? 0
                    : parameters.DisplayStart / parameters.DisplayLength;


                    // An offset that is not a multiple of the page length is rounded up:
                    // DisplayStart 25 with DisplayLength 10 gives 2 from the division, and the
                    // remainder of 5 lifts it to page 3.
                    if (parameters.DisplayStart != 0 && parameters.DisplayStart % parameters.DisplayLength > 0)
                    {
                        page++;
                    }

                    usersDomainStatisticsModel = dataAccess.DomainStatisticsRepository.Get(projectDomain,
                        parameters.DisplayLength, page, parameters.Search, parameters.SortingColumn,
                        parameters.SortingDirection);
                }

                // Echo is copied back from the request unchanged. Both record totals get the same
                // repository count, so the client sees filtered and unfiltered totals as equal.
                var model = new UsersDomainStatisticsDataTableModel
                {
                    Echo = parameters.Echo,
                    TotalDisplayRecords = usersDomainStatisticsModel.TotalCount,
                    TotalRecords = usersDomainStatisticsModel.TotalCount,
                    Items = new List<UserDomainStatisticsModel>()
                };

                // When the repository returns no item list, the empty list created above is kept,
                // so the client never receives a null Items collection.
                if (usersDomainStatisticsModel.Items != null)
                {
                    // Each row keeps the raw Size and Duration next to their display text. Size is
                    // formatted by StringUtil, and Duration goes through GetFormattedMs, which
                    // treats it as milliseconds.
                    model.Items = usersDomainStatisticsModel.Items.Select(e => new UserDomainStatisticsModel
                    {
                        UserId = e.UserId,
                        Count = e.Count,
                        Size = e.Size,
                        SizeFormatted = StringUtil.GetFormattedBytes(e.Size),
                        Duration = e.Duration,
                        DurationFormatted = GetFormattedMs(e.Duration)
                    }).ToList();
                }

                return CreateSuccessResponse(model);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetUsersDomainStatistics");
                this.Dependencies.AuditManager.AuditError("DstcGetUsersDomainStatistics", ex);
                return CreateErrorResponse<UsersDomainStatisticsDataTableModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Per-item-type counts and sizes for one user, or for whatever GetDetails returns for the
        /// given userId, padded so that each user present has a row for every MessageType value.
        /// DownloadDomainStatisticsReport reuses it as a plain method call.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        public NotificationActionResult<List<UserDetailedDomainStatisticsModel>> GetUserDetailedDomainStatistics([ConfigBinding(ColumnRole.ProjectId)] Guid projectId, string userId)
        {
            try
            {
                DomainEntry projectEntry = dataAccess.ProjectRepository.GetById(projectId);

                if (projectEntry == null)
                {
                    logger.Debug("No project found for {0}", projectId);
                    return CreateSuccessResponse<List<UserDetailedDomainStatisticsModel>>(null);
                }

                string projectDomain = GetProjectDomain(projectEntry);

                var details = dataAccess.DomainStatisticsRepository.GetDetails(projectDomain, userId);

                // Enum.GetName returns null for an ItemType number with no MessageType member, so
                // such a row carries a null Name but keeps its cast ItemType.
                List<UserDetailedDomainStatisticsModel> userDetailedStatistic = details.Select(e => new UserDetailedDomainStatisticsModel
                {
                    UserId = e.UserId,
                    Size = StringUtil.StrFormatByteSizeCustom(e.Size, 2),
                    SizeByte = e.Size,
                    Count = e.Count,
                    Name = Enum.GetName(typeof(MessageType), e.ItemType),
                    ItemType = (MessageType)e.ItemType,
                }).ToList();

                // Only users that already have at least one detail row get padded; a user with no
                // rows at all does not appear in the result.
                List<string> users = userDetailedStatistic.Select(e => e.UserId).Distinct().ToList();

                IEnumerable<MessageType> enumValues = Enum.GetValues(typeof(MessageType)).Cast<MessageType>();

                foreach (var u in users)
                {
                    // For each user, every MessageType value missing from that user's rows gets a
                    // zero row. For example, a user with only Mail and Document rows gains one
                    // zero row for each other enum value.
                    foreach (var missingType in enumValues.Where(x => userDetailedStatistic.Where(e => e.UserId == u).All(e => e.ItemType != x)))
                    {
                        userDetailedStatistic.Add(new UserDetailedDomainStatisticsModel
                        {
                            UserId = u,
                            Size = StringUtil.StrFormatByteSizeCustom(0, 2),
                            SizeByte = 0,
                            Count = 0,
                            Name = Enum.GetName(typeof(MessageType), missingType),
                            ItemType = missingType
                        });
                    }
                }

                // Sorting is by type name across all users, so rows of different users interleave.
                // Because OrderBy is stable, rows with equal names keep their insertion order.
                return CreateSuccessResponse(userDetailedStatistic.OrderBy(e => e.Name).ToList());
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetUserDetailedDomainStatistics");
                this.Dependencies.AuditManager.AuditError("DstcGetUserDetailedDomainStatistics", ex);
                return CreateErrorResponse<List<UserDetailedDomainStatisticsModel>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Builds a CSV with one line per user: totals from the domain statistics plus per-type
        /// counts and sizes from GetUserDetailedDomainStatistics. Without a userId it covers the
        /// whole domain; with one it covers a single matching user.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        [Marker]
        public HttpResponseMessage DownloadDomainStatisticsReport([ConfigBinding(ColumnRole.ProjectId)] Guid projectId, string userId = null)
        {
            var result = new HttpResponseMessage();
            try
            {
                // A null or empty userId selects the full report, which changes both the
                // repository query and the download file name.
                var fullReport = string.IsNullOrEmpty(userId);

                // Failures inside this call are already logged and audited there and come back as
                // Success false, which becomes a bare 500 here.
                var details = GetUserDetailedDomainStatistics(projectId, userId);

                if (!details.Success)
                {
                    result.StatusCode = HttpStatusCode.InternalServerError;
                    return result;
                }

                var userDetailedStatistic = details.Value;

                // The project is loaded again here. This also catches the case where the call
                // above succeeded with a null value because the project does not exist.
                DomainEntry projectEntry = dataAccess.ProjectRepository.GetById(projectId);

                if (projectEntry == null)
                {
                    logger.Debug("No project found for {0}", projectId);
                    result.StatusCode = HttpStatusCode.InternalServerError;
                    return result;
                }

                string projectDomain = GetProjectDomain(projectEntry);
                UsersDomainStatisticsModel domainStats;

                if (fullReport)
                {
                    domainStats = dataAccess.DomainStatisticsRepository.GetUsersDomainStatisticsFull(projectDomain);
                }
                else
                {
                    // Single-user mode reuses the paged query: page size 1, page 0, userId as the
                    // search text, sorted by Count descending. This yields at most one row, the
                    // top match by count.
                    domainStats = dataAccess.DomainStatisticsRepository.Get(projectDomain, 1, 0, userId, "Count", "DESC");
                }

                // mem is not disposed here because StreamContent takes it over. The third
                // CsvWriter argument (leaveOpen true) keeps sw and mem open after the using block
                // ends.
                var mem = new MemoryStream();
                var sw = new StreamWriter(mem);
                using (var csvExport = new CsvWriter(sw, System.Globalization.CultureInfo.InvariantCulture, true))
                {
                    // The header names come from the public properties of
                    // UserDetailedDomainStatisticsCsvReport, so the record objects written below
                    // must be of the same type.
                    csvExport.WriteHeader<UserDetailedDomainStatisticsCsvReport>();
                    csvExport.NextRecord();

                    foreach (var item in domainStats.Items)
                    {
                        var report = new UserDetailedDomainStatisticsCsvReport
                        {
                            UserId = item.UserId,
                            TotalSizeBytes = item.Size,
                            TotalCount = item.Count,
                            TotalTimeMs = item.Duration
                        };

                        // Fills the per-type columns for this user from the padded detail list.
                        // Users missing from that list keep only their totals.
                        foreach (var detail in userDetailedStatistic.Where(e => e.UserId == item.UserId))
                        {
                            report.SetCountAndSize(detail.ItemType, detail.Count, detail.SizeByte);
                        }

                        csvExport.WriteRecord(report);
                        csvExport.NextRecord();
                    }
                    // Flushes the StreamWriter buffer into mem. Without it, the tail of the CSV
                    // would not be in the stream when the response reads it.
                    sw.Flush();
                }

                // Rewinds mem so the response body is read from the first byte rather than from
                // the end of the written data.
                mem.Seek(0, SeekOrigin.Begin);

                result.Content = new StreamContent(mem);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue(@"text/csv");
                // The attachment disposition makes browsers save the CSV. For a single user, the
                // userId is put directly into the file name.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fullReport ? "UsersDomainStatisticsReport.csv" : $"{userId}_DomainStatisticsReport.csv",
                };

                result.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                logger.Error(e);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }

        /// <summary>
        /// POST endpoint taking the project id from the body. It returns the cached or freshly
        /// built project statistics, with a null value when the project or its license key is
        /// missing.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        public NotificationActionResult<ProjectStatisticsModel> GetProjectStatistics([FromBody] [ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                return GetProjectDomainStatistics(projectId);
            }
            catch (Exception e)
            {
                logger.Error(e);
                this.Dependencies.AuditManager.AuditError("DstcGetProjectStatistics", e);
                return this.CreateErrorResponse<ProjectStatisticsModel>("DstcGetProjectStatistics", ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Builds a human-readable CSV summary from GetProjectDomainStatistics. All the work is
        /// synchronous and the result is wrapped in an already completed Task.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        [Marker]
        public Task<HttpResponseMessage> DownloadStatisticsReport([ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            var result = new HttpResponseMessage();
            // Formats a byte count with a binary suffix. Zero short-circuits to "0 B" because
            // Math.Log(0) is negative infinity.
            Func<double, string> formatBytes = bytes =>
            {
                string zero = "0 B";
                if (bytes == 0)
                {
                    return zero;
                }

                string formatted;
                try
                {
                    string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB" };
                    // The suffix index is the floor of log base 1024. For example, 1536 bytes
                    // gives log1024 of about 1.06, so order is 1, value is 1536 / 1024 = 1.5, and
                    // the output is "1.5 KB".
                    double order = Math.Floor(Math.Log(bytes) / Math.Log(1024));
                    double value = bytes / Math.Pow(1024, Math.Floor(order));
                    // The "0.##" pattern keeps at most two decimals. With no format provider,
                    // string.Format uses the current culture's decimal separator.
                    formatted = string.Format("{0:0.##} {1}", value, suffixes[(int)order]);
                }
                catch (Exception)
                {
                    // Any exception during formatting, such as an order that falls outside the six
                    // suffixes, falls back to the "0 B" text.
                    formatted = zero;
                }

                return formatted;
            };

            try
            {
                var response = GetProjectDomainStatistics(projectId);

                // A missing project or license produces a success with a null Value, so that case
                // also ends as HTTP 500 here.
                if (response == null || !response.Success || response.Value == null)
                {
                    result.StatusCode = HttpStatusCode.InternalServerError;
                    return Task.FromResult(result);
                }

                var statistics = response.Value;

                // Summary cell in the form "Count/MaxCount <localized label> (percentage)", taken
                // from the portal statistics.
                var summary = $"{statistics.PortalStats.DomainInfo.Count}/{statistics.PortalStats.DomainInfo.MaxCount} {Localizer.CommonGet("MigratedUsers")} ({statistics.PortalStats.DomainInfo.PercentageCompletion})";
                var percentageSuccess = $"{statistics.PortalStats.DomainInfo.ItemSuccessPercentage}";
                var transferRate = $"{formatBytes(statistics.DomainStats.AverageBytesSec)} {Localizer.CommonGet("Sec")} | {statistics.DomainStats.AverageItemsSec} {Localizer.CommonGet("ItemsSec")}";
                var timeTaken = string.Empty;

                // The time-taken cell is filled only for durations of at least one day; shorter
                // runs leave it empty. The null-conditional makes a missing TotalDuration, set
                // only when the project duration is nonzero, compare as false.
                if (statistics.TotalDuration?.Days > 0)
                {
                    string days = $"{statistics.TotalDuration.Days}{(statistics.TotalDuration.Days == 1 ? Localizer.CommonGet("DayShortcut") : Localizer.CommonGet("DaysShortcut"))}";
                    string hours = $"{statistics.TotalDuration.Hours}{Localizer.CommonGet("HourShortcut")}";
                    string minutes = $"{statistics.TotalDuration.Minutes}{Localizer.CommonGet("MinuteShortcut")}";
                    timeTaken = $"{days} {hours} {minutes}";
                }

                // Here the CsvWriter is created with leaveOpen false, so disposing it closes sw
                // and ms. That is why the bytes are copied out before the using blocks end.
                using (MemoryStream ms = new MemoryStream())
                using (StreamWriter sw = new StreamWriter(ms))
                using (var csvExport = new CsvWriter(sw, System.Globalization.CultureInfo.InvariantCulture, false))
                {
                    // Section layout: a title row, a header row and a value row for the summary,
                    // then item-type sizes, then counts. Calls to NextRecord with nothing written
                    // produce blank separator lines.
                    csvExport.WriteField(Localizer.CommonGet("Summary"));
                    csvExport.NextRecord();
                    csvExport.WriteField(Localizer.CommonGet("MigratedUsers"));
                    csvExport.WriteField(Localizer.CommonGet("PercentCompleted"));
                    csvExport.WriteField(Localizer.CommonGet("AverageTransferRate"));
                    csvExport.WriteField(Localizer.CommonGet("TimeTaken"));
                    csvExport.NextRecord();

                    csvExport.WriteField(summary);
                    csvExport.WriteField(percentageSuccess);
                    csvExport.WriteField(transferRate);
                    csvExport.WriteField(timeTaken);
                    csvExport.NextRecord();

                    csvExport.NextRecord();

                    csvExport.WriteField(Localizer.CommonGet("UsageByItemType"));
                    csvExport.NextRecord();

                    var totalSizeStr = formatBytes(statistics.DomainStats.TotalDataSize);

                    // Size rows cover only the four item types chosen in GetDomainStatistics, each
                    // shown as "<size> of <total size>" with both values in formatBytes form.
                    foreach (var item in statistics.DomainStats.SizeItemTypeStats)
                    {
                        csvExport.WriteField(item.ItemType);
                        var sizeStr = formatBytes(item.Size);

                        var itemSizeStr = string.Format("{0} of {1}", sizeStr, totalSizeStr);
                        csvExport.WriteField(itemSizeStr);
                        csvExport.NextRecord();
                    }

                    csvExport.NextRecord();
                    csvExport.NextRecord();
                    csvExport.WriteField(Localizer.CommonGet("Counts"));
                    csvExport.NextRecord();

                    var totalItemsStr = $"{statistics.DomainStats.TotalCount} {Localizer.CommonGet("TotalItems")}";
                    csvExport.WriteField(totalItemsStr);
                    csvExport.NextRecord();
                    csvExport.NextRecord();

                    csvExport.WriteField(Localizer.CommonGet("ObjectCount"));
                    csvExport.NextRecord();

                    csvExport.WriteField(Localizer.CommonGet("ObjectType"));
                    csvExport.WriteField(Localizer.CommonGet("TotalCount"));
                    csvExport.NextRecord();

                    // Count rows cover every MessageType value, with zero for types that have no
                    // statistics.
                    foreach (var item in statistics.DomainStats.CountItemTypeStats)
                    {
                        csvExport.WriteField(item.ItemType);

                        csvExport.WriteField(item.Count);
                        csvExport.NextRecord();
                    }
                    csvExport.NextRecord();

                    // Flushes the writer so that ms.ToArray() sees all written text.
                    sw.Flush();

                    ms.Seek(0, SeekOrigin.Begin);

                    // The bytes go into a fresh MemoryStream because ms is disposed when the using
                    // blocks end, before the response body is read.
                    result.Content = new StreamContent(new MemoryStream(ms.ToArray()));
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue(@"text/csv");
                    // The file name embeds DateTime.Now in its default string form, which depends
                    // on the current culture.
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = $"DomainStatisticsReport_{DateTime.Now}.csv",
                    };
                    result.StatusCode = HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Exports one CSV row per ProjectLevelReportEntry, queried by project id rather than by
        /// domain. The columns are defined by the mapping below.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        [Marker]
        public Task<HttpResponseMessage> DownloadProjectLevelReport([ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            var result = new HttpResponseMessage();
            try
            {
                var model = dataAccess.DomainStatisticsRepository.GetProjectLevelReport(projectId);

                // A null or empty result is replaced by an empty list, so the download still
                // succeeds as a header-only file.
                if (model == null || !model.Any())
                {
                    logger.Trace("GetProjectLevelReport: REPORT DATA IS NULL OR EMPTY");
                    model = new List<ProjectLevelReportEntry>();
                }

                // Maps each column name to a function that renders it from an entry. Adding or
                // removing a column means changing one entry here, and both the header and the
                // rows follow.
                var columnMapping = new Dictionary<string, Func<ProjectLevelReportEntry, string>>
                {
                    ["Batch"] = e => e.Batch.ToString(),
                    ["Project"] = e => e.ProjectName.ToString(),
                    ["ConfigurationName"] = e => e.ConfigurationName.ToString(),
                    ["MigrationStartDate"] = e => e.MigrationStartDate.ToString(),
                    ["MigrationEndDate"] = e => e.MigrationEndDate.ToString(),
                    ["SourcePlatform"] = e => e.SourcePlatform.ToString(),
                    ["DestinationPlatform"] = e => e.DestinationPlatform.ToString(),
                    ["UserId"] = e => e.UserId.ToString(),
                    ["ResultStatus"] = e => e.ResultStatus.GetDescription(),
                    ["Status"] = e => e.Status,
                    ["TotalImportSuccess"] = e => e.TotalImportSuccess.ToString(),
                    ["TotalImportFailure"] = e => e.TotalImportFailure.ToString(),
                    ["TotalExportSuccess"] = e => e.TotalExportSuccess.ToString(),
                    ["TotalExportFailure"] = e => e.TotalExportFailure.ToString(),
                    ["EmailExportSuccess"] = e => e.EmailExportSuccess.ToString(),
                    ["EmailExportFailure"] = e => e.EmailExportFailure.ToString(),
                    ["AppointmentExportSuccess"] = e => e.AppointmentExportSuccess.ToString(),
                    ["AppointmentExportFailure"] = e => e.AppointmentExportFailure.ToString(),
                    ["TaskExportSuccess"] = e => e.TaskExportSuccess.ToString(),
                    ["TaskExportFailure"] = e => e.TaskExportFailure.ToString(),
                    ["ContactExportSuccess"] = e => e.ContactExportSuccess.ToString(),
                    ["ContactExportFailure"] = e => e.ContactExportFailure.ToString(),
                    ["GroupExportSuccess"] = e => e.GroupExportSuccess.ToString(),
                    ["GroupExportFailure"] = e => e.GroupExportFailure.ToString(),
                    ["GroupMemberExportSuccess"] = e => e.GroupMemberExportSuccess.ToString(),
                    ["GroupMemberExportFailure"] = e => e.GroupMemberExportFailure.ToString(),
                    ["DocumentExportSuccess"] = e => e.DocumentExportSuccess.ToString(),
                    ["DocumentExportFailure"] = e => e.DocumentExportFailure.ToString(),
                    ["DocumentFolderExportSuccess"] = e => e.DocumentFolderExportSuccess.ToString(),
                    ["DocumentFolderExportFailure"] = e => e.DocumentFolderExportFailure.ToString(),
                    ["OtherExportSuccess"] = e => e.OtherExportSuccess.ToString(),
                    ["OtherExportFailure"] = e => e.OtherExportFailure.ToString(),
                    ["FolderExportFailure"] = e => e.FolderExportFailure.ToString(),
                    ["FolderImportFailure"] = e => e.FolderImportFailure.ToString(),
                    ["EmailImportSuccess"] = e => e.EmailImportSuccess.ToString(),
                    ["EmailImportFailure"] = e => e.EmailImportFailure.ToString(),
                    ["AppointmentImportSuccess"] = e => e.AppointmentImportSuccess.ToString(),
                    ["AppointmentImportFailure"] = e => e.AppointmentImportFailure.ToString(),
                    ["TaskImportSuccess"] = e => e.TaskImportSuccess.ToString(),
                    ["TaskImportFailure"] = e => e.TaskImportFailure.ToString(),
                    ["ContactImportSuccess"] = e => e.ContactImportSuccess.ToString(),
                    ["ContactImportFailure"] = e => e.ContactImportFailure.ToString(),
                    ["GroupImportSuccess"] = e => e.GroupImportSuccess.ToString(),
                    ["GroupImportFailure"] = e => e.GroupImportFailure.ToString(),
                    ["GroupMemberImportSuccess"] = e => e.GroupMemberImportSuccess.ToString(),
                    ["GroupMemberImportFailure"] = e => e.GroupMemberImportFailure.ToString(),
                    ["DocumentImportSuccess"] = e => e.DocumentImportSuccess.ToString(),
                    ["DocumentImportFailure"] = e => e.DocumentImportFailure.ToString(),
                    ["DocumentFolderImportSuccess"] = e => e.DocumentFolderImportSuccess.ToString(),
                    ["DocumentFolderImportFailure"] = e => e.DocumentFolderImportFailure.ToString(),
                    ["OtherImportSuccess"] = e => e.OtherImportSuccess.ToString(),
                    ["OtherImportFailure"] = e => e.OtherImportFailure.ToString(),
                    ["ChatMessageImportSuccess"] = e => e.ChatMessageImportSuccess.ToString(),
                    ["ChatMessageImportFailure"] = e => e.ChatMessageImportFailure.ToString(),
                    ["ExportStartTime"] = e => e.ExportStartTime.ToString(),
                    ["ExportEndTime"] = e => e.ExportEndTime.ToString(),
                    ["ExportDuration"] = e => e.ExportDuration.ToString(),
                    ["SizeImported"] = e => e.SizeImported.ToString()
                };

                using (MemoryStream ms = new MemoryStream())
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    // Header names are joined with plain commas, while the values below are
                    // written through AppendQuotedComma.
                    sw.WriteLine(string.Join(",", columnMapping.Keys));
                    foreach (var entry in model)
                    {
                        var row = new StringBuilder();
                        // The header and every row enumerate the same dictionary, which keeps each
                        // column name and its value in matching positions.
                        foreach (var columnMap in columnMapping)
                        {
                            row.AppendQuotedComma(columnMap.Value.Invoke(entry));
                        }

                        sw.WriteLine(row.ToString());
                    }

                    sw.Flush();
                    ms.Seek(0, SeekOrigin.Begin);
                    // The bytes are copied to a fresh stream for the same reason as in
                    // DownloadStatisticsReport: ms is disposed at the end of the using block.
                    result.Content = new StreamContent(new MemoryStream(ms.ToArray()));
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue(@"text/csv");
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = $"ProjectLevelMigrationReport_{DateTime.Now}.csv",
                    };
                    result.StatusCode = HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Shared by GetProjectStatistics and DownloadStatisticsReport. It returns a cached model
        /// when one exists, otherwise assembles portal and domain statistics, duration and
        /// estimate, then caches the result.
        /// </summary>
        private NotificationActionResult<ProjectStatisticsModel> GetProjectDomainStatistics(Guid projectId)
        {
            string key = GetStatisticsCacheKey(projectId);
            // A cache hit returns without touching any repository or the portal, so values can be
            // up to 30 seconds old.
            var model = cacheProvider.Get<ProjectStatisticsModel>(key);

            if (model != null)
            {
                return CreateSuccessResponse(model);
            }

            DomainEntry projectEntry = dataAccess.ProjectRepository.GetById(projectId);

            if (projectEntry == null)
            {
                logger.Debug("No project found for {0}", projectId);
                // Results with a null value, from a missing project here or a missing license
                // below, are returned before the cache Add, so the next call tries again.
                return CreateSuccessResponse<ProjectStatisticsModel>(null);
            }

            string projectDomain = GetProjectDomain(projectEntry);

            var licenseKey = GetLicenseKey(projectId);

            if (string.IsNullOrEmpty(licenseKey))
            {
                logger.Debug("No license key found for {0}", projectId);
                return CreateSuccessResponse<ProjectStatisticsModel>(null);
            }

            // The configured interval is passed to GetPerformanceStatsForDateRange; the averages
            // in DomainStats come from that result.
            var dbStatisticsInterval = this.Dependencies.ConfigurationProvider.Configuration
                .MigrationPerformanceStatsInterval;
            var interval = dataAccess.DomainStatisticsRepository.GetPerformanceStatsForDateRange(
                projectDomain,
                dbStatisticsInterval);

            var aggregatedTotal = dataAccess.DomainStatisticsRepository.GetAggregatedPerformanceStats(projectDomain);

            var projectDomainEntry =
                this.dataAccess.DomainStatisticsRepository.GetProjectDetails(projectDomain);

            model = new ProjectStatisticsModel
            {
                PortalStats = GetPortalStatistics(licenseKey),
                DomainStats = GetDomainStatistics(projectDomainEntry, interval, aggregatedTotal, projectDomain)
            };

            // TotalDuration is set only for a nonzero stored duration. A negative duration still
            // gets a model, whose formatted text becomes "NotApplicable".
            if (projectDomainEntry != null && projectDomainEntry.Duration != 0)
            {
                model.TotalDuration = new MigrationTotalDuration(projectDomainEntry.Duration)
                {
                    TotalDurationFormatted = this.GetTotalDurationFormatted(projectDomainEntry.Duration)
                };
            }

            // An estimate is added only after a positive SizeToEstimate has been stored, which
            // CalculateEstimate does through SetEstimate.
            if (projectEntry.SizeToEstimate > 0)
            {
                model.Estimate = CalculateEstimateFromSizeToEstimate(model.DomainStats.AverageBytesSec,
                    model.DomainStats.TotalDataSize, projectEntry.SizeToEstimate, projectId);
            }

            if (projectEntry.HasFullDomainStats)
            {
                model.ShowNewProjectStatsView = true;
            }

            // Absolute expiry 30 seconds from now. CalculateEstimate removes this key early so a
            // new estimate shows up at once.
            cacheProvider.Add(key, model, DateTime.Now.AddSeconds(30));
            return CreateSuccessResponse(model);
        }

        /// <summary>
        /// Returns the project's license key, or an empty string when no license is found.
        /// GetProjectDomainStatistics treats the empty string as "no statistics".
        /// </summary>
        private string GetLicenseKey(Guid projectId)
        {
            var license = this.Dependencies.LicenseManager.GetLicenseInfo(projectId, false).Value;

            if (license == null)
            {
                return string.Empty;
            }

            return license.Key;
        }

        /// <summary>
        /// Fetches portal statistics JSON for the license key from the configured endpoint. A null
        /// or empty response leaves a default PortalStatisticsModel.
        /// </summary>
        private PortalStatisticsModel GetPortalStatistics(string licenseKey)
        {
            var model = new PortalStatisticsModel();
            var endpoint = ApplicationConfiguration.GetConfiguration().PortalStatisticInfoUrl;
            var domainStats = DomainStatisticsUtil.GetStatistics(endpoint, licenseKey, cacheProvider);

            if (!string.IsNullOrEmpty(domainStats))
            {
                model = JsonConvert.DeserializeObject<PortalStatisticsModel>(domainStats);
                // The null-conditional skips the Reverse call when the deserialized model has no
                // Stats.
                model.Stats?.RangeCounts.Reverse();
            }

            return model;
        }

        // The domain's item counts and sizes over time, summed per hour.
        private List<DomainStatisticsOverTimeModel> GetAggregatedStatsOverTime(string domain)
        {
            // A null repository result is treated as empty. For example, entries at 10:15 and
            // 10:45 on the same day fall into the 10:00 bucket, and their counts and sizes are
            // summed. The bucket keeps the original DateTimeKind.
            return (dataAccess.DomainStatisticsRepository.GetStatsOverTime(domain) ?? new List<ProjectDomainStatisticsOverTime>())
                .GroupBy(e => new DateTime(e.Date.Year, e.Date.Month, e.Date.Day, e.Date.Hour, 0, 0, e.Date.Kind))
                .OrderBy(g => g.Key)
                .Select(g => new DomainStatisticsOverTimeModel { Date = g.Key, Count = g.Sum(e => e.Count), Size = g.Sum(e => e.Size) })
                .ToList();
        }

        /// <summary>
        /// Builds domain totals, per-type breakdowns and over-time series from repository data.
        /// When entry is null, a default model with no breakdowns is returned.
        /// </summary>
        private DomainStatisticsModel GetDomainStatistics(ProjectDomainStatisticsEntry entry,
            ProjectDomainPerformanceStatistics performanceEntry,
            List<ProjectDomainAggregatedPerformanceStatistics> aggregatedEntries, string domain)
        {
            var model = new DomainStatisticsModel();

            var aggregatedByHour = GetAggregatedStatsOverTime(domain);

            if (entry != null)
            {
                // The size breakdown is limited to these four types, converted to their int values
                // so they can be joined with the statistics' numeric ItemType.
                var types = new List<MessageType>
                {
                    MessageType.Mail,
                    MessageType.DocumentFolder,
                    MessageType.Appointment,
                    MessageType.Document
                }.Cast<int>();

                var availableTypes = Enum.GetValues(typeof(MessageType)).Cast<int>();

                // Totals are summed over every statistics row, not only over the four types used
                // in the size breakdown.
                model.TotalDataSize = entry.Statistics.Sum(e => e.Size);
                model.TotalCount = entry.Statistics.Sum(e => e.Count);

                model.AverageItemsSec = performanceEntry.AverageItemsSec;
                model.AverageBytesSec = performanceEntry.AverageBytesSec;

                // GroupJoin followed by DefaultIfEmpty is a left outer join. Each listed type
                // appears even without data, with a null match giving Count 0 and Size 0. A type
                // with several statistics rows yields one output row per match. Rows are ordered
                // by enum value.
                model.SizeItemTypeStats = types.GroupJoin(entry.Statistics, i => i, s => s.ItemType, (id, joined) => new { id, joined })
                    .SelectMany(x => x.joined.DefaultIfEmpty(), (x, sub) => new { x, sub })
                    .OrderBy(x => x.x.id)
                    .Select(x => new ItemTypeStatisticsModel
                    {
                        ItemType = ((MessageType)x.x.id).ToString(),
                        Count = x.sub != null ? x.sub.Count : 0,
                        Size = x.sub != null ? x.sub.Size : 0,
                    }).ToList();

                // The same left outer join over every MessageType value, so the count table always
                // lists all types.
                model.CountItemTypeStats = availableTypes.GroupJoin(entry.Statistics, i => i, s => s.ItemType, (id, joined) => new { id, joined })
                    .SelectMany(x => x.joined.DefaultIfEmpty(), (x, sub) => new { x, sub })
                    .OrderBy(x => x.x.id)
                    .Select(x => new ItemTypeStatisticsModel
                    {
                        ItemType = ((MessageType)x.x.id).ToString(),
                        Count = x.sub != null ? x.sub.Count : 0,
                        Size = x.sub != null ? x.sub.Size : 0,
                    }).ToList();

                model.StatsOverTime = aggregatedByHour;
                // Copies the aggregated performance rows into view models field by field.
                model.PerformanceStats = aggregatedEntries.Select(e => new ProjectAggregatedPerformanceStatisticsModel
                {
                    StatDate = e.StatDate,
                    Count = e.Count,
                    Size = e.Size
                }).ToList();
            }

            return model;
        }

        /// <summary>
        /// Renders the stored migration duration, in milliseconds, as localized unit parts with no
        /// separators. Days appear only when nonzero; hours, minutes and seconds always appear. For
        /// example, 90,061,000 ms is 1 day, 1 hour, 1 minute and 1 second.
        /// </summary>
        private string GetTotalDurationFormatted(long migrationDurationMs)
        {
            // A negative duration returns the literal "NotApplicable" text rather than a localized
            // string.
            if (migrationDurationMs < 0)
            {
                return "NotApplicable";
            }

            StringBuilder str = new StringBuilder();
            var pStopWatchDuration = TimeSpan.FromMilliseconds((double)migrationDurationMs);

            if (pStopWatchDuration.Days > 0)
            {
                str.AppendFormat("{0}{1}", pStopWatchDuration.Days, this.Dependencies.LocalizationProvider.Get("DaysShortcut"));
            }

            str.AppendFormat("{0}{1}", pStopWatchDuration.Hours, this.Dependencies.LocalizationProvider.Get("HoursShortcut"));
            str.AppendFormat("{0}{1}", pStopWatchDuration.Minutes, this.Dependencies.LocalizationProvider.Get("MinutesShortcut"));
            str.AppendFormat("{0}{1}", pStopWatchDuration.Seconds, this.Dependencies.LocalizationProvider.Get("SecondsShortcut"));

            return str.ToString();
        }

        /// <summary>
        /// Renders a millisecond duration with localized unit names, choosing the singular key when
        /// a unit's value is 1 and leaving out zero units. For example, 3,723,000 ms gives "1
        /// &lt;hour&gt;, 2 &lt;minutes&gt;, 3 &lt;seconds&gt;".
        /// </summary>
        private string GetFormattedMs(long ms)
        {
            if (ms < 0)
            {
                return "NotApplicable";
            }

            // Durations from 0 to 999 ms are shown as "< 1" followed by the seconds shortcut
            // rather than as zero seconds.
            if (ms >= 0 && ms < 1000)
            {
                return string.Format("< 1 {0}", this.Dependencies.LocalizationProvider.Get("SecondsShortcut"));
            }

            StringBuilder str = new StringBuilder();
            var duration = TimeSpan.FromMilliseconds((double)ms);

            if (duration.Days > 0)
            {
                str.AppendFormat("{0} {1}", duration.Days, duration.Days == 1 ? this.Dependencies.LocalizationProvider.Get("DayShortcut") : this.Dependencies.LocalizationProvider.Get("DaysShortcut"));
            }

            // A ", " separator is written before a unit only when the next larger unit was also
            // written.
            if (duration.Hours > 0)
            {
                if (duration.Days > 0)
                {
                    str.Append(", ");
                }

                str.AppendFormat("{0} {1}", duration.Hours, duration.Hours == 1 ? this.Dependencies.LocalizationProvider.Get("HourShortcut") : this.Dependencies.LocalizationProvider.Get("HoursShortcut"));
            }

            if (duration.Minutes > 0)
            {
                if (duration.Hours > 0)
                {
                    str.Append(", ");
                }

                str.AppendFormat("{0} {1}", duration.Minutes, duration.Minutes == 1 ? this.Dependencies.LocalizationProvider.Get("MinuteShortcut") : this.Dependencies.LocalizationProvider.Get("MinutesShortcut"));
            }

            if (duration.Seconds > 0)
            {
                if (duration.Minutes > 0)
                {
                    str.Append(", ");
                }

                str.AppendFormat("{0} {1}", duration.Seconds, duration.Seconds == 1 ? this.Dependencies.LocalizationProvider.Get("SecondShortcut") : this.Dependencies.LocalizationProvider.Get("SecondsShortcut"));
            }

            return str.ToString();
        }

        /// <summary>
        /// Recalculates the time estimate for a new target size given in gigabytes, stores that
        /// size on the project, and drops the cached statistics so the next read includes it.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ManageProjectSettings)]
        public NotificationActionResult<CalculatedEstimateModel> CalculateEstimate([ConfigBinding(ColumnRole.Parameters)] CalculateEstimateParameters parameters)
        {
            try
            {
                DomainEntry projectEntry = dataAccess.ProjectRepository.GetById(parameters.ProjectId);

                if (projectEntry == null)
                {
                    logger.Debug("No project found for {0}", parameters.ProjectId);
                    return CreateSuccessResponse<CalculatedEstimateModel>(null);
                }

                string projectDomain = GetProjectDomain(projectEntry);

                var projectDomainEntry =
                    this.dataAccess.DomainStatisticsRepository.GetProjectDetails(projectDomain);

                var dbStatisticsInterval = this.Dependencies.ConfigurationProvider.Configuration
                    .MigrationPerformanceStatsInterval;
                var interval = dataAccess.DomainStatisticsRepository.GetPerformanceStatsForDateRange(
                    projectDomain,
                    dbStatisticsInterval);
                var aggregatedTotal = dataAccess.DomainStatisticsRepository.GetAggregatedPerformanceStats(projectDomain);

                // Built from the current domain statistics. When the project domain has no
                // statistics entry, the averages and totals are zero, so the estimate carries only
                // the target size.
                var domain = GetDomainStatistics(projectDomainEntry, interval, aggregatedTotal, projectDomain);
                if (domain != null)
                {
                    var estimate = this.CalculateEstimateFromSizeToEstimate(domain.AverageBytesSec, domain.TotalDataSize, parameters.GigoBytes,
                        parameters.ProjectId);

                    // The size is persisted before the cache is removed, so a rebuild triggered
                    // right after removal already reads the new SizeToEstimate.
                    dataAccess.ProjectRepository.SetEstimate(parameters.ProjectId, parameters.GigoBytes);

                    // Invalidate Cache
                    cacheProvider.Remove(GetStatisticsCacheKey(parameters.ProjectId));
                    return CreateSuccessResponse(estimate);
                }

                INotification notification = this.PublishUserInfoNotification(NotificationMessage.Create("NoDataForCalculate"), NotificationMessage.Create("NoDataForCalculate"));
                return CreateSuccessResponse(new CalculatedEstimateModel(), notification);
            }
            catch (Exception e)
            {
                logger.Error(e, "GetProjectStatistics");
                return CreateErrorResponse<CalculatedEstimateModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Converts the gigabyte target to bytes, subtracts what has already been transferred, and
        /// divides by the average rate. For example, 2 GB is 2,147,483,648 bytes; minus
        /// 1,073,741,824 already done leaves 1,073,741,824, and at 1,048,576 bytes per second that
        /// is 1024 seconds.
        /// </summary>
        private CalculatedEstimateModel CalculateEstimateFromSizeToEstimate(double bytesSec, long totalDataSize, double gigoBytes, Guid projectId)
        {
            long totalSeconds = 0;
            var estimatedSize = (long)(gigoBytes * 1024 * 1024 * 1024);
            var estimate = new CalculatedEstimateModel
            {
                EstimatedSize = estimatedSize
            };

            if (estimatedSize > 0)
            {
                // CalculatedSize is set only for a positive target and can be negative when more
                // data than the target has already moved. A negative value yields no time
                // estimate.
                estimate.CalculatedSize = estimatedSize - totalDataSize;
            }

            if (estimate.CalculatedSize > 0 && bytesSec > 0)
            {
                totalSeconds = (long)(estimate.CalculatedSize / bytesSec);
            }

            TimeSpan duration = TimeSpan.FromSeconds(totalSeconds);
            // TotalSeconds is set only when the remaining time is positive; otherwise it keeps its
            // default.
            if (duration.TotalSeconds > 0)
            {
                estimate.TotalSeconds = (long)duration.TotalSeconds;
            }

            try
            {
                // Asks the migration service for all running migrations through serviceCaller.
                // SendGetRunning blocks on the gRPC call.
                var result = serviceCaller.SendMessage(() => SendGetRunning());

                if (result.Count != 0)
                {
                    var configs = dataAccess.ConfigurationRepository.GetConfigurationsByProjectId(projectId, false)
                        .Select(x => x.Id.ToString()).ToList();
                    // The running migrations are keyed by configuration id strings, so the
                    // project's configuration Ids are rendered as strings for the comparison. A
                    // single match marks a migration as in progress.
                    estimate.IsMigrationInProgress = result.Keys.Any(configs.Contains);
                }
            }
            catch (ServiceCommunicationException ex)
            {
                // A communication failure is logged and ignored, leaving IsMigrationInProgress at
                // its default. Other exception types propagate to the caller.
                logger.Error(ex, "Error Server Connection");
            }

            return estimate;
        }

        #region Helpers

        /// <summary>
        /// The one key format used for both adding and removing cached project statistics, so both
        /// sides must go through this method.
        /// </summary>
        private static string GetStatisticsCacheKey(Guid projectId)
        {
            return $"Statistics_{projectId}";
        }

        /// <summary>
        /// Prefers the domain taken from the project's destination connection and falls back to the
        /// project's own Domain when that lookup returns null or empty.
        /// </summary>
        private string GetProjectDomain(DomainEntry e)
        {
            string projectDomain = _projectConnectionRepository.GetProjectDomainFromDestConnection(e.Id);

            if (string.IsNullOrEmpty(projectDomain))
            {
                return e.Domain;
            }

            return projectDomain;
        }

        #endregion

        #region Services Communication

        /// <summary>
        /// Waits synchronously for the gRPC result. GetAwaiter().GetResult() rethrows the original
        /// exception rather than wrapping it in an AggregateException.
        /// </summary>
        private Dictionary<string, MigrationProcessState> SendGetRunning()
        {
            return this.primaryMigrationServiceClient.GetRunningOverallMigrations().GetAwaiter().GetResult();
        }

        #endregion

    }
}
