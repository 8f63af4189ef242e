/*
 * Imports one user's documents by delegating to a new BoxDocumentMigrationService and wrapping its
 * boolean result in a ResultStatus. Thread interruption and out-of-memory exceptions are logged
 * and returned as a failed status carrying the exception; all other exceptions propagate to the
 * caller. RunMigration reports progress and runs two ImportDocuments passes on _jobLauncher. When
 * _jobLauncher is null, only the preparing status is reported.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Threading;

namespace mireza.Migration.Box
{
    public class BoxUserImporter
    {
        private static readonly Logger _logger = LogManager.GetLogger("mireza.MigrationLegacy.Box.BoxUserManager");
        /// <summary>
        /// Starts true and is only read through IsAlive in this class.
        /// </summary>
        private bool _isAlive = true;
        private DocumentMigrator _jobLauncher;
        private BoxDocumentMigrationService _syncMigrationProcessor;
        private UserConfiguration _user;
        private Configuration _configuration;

        public BoxUserImporter(Configuration configuration, UserConfiguration user)
        {
            _configuration = configuration;
            _user = user;
        }

        public bool IsAlive { get => _isAlive; }

        public ResultStatus Process()
        {
            return ProcessSyncDocuments();
        }
        private ResultStatus ProcessSyncDocuments()
        {
            try
            {
                // A fresh service is built on each call, so no state carries over between runs.
                _syncMigrationProcessor = new BoxDocumentMigrationService(_configuration, _user);
                return new ResultStatus { Result = _syncMigrationProcessor.ProcessSyncDocuments() };
            }
            catch (ThreadInterruptedException ex)
            {
                _logger.Error(ex, "Job was canceled!");
                return new ResultStatus { Result = false, Exception = ex };
            }
            catch (OutOfMemoryException ex)
            {
                _logger.Error(ex, "Job terminated by 'OutOfMemoryException' unrecoverable exception!");
                return new ResultStatus { Result = false, Exception = ex };
            }
        }
        internal void RunMigration(UserConfiguration user, UserStatistics statistics)
        {
            statistics.UpdateStatus("Preparing documents", MigrationState.Processing);
            _logger.Debug("BUILD: User in progress to PREPARE!");
            if (_jobLauncher != null)
            {
                statistics.UpdateStatus("Scheduling jobs", MigrationState.Processing);
                // The first pass, with true as the last argument, schedules jobs. The second pass,
                // with false, runs after the "Jobs ready" status.
                _jobLauncher.ImportDocuments(statistics, null, null, null, true);
                statistics.UpdateStatus("Jobs ready to migrate", MigrationState.Processing);
                _jobLauncher.ImportDocuments(statistics, null, null, null, false);
            }
        }
    }
}
