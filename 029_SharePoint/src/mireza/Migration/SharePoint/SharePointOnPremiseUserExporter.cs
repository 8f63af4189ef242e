/*
 * Exports SharePoint on-premise document libraries for one account. ProcessAccount and
 * ProcessAccountFailedItems check that the account is a user, team site or shared mailbox with
 * documents to process. InitDocumentExporter then builds a SharePointOnPremiseConfig and an
 * OnPremiseSharePointReader held in _exporter. RunDocumentExport hands that reader to a
 * OneDriveLibraryExporter, which either exports everything or retries given failed items. _user is
 * shared state: InitDocumentExporter replaces it with a copy holding only the two names, which
 * callers restore afterwards. The public test methods support connection checks:
 * PrepareReadTestContent splits the configured test path, and GetSharePointVersion compares the
 * server's reported version with the configured platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Exceptions;
using NLog;

namespace mireza.Migration.SharePoint
{
    public class SharePointOnPremiseUserExporter : UserExporterBase
    {
        /// <summary>
        /// Runs once before the type is first used and names the shared logger after this
        /// namespace.
        /// </summary>
        static SharePointOnPremiseUserExporter()
        {
            _logger = LogManager.GetLogger(typeof(SharePointOnPremiseUserExporter).Namespace);
        }

        /// <summary>
        /// Set by InitDocumentExporter; while it is null, RunDocumentExport, TestUsers and
        /// TestReadContent do nothing.
        /// </summary>
        private OnPremiseSharePointReader _exporter;

        public SharePointOnPremiseUserExporter(Core.Configuration configuration)
            : base(configuration)
        {
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            StartProcessing(statistics);
        }

        /// <summary>
        /// Exports the user's (or site's) document libraries to the import monitor: the reader is
        /// set up for the account, then every library is read and handed on. Only document
        /// migrations of users, sites and shared mailboxes are exported.
        /// </summary>
        private void StartProcessing(UserStatistics statistics)
        {
            if (!DocumentMigrationBatchAllowed())
            {
                _logger.Info("Nothing to export for {0}: only documents of users, sites and shared mailboxes are migrated from SharePoint", _user.ExportName);
                return;
            }

            // InitDocumentExporter keeps only the two names of the user, so the full user is put back.
            var user = _user;
            InitDocumentExporter(user.ImportName, user.ExportName, IsSharedDocumentsExport());
            _user = user;
            // With an Initial migration type the empty list is ignored and a full export runs;
            // with any other type there is nothing to retry.
            RunDocumentExport(user, statistics, Enumerable.Empty<FailedItemRetry>());
        }

        /// <summary>
        /// True only for User, TeamSite or SharedMailbox accounts that also qualify as a
        /// shared-documents export or have ProcessDocuments set; for example, a TeamSite with
        /// ProcessDocuments false fails both tests and returns false.
        /// </summary>
        private bool DocumentMigrationBatchAllowed()
        {
            return (_user.ObjectType == UserType.User || _user.ObjectType == UserType.TeamSite || _user.ObjectType == UserType.SharedMailbox) &&
                    (IsSharedDocumentsExport() || _user.ProcessDocuments);
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            var user = _user;
            InitDocumentExporter(_user.ImportName, _user.ExportName, IsSharedDocumentsExport());
            // Restored before the check because the two-name copy left by InitDocumentExporter
            // lacks the ObjectType and ProcessDocuments that the check reads; the reader is still
            // set up even when the check then returns.
            _user = user;

            //Process Failed Items only if its document migration
            if (!DocumentMigrationBatchAllowed())
            {
                return;
            }

            // Only Document entries stored for this configuration and this pair of import and
            // export names are loaded.
            var failedItems = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.Document, _user.ExportName);
            if (failedItems.IsNullOrEmpty())
            {
                _logger.Debug("Failed Items Empty. Skipping Failed Items: {0}", _user.ImportName);
                return;
            }

            RunDocumentExport(_user, statistics, failedItems);
        }

        /// <summary>
        /// Splits the test path at its last '/': "sites/hr/Documents" gives sitePath "sites/hr" and
        /// library "Documents". Without a slash, sitePath stays "/" and the whole trimmed value is
        /// the library. A value such as "/Documents" gives an empty sitePath, so ExportName becomes
        /// the base URL plus "/".
        /// </summary>
        public void PrepareReadTestContent(out string libraryTitle, out UserConfiguration team, out string sitePath)
        {
            int dashIndex = _configuration.SharePointOnPremiseTestTeamSiteExport.LastIndexOf('/');
            sitePath = "/";
            if (dashIndex != -1)
            {
                sitePath = _configuration.SharePointOnPremiseTestTeamSiteExport.Substring(0, dashIndex).Trim('/');
                libraryTitle = _configuration.SharePointOnPremiseTestTeamSiteExport.Substring(dashIndex + 1);
            }
            else
            {
                libraryTitle = _configuration.SharePointOnPremiseTestTeamSiteExport.Trim('/');
            }

            var baseUrl = _configuration.SharePointOnPremiseTeamSiteUrlExport;
            team = new UserConfiguration()
            {
                ExportName = baseUrl + "/" + sitePath,
                ImportName = sitePath,
                DocumentsPath = libraryTitle
            };
        }

        public void GetSharePointVersion(string siteUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                siteUrl = PrepareDefaultSiteUrl();
            }

            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new SharePointOnPremiseExporterException("SharePoint site Url is missing for export.");
            }

            MigrationPlatformExport sharepointType;
            var baseUrl = SharePointPathHelper.GetBaseUrl(siteUrl, false);
            var webRequestHelper = new WebRequestHelper(_configuration);
            var response = webRequestHelper.MakeGetRequest(baseUrl + "/_vti_pvt/service.cnf", string.Empty, _configuration.SharePointOnPremiseAdminNameExport, _configuration.SharePointOnPremiseAdminPasswordExport, false, 0, _configuration.SharePointOnPremiseDomainNameExport);
            if (response.Contains("vti_extenderversion:SR:"))
            {
                var version = response.IndexOf("vti_extenderversion:SR:", StringComparison.Ordinal);
                var versionLength = "vti_extenderversion:SR:".Length;
                if (version != -1)
                {
                    var v = response.Substring(version + versionLength).Trim();
                    if (string.IsNullOrEmpty(v))
                    {
                        throw new SharePointOnPremiseExporterException("Could not identify the SharePoint version.");
                    }

                    var sharePointVersion = new Version(v);
                    switch (sharePointVersion.Major)
                    {
                        case 14:
                            sharepointType = MigrationPlatformExport.SharePoint2010;
                            break;

                        case 15:
                            sharepointType = MigrationPlatformExport.SharePoint2013;
                            break;

                        case 16:
                            sharepointType = MigrationPlatformExport.SharePoint2016;
                            break;

                        case 12:
                            sharepointType = MigrationPlatformExport.SharePoint2007;
                            break;

                        default:
                            throw new SharePointOnPremiseExporterException("Could not identify the SharePoint version.");
                    }
                }
                else
                {
                    throw new SharePointOnPremiseExporterException("Could not identify the SharePoint version.");
                }
            }
            else
            {
                throw new SharePointOnPremiseExporterException("Could not identify the SharePoint version.");
            }

            if (_configuration.MigrationPlatform != sharepointType)
            {
                throw new SharePointOnPremiseExporterException("Selected Configured SharePoint Version not matching with the Actual Version!");
            }
        }

        /// <summary>
        /// Both settings are required, and every missing one is reported together in a single
        /// exception. After a leading '/' is trimmed, the test path loses its last segment:
        /// "/sites/hr/Documents" becomes "sites/hr/Documents", the last '/' is at index 8, and the
        /// result is the base URL plus "/sites/hr". A path with no slash yields the base URL alone.
        /// </summary>
        private string PrepareDefaultSiteUrl()
        {
            StringBuilder errors = new StringBuilder();
            if (string.IsNullOrEmpty(_configuration.SharePointOnPremiseTeamSiteUrlExport))
            {
                errors.AppendLine("SharePoint Base Url is missing. Please verify 'SharePointOnPremiseTeamSiteUrlExport' configuration setting");
            }

            if (string.IsNullOrEmpty(_configuration.SharePointOnPremiseTestTeamSiteExport))
            {
                errors.AppendLine("Test site Url is missing. Please verify 'SharePointOnPremiseTestTeamSiteRelativeUrl' configuration setting");
            }

            if (!string.IsNullOrEmpty(errors.ToString()))
            {
                throw new SharePointOnPremiseExporterException(errors.ToString());
            }

            var defaultSiteUrl = string.Empty;
            if (!string.IsNullOrEmpty(_configuration.SharePointOnPremiseTestTeamSiteExport) &&
                !string.IsNullOrEmpty(_configuration.SharePointOnPremiseTeamSiteUrlExport))
            {
                var dashIndex = _configuration.SharePointOnPremiseTestTeamSiteExport.TrimStart('/').LastIndexOf('/');
                if (dashIndex != -1)
                {
                    defaultSiteUrl = _configuration.SharePointOnPremiseTeamSiteUrlExport + "/" +
                                     _configuration.SharePointOnPremiseTestTeamSiteExport.TrimStart('/').Substring(0, dashIndex);
                }
                else
                {
                    defaultSiteUrl = _configuration.SharePointOnPremiseTeamSiteUrlExport;
                }
            }

            return defaultSiteUrl;
        }

        public void InitDocumentExporter(UserConfiguration user, bool processSites)
        {
            _user = user;
            InitDocumentExporter(user.ImportName, user.ExportName, processSites);
        }

        public void InitDocumentExporter(string userId, string userIdExport, bool processSites)
        {
            // Every other field of the account, such as ObjectType and ProcessDocuments, is left
            // at its default in this copy until the caller puts the full user back.
            _user = new UserConfiguration()
            {
                ExportName = userIdExport,
                ImportName = userId
            };

            var config = _configuration;
            // Only in hybrid export mode with a non-empty site admin name are the site admin
            // credentials chosen; in every other case the farm admin name and password are used.
            bool hasAdminUserName = config.IsSharePointOnPremiseHybridExportMode() ?
                !string.IsNullOrEmpty(config.SharePointOnPremiseSiteAdminNameExport) : false;

            string adminUserName = hasAdminUserName ? config.SharePointOnPremiseSiteAdminNameExport : config.SharePointOnPremiseAdminNameExport;
            string adminPassword = hasAdminUserName ? config.SharePointOnPremiseSiteAdminPasswordExport : config.SharePointOnPremiseAdminPasswordExport;

            var sharepointTeamSiteUrl = config.SharePointOnPremiseTeamSiteUrlExport;
            // The My Site URL is passed as null and the import name serves as the user id; when
            // processSites is true, the team site URL fills every URL field of the config.
            mireza.Migration.SharePoint.SharePointOnPremiseConfig spConfig =
                        new mireza.Migration.SharePoint.SharePointOnPremiseConfig(
                            config.SharePointOnPremiseDomainNameExport,
                            userId,
                            processSites,
                            null, sharepointTeamSiteUrl);

            // The on-premise reader works through the farm's admin service (CSOM with the admin's
            // network credentials); it checks the server's version against the configured one.
            var adminService = new OneDriveSharePointObjectFactory(new ConfigurationResolver(config, true, false)).CreateOneDriveAdminService();
            _logger.Debug("Reading {0} as {1}", userIdExport, adminUserName);
            _exporter = new OnPremiseSharePointReader(_configuration, userId, userIdExport, adminService);
            _exporter.SetUp(processSites, spConfig);
        }

        /// <summary>
        /// Reads _user, not the user argument. Exchange WS, Google Apps and cloud storage targets
        /// are accepted only when ProcessDocuments is set; any other target throws.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            if (_configuration.IsExchangeWsImport())
            {
                if (!_user.ProcessDocuments)
                {
                    throw new SharePointOnPremiseExporterException($"Invalid Migration mode - ProcessDocuments is FALSE");
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                _configuration.IsCloudStorageImport())
            {
                if (!_user.ProcessDocuments)
                {
                    throw new SharePointOnPremiseExporterException($"Invalid Migration mode - ProcessDocuments is FALSE");
                }
            }
            else
            {
                throw new SharePointOnPremiseExporterException($"Invalid Migration mode - Source platform not support.");
            }
        }

        /// <summary>
        /// True only when the target is Exchange, cloud storage or Google Apps and the account's
        /// ExportObjectType is TeamSite with ProcessDocuments set. This uses ExportObjectType,
        /// while DocumentMigrationBatchAllowed uses ObjectType. A null _user gives false.
        /// </summary>
        private bool IsSharedDocumentsExport()
        {
            if (_user == null)
            {
                return false;
            }

            return (
                _configuration.MigrationPlatformImport == MigrationPlatformImport.Exchange ||
                _configuration.IsCloudStorageImport() ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
            ) &&
            (
                _user.ExportObjectType == UserType.TeamSite && _user.ProcessDocuments
            );
        }

        /// <summary>
        /// Returns without doing anything when the configuration is not SharePoint on-premise, when
        /// no reader has been set up, or when the account neither qualifies as a shared-documents
        /// export nor has ProcessDocuments set.
        /// </summary>
        internal void RunDocumentExport(UserConfiguration user, UserStatistics statistics, IEnumerable<FailedItemRetry> failedItems)
        {
            if (!_configuration.IsSharePointOnPremise(true))
            {
                return;
            }

            if (_exporter == null)
            {
                return;
            }

            //Process Failed Items only if its document migration
            if (!IsSharedDocumentsExport() && !_user.ProcessDocuments)
            {
                return;
            }

            statistics.UpdateStatus("Loading Failed Items", MigrationState.InProgress);
            _logger.Info("Loading Failed Items ...");
            IExportBatchManager progressHelper = new ExportBatchManager(_configuration, user.ImportName, 262144000L, 250);
            var eDriveProcessor = new OneDriveLibraryExporter(
                _configuration, _exporter, user, _monitor, progressHelper, statistics,
                base.GetFailedItemManager());

            ProcessFailedItems(failedItems, eDriveProcessor);
            // Runs after the library export so that the document ids it stored are handed to the
            // monitor; the call is skipped when there is no monitor.
            _monitor?.ProcessStoredIds(statistics, MessageType.Document);
        }

        /// <summary>
        /// An Initial migration exports every library and ignores failedItems; any other migration
        /// type retries only the listed items.
        /// </summary>
        private void ProcessFailedItems(IEnumerable<FailedItemRetry> failedItems, IOneDriveExporter eDriveProcessor)
        {
            if (_configuration.MigrationType == Core.Enums.MigrationType.Initial)
            {
                eDriveProcessor.Process();
            }
            else
            {
                eDriveProcessor.ProcessFailedItems(failedItems);
            }
        }

        public void TestUsers()
        {
            // Reads the site users through the reader, as a connection check; nothing happens if
            // InitDocumentExporter has not been called.
            _exporter?.GetSiteUsers(null);
        }

        public void TestReadContent(string libraryTitle)
        {
            // An empty title throws here, before the reader is touched; the library is then read
            // only if a reader exists.
            ThrowIf.Argument.IsEmpty(libraryTitle, nameof(libraryTitle));
            _exporter?.ExportLibraryByTitle(libraryTitle);
        }
    }
}
