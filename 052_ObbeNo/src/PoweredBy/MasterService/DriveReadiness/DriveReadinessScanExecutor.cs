using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using mireza.Migration.Google.DriveReadiness;
using NLog;
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;

namespace PoweredBy.MasterService.DriveReadiness
{
    /// <summary>
    /// Runs one Drive readiness scan of a configuration in the background: the scanner's tests in
    /// the order of the desktop form, each test's last state kept by its key.
    /// </summary>
    public class DriveReadinessScanExecutor : IDisposable
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(DriveReadinessScanExecutor));
        private readonly Guid _configurationId;
        private readonly string _importDomain;
        private readonly DriveReadinessScanner _scanner;
        private readonly IEventsPublisher _publisher;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly ConcurrentDictionary<string, DriveReadinessTestStatusChanged> _tests = new ConcurrentDictionary<string, DriveReadinessTestStatusChanged>();
        private readonly DateTime _startTime = DateTime.UtcNow;
        private volatile DriveReadinessScanExecutionStatus _status = DriveReadinessScanExecutionStatus.Pending;
        private volatile bool _issueFound;

        private delegate bool ScannerCheck(out string message, out TestStatus status);

        public DriveReadinessScanExecutor(Guid configurationId, Configuration configuration, DriveReadinessScanner scanner, IEventsPublisher publisher)
        {
            _configurationId = configurationId;
            _importDomain = configuration.ImportDomain;
            _scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));
            _publisher = publisher;
            Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        public IDictionary<string, DriveReadinessTestStatusChanged> GetTestsStatus() => _tests;

        public DriveReadinessScanExecutionStatus GetStatus() => _status;

        public DateTime GetStartTime() => _startTime;

        /// <summary>
        /// Results exist once the scan ran to its end (PostScan wrote them).
        /// </summary>
        public bool HasComplete() => _status == DriveReadinessScanExecutionStatus.Completed || _status == DriveReadinessScanExecutionStatus.CompletedWithWarnings;

        public void CancelScan() => _cancellation.Cancel();

        public void Cleanup()
        {
            _tests.Clear();
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
        }

        private void Run()
        {
            _status = DriveReadinessScanExecutionStatus.InProgress;
            try
            {
                _scanner.Init();
                var token = _cancellation.Token;
                var steps = new List<(string Key, ScannerCheck Check)>
                {
                    ("ExternalShareSource", (out string m, out TestStatus s) => _scanner.CheckDriveSharing(true, out m, out s)),
                    ("ExternalShareDestination", (out string m, out TestStatus s) => _scanner.CheckDriveSharing(false, out m, out s)),
                    ("GettingSourceData", (out string m, out TestStatus s) => { _scanner.GetExportDomainItems((u, a, b, c) => { }, token, out m); s = TestStatus.Success; return true; }),
                    ("GettingDestinationData", (out string m, out TestStatus s) => { _scanner.GetImportDomainItems((u, a, b, c) => { }, token, out m); s = TestStatus.Success; return true; }),
                    ("CheckReplacementsFile", _scanner.CheckDomainReplacements),
                    ("CheckDoubleMigration", _scanner.CheckSameUserMigration),
                    ("CheckUserList", _scanner.CheckUserList),
                    ("CheckListedUsers", _scanner.CheckExtraUserListEntries),
                    ("CheckAllMigrationUsers", _scanner.CheckUsers),
                    ("CheckAllMigrationGroups", _scanner.CheckGroups),
                    ("CheckMigrationGroupMembers", _scanner.CheckGroupMembership),
                };

                foreach (var step in steps)
                {
                    if (token.IsCancellationRequested)
                    {
                        _status = DriveReadinessScanExecutionStatus.Cancelled;
                        return;
                    }

                    SetTest(step.Key, string.Empty, TestStatus.Progress);
                    try
                    {
                        if (!step.Check(out var message, out var status))
                        {
                            _issueFound = true;
                        }

                        SetTest(step.Key, message, status);
                    }
                    catch (Exception ex)
                    {
                        SetTest(step.Key, ex.Message, TestStatus.Failed);
                        // Later checks compare both domains' data: without it they are not run.
                        if (step.Key.StartsWith("Getting", StringComparison.Ordinal))
                        {
                            _status = DriveReadinessScanExecutionStatus.Failed;
                            return;
                        }
                    }
                }

                _scanner.PostScan();
                // The portal's Results downloads one file: the results folder is zipped as the
                // migration readiness scan's is (ZipFilesOnResultsPath) and the zip is stored instead.
                var resultsDirectory = new DirectoryInfo(_scanner.ResultsPath);
                if (resultsDirectory.Exists)
                {
                    var zippedFileName = ConfigPaths.CombineConfigPath(resultsDirectory.FullName);
                    ZipUtils.ZipFiles(zippedFileName, resultsDirectory.GetFiles());
                    RegistryHelper.SetDriveScanResultsPath(zippedFileName, _importDomain);
                }

                _status = _issueFound ? DriveReadinessScanExecutionStatus.CompletedWithWarnings : DriveReadinessScanExecutionStatus.Completed;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Drive readiness scan failed for configuration {0}", _configurationId);
                _status = DriveReadinessScanExecutionStatus.Failed;
            }
        }

        private void SetTest(string key, string message, TestStatus status)
        {
            _tests[key] = new DriveReadinessTestStatusChanged
            {
                ConfigurationId = _configurationId,
                TestKey = key,
                TestName = key,
                Message = message,
                Status = status
            };
        }
    }
}
