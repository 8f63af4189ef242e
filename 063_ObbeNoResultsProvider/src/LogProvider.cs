/*
 * Gathers log file paths from NLog file targets and from the directory of the ImportAppLogFile
 * target. Generate zips the list returned by GetLogFiles into a temporary file on a background
 * task and returns a stream over it. Which files are picked depends on the export user name, the
 * parallel-migration mode and type, and the UserNameLogFileNamePrefix value read from the NLog
 * diagnostics logical context. Every path lookup goes through GetFileNameFromFileTarget, so an
 * NLog configuration with a FileTarget named ImportAppLogFile must be loaded first. A failed zip
 * is logged, passed to the FileStreamManager, raised through GenerateError and rethrown to the
 * caller of Generate.
 */
using NLog;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using PoweredBy.Common.Extensions;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.ResultsProvider
{
    public partial class LogProvider : ILogProvider
    {
        #region Properties

        /// <summary>
        /// Treated as bit flags by the CheckIf methods, so one combined value can ask for several
        /// kinds of log at once.
        /// </summary>
        private readonly LogType _logType;
        ///<inheritdoc/>
        public event EventHandler GenerateError;
        private readonly string _applicationName;
        private readonly string _configurationName;
        private readonly string _configurationId;
        private readonly string _exportUserName;
        private readonly Guid _customerId;
        private readonly bool _parallelMigrationMode;
        private readonly ParallelMigrationType _parallelMigrationType;
        private readonly IStorageLocationManager _locationManager;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMigrationProcessInternalRepository _migrationProcessInternalRepository;
        #endregion Properties

        #region Construction

        public LogProvider(IStorageLocationManager locationManager,
            IConfigurationRepository configurationRepository,
            IMigrationProcessInternalRepository migrationProcessInternalRepository, LogType type,
            string applicationName, Guid customerId = default, string configurationId = default, string configurationName = default,
            string exportUserName = default, bool parallelMigrationMode = false, ParallelMigrationType parallelMigrationType = default)
        {
            // This check runs before the dependency checks, so a Configuration log without a name
            // fails with ArgumentException even when a dependency is also null.
            if ((type == LogType.Configuration) && string.IsNullOrEmpty(configurationName))
            {
                throw new ArgumentException(Resources.ErrorMessages.ConfigurationNameInLogTypeIsRequiredErrorMessage);
            }

            _locationManager = locationManager ?? throw new ArgumentNullException(Resources.ErrorMessages.LocationManagerIsRequiredErrorMessage);
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(Resources.ErrorMessages.ConfigurationRepositoryIsRequiredErrorMessage);
            _migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(Resources.ErrorMessages.MigrationProcessInternalRepositoryIsRequiredErrorMessage);
            _logType = type;
            _applicationName = applicationName;
            _customerId = customerId;
            _configurationName = configurationName;
            _configurationId = configurationId;
            _exportUserName = exportUserName;
            _parallelMigrationMode = parallelMigrationMode;
            _parallelMigrationType = parallelMigrationType;
        }

        #endregion Construction

        #region Logger

        private static readonly NLog.Logger s_logger = NLog.LogManager.GetLogger(nameof(LogProvider));

        #endregion Logger

        #region Functions


        /// <summary>
        /// Picks log files in one of three ways. With no export user name, it takes every
        /// prefix-matching .nlog file in the log folder. With a user name in parallel mode, it
        /// takes only the files for that user and parallel type. Otherwise it takes only the
        /// current ImportAppLogFile target path.
        /// </summary>
        private IEnumerable<string> GetLogFilesFromParallelMigrationPath()
        {
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(_exportUserName))
            {
                if (_parallelMigrationMode)
                {
                    result.AddRange(GetLogFilesFromParallelMigrationLogsFolder());

                }
                else
                {
                    result.Add(GetFileNameFromFileTarget("ImportAppLogFile"));
                }
            }
            else
            {
                result.AddRange(GetAllLogsFromNLogLogsFolder());
            }
            return result;
        }

        private IEnumerable<string> GetLogFilesFromFileTarget()
        {
            return new List<string>() { GetFileNameFromFileTarget("ImportAppLogFile") };
        }

        private IEnumerable<string> GetLogFilesFromNLogLogFolder()
        {
            List<string> result = new List<string>()
            {
                GetFileNameFromFileTarget("ImportAppLogFile")
            };
            s_logger.Debug("NLog target settings from nlog.config: {0}", string.Join(", ", result));

            return result;
        }

        /// <summary>
        /// Matching is a substring test on the full path, and all three parts must appear. For
        /// example, with user name u1 and type Internal, a path passes only if it contains the
        /// context prefix, u1_ParallelExport and .nlog. The default case accepts any u1 file,
        /// whatever its type.
        /// </summary>
        private IEnumerable<string> GetLogFilesFromParallelMigrationLogsFolder()
        {
            string userNameLogFileNamePrefix = NLogContext.GetParameterValueFromDiagnosticsLogicalContect("UserNameLogFileNamePrefix");
            IEnumerable<string> allParallelMigrationLogsFromRunId = GetAllLogsFromLogsFolder();

            if (allParallelMigrationLogsFromRunId != null)
            {
                switch (_parallelMigrationType)
                {
                    case ParallelMigrationType.Internal:
                        return allParallelMigrationLogsFromRunId.Where(fn => fn.Contains(userNameLogFileNamePrefix) && fn.Contains(_exportUserName + "_ParallelExport") && fn.Contains(".nlog"));
                    case ParallelMigrationType.External:
                        return allParallelMigrationLogsFromRunId.Where(fn => fn.Contains(userNameLogFileNamePrefix) && fn.Contains(_exportUserName + "_ExternalMigration") && fn.Contains(".nlog"));
                    case ParallelMigrationType.ImportSessionManager:
                        return allParallelMigrationLogsFromRunId.Where(fn => fn.Contains(userNameLogFileNamePrefix) && fn.Contains(_exportUserName + "_ParallelImport") && fn.Contains(".nlog"));
                    default:
                        return allParallelMigrationLogsFromRunId.Where(fn => fn.Contains(userNameLogFileNamePrefix) && fn.Contains(_exportUserName) && fn.Contains(".nlog"));
                }
            }

            return null;
        }

        private IEnumerable<string> GetAllLogsFromNLogLogsFolder()
        {
            string userNameLogFileNamePrefix = NLogContext.GetParameterValueFromDiagnosticsLogicalContect("UserNameLogFileNamePrefix");
            IEnumerable<string> allParallelMigrationLogsFromRunId = GetAllLogsFromLogsFolder();
            // Unlike the per-user filter, this keeps every .nlog file that carries the context
            // prefix, regardless of user or parallel type.
            IEnumerable<string> allParallelMigrationLogsFromHeader = allParallelMigrationLogsFromRunId != null ? allParallelMigrationLogsFromRunId.Where(fn => fn.Contains(userNameLogFileNamePrefix) && fn.Contains(".nlog")) : null;

            s_logger.Debug("All Parallel Export/Import Logs read from NLog logs folder. {0} files were found: {1}", userNameLogFileNamePrefix, string.Join(", ", allParallelMigrationLogsFromHeader));

            return allParallelMigrationLogsFromHeader;
        }

        private IEnumerable<string> GetAllLogsFromLogsFolder()
        {
            // The folder is the directory of the rendered ImportAppLogFile path. Only its
            // top-level files are listed, and a missing or empty folder path yields an empty list
            // rather than null.
            string logFilePath = new FileInfo(GetFileNameFromFileTarget("ImportAppLogFile"))?.DirectoryName;

            if (!string.IsNullOrEmpty(logFilePath) && Directory.Exists(logFilePath))
            {
                return Directory.GetFiles(logFilePath);
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Renders the target's FileName layout with an empty LogEventInfo, so any event-specific
        /// layout parts render without event data. FindTargetByName returns null when no FileTarget
        /// has that name, and reading FileName then throws NullReferenceException.
        /// </summary>
        private string GetFileNameFromFileTarget(string targetName)
        {
            FileTarget fileTarget = LogManager.Configuration.FindTargetByName<FileTarget>(targetName);
            return fileTarget.FileName.Render(new LogEventInfo());
        }

        private bool CheckIfExportLogNeeded()
        {
            // The check passes only when all of Export's bits are present in _logType, so a value
            // that combines Export with other flags still returns true.
            return (_logType & LogType.Export) == LogType.Export;
        }

        private bool CheckIfConfigurationLogNeeded()
        {
            return (_logType & LogType.Configuration) == LogType.Configuration;
        }

        private bool CheckIfImportLogNeeded()
        {
            return (_logType & LogType.Import) == LogType.Import;
        }

        /// <inheritdoc/>
        public async Task<Stream> Generate()
        {
            // The file list is built on the caller's thread, before the zip task starts.
            IEnumerable<string> filesToZip = GetLogFiles();

            // A fresh GUID name in the temp folder keeps concurrent calls from writing to the same
            // file.
            string tempFilePath = Path.Combine(_locationManager.GetTempFolder(), Guid.NewGuid().ToString());

            Exception exception = null;

            FileStreamManager fileStreamManager = new FileStreamManager(tempFilePath);

            // Zip on thread synchroniazed with progress thread
            await Task.Run(
                    () =>
                    {
                        if (!filesToZip.IsNullOrEmpty())
                        {
                            ZipUtils.ZipFilesToStream(fileStreamManager.WriteStream,
                            filesToZip, false);
                        }
                        else
                        {
                            s_logger.Warn(Resources.ErrorMessages.LogFilesCanNotBeFoundToGenerateLogFile);
                        }

                        // Writing is marked finished on the success path even when nothing was
                        // zipped, so TransferStream then serves a completed, possibly empty,
                        // output.
                        fileStreamManager.WriteFinished();
                    }
                ).ContinueWith(t =>
                {
                    // Awaiting the continuation rather than the zip task means a fault never
                    // throws at the await; it is captured here instead. Only the first inner
                    // exception is kept. It is reported to the FileStreamManager and to
                    // GenerateError subscribers, then rethrown below.
                    if (t.IsFaulted)
                    {
                        exception = t.Exception.Flatten().InnerExceptions[0];
                        s_logger.Error(exception, "Exception occured when get logs");
                        fileStreamManager.RiseException(exception);
                        OnGenerateError();
                    }
                });

            // wait for thread
            if (exception != null)
            {
                throw exception;
            }

            // sync result
            return fileStreamManager.TransferStream;
        }

        /// <inheritdoc/>
        protected virtual void OnGenerateError()
        {
            // Raises GenerateError through EventsExtensions.Raise, passing the event field by ref;
            // derived classes can override this to add handling.
            EventsExtensions.Raise(new EventArgs(), this, ref GenerateError);
        }

        #endregion Functions
    }
}
