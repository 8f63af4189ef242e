/*
 * Exposes the automation REST API for migrations: listing and reading them, creating, updating and
 * deleting them, testing their connections, starting and stopping them, and managing their
 * migration items. Most actions follow the same shape: look up the stored configuration entry,
 * throw an RFC7807Exception with 404 if it is missing, check further preconditions that map to 400
 * or 409, then call the repositories and services reached through _dependencies. Configurations
 * are stored as serialized strings. Actions deserialize them with ConfigurationUtils, build or
 * validate them through SettingsResolver, and write them back with their configuration files
 * inside one database transaction. Each action logs any exception through NLog and rethrows it,
 * and after writes the configuration or migration-item cache for that migration is cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using MelveVia.Grpc.Common.Models.Toolbox.MigrationCsvProcessor;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.Enums;
using PoweredBy.Web.Models.ZenroVoApi.MigrationItems;
using PoweredBy.Web.Models.ZenroVoApi.Migrations;
using PoweredBy.Web.Models.ZenroVoApi.TestConnection;
using PoweredBy.Web.RFC7807;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    /// <summary>
    /// Every route below is relative to this prefix, and the RFC7807 exception filter applies to
    /// every action, which is why actions signal HTTP errors by throwing RFC7807Exception with a
    /// status code instead of returning error responses.
    /// </summary>
    [RoutePrefix("api/v1/automation/migration")]
    [AuthAccessTokenApi]
    [ApiControllerConfig]
    [Marker]
    [RFC7807ExceptionFilter("MigrationApi/MigrationApi_")]
    public class MigrationApiController : BaseApiController
    {
        /// <summary>
        /// One static logger shared by all requests to this controller; the catch block of each
        /// action writes to it before rethrowing.
        /// </summary>
        private static readonly Logger NlogLogger = LogManager.GetLogger(nameof(MigrationApiController));

        /// <summary>
        /// Passes the dependencies to the base controller; actions reach repositories, services,
        /// the connection factory, the mapper and the cache helpers through the inherited
        /// _dependencies member.
        /// </summary>
        public MigrationApiController(IApiDependencies apiDependencies)
            : base(apiDependencies)
        {
        }

        /// <summary>
        /// Returns one page of migrations with paging metadata; only the entry's id, project id and
        /// name are projected, never the serialized configuration.
        /// </summary>
        [Route]
        [HttpGet]
        public ListMigrationModel ListMigrations(int pageNumber = 1, int pageSize = 20)
        {
            try
            {
                // Paging values are normalized by PagerHelper before use, and the normalized
                // values, not the requested ones, are echoed back in the result model.
                pageNumber = PagerHelper.NormalizePageNumber(pageNumber);
                pageSize = PagerHelper.NormalizePageSize(pageSize);

                var list = _dependencies.ConfigurationRepository.GetPaged(pageNumber, pageSize);
                // If the repository returns no Items collection, migrations stays null and is
                // passed on as null rather than as an empty list.
                var migrations = list.Items?.Select(e => new MigrationModel
                {
                    Id = e.Id,
                    ProjectId = e.ProjectId,
                    Name = e.Name,
                }).ToList();

                // Total pages come from the repository's total count across all pages, not from
                // the number of items on this page.
                var totalPages = PagerHelper.CalculateTotalPages(list.TotalCount, pageSize);

                return new ListMigrationModel(migrations, list.TotalCount, totalPages, pageNumber, pageSize);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to list migrations.");
                // A bare throw keeps the original exception and stack trace, so an
                // RFC7807Exception thrown above still reaches the filter with its own status code
                // after being logged.
                throw;
            }
        }

        /// <summary>
        /// Combines three sources: the stored entry for ids, names and dates, the live process
        /// state from the migration service, and the settings resolved from the deserialized
        /// configuration.
        /// </summary>
        [Route("{id:guid}")]
        [HttpGet]
        public async Task<MigrationDetailsModel> MigrationDetails(Guid id)
        {
            try
            {
                var m = _dependencies.ConfigurationRepository.GetById(id);
                // The existence check runs before the migration service is asked, so an unknown id
                // gives 404 without a service call.
                if (m == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                // Process state is asked of the migration service by the id's string form rather
                // than read from the database; it is returned to the client as the enum's name.
                var r = await _dependencies.MigrationService.GetMigrationProcessState(id.ToString());

                // The stored configuration is a serialized string; deserializing it with the entry
                // id yields the object whose platforms and settings are reported below.
                var configuration = ConfigurationUtils.DeserializeConfiguration(m.Configuration, m.Id, true);
                // ApplicationName is set on this in-memory copy only, before the settings are
                // resolved; nothing here saves it back.
                configuration.ApplicationName = id.ToString();
                // The configuration's internal export and import platform values are translated to
                // the API's source and destination platform values, which the model carries as
                // strings.
                var source = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(configuration.MigrationPlatform);
                var destination = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(configuration.MigrationPlatformImport);

                return new MigrationDetailsModel
                {
                    Id = m.Id,
                    ProjectId = m.ProjectId,
                    ParentId = m.ParentId,
                    Name = m.Name,
                    ChangedOn = m.ChangedOn,
                    CreatedOn = m.CreatedOn,
                    MigrationProcessState = r.ToString(),
                    Destination = destination.ToString(),
                    Source = source.ToString(),
                    SourceSettings = _dependencies.SettingsResolver.GetSourceSettings(configuration, false),
                    DestinationSettings = _dependencies.SettingsResolver.GetDestinationSettings(configuration, false),
                    GeneralSettings = _dependencies.SettingsResolver.GetGeneralSettings(configuration, false),
                };
            }
            catch (Exception e)
            {
                // The entry lookup, the service call, deserialization and settings resolution all
                // share this single log message.
                NlogLogger.Error(e, "Failed to get migration details");
                throw;
            }
        }

        /// <summary>
        /// Returns one page of archived runs for a migration; the migration must exist even though
        /// the history query itself only needs the id.
        /// </summary>
        [Route("{id:guid}/histories")]
        [HttpGet]
        public ListMigrationHistoryModel ListMigrationHistory(Guid id, int pageNumber = 1, int pageSize = 20)
        {
            try
            {
                var entity = _dependencies.ConfigurationRepository.GetById(id);
                if (entity == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                // Normalization happens after the existence check, so an unknown migration gives
                // 404 whatever paging values were sent.
                pageNumber = PagerHelper.NormalizePageNumber(pageNumber);
                pageSize = PagerHelper.NormalizePageSize(pageSize);

                var historyModels =
                    _dependencies.ArchiveMigrationRepository.GetPaged(id, pageNumber, pageSize);

                // A missing CompletedDate is replaced by its type's default value via
                // GetValueOrDefault, and MigrationId is taken from the looked-up entity, which
                // equals the route id.
                var list = historyModels.Items?.Select(e => new MigrationHistoryModel
                {
                    ArchiveId = e.Id,
                    CompletedDate = e.CompletedDate.GetValueOrDefault(),
                    MigrationId = entity.Id,
                    StartDate = e.StartDate
                }).ToList();

                // As in ListMigrations, total pages are derived from the archive's total count and
                // the normalized page size.
                var totalPages = PagerHelper.CalculateTotalPages(historyModels.TotalCount, pageSize);

                return new ListMigrationHistoryModel(id, list, historyModels.TotalCount, totalPages, pageNumber, pageSize);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed list migrations history");
                throw;
            }
        }

        /// <summary>
        /// The route carries only the archive id, with an int constraint, so non-numeric values do
        /// not match this action and no migration id is checked here.
        /// </summary>
        [Route("histories/{archiveId:int}")]
        [HttpGet]
        public Task<HttpResponseMessage> DownloadHistoryResult(int archiveId)
        {
            try
            {
                var result = new HttpResponseMessage();
                // A null model means no stored result for this archive id and is answered with
                // 404.
                var model = _dependencies.MigrationResultRepository.Get(archiveId);

                if (model != null)
                {
                    // The stored result stream is handed to the response as the body without being
                    // copied into memory here.
                    result.Content = new StreamContent(model.Results);
                    result.Content.Headers.ContentType =
                        new MediaTypeHeaderValue("application/octet-stream");

                    // Marking the content as an attachment with a file name makes browsers save
                    // the body as a file instead of displaying it.
                    result.Content.Headers.ContentDisposition =
                        new ContentDispositionHeaderValue("attachment");

                    // The name uses the hh pattern, a 12-hour clock with no AM/PM part: a result
                    // time of 14:05:09 contributes _02_05_09 before the .zip extension.
                    result.Content.Headers.ContentDisposition.FileName =
                        $"results_{model.Date.ToString("yyyy_MM_dd_hh_mm_ss")}.zip";

                    result.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                return Task.FromResult(result);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Creates a migration in a fixed order: validate the body, check the project, check the
        /// name, build the configuration, inject server values, check the license, then write entry
        /// and files in one transaction and ask for the migration database.
        /// </summary>
        [Route]
        [HttpPost]
        public MigrationModel CreateMigration(NewMigrationDataModel data)
        {
            try
            {
                // ModelState holds Web API's validation of the bound body; any failure stops the
                // request with 400 before any lookup.
                if (!ModelState.IsValid)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, Resources.ModelValidationFailed);
                }

                // The project must exist (404 otherwise) and must not be archived (409 otherwise).
                var project = _dependencies.ProjectRepository.GetById(data.ProjectId);
                if (project == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound, null, $"Project with id {data.ProjectId} not found.");
                }

                if (project.IsArchived)
                {
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, Resources.ProjectAlreadyArchived);
                }

                // Names are unique per project and compared ordinally ignoring case, so a new
                // migration called "Mail" clashes with an existing "MAIL" and gets 409.
                var migrations = _dependencies.ConfigurationRepository.GetConfigurationsByProjectId(data.ProjectId, false);
                if (migrations.Any(e => String.Compare(e.Name, data.Name, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, Resources.Migrate_AlreadyExists + data.Name + ".");
                }

                // The project domain is resolved once and reused for both domain fields of the
                // configuration and for the license check.
                var domain = GetProjectDomainName(project.Id, project.Domain);

                // In Create mode the resolver turns the requested platforms and loose settings
                // into a complete Configuration plus any generated files; a failed build returns
                // its errors in the 400 problem details.
                var builtConfiguration = _dependencies.SettingsResolver.BuildConfiguration(new DynamicConfigurationParameters
                {
                    Destination = data.Destination,
                    DestinationSettings = data.DestinationSettings,
                    Source = data.Source,
                    SourceSettings = data.SourceSettings,
                    GeneralSettings = data.GeneralSettings,
                    ResolveMode = ResolveSettingsMode.Create
                });

                if (!builtConfiguration.Success)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.ModelValidationFailed)
                    {
                        Detail = Resources.BadRequest_InvalidRequest,
                        Errors = builtConfiguration.Errors
                    });
                }

                // These four values are assigned after the build, so they always come from the
                // project and the server's connection factory, whatever the resolver produced.
                builtConfiguration.Configuration.GMailDomain = domain;
                builtConfiguration.Configuration.ExchangeWsDomainName = domain;
                builtConfiguration.Configuration.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
                builtConfiguration.Configuration.DatabaseProvider = _dependencies.ConnectionFactory.DatabaseProvider;

                // The license check uses the platforms of the built configuration and runs before
                // anything is written to the database.
                CheckLicense(
                    project.Id,
                    domain,
                    builtConfiguration.Configuration.MigrationPlatform,
                    builtConfiguration.Configuration.MigrationPlatformImport);

                // The id is generated up front so the serialized configuration, the entry and its
                // file rows can all carry it before the inserts.
                var configurationId = Guid.NewGuid();

                // API-created entries always get an empty description, the Custom items batch type
                // and UpgradeState 1.
                var configEntry = new DataAccess.Models.ConfigurationEntry
                {
                    Configuration = ConfigurationUtils.SerializeConfiguration(builtConfiguration.Configuration, configurationId),
                    Id = configurationId,
                    Description = string.Empty,
                    Name = data.Name,
                    ProjectId = project.Id,
                    MigrationItemsBatchType = MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType.Custom,
                    UpgradeState = 1,
                };

                // The caller's user id is recorded with each insert below.
                var userIdentity = GetUserIdentity();

                // The entry and its files are inserted on one connection and one transaction; if
                // any insert throws, Commit is never reached and nothing is committed.
                using (var connection = _dependencies.ConnectionFactory.CreateConnection())
                {
                    connection.Open();

                    var transaction = connection.BeginTransaction();

                    _dependencies.ConfigurationRepository.Insert(configEntry, userIdentity.UserId, connection, transaction);

                    // ConfigurationFiles may be null on create; each key becomes the file name and
                    // the value's bytes are copied into Data with ToArray.
                    if (builtConfiguration.ConfigurationFiles != null)
                    {
                        foreach (var file in builtConfiguration.ConfigurationFiles)
                        {
                            _dependencies.ConfigurationFileRepository.Insert(
                                new DataAccess.Models.ConfigurationFile
                                {
                                    ConfigurationId = configurationId,
                                    Data = file.Value.ToArray(),
                                    Name = file.Key
                                }, userIdentity.UserId, connection, transaction, true);
                        }
                    }

                    // Commit comes before the database request, so the service is only asked to
                    // create a database for an entry that is already stored.
                    transaction.Commit();

                    // Database creation is sent through ServiceCaller rather than awaited here;
                    // the response is built from the request data right after.
                    _dependencies.ServiceCaller.SendCommand(() =>
                    {
                        _dependencies.MigrationService.CreateDatabase(configEntry.Id.ToString(), project.CustomerId.ToString(), false);
                    });
                }

                return new MigrationModel
                {
                    Id = configurationId,
                    Name = data.Name,
                    ProjectId = data.ProjectId
                };
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to create migration");
                throw;
            }
        }

        /// <summary>
        /// Updates name, platforms and settings of an existing migration; the migration id is read
        /// from the body, not from the route.
        /// </summary>
        [Route]
        [HttpPut]
        public MigrationModel UpdateMigration(UpdateMigrationModel data)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, Resources.ModelValidationFailed);
                }

                // A body id with no stored configuration gives 404 with the id in the message.
                var configuration = _dependencies.ConfigurationRepository.GetById(data.Id);

                if (configuration == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound, null, $"Configuration with id {data.Id} not found.");
                }

                var project = _dependencies.ProjectRepository.GetById(configuration.ProjectId);

                // Changes to migrations of an archived project are refused with 409.
                if (project.IsArchived)
                {
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, Resources.ProjectAlreadyArchived);
                }

                // A null or empty name keeps the current name; otherwise the per-project
                // case-insensitive check runs while skipping this migration, so renaming "Mail" to
                // "MAIL" is allowed.
                if (!string.IsNullOrEmpty(data.Name))
                {
                    var migrations = _dependencies.ConfigurationRepository.GetConfigurationsByProjectId(project.Id, false);

                    if (migrations.Any(e => e.Id != data.Id && String.Compare(e.Name, data.Name, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        throw new RFC7807Exception(HttpStatusCode.Conflict, null, Resources.Migrate_AlreadyExists + data.Name + ".");
                    }

                    configuration.Name = data.Name;
                }

                // Settings for a side are only accepted together with that side's platform:
                // SourceSettings without Source, or DestinationSettings without Destination, gives
                // 400.
                if (data.SourceSettings != null && !data.Source.HasValue)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, Resources.Update_Source_And_SourceSettings);
                }

                if (data.DestinationSettings != null && !data.Destination.HasValue)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, Resources.Update_Destination_And_DestinationSettings);
                }

                // The stored configuration is deserialized and passed to the resolver in Update
                // mode together with whatever source, destination and general values the request
                // supplied.
                var existedConfiguration = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configuration.Id, true);

                var builtConfiguration = _dependencies.SettingsResolver.BuildConfiguration(new DynamicConfigurationParameters
                {
                    Configuration = existedConfiguration,
                    Source = data.Source,
                    SourceSettings = data.SourceSettings,
                    Destination = data.Destination,
                    DestinationSettings = data.DestinationSettings,
                    GeneralSettings = data.GeneralSettings,
                    ResolveMode = ResolveSettingsMode.Update
                });

                if (!builtConfiguration.Success)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.ModelValidationFailed)
                    {
                        Detail = Resources.BadRequest_InvalidRequest,
                        Errors = builtConfiguration.Errors
                    });
                }

                // The domain is resolved the same way as on create and is written into both domain
                // fields after the license check.
                var domain = GetProjectDomainName(project.Id, project.Domain);

                // The license check reads the platforms of existedConfiguration, the object passed
                // to the resolver, not those of builtConfiguration.Configuration.
                CheckLicense(project.Id, domain,
                   existedConfiguration.MigrationPlatform,
                   existedConfiguration.MigrationPlatformImport);

                builtConfiguration.Configuration.GMailDomain = domain;
                builtConfiguration.Configuration.ExchangeWsDomainName = domain;
                // The connection string and provider are set again from the server, overriding any
                // values carried over in the stored configuration.
                builtConfiguration.Configuration.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
                builtConfiguration.Configuration.DatabaseProvider = _dependencies.ConnectionFactory.DatabaseProvider;

                // The entity's serialized configuration is replaced in memory only; it reaches the
                // database through the Update call inside the transaction.
                configuration.Configuration =
                    ConfigurationUtils.SerializeConfiguration(builtConfiguration.Configuration, configuration.Id);

                var userIdentity = GetUserIdentity();

                using (var connection = _dependencies.ConnectionFactory.CreateConnection())
                {
                    connection.Open();

                    var transaction = connection.BeginTransaction();

                    // The entity update and the file writes share one connection and transaction,
                    // so they commit together or not at all.
                    _dependencies.ConfigurationRepository.Update(configuration, userIdentity.UserId, connection, transaction);

                    // Existing files are loaded through the repository without passing the open
                    // connection or transaction.
                    var existedConfigurationFiles = _dependencies.ConfigurationFileRepository.GetConfigurationFiles(configuration.Id);

                    foreach (var item in builtConfiguration.ConfigurationFiles)
                    {
                        // Files are matched by name ignoring case with invariant culture: a match
                        // is overwritten in place, any other generated file is inserted, and
                        // stored files that the build did not produce are left as they are.
                        var exists =
                            existedConfigurationFiles
                                .FirstOrDefault(e => string.Compare(e.Name, item.Key, StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (exists != null)
                        {
                            exists.Data = item.Value.ToArray();

                            _dependencies.ConfigurationFileRepository.Update(exists, userIdentity.UserId, connection, transaction);
                        }
                        else
                        {
                            _dependencies.ConfigurationFileRepository.Insert(
                                new DataAccess.Models.ConfigurationFile
                                {
                                    ConfigurationId = configuration.Id,
                                    Data = item.Value.ToArray(),
                                    Name = item.Key
                                }, userIdentity.UserId, connection, transaction, true);
                        }
                    }

                    transaction.Commit();

                    // The cache is cleared after commit, so later reads load the new configuration
                    // instead of the cached one.
                    _dependencies.ClearConfigurationCache(data.Id);
                }

                return new MigrationModel()
                {
                    Id = configuration.Id,
                    Name = configuration.Name,
                    ProjectId = configuration.ProjectId
                };
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to update migration");
                throw;
            }
        }

        /// <summary>
        /// Deletes a migration and all its related data, refusing with 409 while it is running or
        /// while an inventory scan on it is in progress.
        /// </summary>
        [Route]
        [HttpDelete]
        public async Task DeleteMigration(Guid id)
        {
            try
            {
                if (_dependencies.ConfigurationRepository.GetById(id) == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                // The running-migrations result may be null, in which case the running check is
                // skipped; otherwise its keys are compared with the id's string form.
                var migrationIds = (await _dependencies.MigrationService.GetRunningOverallMigrations())?.Keys;

                if (migrationIds != null && migrationIds.Contains(id.ToString()))
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, null, Resources.Delete_Running_Migration));
                }

                // Only a scan whose ConfigurationId is this migration and whose status is in
                // progress blocks deletion; a scan on another migration does not.
                var environmentScannerStatus = await _dependencies.MigrationService.GetEnvironmentScanState();

                if (environmentScannerStatus.ConfigurationId == id &&
                    environmentScannerStatus.Status.IsInProgress())
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, null, Resources.Inventory_InProgress));
                }

                GetUserIdentity();

                // One repository call removes the configuration and everything related to it,
                // after which the cached configuration for this id is cleared.
                _dependencies.ConfigurationRepository.DeleteParentConfigurationWithAllRelatedData(id, 0);
                _dependencies.ClearConfigurationCache(id);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to delete migration");
                throw;
            }
        }

        /// <summary>
        /// Starts a connection test for a stored migration and returns the test task id that the
        /// client then polls through TestConnectionState.
        /// </summary>
        [Route("{id:guid}/testconnection")]
        [HttpGet]
        public async Task<StartTestConnectionModel> TestConnection(Guid id, TestConnnectionType testConnectionType)
        {
            try
            {
                var configEntry = _dependencies.ConfigurationRepository.GetById(id);
                if (configEntry == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                // Only the All test type is screened against platforms; every other test type goes
                // straight to the service.
                if (testConnectionType == TestConnnectionType.All)
                {
                    var configuration = ConfigurationUtils.DeserializeConfiguration(configEntry.Configuration, configEntry.Id,
                        true);

                    // These platforms have no member in MigrationPlatformExport: compared by name.
                    if (new[] { "HCLNoteExporter", "ManagedRestWebservices", "WMailAgileExporter" }.Contains(configuration.MigrationPlatform.ToString()))
                    {
                        // The 409 message is built from two resource texts around the description
                        // of the configured export platform.
                        throw new RFC7807Exception(HttpStatusCode.Conflict,
                            null,
                            Resources.Migrate_EnvScan_TestConnDisabled + PoweredBy.Common.Helpers.DescriptionAttr(configuration.MigrationPlatform) + Resources.Migrate_EnvScan_TestConnDisabled2);
                    }
                }

                // Customer and user ids come from the caller's identity; client IP and user agent
                // come from the current HttpContext and are null when there is no current request.
                var userIdentity = GetUserIdentity();

                var testRequest = new TestConnectionRequest
                {
                    ConfigurationId = configEntry.Id,
                    CustomerId = userIdentity.CustomerId,
                    UserId = userIdentity.UserId,
                    ApplicationName = configEntry.Id.ToString(),
                    TestType = testConnectionType,
                    IpAddress = System.Web.HttpContext.Current?.Request?.UserHostAddress,
                    UserAgent = System.Web.HttpContext.Current?.Request?.UserAgent,
                };

                // The service only starts the test; its TaskId is returned together with the
                // migration id.
                var resultModel = await _dependencies.TestConnectionService.StartTest(testRequest);

                var result = new StartTestConnectionModel
                {
                    MigrationId = id,
                    TestId = resultModel.TaskId
                };

                return result;
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to test connection");
                throw;
            }
        }

        /// <summary>
        /// The id here is the test task id returned by TestConnection, not a migration id, so it is
        /// a plain string with no route constraint and no configuration lookup.
        /// </summary>
        [Route("testconnectionstate")]
        [HttpGet]
        public async Task<TestConnectionStateModel> TestConnectionState(string id)
        {
            try
            {
                var userIdentity = GetUserIdentity();

                var r = new TestConnectionProgressRequest()
                {
                    CustomerId = userIdentity.CustomerId,
                    UserId = userIdentity.UserId,
                    IpAddress = System.Web.HttpContext.Current?.Request?.UserHostAddress,
                    UserAgent = System.Web.HttpContext.Current?.Request?.UserAgent,
                    TaskId = id,
                };

                var result = await _dependencies.TestConnectionService.GetProgress(r);

                // A failed service status is checked first and gives 500 with the service's
                // message, so a failed call is never reported as a missing test.
                if (!result.Status.Success)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.InternalServerError, null, result.Status.Message));
                }

                // A successful call that cannot find the task gives 404.
                if (result.TestNotFound)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.NotFound, null, Resources.Migrate_EnvScan_CannotFindTest));
                }

                // Results may be null and then stay null; each result is wrapped in a TestResult.
                var model = new TestConnectionStateModel
                {
                    IsCompleted = result.Completed,
                    TestId = id,
                    Results = result.Results?.Select(e => new TestResult(e)).ToList()
                };

                return model;
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to get test connection state");
                throw;
            }
        }

        /// <summary>
        /// Starts a migration after a chain of checks, each ending the request with its own status:
        /// existence, archived project, schedule, process state, inventory scan, license, settings,
        /// items, then checks that depend on the start mode.
        /// </summary>
        [Route("{id:guid}/start")]
        [HttpPost]
        public async Task StartMigration(Guid id, StartMode mode)
        {
            try
            {
                var configurationEntry = _dependencies.ConfigurationRepository.GetById(id);
                if (configurationEntry == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                var project = _dependencies.ProjectRepository.GetById(configurationEntry.ProjectId);
                if (project.IsArchived)
                {
                    // The 409 message embeds the project's domain between two resource texts.
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, Resources.Migrate_AssociatedProjectArchived + project.Domain + Resources.Migrate_AssociatedProjectArchived2);
                }

                // Any schedule entry for the migration blocks a manual start with 409.
                if (_dependencies.SchedulingRepository.Get(id) != null)
                {
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, "The migration is scheduled and cannot be started manually.");
                }

                // Running, Starting, Stopping and Preparing all count as already running; any
                // other process state lets the start proceed.
                var processState = await _dependencies.MigrationService.GetMigrationProcessState(id.ToString());
                if (processState == MigrationProcessState.Running ||
                    processState == MigrationProcessState.Starting ||
                    processState == MigrationProcessState.Stopping ||
                    processState == MigrationProcessState.Preparing)
                {
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, "The migration is already running.");
                }

                // The stored configuration is deserialized here; it is validated below, and for a
                // failed-items restart its MigrationType is changed on this in-memory object.
                var builtConfiguration = ConfigurationUtils.DeserializeConfiguration(configurationEntry.Configuration, configurationEntry.Id, true);

                // If inventory task in progress, do not start migration
                EnvironmentMigrationScanStatusModel environmentScannerStatus = await _dependencies.MigrationService.GetEnvironmentScanState();
                // Only an in-progress inventory scan on this same migration blocks the start.
                if (environmentScannerStatus.ConfigurationId == id &&
                     environmentScannerStatus.Status.IsInProgress())
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.Conflict, null, Resources.Migrate_InventoryScanInProgress));
                }

                var userIdentity = GetUserIdentity();

                var domain = GetProjectDomainName(project.Id, project.Domain);

                // The license check uses the platforms of the stored configuration and the
                // project's resolved domain.
                CheckLicense(project.Id, domain,
                builtConfiguration.MigrationPlatform,
                builtConfiguration.MigrationPlatformImport);

                // Each validation error becomes an ErrorDetail with reason ValidateValueError and
                // the error's message; a null or empty result lets the start proceed.
                var errors = _dependencies.SettingsResolver.Validate(builtConfiguration);

                if (errors != null && errors.Count > 0)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.Migrate_Start_CannotStart)
                    {
                        Detail = Resources.Migrate_Start_CheckSettings,
                        Errors = errors.Select(e => new ErrorDetail
                        {
                            Reason = ErrorReason.ValidateValueError,
                            Message = e.ErrorMessage
                        }).ToList()
                    });
                }

                // The items check needs at least one item to migrate and no duplicates; duplicates
                // are joined with ", " into the message, so items a and b give "a, b".
                var existedItemsInfo = _dependencies.MigrationItemRepository.ValidateItems(id);

                if (!existedItemsInfo.HasItemsToMigrate)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, Resources.Migrate_Start_NoItems);
                }

                if (existedItemsInfo.DuplicateItems != null && existedItemsInfo.DuplicateItems.Any())
                {
                    var detail = String.Join(", ", existedItemsInfo.DuplicateItems);
                    throw new RFC7807Exception(HttpStatusCode.BadRequest, null, Resources.Migrate_Start_DuplicateItemsExist + detail);
                }

                // A failed-items restart needs at least one supported failed item, unless
                // ForceFailedItemsIfAny is set in the configuration, in which case the count is
                // not checked.
                if (mode == StartMode.RestartFailedItems && !builtConfiguration.ForceFailedItemsIfAny)
                {
                    var statisticModel = _dependencies.StatisticRepository;
                    if (statisticModel.GetTotalSupportedFailedItemsCount(configurationEntry.Id.ToString()) == 0)
                    {
                        throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.Migrate_Start_NoFailedItemsRetry));
                    }
                }

                // Mode-specific handling: a failed-users restart needs at least one failed user, a
                // failed-items restart switches MigrationType to RunFailedItemsOnly, and
                // check-users-only is refused for one import platform.
                if (mode == StartMode.RestartFailedUsers)
                {
                    var statisticModel = _dependencies.StatisticRepository;
                    if (statisticModel.GetFailedUsersCount(configurationEntry.Id.ToString()) == 0)
                    {
                        throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.Migrate_Start_NoFailedUsersRetry));
                    }
                }
                else if (mode == StartMode.RestartFailedItems)
                {
                    builtConfiguration.MigrationType = mireza.Migration.Core.Enums.MigrationType.RunFailedItemsOnly;
                }
                else if (mode == StartMode.CheckUsersOnly)
                {
                    if (builtConfiguration.MigrationPlatformImport.ToString() == "MicrosoftPowershellImporter") // no member of that name in MigrationPlatformImport
                    {
                        throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, "Cannot use start mode '" + builtConfiguration.MigrationPlatformImport + "' with start mode checkusersonly."));
                    }
                }

                // The preparation step gets the caller's context, the entry id and three flags
                // derived from the single mode value, so at most one flag is true.
                _dependencies.ConfigurationPreprocessor.PrepareMigrationProcessWebVersion(
                    new MelveVia.Grpc.Common.Models.UserContext() { CustomerId = userIdentity.CustomerId, UserId = userIdentity.UserId },
                    configurationEntry.Id, mode == StartMode.CheckUsersOnly, mode == StartMode.RestartFailedUsers, mode == StartMode.RestartFailedItems);

                // The service start is the last step, reached only when every check and the
                // preparation above passed.
                TaskHelper.ExecuteSyncTask(() => _dependencies.MigrationService.Start(new StartMigrationRequest { MigrationId = configurationEntry.Id.ToString() }));
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to start migration");
                throw;
            }
        }

        /// <summary>
        /// Only existence is checked; the stop request goes to the service whatever the current
        /// process state is.
        /// </summary>
        [Route("{id:guid}/stop")]
        [HttpPost]
        public void StopMigration(Guid id)
        {
            try
            {
                if (_dependencies.ConfigurationRepository.GetById(id) == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                _dependencies.MigrationService.Stop(id.ToString());
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to stop migration");
                throw;
            }
        }

        /// <summary>
        /// Looks the item up by itemId and maps the entity to the API model with the configured
        /// mapper; 404 when no item has that id.
        /// </summary>
        [Route("{id:guid}/items/{itemId}")]
        [HttpGet]
        public MigrationItemModel MigrationItemDetails(Guid id, int itemId)
        {
            try
            {
                var item = _dependencies.MigrationItemRepository
                    .GetById(itemId);

                if (item == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                return _dependencies.Mapper.Map<MigrationItemModel>(item);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to get migration item");
                throw;
            }
        }

        /// <summary>
        /// Asks the tools service to import migration items from the source platform, passing
        /// overwrite through; the result model only echoes the inputs, and the import's state is
        /// read through CheckImportItemsState.
        /// </summary>
        [Route("{id:guid}/items/import")]
        [HttpPost]
        public ImportItemsModel ImportItemsFromSource(Guid id, bool overwrite)
        {
            try
            {
                var entity = _dependencies.ConfigurationRepository.GetById(id);
                if (entity == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                var userIdentity = GetUserIdentity();

                // The request carries the migration id both as a Guid and as its string form in
                // ApplicationName, together with the caller's identity and client details.
                var request = new ImportMigrationItemsFromSourceRequest
                {
                    ApplicationName = id.ToString(),
                    ConfigurationId = id,
                    CustomerId = userIdentity.CustomerId,
                    IpAddress = System.Web.HttpContext.Current?.Request?.UserHostAddress,
                    UserAgent = System.Web.HttpContext.Current?.Request?.UserAgent,
                    UserId = userIdentity.UserId,
                    Overwrite = overwrite
                };

                var result = _dependencies.ToolsService.RunImportMigrationItems(request);

                // An unsuccessful call gives 500 with the service's message; on success the
                // migration's item cache is cleared.
                if (!result.Success)
                {
                    throw new RFC7807Exception(HttpStatusCode.InternalServerError, null, result.Status.Message);
                }

                _dependencies.ClearMigrationItemsCache(id);

                return new ImportItemsModel()
                {
                    MigrationId = id,
                    Overwrite = overwrite
                };
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to import items");
                throw;
            }
        }

        /// <summary>
        /// Reports the item-import state for a migration, as returned by the tools service; a
        /// failed call gives 500 with the service's message.
        /// </summary>
        [Route("{id:guid}/items/checkimportstate")]
        [HttpGet]
        public ImportItemsStateModel CheckImportItemsState(Guid id)
        {
            try
            {
                var configuration = _dependencies.ConfigurationRepository.GetById(id);
                if (configuration == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                var result = _dependencies.ToolsService.CheckImportMigrationState(id.ToString());
                if (!result.Success)
                {
                    throw new RFC7807Exception(HttpStatusCode.InternalServerError, null, result.Status.Message);
                }

                return new ImportItemsStateModel()
                {
                    MigrationId = id,
                    State = result.Value
                };
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to check import items state");
                throw;
            }
        }

        /// <summary>
        /// Removes every migration item of the migration in one repository call recorded with the
        /// caller's user id, then clears the item cache.
        /// </summary>
        [Route("{id:guid}/items/deleteall")]
        [HttpDelete]
        public void DeleteAll(Guid id)
        {
            try
            {
                if (_dependencies.ConfigurationRepository.GetById(id) == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                var userIdentity = GetUserIdentity();

                _dependencies.MigrationItemRepository.DeleteMigrationItems(id, userIdentity.UserId);

                _dependencies.ClearMigrationItemsCache(id);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to delete migration item");
                throw;
            }
        }

        /// <summary>
        /// Deletes the listed items of a migration; the list is checked before the migration
        /// lookup, so an empty or missing list gives 400 even for an unknown migration.
        /// </summary>
        [Route("{id:guid}/items")]
        [HttpDelete]
        public void Delete(Guid id, IEnumerable<int> itemIds)
        {
            try
            {
                if (itemIds == null || itemIds.Count() == 0)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest,
                        null, Resources.BadRequest_WrongDataNoItems);
                }

                if (_dependencies.ConfigurationRepository.GetById(id) == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                var userIdentity = GetUserIdentity();

                // The migration id and the item ids are both passed to the repository together
                // with the caller's user id.
                _dependencies.MigrationItemRepository.DeleteMigrationItems(id, userIdentity.UserId, itemIds);

                _dependencies.ClearMigrationItemsCache(id);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to delete migration items");
                throw;
            }
        }

        /// <summary>
        /// Partially updates up to 50 existing items of a migration; fields left null in the
        /// request keep their stored values.
        /// </summary>
        [Route("{id:guid}/items")]
        [HttpPut]
        public void UpdateItems(Guid id, IEnumerable<AddUpdateMigrationItemModel> items)
        {
            try
            {
                // A null or empty list gives 400; the limit is checked next, so 51 items give 400
                // while 50 are accepted.
                if (items == null || items.Count() == 0)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest,
                        null, Resources.BadRequest_WrongDataNoItems);
                }

                if (items.Count() > 50)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest,
                        null, $"{Resources.BadRequest_WrongDataTooMuchItems} {50}.");
                }

                // The migration lookup comes after the size checks, so a bad list is rejected
                // before the database is asked.
                if (_dependencies.ConfigurationRepository.GetById(id) == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                // If import items in progress, do not allow this request
                var resultImportState = _dependencies.ToolsService.CheckImportMigrationState(id.ToString());
                // Updates are refused with 500 when the import state cannot be read and with 409
                // while an item import for this migration is in RunningState.
                if (!resultImportState.Success)
                {
                    throw new RFC7807Exception(HttpStatusCode.InternalServerError, null, resultImportState.Status.Message);
                }

                if (resultImportState.Value == ImportMigrationItemsState.RunningState)
                {
                    throw new RFC7807Exception(HttpStatusCode.Conflict, null, Resources.Migrate_ImportInProgress);
                }

                // Every item must carry an Id; this has to pass before the lookup below, which
                // reads e.Id.Value on each item.
                var modelErrors = GetCommonUpdateItemsValidationErrors(items);

                if (modelErrors.Count > 0)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.ModelValidationFailed)
                    {
                        Detail = Resources.BadRequest_InvalidRequest,
                        Errors = modelErrors
                    });
                }

                // Only items belonging to this migration with the requested ids are loaded.
                var entities = _dependencies.MigrationItemRepository
                    .GetByIds(id, items.Select(e => e.Id.Value).ToList());

                // Requested ids with no loaded entity are listed: ids 1, 2 and 3 with only 1 and 3
                // found give a 400 whose detail ends with 2.
                var itemsToUpdate = items.Where(e => !entities.Any(d => d.Id == e.Id));

                if (itemsToUpdate.Count() > 0)
                {
                    throw new RFC7807Exception(new RFC7807ProblemDetails(HttpStatusCode.BadRequest, null, Resources.ModelValidationFailed)
                    {
                        Detail = $"{Resources.BadRequest_ItemsMissing} " + string.Join(",", itemsToUpdate.Select(e => e?.Id)),
                    });
                }

                // Each loaded entity takes the first request item with its id, so a later
                // duplicate of the same id in the request is ignored.
                entities.ToList().ForEach(e =>
                {
                    var item = items.FirstOrDefault(d => d.Id == e.Id);

                    if (item == null)
                    {
                        throw new RFC7807Exception(HttpStatusCode.BadRequest, null, $"Do not found update data for item {e.Id}");
                    }

                    // Each field is overwritten only when the request supplies a value, so null
                    // keeps the stored value and a field cannot be cleared to null through this
                    // action.
                    e.ExportType = item.ExportType ?? e.ExportType;
                    e.ImportType = item.ImportType ?? e.ImportType;
                    e.Migrate = item.Migrate ?? e.Migrate;
                    e.ExportName = item.ExportName ?? e.ExportName;
                    e.ImportName = item.ImportName ?? e.ImportName;
                    e.Name = item.Name ?? e.Name;
                    e.Description = item.Description ?? e.Description;
                    e.Password = item.Password ?? e.Password;
                    e.Priority = item.Priority ?? e.Priority;
                    e.DocumentsPath = item.DocumentsPath ?? e.DocumentsPath;
                    e.ArchivePath = item.ArchivePath ?? e.ArchivePath;
                    e.Mail = item.Mail ?? e.Mail;
                    e.Contacts = item.Contacts ?? e.Contacts;
                    e.Tasks = item.Tasks ?? e.Tasks;
                    e.Drive = item.Drive ?? e.Drive;
                    e.Calendar = item.Calendar ?? e.Calendar;
                    e.Channels = item.Channels ?? e.Channels;
                    e.Sites = item.Sites ?? e.Sites;
                    e.Notes = item.Notes ?? e.Notes;
                    e.SendEmailOnComplete = item.SendEmailOnComplete ?? e.SendEmailOnComplete;
                    e.ObjectRef = item.ObjectRef ?? e.ObjectRef;
                    e.ImportObjectRef = item.ImportObjectRef ?? e.ImportObjectRef;
                    e.DocumentsDestinationPath = item.DocumentsDestinationPath ?? e.DocumentsDestinationPath;
                });

                // All merged entities are saved in one repository call with the caller's user id,
                // and the item cache is cleared afterwards.
                var userIdentity = GetUserIdentity();

                _dependencies.MigrationItemRepository.UpdateMigrationItems(id, entities, userIdentity.UserId);

                _dependencies.ClearMigrationItemsCache(id);
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to update migration items");
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list for null input, and at most one Required error however many items
        /// lack an Id.
        /// </summary>
        private IList<ErrorDetail> GetCommonUpdateItemsValidationErrors(IEnumerable<AddUpdateMigrationItemModel> items)
        {
            var errors = new List<ErrorDetail>();

            if (items == null)
            {
                return errors;
            }

            if (items.Any(e => !e.Id.HasValue))
            {
                errors.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message = "Item Id is required."
                });
            }

            return errors;
        }

        /// <summary>
        /// Adds one Required error per missing field kind, so at most four errors whatever the item
        /// count; empty strings count as missing for ImportName and ExportName.
        /// </summary>
        private IList<ErrorDetail> GetCommonCreateItemsValidationErrors(IEnumerable<AddUpdateMigrationItemModel> items)
        {
            IList<ErrorDetail> errors = new List<ErrorDetail>();

            if (items == null)
            {
                return errors;
            }

            if (items.Any(e => string.IsNullOrEmpty(e.ImportName)))
            {
                errors.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message = "ImportName is required."
                });
            }

            if (items.Any(e => !e.ExportType.HasValue))
            {
                errors.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message = "ExportType is required."
                });
            }

            if (items.Any(e => !e.ImportType.HasValue))
            {
                errors.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message = "ImportType is required."
                });
            }

            if (items.Any(e => string.IsNullOrEmpty(e.ExportName)))
            {
                errors.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message = "ExportName is required."
                });
            }

            return errors;
        }

        /// <summary>
        /// Builds a blank Configuration with only the two platforms set from the query values and
        /// returns the resolver's source, destination and general settings for it, called with
        /// true, as an anonymous object.
        /// </summary>
        [Route("help")]
        [HttpGet]
        public object Help(SourcePlatform source, DestinationPlatform destination)
        {
            try
            {
                var conf = new Configuration();

                // The API's source and destination values are mapped back to the configuration's
                // internal export and import platforms, the reverse of the mapping used in
                // MigrationDetails.
                conf.MigrationPlatform = PlatformsConverter.MapMigrationPlatformExportBySourcePlatform(source);
                conf.MigrationPlatformImport = PlatformsConverter.MapMigrationPlatformImportByDestinationPlatform(destination);

                return new
                {
                    sourceHelp = _dependencies.SettingsResolver.GetSourceSettings(conf, true),
                    destinationHelp = _dependencies.SettingsResolver.GetDestinationSettings(conf, true),
                    generalHelp = _dependencies.SettingsResolver.GetGeneralSettings(conf, true),
                };
            }
            catch (Exception e)
            {
                NlogLogger.Error(e, "Failed to get help");
                throw;
            }
        }
    }
}
