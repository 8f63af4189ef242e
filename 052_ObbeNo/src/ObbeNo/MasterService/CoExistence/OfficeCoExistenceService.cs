/*
 * Runs queued contact co-existence jobs one at a time. Start(options) only registers a process in
 * the shared Processes set, and a background loop started by the constructor polls every five
 * seconds, picks a Queueing entry when none is PreparingData or InProgress, and runs either the
 * sync path or the cleanup path on a worker task it awaits. Each step records its own progress
 * row, marks that row Finished, Cancelled or Failed, and rethrows, so the worker's catch sets the
 * overall job status. The worker always sends a notification and removes the process from the set.
 * Stop cancels a process's token, and each step checks that token between its calls.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.PowerShell;
using NLog;
using PoweredBy.Common.Enums;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.CoExistence;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.CoExistence
{
    public partial class OfficeCoExistenceService : IOfficeCoExistenceService
    {
        private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
        private readonly IOfficeCoExistenceRepository _officeCoExistenceRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly ILocalizationProvider _localizationProvider;
        private readonly INotificationManager _notificationManager;
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IServerLicenseVerifier _serverLicenseVerifier;
        private readonly IConfigurationHelper _configurationHelper;
        private readonly IConfigurationFilesManager _configurationFilesManager;

        /// <summary>
        /// Jobs known to this instance. Start adds to it under ProcessLock, the polling loop reads
        /// each entry's Status, and the worker removes its entry in its finally block. A job's Id
        /// is refused only while that job is still in the set, so the same Id can be started again
        /// once the job ends.
        /// </summary>
        private readonly ConcurrentHashSet<OfficeCoExistenceProcess> Processes = [];

        private readonly static Logger Log = LogManager.GetLogger(typeof(OfficeCoExistenceService).FullName);

        public OfficeCoExistenceService(
            IOfficeCoExistenceUtils officeCoExistenceUtils,
            IOfficeCoExistenceRepository officeCoExistenceRepository,
            IConfigurationRepository configurationRepository,
            ILocalizationProvider localizationProvider,
            INotificationManager notificationManager,
            IMigrationItemRepository migrationItemRepository,
            IServerLicenseVerifier serverLicenseVerifier,
            IConfigurationHelper configurationHelper,
            IConfigurationFilesManager configurationFilesManager)
        {
            // Each dependency is checked here, so a missing one fails construction instead of
            // failing later inside the background loop.
            _officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
            _officeCoExistenceRepository = officeCoExistenceRepository ?? throw new ArgumentNullException(nameof(officeCoExistenceRepository));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _serverLicenseVerifier = serverLicenseVerifier ?? throw new ArgumentNullException(nameof(serverLicenseVerifier));
            _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            _configurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));

            // The polling loop starts as soon as the service is constructed, before any job has
            // been added; until Start is called, it only idles and sleeps.
            StartProcessInternal();
        }

        /// <summary>
        /// This object is static, so it is shared by every instance. It only guards the
        /// check-then-add in Start(options).
        /// </summary>
        private static object ProcessLock = new object();

        /// <summary>
        /// Only enqueues the job; the actual work begins when the polling loop next finds this
        /// entry with Status Queueing.
        /// </summary>
        public void Start(StartOfficeCoExistence options)
        {
            try
            {
                Log.Debug("Start|Starting with options for configuration {ConfigurationId}, {CleanupContacts} ...", options.ConfigurationId, options.CleanupContacts);

                // The Any check and the Add run under one lock so that two concurrent calls with
                // the same Id cannot both add a process.
                lock (ProcessLock)
                {
                    // A duplicate Id is only logged as a warning: the job already in the set keeps
                    // running and the new options are dropped.
                    if (!Processes.Any(e => e.Id == options.Id))
                    {
                        Processes.Add(new OfficeCoExistenceProcess(options));

                        Log.Debug("Start|Added process for configuration {ConfigurationId}", options.ConfigurationId);
                    }
                    else
                    {
                        Log.Warn("Start|Process for configuration {ConfigurationId} already running", options.ConfigurationId);
                    }
                }   
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Start|Error for configuration {ConfigurationId}", options.ConfigurationId);

                // On an exception the stored record is marked Failed with an end time, even though
                // no entry may have been added to the set.
                _officeCoExistenceRepository.SetStatus(options.Id, OfficeCoExistenceStatus.Failed, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Stop does not remove the job. It marks the stored record Cancelling and cancels the
        /// token; the running step throws OperationCanceledException at its next check, and the
        /// worker's finally removes the entry. A job still Queueing is also picked up:
        /// GetConfiguration checks the token right after adding its row, so the job ends Cancelled
        /// without loading the configuration.
        /// </summary>
        public void Stop(StopOfficeCoExistence options)
        {
            try
            {
                Log.Debug("Stop|Stopping process for configuration {ConfigurationId} ...", options.ConfigurationId);

                // This lookup reads the set without taking ProcessLock.
                var process = Processes.FirstOrDefault(e => e.Id == options.Id);

                if (process is not null)
                {
                    // Only the stored status becomes Cancelling. The in-memory Status is left
                    // unchanged, so the polling loop's checks still see the value the worker last
                    // set.
                    _officeCoExistenceRepository.SetStatus(options.Id, OfficeCoExistenceStatus.Cancelling, DateTime.UtcNow);

                    process.CancellationTokenSource.Cancel();
                }
                else
                {
                    Log.Warn("Stop|Process for configuration {ConfigurationId} doesnt exit any longer", options.ConfigurationId);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Stop|Error for configuration {ConfigurationId}", options.ConfigurationId);
            }
        }

        /// <summary>
        /// The loop has no exit condition and runs for the life of the process. Start and Clean are
        /// awaited, so one whole job finishes before the next iteration and its five-second delay.
        /// </summary>
        private void StartProcessInternal()
        {
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        // An entry in PreparingData or InProgress blocks new pickups, so at most
                        // one job runs at a time.
                        if (Processes.Count > 0 && !Processes.Any(e => e.Status == OfficeCoExistenceStatus.PreparingData || e.Status == OfficeCoExistenceStatus.InProgress))
                        {
                            // Only entries whose Status is Queueing are eligible here. Finished
                            // jobs are removed in the worker's finally block, so they never reach
                            // this check.
                            var currentProcess = Processes.FirstOrDefault(e => e.Status == OfficeCoExistenceStatus.Queueing);

                            if (currentProcess is not null)
                            {
                                // The CleanupContacts flag from the start options selects the
                                // cleanup path (delete, then re-sync) over the normal sync path.
                                if (currentProcess.CleanupContacts)
                                {
                                    await Clean(currentProcess);
                                }
                                else
                                {
                                    await Start(currentProcess);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the loop carries on, so one failing pickup does
                        // not stop later jobs from being processed.
                        Log.Error(ex, "StartProcessInternal|Error");
                    }

                    await Task.Delay(5000);
                }
            }, TaskCreationOptions.LongRunning);
        }

        private async Task Start(OfficeCoExistenceProcess process)
        {
            // PreparingData is set before the worker starts, so the blocking check in the polling
            // loop already sees this job as active.
            SetStatus(process, OfficeCoExistenceStatus.PreparingData);

            // StartNew takes a synchronous lambda, so the returned task completes only when the
            // whole job, including its finally block, is done.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    var config = GetConfiguration(process);

                    VerifyLicense(process, config);
                    // The source side is synchronized first and the destination side second; the
                    // status moves to InProgress only after both calls return without throwing.
                    SynchronizeServers(process, config, PoweredBy.Domain.CoExistence.SettingsType.Source);
                    SynchronizeServers(process, config, PoweredBy.Domain.CoExistence.SettingsType.Destination);
                    SetStatus(process, OfficeCoExistenceStatus.InProgress);

                    VerifyLicense(process, config, PoweredBy.Domain.CoExistence.SettingsType.Source);
                    VerifyLicense(process, config, PoweredBy.Domain.CoExistence.SettingsType.Destination);

                    // Contacts are read from the export side and written to the import side. This
                    // is the last step, so its warnings feed into the overall result below.
                    BackupExchangeData(process, config);

                    // Steps that fail throw, so reaching this line means no step failed outright.
                    // Any row that is not Finished, for example a Backup row with
                    // FinishedWithWarning, turns the job into CompletedWithWarnings. A job whose
                    // rows are Prepare, License and Backup, all Finished, ends as Completed.
                    var status = _officeCoExistenceRepository.GetProgress(process.Id).All(e => e.Status == OfficeCoExistenceProgressStepStatus.Finished)
                        ? OfficeCoExistenceStatus.Completed
                        : OfficeCoExistenceStatus.CompletedWithWarnings;

                    SetStatus(process, status, DateTime.UtcNow);
                    Log.Debug("Start|Migration thread finished for {ConfigurationId} with status {Status}", process.ConfigurationId, status.ToString("G"));
                }
                catch (OperationCanceledException ex)
                {
                    Log.Warn(ex, "Start|Migration thread cancelled");
                    SetStatus(process, OfficeCoExistenceStatus.Cancelled, DateTime.UtcNow);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Start|Migration thread crashed");
                    SetStatus(process, OfficeCoExistenceStatus.Failed, DateTime.UtcNow);
                }
                finally
                {
                    // The notification is chosen from the final Status just set above. The entry
                    // is removed afterwards, which frees the Id and lets the loop pick the next
                    // queued job.
                    SendNotification(process);
                    Processes.Remove(process);
                }
            });
        }

        private async Task Clean(OfficeCoExistenceProcess process)
        {
            SetStatus(process, OfficeCoExistenceStatus.PreparingData);

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Unlike the sync path, InProgress is set before the preparation step runs.
                    SetStatus(process, OfficeCoExistenceStatus.InProgress);

                    // This overload also returns the contacts built from the migration items, plus
                    // the id of its PrepareCleanup row, which is used as the lower bound below.
                    var config = GetConfiguration(process, out List<MailContact> contacts, out int? step);

                    // CleanContacts empties the list it gets batch by batch, so it is given a copy
                    // and the original list stays intact for the re-sync.
                    CleanContacts(process, config, new List<MailContact>(contacts));
                    // SynchronizeServers rewrites each contact's email to the import domain before
                    // creating the contacts, and it empties this list as it goes.
                    SynchronizeServers(process, config, contacts);

                    // Only rows with an Id at or above this run's PrepareCleanup row are counted.
                    // This leaves out earlier rows of the same job record and relies on later rows
                    // getting larger ids. step.Value is safe here because GetConfiguration returns
                    // only after assigning it.
                    var status = _officeCoExistenceRepository.GetProgress(process.Id)
                        .Where(e => e.Id >= step.Value)
                        .All(e => e.Status == OfficeCoExistenceProgressStepStatus.Finished)
                        ? OfficeCoExistenceStatus.Completed
                        : OfficeCoExistenceStatus.CompletedWithWarnings;

                    SetStatus(process, status, DateTime.UtcNow);

                    Log.Debug("Clean|Cleaning thread finished for {ConfigurationId} with status {Status}", process.ConfigurationId, status.ToString("G"));
                }
                catch (OperationCanceledException ex)
                {
                    Log.Warn(ex, "Clean|Cleaning thread cancelled");
                    SetStatus(process, OfficeCoExistenceStatus.Cancelled, DateTime.UtcNow);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Clean|Cleaning thread crashed");
                    SetStatus(process, OfficeCoExistenceStatus.Failed, DateTime.UtcNow);
                }
                finally
                {
                    SendNotification(process);
                    Processes.Remove(process);
                }
            });
        }

        /// <summary>
        /// The in-memory Status changes first and the repository is written second. A repository
        /// failure is only logged, so the stored status can lag behind Status, which the polling
        /// loop reads.
        /// </summary>
        private void SetStatus(OfficeCoExistenceProcess e, OfficeCoExistenceStatus status, DateTime? endTime = null)
        {
            try
            {
                e.Status = status;
                _officeCoExistenceRepository.SetStatus(e.Id, e.Status, endTime);

                Log.Debug("SetStatus|Set new status {OfficeCoExistenceStatus} for process for configuration {ConfigurationId} ...", e.Status, e.ConfigurationId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SetStatus|Error for configuration {ConfigurationId}", e.ConfigurationId);
            }
        }

        /// <summary>
        /// Adds a Prepare row, then loads and deserializes the configuration for the slave side. It
        /// also sets up multi-server settings, creates the required folders and synchronizes
        /// project files. The token is checked before and after this work.
        /// </summary>
        private Configuration GetConfiguration(OfficeCoExistenceProcess e)
        {
            int? step = null;

            try
            {
                Log.Debug("GetConfiguration|Getting configuration for {ConfigurationId}", e.ConfigurationId);
                // step stays null if AddProgressStep itself throws; the catch blocks check
                // HasValue so they do not update a row that was never created.
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = e.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.Prepare
                    });

                var token = e.CancellationTokenSource.Token;
                token.ThrowIfCancellationRequested();

                var configurationEntry = _configurationRepository.GetById(e.ConfigurationId);
                var configuration = ConfigurationUtils.DeserializeConfiguration(configurationEntry.Configuration, configurationEntry.Id, slaveSide: true);

                _configurationHelper.ConfigureMultiServer(configuration, e.ConfigurationId.ToString(), e.CustomerId);
                FolderStructure.CreateRequiredFolders(configuration, true);

                _configurationFilesManager.SynchronizeProjectFiles(configuration, e.CustomerId, e.ConfigurationId);

                // Re-reading the token gives the same token; the second check catches a Stop that
                // arrived during the file and folder work.
                token = e.CancellationTokenSource.Token;
                token.ThrowIfCancellationRequested();

                _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Finished, GetTranslation("ProcessPreparation"));
                Log.Debug("GetConfiguration|Got configuration for {ConfigurationId}", e.ConfigurationId);
                return configuration;
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "GetConfiguration|Operation cancelled for {ConfigurationId}", e.ConfigurationId);
                // Every catch rethrows, so the worker's catch decides the job status and this
                // method only sets the row status.
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    // The exception message is passed as a format argument of the failure text, so
                    // the progress row shows the cause.
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "GetConfiguration|Error for {ConfigurationId}", e.ConfigurationId);
                throw;
            }
        }

        /// <summary>
        /// Cleanup preparation: this path does not load project files. It builds the contact list
        /// from the configuration's migration items and gives the caller the row id through step.
        /// </summary>
        private Configuration GetConfiguration(OfficeCoExistenceProcess e, out List<MailContact> contacts, out int? step)
        {
            step = null;

            try
            {
                Log.Debug("GetConfiguration|Getting configuration for {ConfigurationId}", e.ConfigurationId);
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = e.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.PrepareCleanup
                    });

                e.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Only migration items with ExportType User become contacts.
                var migrationItems = _migrationItemRepository.GetByConfigurationId(e.ConfigurationId).Where(item => item.ExportType == mireza.Migration.Core.UserType.User).ToList();

                // With no user items there is nothing to clean. A warning notification is set
                // first, and SendNotification picks its own notification only when
                // IsNotificationSet is false. The thrown exception marks the row and the job as
                // Failed.
                if (migrationItems.Count == 0)
                {
                    e.SetNotification("OfficeCoexistenceCleanupFailed", "OfficeCoexistenceFinshedWithNoItems", NotificationType.Warning);

                    throw new Exception("OfficeCoExistenceFinshedWithNoItems");
                }

                var configurationEntry = _configurationRepository.GetById(e.ConfigurationId);
                var configuration = ConfigurationUtils.DeserializeConfiguration(configurationEntry.Configuration, configurationEntry.Id, slaveSide: true);
                // Bare import names get the configuration's ExportDomain here. SynchronizeServers
                // later replaces the domain part with ImportDomain, so an ImportName of ann
                // becomes ann@ExportDomain and then ann@ImportDomain.
                var importDomain = configuration.ExportDomain;

                // The contacts out value is only assigned on success; callers never read it after
                // an exception because it propagates.
                contacts = [.. migrationItems.Select(item => CreateMailContactFromMigrationItem(item, importDomain))];

                e.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Finished, GetTranslation("ProcessPreparation"));
                Log.Debug("GetConfiguration|Got configuration for {ConfigurationId}", e.ConfigurationId);
                return configuration;
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "GetConfiguration|Operation cancelled for {ConfigurationId}", e.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "GetConfiguration|Error for {ConfigurationId}", e.ConfigurationId);
                throw;
            }
        }

        /// <summary>
        /// Adds a License row and asks the license verifier for the project's license state. The
        /// result depends on the license domain and both migration platforms.
        /// </summary>
        private void VerifyLicense(OfficeCoExistenceProcess process, Configuration configuration)
        {
            int? step = null;

            try
            {
                Log.Debug("VerifyLicense|Verifying license for {ConfigurationId}", process.ConfigurationId);
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = process.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.License
                    });

                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                var licenseKey = _configurationRepository.GetProjectLicenseKey(process.ConfigurationId);
                var state = _serverLicenseVerifier.GetLicenseState(licenseKey, configuration.LicenseDomain, configuration.MigrationPlatform, configuration.MigrationPlatformImport);

                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                var text = string.Empty;
                // Valid and Expired both let the job continue and mark the row Finished, each with
                // its own text. InvalidPlatform, InvalidDomain and any other state throw a
                // LicenseException, which marks the row Failed and ends the job as Failed.
                switch (state)
                {
                    case LicenseState.Valid:
                        text = GetTranslation("VerifyLicenseActive");
                        break;
                    case LicenseState.InvalidPlatform:
                        {
                            text = GetTranslation("VerifyLicenseExport");
                            throw new LicenseException(text);
                        }
                    case LicenseState.InvalidDomain:
                        {
                            text = GetTranslation("VerifyLicenseFailedClusterConfiguration");
                            throw new LicenseException(text);
                        }
                    case LicenseState.Expired:
                        text = GetTranslation("VerifyLicenseEnded");
                        break;
                    default:
                        throw new LicenseException(GetTranslation("VerifyLicenseFailed"));
                }
                _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Finished, text);
                Log.Debug("VerifyLicense|Verified license for {ConfigurationId}", process.ConfigurationId);
            }
            catch (LicenseException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "VerifyLicense|Loaded with {ConfigurationId}", process.ConfigurationId);
                throw;
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "VerifyLicense|Operation cancelled for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "VerifyLicense|Loaded with {ConfigurationId}", process.ConfigurationId);
                throw;
            }
        }

        /// <summary>
        /// Reads contacts from the export side with the export certificate, client id and domain.
        /// HandleContactsSync is then called with isExport true, which writes them through an
        /// ImportDomain session with the non-export credentials.
        /// </summary>
        private void BackupExchangeData(OfficeCoExistenceProcess process, Configuration configuration)
        {
            int? step = null;

            try
            {
                Log.Debug("BackupExchangeData|Getting items for {ConfigurationId}", process.ConfigurationId);
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = process.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.Backup
                    });

                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                var destinationMailContacts = _officeCoExistenceUtils.GetMailContactsToImport(
                            Convert.ToBase64String(CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePathExport)),
                            configuration.MicrosoftGraphClientIdExport,
                            configuration.ExchangeWsDomainNameExport,
                            configuration.MicrosoftGraphPfxCertificatePasswordExport);

                // A null or empty result is not an error: the row is marked Finished with the
                // no-contacts text and no PowerShell session is opened.
                if (destinationMailContacts == null || destinationMailContacts.Count == 0)
                {
                    Log.Debug("BackupExchangeData|No contacts to backup for {ConfigurationId}", process.ConfigurationId);
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Finished, GetTranslation("NoContactsToMigrate"));

                    return;
                }

                // Each contact takes its name from the returned display name, falling back to the
                // email address.
                var contacts = destinationMailContacts.Select(CreateMailContactFromExchange).ToList();
                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                HandleContactsSync(contacts, configuration, step.Value, true, process.CancellationTokenSource.Token);
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "BackupExchangeData|Operation cancelled for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    // Unlike the other steps, the failure text here gets an empty argument array,
                    // so the exception message is not shown in the row.
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", Array.Empty<object>()));
                }
                Log.Error(ex, "BackupExchangeData|Error for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
        }

        /// <summary>
        /// Rewrites every contact's email to the import domain and syncs them with isExport false,
        /// which uses an ExportDomain session and the export credentials. Both the email changes
        /// and the emptying done by HandleContactsSync affect the caller's list.
        /// </summary>
        private void SynchronizeServers(OfficeCoExistenceProcess process, Configuration configuration, List<MailContact> contacts)
        {
            int? step = null;

            try
            {
                Log.Debug("SynchronizeServers|Getting items for {ConfigurationId}", process.ConfigurationId);
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = process.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.Sync
                    });

                foreach (var contact in contacts)
                {
                    // Only the name part of the current email is kept. For example, an email whose
                    // name part is bob becomes bob@ImportDomain, whatever domain it had before.
                    contact.Email = $"{contact.Email.GetEmailNamePart()}@{configuration.ImportDomain}";
                }

                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                HandleContactsSync(contacts, configuration, step.Value, false, process.CancellationTokenSource.Token);
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "SynchronizeServers|Operation cancelled for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "SynchronizeServers|Error for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
        }

        /// <summary>
        /// Opens one PowerShell session, loads helper scripts with the certificate, client id and
        /// domain, and sends the contacts in batches to SyncContacts. The progress row is updated
        /// after every batch. The list passed in is consumed, and exceptions propagate to the
        /// caller, which marks the row.
        /// </summary>
        private void HandleContactsSync(List<MailContact> contacts, Configuration configuration, int dbStep, bool isExport, CancellationToken token)
        {
            // finished becomes true only after the setup script has run, so DisposeItems is sent
            // only to a session that loaded the helper scripts.
            var finished = false;
            PowerShellExecuter powerShell = null;

            try
            {
                int errorCount = 0;
                int warningCount = 0;
                int successCount = 0;

                var total = contacts.Count;

                // The session domain and the four credential values below are chosen by the same
                // flag: isExport true pairs ImportDomain with the non-export settings, and false
                // pairs ExportDomain with the export settings.
                powerShell = PowerShellExecutorFactory.GetSingleExecutor(isExport ? configuration.ImportDomain : configuration.ExportDomain);

                var scriptBuilder = new StringBuilder();
                scriptBuilder.AppendLine(PowerShellScriptHelper.GetScript("Utils"));
                scriptBuilder.AppendLine(PowerShellScriptHelper.GetScript("Contacts"));
                scriptBuilder.AppendLine(PowerShellScriptHelper.GetScript("CertificateUtils"));

                var cert = isExport ? Convert.ToBase64String(CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePath)) :
                    Convert.ToBase64String(CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePathExport));

                var pwd = isExport ? configuration.MicrosoftGraphPfxCertificatePassword : configuration.MicrosoftGraphPfxCertificatePasswordExport;
                var clientId = isExport ? configuration.MicrosoftGraphClientId : configuration.MicrosoftGraphClientIdExport;
                var exchangeDomain = isExport ? configuration.ExchangeWsDomainName : configuration.ExchangeWsDomainNameExport;

                // The setup script and its parameters run once per session; later batch scripts
                // depend on what it set up.
                powerShell.PipelineInvokeParameterized(
                    scriptBuilder.ToString(),
                    [
                        new NameValueStringPair { Name = "certBytesBase64", Value = cert },
                        new NameValueStringPair { Name = "clientId", Value = clientId },
                        new NameValueStringPair { Name = "domain", Value = exchangeDomain },
                        new NameValueStringPair { Name = "certificatePassword", Value = pwd }
                    ]);
                finished = true;

                // For example, 120 contacts give a batch size of 30, so the loop sends batches of
                // 30, 30, 30 and 30.
                var batchSize = GetBatchSize(total);
                Log.Debug("HandleContactsSync|Using batch size {BatchSize}", batchSize);

                var script = PowerShellScriptHelper.GetScript("SyncContacts");
                while (contacts.Count > 0)
                {
                    // Cancellation is checked once per batch, so a Stop takes effect between
                    // batches, not partway through one.
                    token.ThrowIfCancellationRequested();

                    var result = powerShell.PipelineInvokeWithCustomObjectScript(
                        script,
                        "contacts",
                        contacts.Take(batchSize).ToList());

                    var mappedResult = _officeCoExistenceUtils.ExtractImportContactResultsFromPsObjects(result);

                    foreach (var contactResult in mappedResult)
                    {
                        Log.Debug("HandleContactsSync|PowerShells Sync User Result {ImportContactResult}", contactResult);

                        // Status text is parsed case-insensitively. Created counts as success and
                        // Exists as a warning; any other value, including text that does not
                        // parse, counts as an error.
                        switch (Enum.TryParse(contactResult.Status, true, out ImportContactStatus importStatus) ? importStatus : ImportContactStatus.None)
                        {
                            case ImportContactStatus.Created:
                                Interlocked.Increment(ref successCount);
                                break;

                            case ImportContactStatus.Exists:
                                Interlocked.Increment(ref warningCount);
                                break;

                            default:
                                Interlocked.Increment(ref errorCount);
                                break;
                        };
                    }

                    // This overload passes the counts as format arguments in the order warning,
                    // success, error, total.
                    var message = Message("SyncContactsRunning", errorCount, warningCount, successCount, total);
                    _officeCoExistenceRepository.UpdateProgressStep(dbStep, OfficeCoExistenceProgressStepStatus.Running, message);

                    // RemoveRange(0, batchSize) would throw when fewer than batchSize items
                    // remain, so the last short batch is cleared instead.
                    if (contacts.Count < batchSize)
                    {
                        contacts.Clear();
                    }
                    else
                    {
                        contacts.RemoveRange(0, batchSize);
                    }
                }

                // Exists results only count as warnings and still give Finished; only an error
                // result turns the row into FinishedWithWarning.
                var endStatus = errorCount > 0 ? OfficeCoExistenceProgressStepStatus.FinishedWithWarning : OfficeCoExistenceProgressStepStatus.Finished;
                var endText = Message("SyncContactsRunning", errorCount, warningCount, successCount, total);
                _officeCoExistenceRepository.UpdateProgressStep(dbStep, endStatus, endText);
            }
            finally
            {
                // DisposeItems runs in the same session before the executor is disposed. Each of
                // the two calls is wrapped in its own SafeActionUtil.Execute.
                SafeActionUtil.Execute(() =>
                {
                    if (finished)
                    {
                        Log.Debug("Disposing");
                        powerShell.PipelineInvoke(PowerShellScriptHelper.GetScript("DisposeItems"));
                        Log.Debug("Disposed");
                    }
                });

                // The null-conditional call covers the case where getting the executor threw and
                // powerShell was never assigned.
                SafeActionUtil.Execute(() => powerShell?.Dispose());
            }
        }

        /// <summary>
        /// Deletes the given contacts through an ImportDomain session with the non-export
        /// credentials, in batches sent to DeleteContacts. The list is consumed as batches are
        /// processed, and the Cleanup row is kept current after every batch.
        /// </summary>
        private void CleanContacts(OfficeCoExistenceProcess e, Configuration configuration, List<MailContact> contacts)
        {
            int? step = null;

            var finished = false;
            PowerShellExecuter powerShell = null;

            try
            {
                Log.Debug("CleanContacts|Getting contacts for {ConfigurationId}", e.ConfigurationId);
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = e.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.Cleanup
                    });

                e.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                int errorCount = 0;
                int warningCount = 0;
                int successCount = 0;
                int notEnabledCount = 0;
                int total = contacts.Count;

                // Unlike HandleContactsSync, this session always uses ImportDomain and the
                // non-export credentials; only the Utils and CleanUtils scripts are loaded.
                powerShell = PowerShellExecutorFactory.GetSingleExecutor(configuration.ImportDomain);

                var scriptBuilder = new StringBuilder();
                scriptBuilder.AppendLine(PowerShellScriptHelper.GetScript("Utils"));
                scriptBuilder.AppendLine(PowerShellScriptHelper.GetScript("CleanUtils"));

                var cert = Convert.ToBase64String(CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePath));
                var pwd = configuration.MicrosoftGraphPfxCertificatePassword;
                var clientId = configuration.MicrosoftGraphClientId;
                var exchangeDomain = configuration.ExchangeWsDomainName;

                powerShell.PipelineInvokeParameterized(
                    scriptBuilder.ToString(),
                    [
                        new NameValueStringPair { Name = "certBytesBase64", Value = cert },
                        new NameValueStringPair { Name = "clientId", Value = clientId },
                        new NameValueStringPair { Name = "domain", Value = exchangeDomain },
                        new NameValueStringPair { Name = "certificatePassword", Value = pwd }
                    ]);

                finished = true;

                var batchSize = GetBatchSize(total);
                Log.Debug("CleanContacts|Using batch size {BatchSize}", batchSize);

                var script = PowerShellScriptHelper.GetScript("DeleteContacts");
                while (contacts.Count > 0)
                {
                    e.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                    var result = powerShell.PipelineInvokeWithCustomObjectScript(
                        script,
                        "contacts",
                        contacts.Take(batchSize).ToList());

                    var mappedResult = _officeCoExistenceUtils.ExtractCleanupContactResultsFromPsObjects(result);

                    foreach (var cleanupResult in mappedResult)
                    {
                        Log.Debug("CleanContacts|PowerShells cleanup result {CleanupContactResult}", cleanupResult);

                        // Status is cast straight to the enum. Removed counts as success, NotFound
                        // as a warning, and CoExistenceAttributeNotFound as not enabled; any other
                        // value counts as an error.
                        switch ((CleanupContactStatus)cleanupResult.Status)
                        {
                            case CleanupContactStatus.Removed:
                                Interlocked.Increment(ref successCount);
                                break;

                            case CleanupContactStatus.NotFound:
                                Interlocked.Increment(ref warningCount);
                                break;

                            case CleanupContactStatus.CoExistenceAttributeNotFound:
                                Interlocked.Increment(ref notEnabledCount);
                                break;

                            default:
                                Interlocked.Increment(ref errorCount);
                                break;
                        }
                    }

                    // This overload passes success, notEnabled, warning, error and total as format
                    // arguments, in that order.
                    var message = Message("CleanContactsRunning", errorCount, warningCount, successCount, notEnabledCount, total);
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Running, message);

                    if (contacts.Count < batchSize)
                    {
                        contacts.Clear();
                    }
                    else
                    {
                        contacts.RemoveRange(0, batchSize);
                    }
                }

                // As with sync, only errors turn the row into FinishedWithWarning; NotFound and
                // not-enabled contacts still end as Finished.
                var endStatus = errorCount > 0 ? OfficeCoExistenceProgressStepStatus.FinishedWithWarning : OfficeCoExistenceProgressStepStatus.Finished;
                var endText = Message("CleanContactsRunning", errorCount, warningCount, successCount, notEnabledCount, total);
                _officeCoExistenceRepository.UpdateProgressStep(step.Value, endStatus, endText);

                Log.Debug("CleanContacts|Cleanup thread finished for {ConfigurationId}", e.ConfigurationId);
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "CleanContacts|Operation cancelled for {ConfigurationId}", e.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "CleanContacts|Error for {ConfigurationId}", e.ConfigurationId);
                throw;
            }
            finally
            {
                SafeActionUtil.Execute(() =>
                {
                    if (finished)
                    {
                        Log.Debug("Disposing");
                        powerShell.PipelineInvoke(PowerShellScriptHelper.GetScript("DisposeItems"));
                        Log.Debug("Disposed");
                    }
                });

                SafeActionUtil.Execute(() => powerShell?.Dispose());
            }
        }

        /// <summary>
        /// Batch size grows with the total count: 49 gives 5, 50 gives 20, 150 gives 30, 250 gives
        /// 40, and 300 or more gives 50. A count of 0 gives 5, but the loop never runs then.
        /// </summary>
        private int GetBatchSize(int n) => n switch
        {
            < 50 => 5,
            < 100 => 20,
            < 200 => 30,
            < 300 => 40,
            _ => 50
        };

        /// <summary>
        /// A notification picked here needs a final status; any other status throws, and that
        /// exception is logged below so no notification is sent. A notification already set, as
        /// with the no-items cleanup, is published as it is.
        /// </summary>
        private void SendNotification(OfficeCoExistenceProcess e)
        {
            try
            {
                if (!e.IsNotificationSet)
                {
                    switch (e.Status)
                    {
                        // CompletedWithWarnings uses the same title and message keys as Completed
                        // and differs only in the Warning type.
                        case OfficeCoExistenceStatus.CompletedWithWarnings:
                            e.SetNotification("OfficeCoexistenceSuccess", "OfficeCoexistenceSuccessInfo", NotificationType.Warning);
                            break;

                        case OfficeCoExistenceStatus.Cancelled:
                            e.SetNotification("OfficeCoexistenceCancelled", "OfficeCoexistenceCancelledInfo", NotificationType.Warning);
                            break;

                        case OfficeCoExistenceStatus.Failed:
                            e.SetNotification("OfficeCoexistenceCrashed", "OfficeCoexistenceCrashedInfo", NotificationType.Error);
                            break;

                        case OfficeCoExistenceStatus.Completed:
                            e.SetNotification("OfficeCoexistenceSuccess", "OfficeCoexistenceSuccessInfo", NotificationType.Success);
                            break;

                        default:
                            throw new Exception($"Status wrongly set {e.Status}");
                    }
                }

                // The configuration's name becomes the format argument of the message key.
                var name = _configurationRepository.GetById(e.ConfigurationId).Name;

                _notificationManager.CreateBuilder(e.CustomerId, e.UserId, e.ConfigurationId, e.ProjectId)
                        .Create(NotificationMessage.Create(e.NotificationTitleKey), NotificationMessage.Create(e.NotificationMessageKey, name), MetaType.None, NotificationLevel.User, e.NotificationType, null)
                        .Publish();

                Log.Debug("Notification sent");
            }
            catch (Exception ex)
            {
                // Every failure is swallowed, so the worker's finally still goes on to remove the
                // process from the set.
                Log.Error(ex, "Send notification error");
            }
        }

        /// <summary>
        /// The order of the arguments to GetTranslation differs from the order of the parameters;
        /// the format text depends on the argument order.
        /// </summary>
        private string Message(string key, int errorCount, int warningCount, int successCount, int total)
            => GetTranslation(key, warningCount, successCount, errorCount, total);

        private string Message(string key, int errorCount, int warningCount, int successCount, int notEnabledCount, int total)
            => GetTranslation(key, successCount, notEnabledCount, warningCount, errorCount, total);

        /// <summary>
        /// Passing one string argument after the key binds to this overload, not the params
        /// overload, so the second string is used as the section name instead of a format argument.
        /// </summary>
        private string GetTranslation(string key, string appSection) => _localizationProvider.Get($"{appSection}.{key}");

        /// <summary>
        /// Used whenever arguments follow the key, including an empty array; the key is looked up
        /// under the ServerTask section and formatted with the arguments.
        /// </summary>
        private string GetTranslation(string key, params object[] args)
            => _localizationProvider.GetFormat($"ServerTask.{key}", args);

        /// <summary>
        /// A key with no arguments resolves here, not to the params overload, and is looked up
        /// under ServerTask without formatting.
        /// </summary>
        private string GetTranslation(string key) => GetTranslation(key, "ServerTask");

        /// <summary>
        /// The email is ImportName itself when that is a valid address; otherwise domain is
        /// appended, so an ImportName of ann becomes ann@domain.
        /// </summary>
        internal static MailContact CreateMailContactFromMigrationItem(MigrationItem e, string domain)
        {
            var contact = new MailContact
            {
                Email = e.ImportName.IsValidEmail() ? e.ImportName : $"{e.ImportName}@{domain}",
            };

            // The name is used only when both Name and Description are non-empty. Otherwise the
            // email stands in as the display name.
            if (!string.IsNullOrEmpty(e.Name) && !string.IsNullOrEmpty(e.Description))
            {
                contact.Name = $"{e.Name} {e.Description}";
            }
            else
            {
                contact.Name = contact.Email;
            }

            return contact;
        }

        /// <summary>
        /// Name priority: the display name Exchange returns (CoExistenceMailContact.Name), then the
        /// primary SMTP address (CoExistenceMailContact.Email).
        /// </summary>
        internal static MailContact CreateMailContactFromExchange(CoExistenceMailContact e)
        {
            var email = e.Email;

            var name = string.Empty;

            if (!string.IsNullOrEmpty(e.Name))
            {
                name = e.Name;
            }

            // When both Name and Email are empty or null, Name ends up equal to Email, whichever
            // of the two values it holds.
            if (string.IsNullOrEmpty(name))
            {
                name = email;
            }

            return new MailContact { Name = name, Email = email };
        }
    }
}
