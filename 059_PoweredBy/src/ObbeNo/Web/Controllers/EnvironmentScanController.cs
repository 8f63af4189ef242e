/*
 * Web API endpoints that start and stop environment scans for a migration configuration, build the
 * scan page's view model, and list, describe, upload and stream the zipped scan reports. Scan
 * requests and state queries go to the migration service over gRPC through the injected service
 * caller, while scan results, options and status are read back from the environment scan
 * repository. ReportData is the shared core: Initialize, GetData, InitializeDomainScanLevel and
 * both DownloadReport overloads all rely on it to merge live service state with the stored report
 * and license status. Report files live in two per-customer, per-configuration folders from the
 * storage location manager, and any client-supplied path is checked against them before use. Every
 * public action catches its own exceptions, logs them and returns an error result instead of
 * throwing.
 */
namespace PoweredBy.Web.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Mime;
    using System.Threading.Tasks;
    using System.Web.Http;

    using MelveVia.Grpc.Clients.Interfaces;
    using MelveVia.Grpc.Common.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Attributes;
    using mireza.Migration.Core.Enums;
    using mireza.Migration.Core.EnvironmentScan;
    using mireza.Migration.Core.EnvironmentScan.Box;
    using mireza.Migration.Core.EnvironmentScan.Dropbox;
    using mireza.Migration.Core.EnvironmentScan.Exchange;
    using mireza.Migration.Core.EnvironmentScan.FileSystem;
    using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
    using mireza.Migration.Core.EnvironmentScan.HostedExchange;
    using mireza.Migration.Core.EnvironmentScan.Imap;
    using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
    using mireza.Migration.Core.EnvironmentScan.Pst;
    using mireza.Migration.Core.EnvironmentScan.SharePoint;
    using mireza.Migration.Core.EnvironmentScan.Zimbra;
    using mireza.Migration.Core.LicenseV2;

    using Newtonsoft.Json;

    using NLog;

    using PoweredBy.Common.Interfaces;
    using PoweredBy.Common.Models.EnvironmentScan;
    using PoweredBy.DataAccess.Models;
    using PoweredBy.DataAccess.Repositories;
    using PoweredBy.DataAccess.Repositories.Interfaces;
    using PoweredBy.Domain;
    using PoweredBy.Domain.ConfigurationManagment;
    using PoweredBy.Domain.Interfaces;
    using PoweredBy.Domain.License;
    using PoweredBy.Domain.Platforms;
    using PoweredBy.Domain.UsersExport;
    using PoweredBy.Domain.Utils;
    using PoweredBy.MigrationInterface;
    using PoweredBy.Web.Helpers;
    using PoweredBy.Web.Models;
    using PoweredBy.Web.Models.EnvironmentScan;
    using PoweredBy.Web.Models.Notifications;
    using PoweredBy.Web.Utils;

    /// <summary>
    /// Every action also carries AuthorizeAction; the customer and user ids of the signed-in user
    /// scope the folders and requests built below.
    /// </summary>
    [Authorize]
    public class EnvironmentScanController : BaseApiController
    {
        /// <summary>
        /// One static NLog logger for the class; each catch block logs here before it turns the
        /// failure into an error response.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built once in the constructor from the gRPC factory. Scan start, stop and state queries
        /// reach it through serviceCaller, while UploadReport awaits it directly.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient migrationClient;

        /// <summary>
        /// Wraps calls to migrationClient: SendCommand for start and stop, SendMessage for the
        /// state query in ReportData. StopReporting and StartScanInternal catch its
        /// ServiceCommunicationException separately to return the communication error keys.
        /// </summary>
        private readonly IServiceCaller serviceCaller;

        /// <summary>
        /// Resolves the current report folder and the history folder for a customer and
        /// configuration id; IsInReportFolders, GetLatestReportPath and ReportPreviousData all
        /// depend on it.
        /// </summary>
        private readonly IStorageLocationManager storageLocationManager;

        /// <summary>
        /// Source of the stored scan report (status, options JSON, file and mail report data) read
        /// by ReportData.
        /// </summary>
        private readonly IEnvironmentScanRepository environmentScanRepository;

        private readonly IMigrationItemRepository migrationItemRepository;

        private readonly IUserManager usersManager;

        private readonly IPlatformConnectionRepository connectionRepository;

        private readonly IConnectionConfigurationHelper connectionConfigurationHelper;

        private readonly IConfigurationRepository configurationRepository;

        /// <summary>
        /// Each dependency is null-checked, so a missing registration fails when the controller is
        /// built, not on the first request. The factory is checked on its own because only the
        /// client it builds is kept.
        /// </summary>
        public EnvironmentScanController(
            ICommonWebDependencies commonDependencies,
            IGrpcClientsFactory grpcClientsFactory,
            IServiceCaller serviceCaller,
            IStorageLocationManager storageManager,
            IConfigurationRepository configurationRepository,
            IEnvironmentScanRepository environmentScanRepository,
            IMigrationItemRepository migrationItemRepository,
            IUserManager userManager,
            IPlatformConnectionRepository connectionRepository,
            IConnectionConfigurationHelper connectionConfigurationHelper)
            : base(commonDependencies)
        {
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }

            this.migrationClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
            this.serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            this.storageLocationManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.environmentScanRepository = environmentScanRepository ?? throw new ArgumentNullException(nameof(environmentScanRepository));
            this.migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            this.usersManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.connectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
            this.connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        }

        /// <summary>
        /// Maps the configuration's source platform to an options subtype, copies the request
        /// settings onto it, and for a domain-level scan also saves the date filters and rebuilds
        /// the stored configuration from its connections before handing off to StartScanInternal.
        /// </summary>
        [HttpPost]
        [AuthorizeAction]
        public NotificationActionResult StartScan([FromBody] StartEnvironmentScanParameters parameters)
        {
            try
            {
                // Rejects an invalid body before the configuration is loaded or any property of
                // the parameters is read.
                if (!this.ModelState.IsValid)
                {
                    return this.BuildModelInvalidResponse();
                }

                var configuration = this.Dependencies.ConfigurationProvider.GetConfiguration(parameters.ConfigurationId, true);

                BaseScanEnvironmentOptions requestOptions;
                // This switch covers the same eleven source platforms as the one in ReportData; a
                // platform added to one switch needs adding to the other, or it reaches the
                // NotSupportedException, which the catch below turns into the default error
                // response.
                var sourcePlatfrom = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(configuration.MigrationPlatform);
                switch (sourcePlatfrom)
                {
                    case SourcePlatform.FileSystem:
                        requestOptions = new FileSystemScanEnvironmentOptions();
                        break;
                    case SourcePlatform.GoogleApps:
                        requestOptions = new GoogleDriveScanEnvironmentOptions();
                        break;
                    case SourcePlatform.SharePoint:
                        requestOptions = new SharePointScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Office:
                        requestOptions = new OneDriveScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Exchange:
                        requestOptions = new ExchangeScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Box:
                        requestOptions = new BoxScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Dropbox:
                        requestOptions = new DropboxScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Imap:
                        requestOptions = new ImapScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Zimbra:
                        requestOptions = new ZimbraScanEnvironmentOptions();
                        break;
                    case SourcePlatform.Pst:
                        requestOptions = new PstScanEnvironmentOptions();
                        break;
                    case SourcePlatform.HostedExchange:
                        requestOptions = new HostedExchangeScanEnvironmentOptions();
                        break;
                    default:
                        throw new NotSupportedException("Scan for current platfrom is not supported.");
                }

                requestOptions.ScanType = parameters.ScanType;
                requestOptions.MaxThreads = parameters.MaxThreads;
                requestOptions.UseScanDataForEstimate = parameters.UseScanDataForEstimate;
                requestOptions.ScanSourceOption = parameters.ScanSourceOption;
                requestOptions.RetryFailedUsers = parameters.RetryFailedUsers;
                requestOptions.ShowAdditionalInformation = parameters.ShowAdditionalInformation;
                // File-permission reporting only applies when files are part of the scan: a
                // mailbox-only scan forces it off, while top-folder and archive scans take the
                // caller's choice. Any other option value leaves the property as the options
                // object set it.
                switch (parameters.ScanSourceOption)
                {
                    case ScanSourceOption.Mailbox:
                        requestOptions.ReportOnFilePermissions = false;
                        break;
                    case ScanSourceOption.TopFolder:
                    case ScanSourceOption.Archive:
                        requestOptions.ReportOnFilePermissions = parameters.ReportOnFilePermissions;
                        break;
                }

                requestOptions.DomainLevelScan = parameters.DomainLevelScan;

                // The extra fields below are only copied for a domain-level scan; for a normal
                // scan they keep the defaults of the options subtype.
                if (parameters.DomainLevelScan)
                {
                    requestOptions.ImportMigrationItems = parameters.ImportMigrationItems;
                    // Entity types travel to the service as their integer enum values. A null list
                    // throws here, and the outer catch reports it as the default error.
                    requestOptions.EntityTypesToScan = parameters.EntityTypesToScan.Select(u => (int)u).ToList();
                    requestOptions.EmailFromDateTime = parameters.EmailFromDateTime;
                    requestOptions.EmailToDateTime = parameters.EmailToDateTime;
                    requestOptions.FilesFromDateTime = parameters.FilesFromDateTime;
                    requestOptions.FilesToDateTime = parameters.FilesToDateTime;

                    // The keys are the option property names, so the four date filters are stored
                    // on the configuration under the same names the options object uses.
                    var dateProps = new Dictionary<string, object>
                    {
                        { nameof(requestOptions.EmailFromDateTime), requestOptions.EmailFromDateTime },
                        { nameof(requestOptions.EmailToDateTime), requestOptions.EmailToDateTime },
                        { nameof(requestOptions.FilesFromDateTime), requestOptions.FilesFromDateTime },
                        { nameof(requestOptions.FilesToDateTime), requestOptions.FilesToDateTime },
                    };

                    this.Dependencies.ConfigurationProvider.SaveProperties(dateProps, parameters.ConfigurationId);
                    // Read after SaveProperties so the entry built below starts from the saved
                    // state and keeps the stored description and project id.
                    var currentConfiguration = this.configurationRepository.GetById(parameters.ConfigurationId);

                    // A configuration with no stored connection id passes Guid.Empty to the merge.
                    var sourceConnectionId = currentConfiguration.SourceConnectionId.GetValueOrDefault();
                    var destinationConnectionId = currentConfiguration.DestinationConnectionId.GetValueOrDefault();
                    var scanConfiguration = this.connectionConfigurationHelper.MergeConnectionsToConfiguration(sourceConnectionId,
                        destinationConnectionId, this.GetWebCurrentCustomerId(), parameters.ConfigurationId);

                    // Overwrites the stored configuration with the merge of its source and
                    // destination connections, serialized for this id; the name is the
                    // configuration id as text.
                    var entry = new ConfigurationEntry
                    {
                        Id = parameters.ConfigurationId,
                        Configuration = ConfigurationUtils.SerializeConfiguration(scanConfiguration, parameters.ConfigurationId),
                        Name = parameters.ConfigurationId.ToString(),
                        Description = currentConfiguration.Description,
                        ProjectId = currentConfiguration.ProjectId,
                    };

                    this.configurationRepository.Update(entry, this.Dependencies.UserInfoProvider.CurrentUser.UserId);
                    // Connection files are merged after the configuration row is updated, both
                    // keyed by the same configuration id.
                    this.connectionConfigurationHelper.MergeConnectionFiles(sourceConnectionId, destinationConnectionId, parameters.ConfigurationId);
                }
                // The configuration passed on is the one read at the top of this method;
                // StartScanInternal takes its ExportDomain from it.
                return this.StartScanInternal(parameters.ConfigurationId, configuration, requestOptions);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. StartScan.");
                return this.CreateDefaultErrorResponse();
            }
        }

        /// <summary>
        /// Asks the migration service to stop the environment scan for this configuration. A
        /// communication failure returns the service error keys; any other exception returns the
        /// default error.
        /// </summary>
        [HttpPost]
        [AuthorizeAction]
        public NotificationActionResult StopReporting([FromBody] Guid configurationId)
        {
            try
            {
                this.serviceCaller.SendCommand(() => this.migrationClient.StopEnvironmentScan(configurationId.ToString()));
                return this.CreateSuccessResponse();
            }
            catch (ServiceCommunicationException ex)
            {
                log.Error(ex, "API. DashboarController.");
                return this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API.StopReporting. DashboarController.");
                return this.CreateDefaultErrorResponse();
            }
        }

        /// <summary>
        /// Resolves or creates the domain-scan configuration for the project and source connection,
        /// then returns the same view model as Initialize for that configuration id.
        /// </summary>
        [HttpPost]
        [AuthorizeAction]
        public NotificationActionResult<EnvironmentScanViewModel> InitializeDomainScanLevel([FromBody] DomainScanEnvironmentInitModel parameters)
        {
            try
            {
                var configurationId = this.GetDomainScanConfigurationId(parameters);
                var viewModel = this.ReportData(configurationId);
                return this.CreateSuccessResponse(viewModel);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. Initialize.");
                return this.CreateDefaultErrorResponse<EnvironmentScanViewModel>();
            }
        }

        /// <summary>
        /// Initialize and GetData both return ReportData's view model for the configuration and
        /// differ only in the route and the log text.
        /// </summary>
        [HttpPost]
        [AuthorizeAction]
        public NotificationActionResult<EnvironmentScanViewModel> Initialize([FromBody] Guid configurationId)
        {
            try
            {
                var viewModel = this.ReportData(configurationId);
                return this.CreateSuccessResponse(viewModel);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. Initialize.");
                return this.CreateDefaultErrorResponse<EnvironmentScanViewModel>();
            }
        }

        /// <summary>
        /// Returns up to ten zip reports from the history folder, newest first; an empty model when
        /// the folder is missing or holds none.
        /// </summary>
        [HttpPost]
        [AuthorizeAction]
        public NotificationActionResult<EnvironmentScanHistoryModel> GetDataHistory([FromBody] Guid configurationId)
        {
            try
            {
                var viewModel = this.ReportPreviousData(configurationId);
                return this.CreateSuccessResponse(viewModel);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. GetData.");
                return this.CreateDefaultErrorResponse<EnvironmentScanHistoryModel>();
            }
        }

        [HttpPost]
        [AuthorizeAction]
        public NotificationActionResult<EnvironmentScanViewModel> GetData([FromBody] Guid configurationId)
        {
            try
            {
                var viewModel = this.ReportData(configurationId);
                return this.CreateSuccessResponse(viewModel);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. GetData.");
                return this.CreateDefaultErrorResponse<EnvironmentScanViewModel>();
            }
        }

        /// <summary>
        /// Answers whether the scan can go ahead with the current selection. With
        /// ChangeMigrationSelection it is true when the configuration has any migration item; for
        /// other scan types an item must be marked Migrate. No items gives false, and a repository
        /// failure is logged and answered as true.
        /// </summary>
        [HttpGet]
        [AuthorizeAction]
        public NotificationActionResult<bool> AreUsersSelected([FromUri] Guid configurationId, [FromUri] EnvironmentScanType scanType)
        {
            var usersSelected = true;
            try
            {
                var scanItems = this.migrationItemRepository.GetByConfigurationId(configurationId);
                usersSelected = scanItems.Any(item => scanType == EnvironmentScanType.ChangeMigrationSelection || item.Migrate);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. AreUsersSelected.");
            }
            return this.CreateSuccessResponse(usersSelected);
        }

        /// <summary>
        /// Forwards an upload request for a report file to the migration service, but only after
        /// the path passes both checks below.
        /// </summary>
        [HttpPost]
        [AuthorizeAction]
        public async Task<NotificationActionResult<UploadEnvScanReportStatus>> UploadReport([FromBody] UploadEnvironmentScanReportRequest request)
        {
            try
            {
                // The path must sit under this configuration's report or history folder; the
                // existence check comes second, so a path outside them is refused without touching
                // it.
                if (!this.IsInReportFolders(request.ConfigurationId, request.FilePath))
                {
                    throw new FileNotFoundException("File not found.");
                }

                if (!File.Exists(request.FilePath))
                {
                    throw new FileNotFoundException($"File not found by path: {request.FilePath}");
                }

                var result = await this.migrationClient.UploadEnvironmentScanReport(request);

                return this.CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return this.CreateDefaultErrorResponse<UploadEnvScanReportStatus>();
            }
        }

        /// <summary>
        /// Without a path, the info is for the newest zip in the current report folder.
        /// </summary>
        [HttpGet]
        [AuthorizeAction]
        public NotificationActionResult<object> GetReportInfo([FromUri] Guid configurationId)
        {
            return this.GetReportInfoInternal(configurationId, string.Empty);
        }

        [HttpGet]
        [AuthorizeAction]
        public NotificationActionResult<object> GetReportInfo([FromUri] Guid configurationId, [FromUri] string reportPath)
        {
            return this.GetReportInfoInternal(configurationId, reportPath);
        }

        /// <summary>
        /// Returns the report's name, full path, configuration id and a Big flag. An empty path
        /// falls back to the newest report, and a given path must be inside the report folders.
        /// </summary>
        private NotificationActionResult<object> GetReportInfoInternal(Guid configurationId, string reportPath)
        {
            try
            {
                var path = string.Empty;
                if (string.IsNullOrWhiteSpace(reportPath))
                {
                    // GetLatestReportPath returns an empty string when there is no folder or no
                    // zip; File.Exists then fails and the FileNotFoundException below produces the
                    // error response.
                    path = this.GetLatestReportPath(this.storageLocationManager.GetEnvironmentScanReportFolder(this.GetWebCurrentCustomerId(), configurationId.ToString()));
                }
                else
                {
                    if (!this.IsInReportFolders(configurationId, reportPath))
                    {
                        throw new FileNotFoundException("ScanReport file doesn't exist.");
                    }

                    path = reportPath;
                }

                if (File.Exists(path))
                {
                    var file = new FileInfo(path);
                    var result = new
                    {
                        Name = file.Name,
                        Path = file.FullName,
                        ConfigurationId = configurationId,
                        Big = file.Length >= 32 * 1024 * 1024,
                    };

                    return this.CreateSuccessResponse((object)result);
                }

                throw new FileNotFoundException("ScanReport file doesn't exist.");
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return this.CreateDefaultErrorResponse<object>();
            }
        }

        /// <summary>
        /// Streams the newest zip from the current report folder, but only once the scan has
        /// finished as Failed or Completed. Any failure is logged and answered with an empty 500
        /// response instead of an error notification.
        /// </summary>
        [HttpGet]
        [AuthorizeAction]
        [Marker]
        public Task<HttpResponseMessage> DownloadReport([FromUri] Guid configurationId)
        {
            var result = new HttpResponseMessage();
            try
            {
                var report = this.ReportData(configurationId);
                // The state comes from ReportData, so a live scan for this configuration, or a
                // stored Scanning status, blocks the download.
                if (report.State == EnvironmentScannerStatus.Failed 
                    || report.State == EnvironmentScannerStatus.Completed)
                {
                    var reports = this.storageLocationManager.GetEnvironmentScanReportFolder(this.GetWebCurrentCustomerId(), configurationId.ToString());
                    var path = this.GetLatestReportPath(reports);
                    result = this.DownloadReportInternal(path);
                }
                else
                {
                    throw new InvalidOperationException("Envrioment scan report is not available for downloading.");
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            // The work is synchronous; the result is wrapped in a completed task to fit the
            // action's Task signature.
            return Task.FromResult(result);
        }

        /// <summary>
        /// Same state rule as the overload above, but streams the given file after checking that it
        /// lies inside this configuration's report or history folder.
        /// </summary>
        [HttpGet]
        [AuthorizeAction]
        [Marker]
        public Task<HttpResponseMessage> DownloadReport([FromUri] Guid configurationId, [FromUri] string reportPath)
        {
            var result = new HttpResponseMessage();
            try
            {
                var report = this.ReportData(configurationId);
                if (report.State == EnvironmentScannerStatus.Failed
                    || report.State == EnvironmentScannerStatus.Completed)
                {
                    if (!this.IsInReportFolders(configurationId, reportPath))
                    {
                        throw new FileNotFoundException("File not found.");
                    }

                    result = this.DownloadReportInternal(reportPath);
                }
                else
                {
                    throw new InvalidOperationException("Envrioment scan report is not available for downloading.");
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return Task.FromResult(result);
        }

        private Guid GetWebCurrentCustomerId()
        {
            return this.Dependencies.UserInfoProvider.CurrentUser.CustomerId;
        }

        private Guid GetWebUserId()
        {
            return this.Dependencies.UserInfoProvider.CurrentUser.UserId;
        }

        /// <summary>
        /// Decides whether a path points into this configuration's current report folder or its
        /// history folder. Both sides are made absolute with Path.GetFullPath, so ".." segments are
        /// resolved before comparing. For folder R\cfg, the path R\cfg\..\other\a.zip resolves to
        /// R\other\a.zip and is refused.
        /// </summary>
        private bool IsInReportFolders(Guid configurationId, string reportPath)
        {
            // A null, empty or blank path is never inside a folder.
            if (string.IsNullOrWhiteSpace(reportPath))
            {
                return false;
            }

            var customerId = this.GetWebCurrentCustomerId();
            var folders = new[]
            {
                this.storageLocationManager.GetEnvironmentScanReportFolder(customerId, configurationId.ToString()),
                this.storageLocationManager.GetEnvironmentScanReportHistoryFolder(customerId, configurationId.ToString()),
            };

            var fullPath = Path.GetFullPath(reportPath);
            // Folders the storage manager returns blank are skipped, so they never match.
            return folders.Where(folder => !string.IsNullOrWhiteSpace(folder)).Any(folder =>
            {
                // The trailing separator makes the check a folder prefix: with base R\cfg\, a path
                // R\cfg2\a.zip does not match although it begins with R\cfg. The comparison
                // ignores case.
                var baseFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Returns true only when the license lookup succeeds, the licensed domain equals the
        /// configuration's import domain ignoring case, a platform record matches the export/import
        /// platform pair, and its expiry lies in the future. isTrial is set before the expiry test,
        /// so an expired trial returns false with isTrial true.
        /// </summary>
        private bool GetLicenseInfo(Guid migrationProjectId, Guid configurationId, out bool isTrial)
        {
            isTrial = false;
            var hasExportLicense = false;
            try
            {
                var licenseInfo = this.Dependencies.LicenseManager.GetLicenseInfo(migrationProjectId, false);
                if (!licenseInfo.Success)
                {
                    return false;
                }

                var configuration = this.Dependencies.ConfigurationProvider.GetConfiguration(configurationId, false);
                // Both map lookups throw when a platform has no entry; the catch below then
                // returns false.
                var destinationName = PlatformDataConstants.ExportPlatformMap[configuration.MigrationPlatform];
                var destinationNameImport = PlatformDataConstants.ImportPlatformMap[configuration.MigrationPlatformImport];
                var license = licenseInfo.Value;
                var importDomain = configuration.ImportDomain;
                // A license without a domain license gives null here, which only matches a null
                // import domain.
                var licenseDomain = license.DomainLicense?.Domain;
                if (!string.Equals(licenseDomain, importDomain, StringComparison.InvariantCultureIgnoreCase))
                {
                    log.Debug("EnvironmentScanController.GetLicenseInfo Licensed domain name: {0}; Import domain: {1}", licenseDomain, importDomain);
                    return false;
                }

                var migrationLicense = license.DomainLicense?.Platforms?.Find(p => p.Source == destinationName && p.Destination == destinationNameImport);
                if (migrationLicense is null)
                {
                    log.Debug("License does not contains license record for the specified source platform.");
                    return false;
                }

                isTrial = migrationLicense.LicenseType == LicenseType.StandardTrial
                    || migrationLicense.LicenseType == LicenseType.FlamingoTrial;
                // ExpiryTicks is read as UTC ticks; a license whose expiry equals or is earlier
                // than the current UTC time gives false.
                hasExportLicense = DateTime.UtcNow < new DateTime(migrationLicense.ExpiryTicks, DateTimeKind.Utc);
            }
            catch (Exception ex)
            {
                hasExportLicense = false;
                log.Debug(ex, "EnvironmentScanController.GetLicenseInfo. Some of license infromation is missing.");
            }

            return hasExportLicense;
        }

        /// <summary>
        /// Checks the license for the configuration's project, marks the options as trial or not,
        /// and sends the scan request with the current customer and user ids. Without a valid
        /// license no request is sent and the default error is returned.
        /// </summary>
        private NotificationActionResult StartScanInternal(Guid configurationId, Configuration configuration, BaseScanEnvironmentOptions options)
        {
            try
            {
                var config = this.configurationRepository.GetShortInfo(configurationId);
                var migrationProjectId = config.ProjectId;
                if (!this.GetLicenseInfo(migrationProjectId, configurationId, out var isTrial))
                {
                    log.Debug($"User doesn't have license for how source platform.");
                    return this.CreateDefaultErrorResponse();
                }

                options.IsTrial = isTrial;
                var requestBuilder = new EnvironmentScanRequest()
                {
                    Options = options,
                    ConfigurationId = configurationId,
                    CustomerId = this.GetWebCurrentCustomerId(),
                    UserId = this.GetWebUserId(),
                    ExportDomainName = configuration.ExportDomain,
                };
                // The request goes through serviceCaller, so a communication failure arrives as
                // ServiceCommunicationException and gets the specific error keys.
                this.serviceCaller.SendCommand(() => this.migrationClient.StartEnvironmentScan(requestBuilder));
                return this.CreateSuccessResponse();
            }
            catch (ServiceCommunicationException ex)
            {
                log.Error(ex, "API. DashboarController.");
                return this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                log.Error(ex, "API. StartScanInternal.");
                return this.CreateDefaultErrorResponse();
            }
        }

        /// <summary>
        /// Sorts the folder's files by creation time, newest first, keeps .zip files and takes the
        /// first top of them. A missing folder gives an empty list.
        /// </summary>
        private List<FileInfo> GetLatestReportFiles(int top, string folderPath)
        {
            var folder = new DirectoryInfo(folderPath);
            if (!folder.Exists)
            {
                return new List<FileInfo>();
            }

            // The extension test is case-sensitive, so a file ending in .ZIP is not listed.
            var files = folder.EnumerateFiles().OrderByDescending(id => id.CreationTime).Where(f => f.Extension == ".zip").Take(top).ToList();

            return files;
        }

        /// <summary>
        /// Returns the full path of the newest .zip in the folder, or an empty string when the
        /// folder or a zip is missing. With a.zip created at 10:00, b.txt at 11:00 and c.zip at
        /// 09:00, a.zip is chosen.
        /// </summary>
        private string GetLatestReportPath(string folderPath)
        {
            var folder = new DirectoryInfo(folderPath);
            if (!folder.Exists)
            {
                return string.Empty;
            }

            var file = folder.EnumerateFiles().OrderByDescending(f => f.CreationTime).FirstOrDefault(f => f.Extension == ".zip");
            if (file == null)
            {
                return string.Empty;
            }

            // Backslashes become forward slashes in the returned path; GetReportInfoInternal
            // checks this same string with File.Exists.
            return file.FullName.Replace('\\', '/');
        }

        private EnvironmentScanHistoryModel ReportPreviousData(Guid configurationId)
        {
            var historyModel = new EnvironmentScanHistoryModel();
            var historyFiles = this.GetLatestReportFiles(10, this.storageLocationManager.GetEnvironmentScanReportHistoryFolder(this.GetWebCurrentCustomerId(), configurationId.ToString()));
            if (historyFiles == null || !CollectionHelpers.HasElements(historyFiles))
            {
                return historyModel;
            }

            var previousItems = new List<EnvironmentScanHistoryItemModel>();
            foreach (var file in historyFiles)
            {
                // The file is checked again because it can be removed between the listing and this
                // loop; missing ones are left out.
                if (file.Exists)
                {
                    previousItems.Add(new EnvironmentScanHistoryItemModel
                    {
                        Location = file.FullName,
                        Name = file.Name,
                        FileDate = file.CreationTimeUtc,
                    });
                }
            }

            historyModel.PreviousItems = previousItems;
            return historyModel;
        }

        /// <summary>
        /// Builds the scan page model: platforms, domain, icon, name and selection summary from the
        /// configuration, the scan source options and report type for the platform, then the state,
        /// options and report data from the live service and the stored report, and finally the
        /// license flags.
        /// </summary>
        private EnvironmentScanViewModel ReportData(Guid configurationId)
        {
            var result = new EnvironmentScanViewModel
            {
                Options = new BaseScanEnvironmentOptions(),
                State = EnvironmentScannerStatus.NoStatus,
                FileReport = new FileReportDataBase(),
                MailReport = new EmailStats(),
                ReportType = EnvironmentScanReportType.Generic,
                ConfigurationId = configurationId,
            };

            var configuration = this.Dependencies.ConfigurationProvider.GetConfiguration(configurationId, false);
            var sourcePlatform = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(configuration.MigrationPlatform);
            var destinationPlatform = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(configuration.MigrationPlatformImport);
            result.SourcePlatform = sourcePlatform;
            result.DestinationPlatform = destinationPlatform;
            result.SourceDomain = configuration.ExportDomain;
            result.SourcePlatformIcon = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>(configuration.MigrationPlatform)?.IconUrl;
            var shortInfo = this.configurationRepository.GetShortInfo(configurationId);
            result.ConfigurationName = shortInfo.Name;
            result.ProjectId = shortInfo.ProjectId;
            var tmp = this.usersManager.GetSummaryInfo(configurationId);
            var format = this.Dependencies.LocalizationProvider.Get(EnvironmentScanMessages.ItemsSummaryFormat);
            // The localized format gets the selected count first and the total second, e.g. 5 of
            // 20 items marked to migrate gives the arguments (5, 20).
            result.ImportItemsSummary = string.Format(format, tmp.MigrateCount, tmp.TotalCount);
            // Only item types that have an email-size or files-size column are offered for
            // scanning; the query runs later, in GetEntityTypesToScanModels.
            var scanOptions = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(sourcePlatform, destinationPlatform)
                .Where(type =>
                    MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(type, MigrationItemColumnName.EmailSize)
                    || MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(type, MigrationItemColumnName.FilesSize));

            switch (sourcePlatform)
            {
                case SourcePlatform.FileSystem:
                    {
                        result.ReportType = EnvironmentScanReportType.FileSystem;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Archive, };
                        break;
                    }
                case SourcePlatform.Box:
                    {
                        result.ReportType = EnvironmentScanReportType.Box;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Archive, };
                        break;
                    }
                case SourcePlatform.GoogleApps:
                    {
                        result.ReportType = EnvironmentScanReportType.GDrive;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.TopFolder, ScanSourceOption.Mailbox, ScanSourceOption.Archive, };
                        break;
                    }
                case SourcePlatform.Dropbox:
                    {
                        result.ReportType = EnvironmentScanReportType.Dropbox;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Archive, };
                        break;
                    }
                case SourcePlatform.SharePoint:
                    {
                        result.ReportType = EnvironmentScanReportType.SharePoint;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Archive, };
                        break;
                    }
                case SourcePlatform.Office:
                    {
                        result.ReportType = EnvironmentScanReportType.OneDrive;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.TopFolder, ScanSourceOption.Mailbox, ScanSourceOption.Archive, };
                        break;
                    }
                case SourcePlatform.Exchange:
                    {
                        result.ReportType = EnvironmentScanReportType.Exchange;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Mailbox, };
                        break;
                    }
                case SourcePlatform.Zimbra:
                    {
                        result.ReportType = EnvironmentScanReportType.Zimbra;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Mailbox, };
                        break;
                    }
                case SourcePlatform.Imap:
                    {
                        result.ReportType = EnvironmentScanReportType.Imap;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Mailbox, };
                        break;
                    }
                case SourcePlatform.Pst:
                    {
                        result.ReportType = EnvironmentScanReportType.Pst;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Mailbox, };
                        break;
                    }
                case SourcePlatform.HostedExchange:
                    {
                        result.ReportType = EnvironmentScanReportType.HostedExchange;
                        result.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.Mailbox, };
                        break;
                    }
            }

            // A platform the switch does not handle keeps the Generic type and returns now with
            // NoStatus: no stored report, live state or license is read, and ScanSourceOptions is
            // not set here.
            if (result.ReportType == EnvironmentScanReportType.Generic)
            {
                log.Warn("Environment scan report type is not handled for platform {0}. {1}", sourcePlatform, "Skip building.");
                return result;
            }

            // Archive in the options means file sizes can be scanned and Mailbox means email
            // sizes, e.g. Exchange offers only Mailbox, so every item type gets its files flag
            // off.
            var includeFiles = result.ScanSourceOptions.Contains(ScanSourceOption.Archive);
            var includeMailboxes = result.ScanSourceOptions.Contains(ScanSourceOption.Mailbox);
            result.ItemTypes = this.GetEntityTypesToScanModels(scanOptions, includeMailboxes, includeFiles);
            var databaseReport = this.environmentScanRepository.GetScanReport(configurationId, result.ReportType);
            // Asks the service which scan is running now; GetCurrentScanState blocks on the gRPC
            // call.
            var currentScan = this.serviceCaller.SendMessage<EnvironmentMigrationScanStatusModel>(this.GetCurrentScanState);
            // True when the service reports a running scan with a non-empty configuration id that
            // is not this one.
            result.OtherScanInProgress = currentScan?.ConfigurationId != null
                && currentScan.ConfigurationId != System.Guid.Empty
                 && (currentScan == null || currentScan.ConfigurationId != configurationId);
            result.State = EnvironmentScannerStatus.NoStatus;
            // A live scan of this configuration sets the state from the service and takes
            // precedence over the stored status.
            if (currentScan?.ConfigurationId == configurationId)
            {
                result.State = currentScan.Status;
            }

            // Without a live state, a stored Scanning or Completed status is kept as is and any
            // other stored status shows as Failed; with no stored report the state stays NoStatus.
            if (result.State == EnvironmentScannerStatus.NoStatus && databaseReport != null)
            {
                if (databaseReport.Status == EnvironmentScannerStatus.Scanning)
                {
                    result.State = EnvironmentScannerStatus.Scanning;
                }
                else if (databaseReport.Status == EnvironmentScannerStatus.Completed)
                {
                    result.State = EnvironmentScannerStatus.Completed;
                }
                else
                {
                    result.State = EnvironmentScannerStatus.Failed;
                }
            }

            if (databaseReport != null)
            {
                if (!string.IsNullOrEmpty(databaseReport.Options))
                {
                    // The stored options JSON replaces the empty default options so the page shows
                    // the settings of the last scan.
                    result.Options = JsonConvert.DeserializeObject<BaseScanEnvironmentOptions>(databaseReport.Options);
                }

                // A missing start time becomes default(DateTime), i.e. DateTime.MinValue.
                result.Start = databaseReport.Start ?? default(DateTime);
                result.End = databaseReport.End;
                result.ProgressState = databaseReport.ProgressState;
                result.ImportedItemsCount = databaseReport.ImportedItemsCount;
                result.ImportItemsCompletedOn = databaseReport.ImportItemsCompletedOn;
            }

            // sourcePlatform the report(report) object type/schema depends on sourcePlatform platform type
            // and report(report) data has to be converted to corresponded report(report) type
            result.FileReport = EnvironmentScanUtil.DeserializeFileScanReport(sourcePlatform, databaseReport?.FileReport);
            // Both report deserializers receive null when there is no stored report.
            result.MailReport = EnvironmentScanUtil.DeserializeMailScanReport(databaseReport?.MailReport);

            var hasLicense = this.GetLicenseInfo(shortInfo.ProjectId, configurationId, out var isTrial);
            result.IsTrial = isTrial;
            result.HasLicense = hasLicense;
            return result;
        }

        /// <summary>
        /// Returns a 200 response that streams the file as an octet-stream attachment named after
        /// the file; an empty path or a missing file throws FileNotFoundException, which the
        /// callers turn into a 500.
        /// </summary>
        private HttpResponseMessage DownloadReportInternal(string reportPath)
        {
            var result = new HttpResponseMessage();
            if (!string.IsNullOrEmpty(reportPath))
            {
                var file = new FileInfo(reportPath);
                if (file.Exists)
                {
                    // The stream is handed to StreamContent, which disposes it when the content is
                    // disposed.
                    var stream = new FileStream(reportPath, FileMode.Open, FileAccess.Read);
                    result.Content = new StreamContent(stream);
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue(DispositionTypeNames.Attachment) { FileName = file.Name };
                    result.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    throw new FileNotFoundException("File not found.");
                }
            }
            else
            {
                throw new FileNotFoundException("File not found.");
            }

            return result;
        }

        /// <summary>
        /// Returns the domain-scan configuration already stored for the project and source
        /// connection. Otherwise it creates one with a new id, merged from both connections, saves
        /// it in the Configuration phase with status Created, merges the connection files, and
        /// returns the new id.
        /// </summary>
        private Guid GetDomainScanConfigurationId(DomainScanEnvironmentInitModel parameters)
        {
            var existingConfigurationId = this.configurationRepository.GetDomainScanConfigurationId(parameters.ProjectId, parameters.SourceConnectionId);
            
            if (existingConfigurationId.HasValue)
            {
                return existingConfigurationId.GetValueOrDefault();
            }

            var sourceConnection = this.connectionRepository.GetById(parameters.SourceConnectionId);
            var destinationConnection =  this.connectionRepository.GetById(parameters.DestinationConnectionId);
            var scanConfiguration = new Configuration();

            scanConfiguration.MigrationPhase = MigrationPhase.Configuration;
            var newConfigurationId = Guid.NewGuid();
            // Only the customer id of this request is used, as the customer for the connection
            // merge.
            var request = MigrationRequestHelper.BuildBaseServiceRequest(
                this.Dependencies.UserContext,
                newConfigurationId);

            // The merge result replaces the configuration created above.
            scanConfiguration =this.connectionConfigurationHelper
                .MergeConnectionsToConfiguration(
                sourceConnection.Id,
                destinationConnection.Id,
                request.CustomerId,
                newConfigurationId);

            var entry = new ConfigurationEntry
            {
                Id = newConfigurationId,
                Configuration = ConfigurationUtils.SerializeConfiguration(scanConfiguration, newConfigurationId),
                Description = string.Empty,
                Name = newConfigurationId.ToString(),
                ProjectId = parameters.ProjectId,
                SourceConnectionId = sourceConnection.Id,
                DestinationConnectionId = destinationConnection.Id,
                Status = "Created",
                MigrationItemsBatchType = MigrationItemsBatchType.NoCondition,
                MigrationPhase = MigrationPhase.Configuration,
            };
            // The row is written before the connection files are merged under the new id, the same
            // order StartScan uses.
            this.configurationRepository.GetOrCreateDomainScanConfig(entry, this.Dependencies.UserInfoProvider.CurrentUser.UserId);
            this.connectionConfigurationHelper.MergeConnectionFiles(sourceConnection.Id, destinationConnection.Id, newConfigurationId);

            return newConfigurationId;
        }

        /// <summary>
        /// Blocks on the async gRPC state call so it can be passed to serviceCaller.SendMessage as
        /// a synchronous delegate.
        /// </summary>
        private EnvironmentMigrationScanStatusModel GetCurrentScanState()
        {
            return this.migrationClient.GetEnvironmentScanState().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Makes one model per item type, in the given order. The mail flag needs both includeMail
        /// and an email-size column, and the files flag needs both includeFiles and a files-size
        /// column; a type can end up with both flags off.
        /// </summary>
        private List<EntityTypeToScanModel> GetEntityTypesToScanModels(IEnumerable<UserType> userTypes, bool includeMail, bool includeFiles)
        {
            var result = new List<EntityTypeToScanModel>();
            userTypes.ToList().ForEach(type =>
                {
                    var isMailApplicable = includeMail && MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(type, MigrationItemColumnName.EmailSize);
                    var isFilesApplicable = includeFiles && MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(type, MigrationItemColumnName.FilesSize);
                    result.Add(new EntityTypeToScanModel(this.Dependencies.LocalizationProvider, type, isMailApplicable, isFilesApplicable));
                });

            return result;
        }
    }
}
