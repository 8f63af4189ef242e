using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.Domain.MigrationReadiness;
using PoweredBy.Domain.MigrationReadiness.Validators;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.MigrationReadiness
{
    /// <summary>
    /// Executes migration readiness scan for the settings under the specified configuration.
    /// </summary>
    public partial class MigrationReadinessScanExecutor : IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(MigrationReadinessScanExecutor));
        private readonly object objLock = new();
        private IReadinessScanner scanner;
        private CancellationTokenSource cancellationTokenSource;
        private volatile bool cancelRequestedBeforeStart;
        private readonly bool isTestExecution;
        private Guid customerId;
        private Guid configurationId;
        private DateTime startedDate;
        private MigrationReadinessStatus status = MigrationReadinessStatus.Gathering;
        private string resultsPath;

        public MigrationReadinessScanExecutor(Guid configurationId, Guid customerId)
        {
            SetConfigurationId(configurationId);
            SetCustomerId(customerId);
            SetStartedDate(DateTime.UtcNow);
        }

        /// <summary>
        /// Gets the customer ID
        /// </summary>
        internal Guid GetCustomerId()
        {
            return customerId;
        }

        private void SetCustomerId(Guid value)
        {
            customerId = value;
        }

        /// <summary>
        /// Gets the configuration ID
        /// </summary>
        internal Guid GetConfigurationId()
        {
            return configurationId;
        }

        private void SetConfigurationId(Guid value)
        {
            configurationId = value;
        }

        /// <summary>
        /// Gets the start date
        /// </summary>
        internal DateTime GetStartedDate()
        {
            return startedDate;
        }

        private void SetStartedDate(DateTime value)
        {
            startedDate = value;
        }

        /// <summary>
        /// Gets the readiness status
        /// </summary>
        internal MigrationReadinessStatus GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Sets the status of the readiness scan.
        /// </summary>
        /// <param name="status">The MigrationReadinessStatus to update.</param>
        private void SetStatus(MigrationReadinessStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// Gets the file path of the results.
        /// </summary>
        internal string GetArchivePath()
        {
            return resultsPath;
        }

        /// <summary>
        /// Sets the path of the zipped results.
        /// </summary>
        /// <param name="path">The results path to update.</param>
        private void SetResultsPath(string path)
        {
            resultsPath = path;
        }

        /// <summary>
        /// Runs checks on the included items of the migration settings
        /// </summary>
        internal void ExecuteScan(IReadinessScanner scanner)
        {
            bool lockTaken = false;
            try
            {
                // TryEnter with no timeout returns at once. A second call made while a scan is
                // running on this instance is logged and dropped, not queued.
                Monitor.TryEnter(objLock, ref lockTaken);

                if (!lockTaken)
                {
                    logger.Warn("Migration readiness check is already running for configuration {0}", GetConfigurationId());
                    return;
                }

                // The scanner is stored only after the lock is held, so a rejected concurrent call
                // never replaces the scanner of the running scan.
                this.scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));

                RunValidators();
            }
            catch (AggregateException ae)
            {
                try
                {
                    // Handle rethrows a new AggregateException if any inner exception is not a
                    // cancellation. The outer catch then records Error instead of Cancelled.
                    ae.Handle(x =>
                    {
                        return x is OperationCanceledException;
                    });

                    CompleteScan(MigrationReadinessStatus.Cancelled);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Scan unexpected error");
                    CompleteScan(MigrationReadinessStatus.Error);
                }
            }
            catch (OperationCanceledException)
            {
                CompleteScan(MigrationReadinessStatus.Cancelled);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Scan unexpected error");
                CompleteScan(MigrationReadinessStatus.Error);
            }
            finally
            {
                // Exit only when TryEnter actually took the lock. Calling Monitor.Exit on a lock
                // that is not held throws SynchronizationLockException.
                if (lockTaken)
                {
                    Monitor.Exit(objLock);
                }
            }
        }

        /// <summary>
        /// Runs the settings groups in order, then the domain replacement check, then the platform
        /// checks. Cancellation at any stage throws out to ExecuteScan, so FinishScan is skipped
        /// and no archive is made.
        /// </summary>
        internal void RunValidators()
        {
            // Must run before anything else because it creates the token source used below. It
            // throws OperationCanceledException if the stored status is already Cancelled.
            CancellationToken cancellationToken = PrepareScan();

            //Run the validators for the configuration settings.
            //Order and group the tests by validator type and order, and run them in parallel. The tasks must be completed before running the next task.
            var settingValidators = scanner.BuildSettingsValidators()
                .OrderBy(x => x.Order)
                .ToList()
                .GroupBy(x => x.ValidatorType);


            // Groups keep the order in which each validator type first appears in the Order-sorted
            // list. Within a group, the validators are started in Order sequence but run
            // concurrently.
            foreach (var settingValidatorGroup in settingValidators)
            {
                var validationTasks = new List<Task<BaseValidateResult>>();

                foreach (var validator in settingValidatorGroup)
                {
                    //Do not execute during test settings validation
                    if (isTestExecution && validator.TestTitle.Equals(MigrationReadinessTests.Users_Groups_Check_Title))
                        continue;

                    validationTasks.Add(Task.Run(() =>
                    {
                        return validator.Validate();
                    }, cancellationToken));
                }

                // A faulted or cancelled task makes WaitAll throw an AggregateException.
                // ExecuteScan unwraps it and maps a cancellation-only failure to Cancelled.
                Task.WaitAll(validationTasks.ToArray());
                cancellationToken.ThrowIfCancellationRequested();

                // Only non-OK results are stored, one entry each. A group where every check passes
                // gets a single summary entry instead.
                var currentValidationResults = validationTasks.Select(x => x.Result).Where(e => e.Status != TestStatus.Success).ToList();
                if (currentValidationResults.Count > 0)
                    currentValidationResults.ForEach(e =>
                    {
                        scanner.ReadinessRepository.InsertProgressEntry(new()
                        {
                            Id = e.Id,
                            ConfigurationId = GetConfigurationId(),
                            Message = e.Message,
                            Status = e.Status,
                            Title = e.TestTitle,
                            ValidatorType = (int)settingValidatorGroup.Key
                        });
                    });
                else
                {
                    //Insert default settings check information if all migration settings are valid
                    scanner.ReadinessRepository.InsertProgressEntry(new()
                    {
                        Id = Guid.NewGuid(),
                        ConfigurationId = GetConfigurationId(),
                        Message = MigrationReadinessTests.Configuration_Settings_Check_Completed,
                        Status = TestStatus.Success,
                        Title = MigrationReadinessTests.Configuration_Settings_Check_Title,
                        ValidatorType = (int)settingValidatorGroup.Key
                    });
                }

                // Checks again after the repository writes, so a cancel that arrives while entries
                // are being inserted stops before the next group starts.
                cancellationToken.ThrowIfCancellationRequested();
            }

            //If there are no errors to stop the process,
            //Try to fetch the domain users and groups from the source and the target to create domain replacement validator for the configuration.
            if(TryGetDomainItems(out var sourceResult, out var targetResult, cancellationToken))
            {
                var domainReplacementValidator = scanner.BuildDomainReplacementValidator(sourceResult.Users, sourceResult.Groups);
                // Runs alone and is awaited before the platform checks, and its progress entry
                // counts toward the final Ready/FoundErrors decision.
                RunValidator(domainReplacementValidator, cancellationToken).Wait();
                cancellationToken.ThrowIfCancellationRequested();

                var parameters = BuildPlatformParameters(sourceResult, targetResult);
                var validators = scanner.BuildPlatformSpecificValidator(parameters);
                RunPlatformValidators(validators, cancellationToken);
            }

            FinishScan();
        }

        /// <summary>
        /// Cancels the token source, creates a new one and updates the configuration status as 'Running' in the database.
        /// </summary>
        /// <returns>Gets the new <see cref="CancellationToken"/>.</returns>
        internal CancellationToken PrepareScan()
        {
            // Disposing the previous source lets the same executor run again. A Cancel made during
            // the earlier run does not carry over, because the new source starts uncancelled.
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            var instance = scanner.ReadinessRepository.Get(GetConfigurationId());

            // An instance with no stored entry, where Get returns null, is not treated as
            // cancelled.
            if (cancelRequestedBeforeStart || instance?.Status == MigrationReadinessStatus.Cancelled)
            {
                //If status is cancelled, throw OperationCanceledException
                cancelRequestedBeforeStart = false;
                throw new OperationCanceledException();
            }

            scanner.ReadinessRepository.Update(new MigrationReadinessEntry
            {
                ConfigurationId = GetConfigurationId(),
                Status = MigrationReadinessStatus.Running
            });

            SetStatus(MigrationReadinessStatus.Running);
            // Clears the previous run's archive path, so a run that zips nothing does not report a
            // stale archive.
            SetResultsPath(string.Empty);

            return cancellationTokenSource.Token;
        }

        /// <summary>
        /// Creates <see cref="PlatformSpecificReadinessParameters"/> object using the domain items result objects.
        /// </summary>
        /// <param name="sourceResult">The enumerated domain items from the source admin account.</param>
        /// <param name="targetResult">The enumerated domain items from the target admin account.</param>
        /// <returns>Gets the <see cref="PlatformSpecificReadinessParameters"/> object with populated properties.</returns>
        internal PlatformSpecificReadinessParameters BuildPlatformParameters(DomainItemsResult sourceResult, DomainItemsResult targetResult) => new()
        {
            ExportUsers = sourceResult.Users,
            ExportGroups = sourceResult.Groups,
            ImportUsers = targetResult.Users,
            ImportGroups = targetResult.Groups
        };

        /// <summary>
        /// Runs the platform specific migration readiness checks. Groups and runs the validators according to the type and order respectively.
        /// </summary>
        internal void RunPlatformValidators(IList<IMigrationReadinessValidator> platformSpecificValidators, CancellationToken cancellationToken)
        {
            // An empty list runs no checks and returns normally.
            if (platformSpecificValidators.Count > 0)
            {
                // Types run in their order of first appearance. Within one type, validators that
                // share an Order value run in parallel, and higher Order values wait for lower
                // ones to finish.
                foreach (var instanceGroup in platformSpecificValidators.GroupBy(x => x.ValidatorType))
                {
                    foreach (var instance in instanceGroup.GroupBy(x => x.Order).OrderBy(x => x.Key))
                    {
                        //Create list of tasks to run the instances in parallel
                        var tasks = new List<Task>();

                        foreach (var validator in instance)
                            tasks.Add(RunValidator(validator, cancellationToken));

                        //Wait until all tasks completed
                        Task.WaitAll(tasks.ToArray());
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
        }

        /// <summary>
        /// Archives the results and sets the final status according to the recorded progress entries.
        /// </summary>
        internal void FinishScan()
        {
            ZipFilesOnResultsPath();

            // Both Error and Fail count as errors. Warnings and other statuses still allow Ready.
            // The check reads every entry stored for this configuration, from all stages.
            bool noErrorsOccured = !scanner.ReadinessRepository.GetProgress(GetConfigurationId()).Any(x => x.Status == TestStatus.Failed);
            CompleteScan(noErrorsOccured ? MigrationReadinessStatus.Ready : MigrationReadinessStatus.FoundErrors);
        }

        /// <summary>
        /// Runs the specified platform specific migration readiness asynchronously
        /// </summary>
        /// <param name="validator">The instance to run the test</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to cancel the operation.</param>
        private Task<BaseValidateResult> RunValidator(IMigrationReadinessValidator validator, CancellationToken cancellationToken)
        {
            // The running entry is inserted first so the check appears as in progress, and
            // UpdateProgressEntry then overwrites it with the result. If Validate throws, the
            // entry stays at Running.
            return Task.Run(() =>
            {
                scanner.ReadinessRepository.InsertProgressEntry(new()
                {
                    Id = validator.Id,
                    ConfigurationId = GetConfigurationId(),
                    Status = TestStatus.Progress,
                    Title = validator.TestTitle,
                    Message = MigrationReadinessTests.Text_Testing,
                    ValidatorType = (int)validator.ValidatorType
                });

                var result = validator.Validate();

                scanner.ReadinessRepository.UpdateProgressEntry(validator.Id, result.Message, result.Status);
                return result;
            }, cancellationToken);
        }

        /// <summary>
        /// Cancels the ongoing scan operation.
        /// </summary>
        internal void Cancel()
        {
            // Calling this before PrepareScan has created the token source records the request,
            // and the next PrepareScan cancels the scan.
            if (cancellationTokenSource == null)
            {
                cancelRequestedBeforeStart = true;
                return;
            }

            if (!cancellationTokenSource.IsCancellationRequested)
            {
                //Cancel if it already hasn't been cancelled.
                if (GetStatus() == MigrationReadinessStatus.Running || GetStatus() == MigrationReadinessStatus.Gathering)
                {
                    //Update the status if currently 'Running' or 'Gathering'
                    scanner.ReadinessRepository.Update(new MigrationReadinessEntry
                    {
                        ConfigurationId = GetConfigurationId(),
                        Status = MigrationReadinessStatus.Cancelling
                    });
                }

                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Updates the total enumerated item counts in the progress table.
        /// </summary>
        /// <param name="progressId">Unique identifier of the enumerate progress.</param>
        /// <param name="accountName">The account of the admin to log for the progress.</param>
        /// <param name="users">The count of users enumerated (if any).</param>
        /// <param name="groups">The count of groups enumerated (if any).</param>
        /// <param name="groupMembers">The count of group members enumerated (if any).</param>
        private void UpdateTotals(Guid progressId, string accountName, long users, long groups, long groupMembers)
        {
            // -1 means "not reported". Only the first count that is not -1 is written. For
            // example, users=-1, groups=5, groupMembers=12 writes only the groups message.
            if (users != -1)
            {
                scanner.ReadinessRepository.UpdateProgressEntry(progressId, string.Format(MigrationReadinessTests.DataUsers_Progress, users, accountName), TestStatus.Progress);
                return;
            }

            if (groups != -1)
            {
                scanner.ReadinessRepository.UpdateProgressEntry(progressId, string.Format(MigrationReadinessTests.DataGroups_Progress, groups, accountName), TestStatus.Progress);
                return;
            }

            if (groupMembers != -1)
            {
                scanner.ReadinessRepository.UpdateProgressEntry(progressId, string.Format(MigrationReadinessTests.DataGroupMembers_Progress, groupMembers, accountName), TestStatus.Progress);
                return;
            }
        }

        /// <summary>
        /// Sets the final status of the scan
        /// </summary>
        /// <param name="status">The MigrationReadinessStatus indicating the scan status result.</param>
        internal void CompleteScan(MigrationReadinessStatus status)
        {
            // The in-memory status keeps the requested value, but the stored status becomes
            // Cancelled whenever cancellation was requested. For example, a scan cancelled just as
            // it finished records Ready in memory and Cancelled in the database.
            SetStatus(status);

            if (cancellationTokenSource.IsCancellationRequested && status != MigrationReadinessStatus.Cancelled)
            {
                //Update the status to cancelled if cancellation has been requested
                status = MigrationReadinessStatus.Cancelled;
            }

            scanner.ReadinessRepository.Update(new MigrationReadinessEntry
            {
                ConfigurationId = GetConfigurationId(),
                Status = status,
                CompletedDate = DateTime.UtcNow,
                ResultsPath = GetArchivePath(),
                Warnings = scanner.Warnings
            });
        }

        /// <summary>
        /// Zips the files on the results path.
        /// </summary>
        private void ZipFilesOnResultsPath()
        {
            //Create zipped file name
            try
            {
                var resultsDirectory = new DirectoryInfo(scanner.ResultsPath);
                if (!resultsDirectory.Exists)
                {
                    return;
                }

                // The zip path is derived from the results directory itself, so the archive name
                // follows the scanner's ResultsPath.
                var zippedFileName = ConfigPaths.CombineConfigPath(resultsDirectory.FullName);

                //Zip files if any.
                var files = resultsDirectory.GetFiles().Where(x => !string.Equals(x.Name, ZipUtils.MetaFileName)).ToList();
                // Returns without setting an archive path, so the stored ResultsPath stays empty.
                if (!files.Any())
                    return;

                logger.Debug("Zipping files on the {0}", scanner.ResultsPath);

                ZipUtils.ZipFiles(zippedFileName, files);

                logger.Debug("Files are zipped as {0}", zippedFileName);

                SetResultsPath(zippedFileName);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error while trying to archive the log file. Files can be found at: {0}", scanner.ResultsPath);
            }
        }

        public void Dispose()
        {
            cancellationTokenSource?.Dispose();
        }
    }
}
