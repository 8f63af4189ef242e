/*
 * Exports documents and permissions from an on-premise SharePoint site for a configured user or
 * team site. A static constructor assigns the shared base-class logger. InitDocumentExporter
 * stores the user before passing its import and export names on. ProcessSharePointDocuments drives
 * a SharePointDocumentExporter over the reader using the configured on-premise batch size, then
 * has the monitor process stored ids. The test helpers build a test team configuration from
 * settings and read users or a library through the reader.
 */
using mireza.Migration.Core;
using CsvHelper;
using mireza.Migration.ExchangeWS.Powershell;
using NLog;
using System;
using System.Configuration;
using System.Linq;
using mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS
{
    public partial class SharePointOnPremiseUserExporter : UserExporterBase
    {
        private SharePointOneDriveSource _reader;

        /// <summary>
        /// Assigns the logger kept in a static field of the base class; every user of that field
        /// shares the assignment, which runs before this type is first used.
        /// </summary>
        static SharePointOnPremiseUserExporter()
        {
            UserExporterBase._logger = LogManager.GetLogger("SharePointUserExporter");
        }

        public SharePointOnPremiseUserExporter(Configuration configuration) : base(configuration)
        {
        }

        public void PrepareReadTestContent(out string libraryTitle, out UserConfiguration team)
        {
            var index = _configuration.SharePointOnPremiseTestTeamSiteExport.LastIndexOf('/');

            var teamSiteSharePointExport = string.Empty;
            libraryTitle = string.Empty;

            if (index != -1)
            {
                teamSiteSharePointExport = _configuration.SharePointOnPremiseTestTeamSiteExport.Substring(0, index);
                libraryTitle = _configuration.SharePointOnPremiseTestTeamSiteExport.Substring(index + 1);
            }
            else
            {
                libraryTitle = _configuration.SharePointOnPremiseTestTeamSiteExport.Trim('/');
            }

            var webHost = _configuration.SharePointOnPremiseTeamSiteUrlExport;

            team = new UserConfiguration
            {
                ExportName = $"{webHost}/{teamSiteSharePointExport}",
                ImportName = teamSiteSharePointExport,
                DocumentsPath = libraryTitle
            };
        }

        /// <summary>
        /// Sets _user first, because CheckProceedPlatformMigration and ProcessSharePointDocuments
        /// read _user rather than their user argument.
        /// </summary>
        public void InitDocumentExporter(UserConfiguration user, bool processSites)
        {
            _user = user;

            this.InitDocumentExporter(user.ImportName, user.ExportName, processSites);
        }

        /// <summary>
        /// Exchange WS import is checked before the platform enum. Each recognised import target
        /// requires ProcessDocuments on the stored user, and any other target throws.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            if (_configuration.IsExchangeWsImport())
            {
                if (!_user.ProcessDocuments)
                    throw new Exception("Document export was not enabled!");
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointOnPremise)
            {
                if (!_user.ProcessDocuments)
                    throw new Exception("Document export was not enabled!");
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkSpaceDrive)
            {
                if (!_user.ProcessDocuments)
                    throw new Exception("Document export was not enabled!");
            }
            else
            {
                throw new Exception("Unknown import configuration!");
            }
        }

        /// <summary>
        /// True only for a SharePoint site export with documents enabled that goes to SharePoint
        /// Online or on-premise; false when no user has been stored.
        /// </summary>
        private bool ShouldSharePointSiteUsersBeMigrated()
        {
            if (_user == null)
            {
                return false;
            }

            return (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointOnline || _configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointOnPremise)
                        && _user.ExportObjectType == UserType.SharePointSite && _user.ProcessDocuments;
        }

        internal void ProcessSharePointDocuments(UserConfiguration user, UserStatistics statistics)
        {
            // Requires an on-premise source and a reader. After that, the stored user's
            // ProcessDocuments flag decides, since the site-user check also needs it.
            if (_configuration.IsSharePointOnPremise() && _reader != null)
            {
                if (ShouldSharePointSiteUsersBeMigrated() || _user.ProcessDocuments)
                {
                    // Marks the statistics as Running before any item is exported.
                    statistics.UpdateStatus(Status, MigrationState.Running);

                    UserExporterBase._logger.Info("Processing site permissions and documents...");
                    var documentExporterBase = new SharePointDocumentExporter(_configuration, _reader, user, _monitor, statistics);
                    documentExporterBase.ExportSharePointSiteItemsBase(_configuration.SharePointOnPremiseBatchSizeExport);

                    // The monitor is optional; when present, it processes the stored ids for all
                    // message types after the export finishes.
                    if (_monitor != null)
                    {
                        _monitor.ProcessStoredIds(statistics, MessageType.All);
                    }
                }
            }
        }

        /// <summary>
        /// Both test helpers do nothing when no reader has been set, because of the
        /// null-conditional call.
        /// </summary>
        public void TestUsers()
        {
            _reader?.GetSiteUsers();
        }

        public void TestReadContent(int sharePointBatchSizeExport, string libraryTitle)
        {
            _reader?.ProcessListByTitle(sharePointBatchSizeExport, libraryTitle);
        }
    }
}
