/*
 * Builds migration result reports for a configuration and returns them as zipped bytes, which it
 * also stores in the report repository and announces through published events. Total and per-item
 * reports start from the configuration and the elapsed time. The code gathers statistics and runs
 * an external results generator process that writes into a temporary folder. Failure-item reports
 * instead read the failed rows of the export and import result tables into files. Either way
 * GetZipStream zips the folder, the bytes are saved, and the folder is deleted. Background
 * requests are deduplicated by a key per configuration and item list, held in
 * _generateReportsTasks under a static lock, and removed again when the work finishes.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;
using mireza.Migration.Core.Windows;
using mireza.Migration.MigrationProcess.MigrationResults;
using mireza.Migration.Report;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.Report
{
    public class ReportManager : IReportManager
    {
        #region Fields
        private static readonly Logger log = LogManager.GetLogger("ReportManager");

        private static readonly object _lockGenerateIndividualReportObj = new object();
        /// <summary>
        /// Static, so every ReportManager instance shares it, while _generateReportsTasks belongs
        /// to one instance. It guards the check-then-add in both Start...Task methods and the key
        /// removals in the finally blocks of both report kinds.
        /// </summary>
        private static readonly object _lockGenerateCompletedReportObj = new object();

        private readonly IEventsPublisher _eventPublisher;
        private readonly IConfigurationReportRepository _reportRepository;
        private readonly IMigrationSlavesManager _migrationSlaveManager;
        private readonly IStorageLocationManager _locationManager;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly DataAccess.IConnectionFactory _connectionFactory;
        private readonly ITotalStatisticsFactory _totalStatisticsFactory;
        #endregion

        /// <summary>
        /// Maps a report key to the task generating it, so a second request for the same key gets
        /// the running task instead of starting another. Keys are "{configurationId}_{ids joined by
        /// commas}" for result reports and "{configurationId}_FailureItems_{id}" for failure-item
        /// reports.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task<GenerateReportResult>> _generateReportsTasks = new ConcurrentDictionary<string, Task<GenerateReportResult>>();

        #region c-tor
        /// <summary>
        /// Every dependency is required: a null for any of the seven arguments throws
        /// ArgumentNullException.
        /// </summary>
        public ReportManager(IConfigurationReportRepository configurationReportRepository,
            IMigrationSlavesManager migrationSlavesManager,
            IEventsPublisher eventPublisher,
            IStorageLocationManager locationManager,
            DataAccess.IConnectionFactory connectionFactory,
            ITotalStatisticsFactory totalStatisticsFactory,
            IConfigurationRepository configurationRepository)
        {
            if (configurationReportRepository == null)
            {
                throw new ArgumentNullException("configurationReportDataAccessLayerFactory");
            }

            if (migrationSlavesManager == null)
            {
                throw new ArgumentNullException("migrationSlavesManager");
            }

            if (eventPublisher == null)
            {
                throw new ArgumentNullException("eventPublisher");
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException("locationManager");
            }

            this._reportRepository = configurationReportRepository;
            this._migrationSlaveManager = migrationSlavesManager;
            this._eventPublisher = eventPublisher;
            this._locationManager = locationManager;
            this._configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this._connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this._totalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Awaits the shared generation task for one item. If StartGenerateReportTask returned
        /// null, awaiting it throws, so that case also ends in this catch, which publishes a Failed
        /// event and returns null. A null result can also come from a completed task, when no
        /// processing migration exists for the configuration.
        /// </summary>
        public async Task<GenerateReportResult> GenerateReportAsync(Guid configurationId, string migrationItemId,
            ReportType reportType)
        {
            try
            {
                return await this.StartGenerateReportTask(configurationId, new List<string> { migrationItemId },
                    reportType);
            }
            catch (Exception exception)
            {
                log.Error(exception, "Failed to generate completed migration report.");
            }

            this.PublishGenerateReportCompleted(configurationId, migrationItemId,
                GenerateReportState.Failed);
            return null;
        }

        /// <summary>
        /// Works like the single-item overload, except that a null id list becomes an empty one,
        /// giving the key "{configurationId}_". A failure here only logs and returns null, without
        /// publishing an event.
        /// </summary>
        public async Task<GenerateReportResult> GenerateReportAsync(Guid configurationId, List<string> ids,
            ReportType reportType)
        {
            try
            {
                return await this.StartGenerateReportTask(configurationId, ids ?? new List<string>(), reportType);
            }
            catch (Exception exception)
            {
                log.Error(exception, "Failed to generate completed migration report.");
            }

            return null;
        }

        /// <summary>
        /// Starts the generation without waiting, and the returned task is dropped. This catch
        /// therefore sees only exceptions raised while starting; the outcome of the work itself
        /// reaches listeners through the events GenerateReport publishes.
        /// </summary>
        public void GenerateReport(Guid configurationId, string migrationItemId, ReportType reportType)
        {
            try
            {
                this.StartGenerateReportTask(configurationId, new List<string> { migrationItemId },
                    reportType);
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to generate completed migration report.");
                this.PublishGenerateReportCompleted(configurationId, migrationItemId,
                    GenerateReportState.Failed);
            }
        }

        /// <summary>
        /// Runs a Total report on the caller's thread with the configuration and elapsed time the
        /// caller supplies, bypassing the task dictionary and the processing-migration lookup.
        /// Unlike the other entry points, it rethrows after logging instead of returning null.
        /// </summary>
        public GenerateReportResult GenerateCompletedMigrationReport(Guid configurationId, Configuration configuration, TimeSpan elapsedTime)
        {
            try
            {
                return this.GenerateReport(configurationId, configuration, elapsedTime);
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to generate completed migration report.");
                throw e;
            }
        }

        /// <summary>
        /// The task is not kept; its outcome is reported through a published event with
        /// IsFailureItemsReport set.
        /// </summary>
        public void GenerateFailureItemsReport(Guid configurationId, string migrationItemId)
        {
            this.StartGenerateFailureItemsReportTask(configurationId, migrationItemId);
        }
        #endregion

        #region Private methods
        private Task<GenerateReportResult> StartGenerateReportTask(Guid configurationId, List<string> migrationIDs,
            ReportType reportType)
        {
            try
            {
                Task<GenerateReportResult> generateTask;

                string reportKey = ReportMapper(configurationId, migrationIDs);
                // Lookup, creation, registration and Start all happen under one lock, so
                // concurrent requests with the same key share one task. The task's cleanup in
                // GenerateReport takes this lock too, so it cannot remove the key before TryAdd
                // has run, even if the work finishes at once.
                lock (_lockGenerateCompletedReportObj)
                {
                    // the same report generation process still running
                    if (!_generateReportsTasks.TryGetValue(reportKey, out generateTask))
                    {
                        // Created cold and started only after TryAdd, so the dictionary entry
                        // exists before the body can run.
                        generateTask = new Task<GenerateReportResult>(() =>
                           GenerateReport(configurationId, migrationIDs,
                                reportType));

                        _generateReportsTasks.TryAdd(reportKey, generateTask);
                        generateTask.Start();
                    }

                    return generateTask;
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to generate report.");
                return null;
            }
        }

        private Task<GenerateReportResult> StartGenerateFailureItemsReportTask(Guid configurationId, string migrationIDs)
        {
            try
            {
                Task<GenerateReportResult> generateTask;

                // Example: configuration G and item "u1" give "G_FailureItems_u1", while a null or
                // blank item gives "G_FailureItems_", the all-items report. The key is passed into
                // the task so that its finally block removes exactly this entry.
                string reportKey = string.Format("{0}_FailureItems_{1}", configurationId,
                    string.IsNullOrWhiteSpace(migrationIDs) ? string.Empty : migrationIDs);
                lock (_lockGenerateCompletedReportObj)
                {
                    // the same report generation process still running
                    if (!_generateReportsTasks.TryGetValue(reportKey, out generateTask))
                    {
                        generateTask = new Task<GenerateReportResult>(() =>
                           GenerateFailureItemsReport(configurationId, migrationIDs, reportKey));

                        _generateReportsTasks.TryAdd(reportKey, generateTask);
                        generateTask.Start();
                    }
                    return generateTask;
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to generate report.");
                return null;
            }
        }

        /// <summary>
        /// Keeps the ids in their given order: ["a","b"] gives "G_a,b", but ["b","a"] gives the
        /// different key "G_b,a". Null or empty ids give "G_".
        /// </summary>
        private static string ReportMapper(Guid configurationId, List<string> migrationIDs)
        {
            return $"{configurationId}_{string.Join(",", migrationIDs ?? new List<string>())}";
        }

        private GenerateReportResult GenerateReport(Guid configurationId, Configuration configuration, TimeSpan timeSpan)
        {
            // A completed-migration report is the Total type over no item ids.
            // migrationIDs.FirstOrDefault() is therefore null further on, and the report is stored
            // through AddTotalReport.
            return GenerateReport(configurationId, configuration, new List<string>() { }, ReportType.Total, timeSpan);
        }

        private GenerateReportResult GenerateReport(Guid configurationId, List<string> migrationIDs,
            ReportType reportType)
        {
            GenerateReportResult result = null;
            // Only a migration the slave manager returns as processing can be reported on this
            // path. Otherwise the result stays null and this method publishes no event.
            var migrationSlaveInfo = _migrationSlaveManager.GetProcessingMigrationById(configurationId.ToString());
            if (migrationSlaveInfo != null)
            {
                // The configuration and the duration both come from the processing migration
                // record.
                result = GenerateReport(configurationId, migrationSlaveInfo.Configuration, migrationIDs, reportType,
                    GetMigrationDuration(migrationSlaveInfo));
            }
            return result;
        }

        /// <summary>
        /// Compute the duration of the migration. The function will fall back on the TotalElapsedTimeMigration
        /// if LastMigrationStartTime makes no sense.
        /// </summary>
        private static TimeSpan GetMigrationDuration(ProcessingMigrationInfo migrationSlaveInfo)
        {
            DateTime startTime = migrationSlaveInfo.Configuration.LastMigrationStartTime;
            DateTime now = DateTime.UtcNow;
            // A start of 10:00 UTC with now at 10:30 UTC gives 30 minutes. Epoch,
            // default(DateTime) and future start times all count as unusable.
            if (startTime != DateTimeUtility.EpochTime &&
                startTime != default &&
                startTime <= now)
            {
                return now - startTime;
            }

            log.Warn("The LastMigrationStartTime value of {0} is invalid, falling back to use TotalElapsedTimeMigration",
                startTime);
            return migrationSlaveInfo.TotalElapsedTimeMigration;
        }

        private GenerateReportResult GenerateReport(Guid configurationId, Configuration configuration,
            List<string> migrationIDs, ReportType reportType, TimeSpan elapsedTime)
        {
            string tempExportFolder = string.Empty;
            var result = new GenerateReportResult();

            try
            {
                // A fresh GUID-named subfolder of the application's temp folder, so concurrent
                // reports get separate directories; the finally block deletes it.
                tempExportFolder =
                    Path.Combine(configuration.StorageContext.GetTempFolder(configuration.ApplicationName),
                        Guid.NewGuid().ToString());


                log.Debug("Generating result report for configuration {0} for migration items {1}", configurationId,
                    string.Join(",", migrationIDs));

                if (configuration != null)
                {
                    var tempFileName = configuration.StorageContext.GetTempFileName(configuration.ApplicationName);

                    // Set before Save, so the configuration file handed to the generator carries
                    // hybrid database use, multi-server mode and HTML output.
                    configuration.UseHybridDb = true;
                    configuration.MultiServerMigration = true;
                    configuration.ReportFormatType = ReportFormatType.Html;
                    configuration.Save(tempFileName);

                    _connectionFactory.BuildConnectionStringForDatabase(configurationId.ToString());
                    var reader = _totalStatisticsFactory.GetReader(configurationId);
                    TotalStatistics totalStatistics = reader.Get();

                    // Items processed per second, formatted with the invariant culture so the
                    // generator always gets "." as the decimal separator. For example, 250
                    // successes plus 50 failures over 60 seconds give "5". A zero elapsed time
                    // makes this double division yield Infinity or NaN rather than throw.
                    string elapsedSeconds = ((totalStatistics.TotalExportSuccess + totalStatistics.TotalExportFailure) / elapsedTime.TotalSeconds).ToString(CultureInfo.InvariantCulture);
                    string elapsedSecondsImport = ((totalStatistics.TotalImportSuccess + totalStatistics.TotalImportFailure) / elapsedTime.TotalSeconds)
                        .ToString(CultureInfo.InvariantCulture);

                    // Uses local time for the DateTimeStr argument, unlike the UTC times elsewhere
                    // in this class.
                    string exportSubfolderPath = DateTime.Now.FormatAsFolderString();

                    Directory.CreateDirectory(tempExportFolder);

                    // Generator arguments: Configuration points at the file saved above, and
                    // Directory at the folder that is zipped afterwards.
                    var args = new Dictionary<string, string>()
                    {
                        {"Configuration", tempFileName},
                        {"Directory", tempExportFolder},
                        {"RunTime", DateTimeUtility.ToStringWithoutFractionalDigits(elapsedTime)},
                        {"DateTimeStr", exportSubfolderPath},
                        {"AverageItemExport", elapsedSeconds},
                        {"AverageItemImport", elapsedSecondsImport}
                    };

                    switch (reportType)
                    {
                        case ReportType.Total:
                            // Total writes the statistics of all users into the folder; the
                            // individual cases write one set per id.
                            SafeActionUtil.Execute(() =>
                                MigrationResultsGenerator.WriteUserStatistics(configuration, tempExportFolder));
                            break;

                        case ReportType.SingleIndividual:
                        case ReportType.MultiIndividual:
                            // The id list, such as ["u1","u2"], is serialized to JSON, encoded as
                            // UTF-8, then base64-encoded, so it travels as one argument value made
                            // only of base64 characters.
                            args.Add("SerializedItemIds",
                                Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(migrationIDs))));
                            SafeActionUtil.Execute(() =>
                                migrationIDs.ForEach(id => MigrationResultsGenerator.WriteUserStatistics(configuration, tempExportFolder, id)));
                           break;
                    }

                    // The "D" format writes the enum's numeric value, not its name.
                    args.Add("ReportType", reportType.ToString("D"));

                    string resultsGeneratorPath = mireza.Migration.Core.Windows.RegistryHelper.GetResultsGeneratorInstallationPath();
                    // The install location comes from the registry. Without it no report can be
                    // produced, and the exception below lands in the catch as a Failed result.
                    if (string.IsNullOrEmpty(resultsGeneratorPath))
                    {
                        throw new Exception("ResultsGenerator InstallPath resgitry value was not found");
                    }
                    Process p = ProcessUtils.CreateProcessWithPath(resultsGeneratorPath, "ReportLauncher.exe", args); // the results generator: 078's Launcher (ReportLauncher.csproj AssemblyName), whose arguments these are
                    p.Start();
                    // Priority is set after Start, because a process's priority class can only be
                    // set once it is running. WaitForExit then blocks this thread until the
                    // generator ends.
                    p.PriorityClass = ProcessPriorityClass.BelowNormal;
                    p.WaitForExit();

                    // Only exit code 2 counts as success; any other code returns Failed without
                    // looking at the folder.
                    if (p.ExitCode != 2)
                    {
                        log.Error("Report was not generated by resultsGenerator.");
                        result.State = GenerateReportState.Failed;
                        // Events go out only for SingleIndividual and Total; MultiIndividual
                        // callers learn the outcome from the returned result alone.
                        if (reportType == ReportType.SingleIndividual || reportType == ReportType.Total)
                        {
                            PublishGenerateReportCompleted(configurationId, migrationIDs.FirstOrDefault(),
                                GenerateReportState.Failed);
                        }

                        return result;
                    }

                    // GetZipStream returns null when the folder holds no files. A using block
                    // accepts a null resource, and in that case the result is returned without a
                    // state set here and without an event.
                    var zipStream = GetZipStream(configuration, tempExportFolder);
                    using (zipStream)
                    {
                        if (zipStream != null && zipStream.Length > 0)
                        {
                            //Convert Stream to byte[]
                            byte[] bytes = new byte[zipStream.Length];
                            // The array is sized to the stream length and filled from the start of
                            // the stream, where GetZipStream positioned it.
                            StreamUtils.CopyStreamToFixedSizeByteArray(zipStream, ref bytes);

                            result.State = GenerateReportState.Success;
                            result.Report = bytes;
                            result.GeneratedOn = DateTime.UtcNow;
                            // Only single-item and Total reports are persisted and announced; a
                            // MultiIndividual report is only returned.
                            if (reportType == ReportType.SingleIndividual || reportType == ReportType.Total)
                            {
                                var configurationReportEntry = new ConfigurationReportEntry
                                {
                                    ConfigurationId = configurationId,
                                    MigrationItemId = migrationIDs.FirstOrDefault(),
                                    GeneratedOn = result.GeneratedOn,
                                    ReportData = bytes
                                };

                                // Total reports have no item id, since their id list is empty. An
                                // empty id selects the total-report store, and any other id
                                // selects the per-item store.
                                if (string.IsNullOrEmpty(configurationReportEntry.MigrationItemId))
                                {
                                    this._reportRepository.AddTotalReport(configurationReportEntry);
                                }
                                else
                                {
                                    this._reportRepository.AddIndividualReport(configurationReportEntry);
                                }

                                this.PublishGenerateReportCompleted(configurationId,
                                    configurationReportEntry.MigrationItemId, GenerateReportState.Success,
                                    configurationReportEntry.GeneratedOn);
                            }
                        }
                    }
                }
                else
                {
                    log.Debug("Could not create report because configuration with Id {0} does not exist.", configurationId);
                    result.State = GenerateReportState.Failed;
                    if (reportType == ReportType.SingleIndividual || reportType == ReportType.Total)
                    {
                        PublishGenerateReportCompleted(configurationId, migrationIDs.FirstOrDefault(),
                            GenerateReportState.Failed);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Report was not generated.");
                result.State = GenerateReportState.Failed;
                if (reportType == ReportType.SingleIndividual || reportType == ReportType.Total)
                {
                    PublishGenerateReportCompleted(configurationId, migrationIDs.FirstOrDefault(),
                        GenerateReportState.Failed);
                }
            }
            finally
            {
                // Runs on every outcome, including the early return after a bad exit code. It
                // rebuilds the key from the same inputs as StartGenerateReportTask and removes it
                // under the shared lock, so a later request starts a new task. It then deletes the
                // temp folder recursively.
                SafeActionUtil.Execute(() =>
                {
                    lock (_lockGenerateCompletedReportObj)
                    {
                        string key = ReportMapper(configurationId, migrationIDs);

                        _generateReportsTasks.TryRemove(key, out _);
                    }

                    if (Directory.Exists(tempExportFolder))
                    {
                        Directory.Delete(tempExportFolder, true);
                    }
                });
            }

            return result;
        }

        private GenerateReportResult GenerateFailureItemsReport(Guid configurationId, string migrationIDs, string reportKey)
        {
            var generateReportResult = new GenerateReportResult();
            string tempExportFolder = string.Empty;
            try
            {
                // Unlike GenerateReport, this path loads the configuration from the configuration
                // repository and deserializes it, so no processing migration is needed. The temp
                // folder is named after the configuration id rather than the application name.
                var configuration = ConfigurationUtils.DeserializeConfiguration(this._configurationRepository.GetById(configurationId).Configuration, configurationId, true);
                tempExportFolder = Path.Combine(configuration.StorageContext.GetTempFolder(configurationId.ToString()), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
                if (!Directory.Exists(tempExportFolder))
                {
                    Directory.CreateDirectory(tempExportFolder);
                }
                // Export and import failures are written by separate calls into the same folder,
                // each call with its own database access for its result type.
                SafeActionUtil.Execute(() =>
                {
                    WriteFailureItems(
                        CreateDbAccess(configurationId, typeof(ItemResultExport)),
                        "Export", tempExportFolder, migrationIDs);
                });
                SafeActionUtil.Execute(() =>
                {
                    WriteFailureItems(
                        CreateDbAccess(configurationId, typeof(ItemResultImport)),
                        "Import", tempExportFolder, migrationIDs);
                });
                // CreateReport throws when neither side produced a file, and that lands in the
                // catch below.
                generateReportResult = CreateReport(configurationId, configuration, tempExportFolder, migrationIDs, generateReportResult);
            }
            catch (Exception e)
            {
                log.Error(e, "Report was not generated.");
                generateReportResult.State = GenerateReportState.Failed;
                // This method's events carry IsFailureItemsReport. migrationIDs here is the raw
                // string, null or blank for the all-items report.
                PublishGenerateReportCompleted(configurationId, migrationIDs,
                        GenerateReportState.Failed, null, true);
            }
            finally
            {
                SafeActionUtil.Execute(() =>
                {
                    lock (_lockGenerateCompletedReportObj)
                    {
                        // The key was built by StartGenerateFailureItemsReportTask and passed in,
                        // so it matches the registered entry exactly.
                        _generateReportsTasks.TryRemove(reportKey, out _);
                    }

                    if (Directory.Exists(tempExportFolder))
                    {
                        Directory.Delete(tempExportFolder, true);
                    }
                });
            }
            return generateReportResult;
        }

        private IDbAccess CreateDbAccess(Guid configurationId, Type modelType)
        {
            // A separate database access is created per result model type, with the schema named
            // after the type, for example "ItemResultExportSchema".
            // The results live on the platform's server (hybrid), of the provider the connection factory names (PostgreSQL here).
            return DbAccessFactory.Create(new DbContext(new DbContextInitializeParams(configurationId.ToString(), null, DatabasePlatform.SqlServer, _connectionFactory.ConnectionString, true, null, true) { DatabaseProvider = _connectionFactory.DatabaseProvider }, modelType, modelType.Name + "Schema", true, true, false), true);
        }

        /// <summary>
        /// Writes the failed items (codes 400 and 500) of one side ("Export" or "Import") to
        /// ItemResult{side}-{items}.csv in the folder; migrationIds, when given, limits them to those
        /// comma-separated items.
        /// </summary>
        private static void WriteFailureItems(IDbAccess dbAccess, string side, string folder, string migrationIds)
        {
            // "u1, u2" becomes ["u1","u2"]: empty pieces are dropped and each id is trimmed. Null
            // or blank input gives an empty list, which ReadFailureItems treats as all items. The
            // untrimmed migrationIds string is still what goes to WriteDataSetToFile.
            var ids = (migrationIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(_ => _.Trim()).ToList();
            if (side == "Export")
            {
                // ReadFailureItems is an iterator, so its queries run only as the sequence is
                // enumerated.
                MigrationResultsGenerator.WriteDataSetToFile(ReadFailureItems<ItemResultExport>(dbAccess, ids), folder, migrationIds);
            }
            else
            {
                MigrationResultsGenerator.WriteDataSetToFile(ReadFailureItems<ItemResultImport>(dbAccess, ids), folder, migrationIds);
            }
        }

        private static IEnumerable<T> ReadFailureItems<T>(IDbAccess dbAccess, List<string> ids) where T : ItemResult, new()
        {
            // The codes are compared as numbers (the Code column is an integer; PostgreSQL does not compare it with text).
            var codes = new[] { ItemResult.RESULT_FAILURE, ItemResult.RESULT_FAILURE_EXISTS };
            // With no ids the loop runs once with a null id and adds only the Code constraint, so
            // every failed row of this type is read. With ids ["a","b"] it runs four queries,
            // yielding rows in the order (a, RESULT_FAILURE), (a, RESULT_FAILURE_EXISTS), (b,
            // RESULT_FAILURE), (b, RESULT_FAILURE_EXISTS).
            foreach (var id in ids.Count > 0 ? ids : new List<string> { null })
            {
                foreach (var code in codes)
                {
                    var constraints = new List<mireza.Common.Database.DbConstraint> { new mireza.Common.Database.DbConstraint { Name = "Code", Value = code } };
                    if (id != null)
                    {
                        // The item id is matched against the UserId column.
                        constraints.Add(new mireza.Common.Database.DbConstraint { Name = "UserId", Value = id });
                    }
                    foreach (var item in dbAccess.GetObjectsDeferred<T>(constraints))
                    {
                        yield return item;
                    }
                }
            }
        }

        private GenerateReportResult CreateReport(Guid configurationId, Configuration configuration, string tempExportFolder, string migrationItemId, GenerateReportResult generateReportResult)
        {
            // No external process runs on this path; the zip holds only the files
            // WriteFailureItems wrote.
            var zipStream = GetZipStream(configuration, tempExportFolder);
            using (zipStream)
            {
                if (zipStream != null && zipStream.Length > 0)
                {
                    //Convert Stream to byte[]
                    byte[] bytes = new byte[zipStream.Length];
                    StreamUtils.CopyStreamToFixedSizeByteArray(zipStream, ref bytes);

                    generateReportResult.State = GenerateReportState.Success;
                    generateReportResult.Report = bytes;
                    generateReportResult.GeneratedOn = DateTime.UtcNow;

                    var configurationReportEntry = new ConfigurationReportEntry
                    {
                        ConfigurationId = configurationId,
                        MigrationItemId = migrationItemId,
                        GeneratedOn = generateReportResult.GeneratedOn,
                        ReportData = bytes,
                    };

                    // A null or empty item id stores the report as the all-items failure report,
                    // and any other id stores it as a per-item one. Both cases publish a Success
                    // event, whereas a MultiIndividual result report publishes nothing.
                    if (string.IsNullOrEmpty(configurationReportEntry.MigrationItemId))
                    {
                        this._reportRepository.AddFailureItemsTotalReport(configurationReportEntry);
                    }
                    else
                    {
                        this._reportRepository.AddFailureItemsIndividualReport(configurationReportEntry);
                    }

                    this.PublishGenerateReportCompleted(configurationId,
                        configurationReportEntry.MigrationItemId, GenerateReportState.Success,
                        configurationReportEntry.GeneratedOn, true);

                    return generateReportResult;
                }
                else
                {
                    // Caught by GenerateFailureItemsReport, which turns it into a Failed result
                    // and a Failed event.
                    throw new Exception("Report was not generated by resultsGenerator.");
                }
            }
        }

        private Stream GetZipStream(Configuration configuration, string tempExportFolder)
        {
            Stream reportFileStream = null;

            List<FileInfo> files = new List<FileInfo>();
            // A missing folder yields no files, and so a null stream rather than an exception.
            // The user reports lie under users/ (ReportGenerator), so subfolders are taken too.
            if (Directory.Exists(tempExportFolder))
            {
                var tempDirectoryInfo = new DirectoryInfo(tempExportFolder);
                files = tempDirectoryInfo.GetFiles("*", SearchOption.AllDirectories).ToList();
            }

            if (files.Count > 0)
            {
                // All files are zipped at compression level 9, using the path from
                // GetTempFileName. The stream is then rewound so that readers start at its first
                // byte.
                reportFileStream = ZipUtils.ZipFilesAndReturnStream(configuration.StorageContext.GetTempFileName(configuration.ApplicationName), files, false, level: 9);
                reportFileStream.Seek(0, SeekOrigin.Begin);
            }

            return reportFileStream;
        }

        /// <summary>
        /// The action to produce the Completed report.
        /// </summary>
        void PublishGenerateReportCompleted(Guid configurationId, string migrationItemId,
            GenerateReportState state, DateTime? generatedOn = null, bool isFailureItemsReport = false)
        {
            // generatedOn stays null for Failed events; Success events pass the same GeneratedOn
            // as the stored entry.
            SafeActionUtil.Execute(() =>
            {
                this._eventPublisher.PublishGenerateReportCompleted(new GenerateReportCompletedEvent
                {
                    ConfigurationId = configurationId,
                    MigrationItemId = migrationItemId,
                    State = state,
                    GeneratedOn = generatedOn,
                    IsFailureItemsReport = isFailureItemsReport
                });
            });
        }

        public void ProduceInProgressCsvReports(Configuration configuration, Guid customerId, string configurationId, string itemId, DateTime startTimeMigration)
        {
            // Returns at once: the work runs on a thread-pool task whose handle is discarded, so
            // the caller neither waits for it nor observes its exceptions. The connection string
            // is built first, then four reports run one after another: export failures, export
            // warnings, import failures and import warnings.
            _ = Task.Run(() =>
            {
                _connectionFactory.BuildConnectionStringForDatabase(configurationId);
                #region Export

                #region Failures
                {
                    // Each utility gets a factory rather than an instance, so it can create result
                    // objects bound to this configuration whenever it needs them.
                    ReportUtilsItemResultExport.ProduceFailuresReportInProgress(() => new ItemResultExport(configuration),
                        customerId,
                        itemId, configurationId);
                }
                #endregion

                #region Warnings
                {
                    ReportUtilsItemResultExport.ProduceWarningsReportInProgress(() => new ItemResultExport(configuration),
                        customerId,
                        itemId, configurationId);
                }
                #endregion

                #endregion

                #region Import

                #region Failures
                {
                    ReportUtilsItemResultImport.ProduceFailuresReportInProgress(() => new ItemResultImport(configuration),
                        customerId,
                        itemId, configurationId);
                }
                #endregion

                #region Warnings
                {
                    ReportUtilsItemResultImport.ProduceWarningsReportInProgress(() => new ItemResultImport(configuration),
                        customerId,
                        itemId, configurationId);
                }
                #endregion
                #endregion
            });
        }
        #endregion
    }
}
