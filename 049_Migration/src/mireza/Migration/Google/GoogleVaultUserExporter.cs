/*
 * Exports one user's Google Vault data as a UserExporterBase subclass. The domain and admin name
 * are read from configuration at construction. ProcessAccount checks the migration platform and
 * the user's flags, then ProcessPlatform runs a GoogleVaultExporter. Afterwards it has the monitor
 * store any new mail, chat and document ids. TestConnection reuses the same exporter with a
 * temporary user built from the admin name, only to verify access.
 */
using System;
using mireza.Migration.Google.Vault;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;

#pragma warning disable 1591

namespace mireza.Migration.Google
{
    using  mireza.Migration.Core;
    using mireza.Common;
    public class GoogleVaultUserExporter : UserExporterBase
    {
        /// <summary>
        /// Set once from GoogleExportDomain and passed to every GoogleVaultExporter this class
        /// creates.
        /// </summary>
        private readonly string Domain;

        /// <summary>
        /// Admin email; only its name part is used, as the test user's export and import name.
        /// </summary>
        private readonly string AdminName;

        /// <summary>
        /// A static constructor runs once before the first instance is made, so _logger is set
        /// before any method here logs.
        /// </summary>
        static GoogleVaultUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(GoogleVaultUserExporter));
        }

        public GoogleVaultUserExporter(Configuration configuration) : base(configuration)
        {
            Domain = _configuration.GoogleExportDomain;
            AdminName = _configuration.GoogleExportAdminName;
        }

        public override ResultStatus Process(UserConfiguration user)
        {
            var result = base.Process(user);

            return result;
        }

        /// <summary>
        /// Builds a throwaway user from the admin's email name part; its statistics are discarded
        /// and no monitor is passed. Any failure from VerifyConnection reaches the caller, and the
        /// using block disposes the exporter either way.
        /// </summary>
        public void TestConnection()
        {
            UserStatistics userStat = new UserStatistics();

            UserConfiguration cloudUser = new UserConfiguration(_configuration)
            {
                ExportName = StringUtil.GetEmailNamePart(AdminName),
                ImportName = StringUtil.GetEmailNamePart(AdminName)
            };

            using (GoogleVaultExporter googleVaultExporter = new GoogleVaultExporter(_configuration, cloudUser, userStat, Domain, null))
            {
                googleVaultExporter.VerifyConnection();
            }
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // Failed-item reprocessing is handed to the base not-supported handler.
            base.ProcessFailedItemsNotSupported();
        }

        /// <summary>
        /// Empty body, so no platform-migration check runs for this exporter.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        /// <summary>
        /// Returns early unless the platform is GoogleAppsMigration, then runs the Vault export
        /// only if mail or drive is needed. Chat alone does not open this gate;
        /// CheckNeedsChatProcess is only consulted later, when ids are stored.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("-------------------------------");
            _logger.Info("Processing Business Account {0}", _user.ProcessMail);

            // Verify if needs this platform process
            if (!CheckNeedsUserProcess())
            {
                return;
            }

            if (CheckNeedsMailProcess() || CheckNeedsDriveProcess())
            {
                _logger.Info("Processing Vault");
                ProcessPlatform(statistics);
            }
        }

        private bool CheckNeedsUserProcess()
        {
            if (_configuration.MigrationPlatform != MigrationPlatformExport.GoogleAppsMigration)
            {
                return false;
            }
            return true;
        }

        private bool CheckNeedsMailProcess()
        {
            return _user.ProcessMail && CheckIsRegularAccount();
        }

        /// <summary>
        /// Regular and Teacher accounts qualify and every other UserType is excluded; the drive and
        /// chat support checks use the same rule.
        /// </summary>
        private bool CheckIsRegularAccount()
        {
            return _user.ExportObjectType == UserType.Regular || _user.ExportObjectType == UserType.Teacher;

        }

        private bool CheckNeedsDriveProcess()
        {
            return _user.ProcessDocuments && CheckIsDriveSupport();
        }

        private bool CheckIsDriveSupport()
        {
            return _user.ExportObjectType == UserType.Regular || _user.ExportObjectType == UserType.Teacher;
        }

        /// <summary>
        /// Chat depends on the global GoogleExportMigrateChats setting, not on a per-user flag,
        /// combined with the account type.
        /// </summary>
        private bool CheckNeedsChatProcess()
        {
            return _configuration.GoogleExportMigrateChats && CheckIsChatSupport();
        }

        private bool CheckIsChatSupport()
        {
            return _user.ExportObjectType == UserType.Regular || _user.ExportObjectType == UserType.Teacher;
        }

        /// <summary>
        /// Marks the status as in progress and runs the exporter. Then, if a monitor is present, it
        /// stores new ids: mail and chat share MessageType.Mail, and drive uses
        /// MessageType.Document.
        /// </summary>
        private void ProcessPlatform(UserStatistics statistics)
        {

            try
            {
                statistics.UpdateStatus("Processing Vault", MigrationState.InProgress);
                using (GoogleVaultExporter googleVaultExporter = new GoogleVaultExporter(_configuration, _user, statistics, Domain, _monitor))
                {
                    googleVaultExporter.Process();
                    // save any missing ids
                    if (_monitor != null)
                    {
                        if (CheckNeedsMailProcess() || CheckNeedsChatProcess())
                        {
                            // save any new mail or chat ids
                            _monitor.ProcessStoredIds(statistics, MessageType.Mail, null);
                        }
                        if (CheckNeedsDriveProcess())
                        {
                            // save any new doc ids
                            _monitor.ProcessStoredIds(statistics, MessageType.Document, null);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Logging is skipped when a stop was requested. The exception is rethrown
                // unchanged either way, keeping its stack trace, after the using block has
                // disposed the exporter.
                if (!Controller.Stop)
                {
                    _logger.Error(exc, "Error on Export");
                }

                throw;
            }
        }
    }
}
