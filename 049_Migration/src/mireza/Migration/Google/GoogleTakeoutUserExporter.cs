/*
 * Exports a user's mail and Drive content through Google Takeout archives by overriding
 * ProcessAccount of the base exporter. Work happens only when the configured platform is
 * GoogleAppsMigration and the user is a plain User with mail or documents enabled. It then marks
 * the statistics in progress and runs a GoogleTakeoutExporter built from the configuration, user,
 * statistics, Cloud Storage domain and monitor. After that, the monitor processes stored ids for
 * each enabled content type. The exporter is disposed in every case, and errors are rethrown after
 * logging.
 */
using mireza.Migration.Core;
using mireza.Migration.Google.Takeout;
using NLog;
using System;

namespace mireza.Migration.Google
{
    public class GoogleTakeoutUserExporter : UserExporterBase
    {
        private readonly string GoogleCloudStorageDomainNameExport;
        private readonly string GoogleExportAdminName;

        /// <summary>
        /// Assigns the inherited static _logger so entries written through it carry this class's
        /// name.
        /// </summary>
        static GoogleTakeoutUserExporter()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Copies the Cloud Storage domain from the configuration once; it is handed to each
        /// GoogleTakeoutExporter this instance creates.
        /// </summary>
        public GoogleTakeoutUserExporter(Configuration configuration) : base(configuration)
        {
            GoogleCloudStorageDomainNameExport = _configuration.GoogleCloudStorageDomainNameExport;
            GoogleExportAdminName = _configuration.GoogleExportAdminName;
        }

        public override MelveVia.Grpc.Common.Models.Enums.ResultStatus Process(UserConfiguration user)
        {
            return base.Process(user);
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("GMail Exporter - ProcessAccount.");
            _logger.Info("Processing GMail user {0}...", _user.ProcessMail);

            // When either check fails the method returns without touching the statistics, so an
            // unsupported platform or a non-User object exports nothing and reports no status.
            if (ExportFromSupportedMigrationPlatform())
            {
                if (IsProcessMail() || IsProcessDrive())
                {
                    ProcessAccountFromExportPlatform(statistics);
                }
            }
        }

        private bool ExportFromSupportedMigrationPlatform()
        {
            return _configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration;
        }

        private bool IsProcessMail()
        {
            return _user.ProcessMail && _user.ExportObjectType == UserType.User;
        }
        private bool IsProcessDrive()
        {
            return _user.ProcessDocuments && _user.ExportObjectType == UserType.User;
        }
        private void ProcessAccountFromExportPlatform(UserStatistics statistics)
        {
            try
            {
                statistics.UpdateStatus("Exporting the Google Takeout archives", MigrationState.InProgress);

                GoogleTakeoutExporter fileExport = new GoogleTakeoutExporter(_configuration, _user, statistics, GoogleCloudStorageDomainNameExport, _monitor);
                try
                {
                    fileExport.Process();
                    // Stored ids are processed only after Process returns normally, once per
                    // enabled content type; a null monitor skips this step entirely.
                    if (_monitor != null)
                    {
                        if (IsProcessMail())
                        {
                            _monitor.ProcessStoredIds(statistics, MessageType.Mail, null);
                        }
                        if (IsProcessDrive())
                        {
                            _monitor.ProcessStoredIds(statistics, MessageType.Document, null);
                        }
                    }
                }
                finally
                {
                    fileExport.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // While a stop is requested the error is not logged, but it is still rethrown so
                // the caller sees the failure.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Error in processing Export-Account!");
                }
                throw;
            }
        }
    }
}
