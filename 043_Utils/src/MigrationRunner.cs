/*
 * Sets up and runs one migration worker's export. The constructor loads the configuration file
 * named in the worker options and tags the logging context with the worker name. It also creates
 * the required folders and resolves the per-user configuration. When deprovisioning mode is on, it
 * rewrites configuration settings before logging a start-up banner. RunExport then picks an
 * exporter from the configured export platform, hands it the user configuration and disposes it
 * afterwards. Both methods share the same configuration instance, so changes made during
 * construction are already in place when any exporter receives it.
 */
using System;
using System.Diagnostics;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Common;
using Constants = mireza.Migration.Core.Constants;
using mireza.Common.DI;
using mireza.Migration.Backup.Interfaces;

/// <summary>
/// Each instance serves a single worker, and its two fields are assigned only in the constructor.
/// </summary>
internal sealed class MigrationRunner
{
    #region Logging

    /// <summary>
    /// Static, so every runner in the process writes through the same logger name.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger("MigrationAgent");

    #endregion

    #region Fields

    /// <summary>
    /// Never null once the constructor returns, because a failed lookup throws before the instance
    /// can be used.
    /// </summary>
    private readonly UserConfiguration _userConfiguration;
    /// <summary>
    /// RunExport passes this instance to every exporter, so deprovisioning edits made in the
    /// constructor reach them.
    /// </summary>
    private readonly Configuration configuration;

    #endregion

    #region Constructors

    public MigrationRunner(WorkerOptions options)
    {
        // Checks the options before the worker name and file are read from them.
        ThrowIf.Argument.IsNull(options);
        var workerId = options.Name;
        configuration = new Configuration();
        // Loads with logger initialisation enabled, so the logging context and banner calls below
        // go to the configured targets.
        configuration.Load(options.File, initialiseLogger: true, slaveSide: true, options.EnableTrace);
        configuration.ProgressStatsEnabled = options.ProgressStatsEnabled;

        // Puts the worker name into the global and mapped logging contexts, and the configuration
        // name into the mapped context, so later entries can be attributed to this worker.
        NLogContext.SetUserNameGlobalContext(workerId);
        NLogContext.SetExportUserNameMappedDiagnosticsLogicalContext(workerId);
        NLogContext.SetConfigurationNameMappedDiagnosticsLogicalContext(configuration?.ConfigurationName);

        Logger.Trace("Creating worker {0}", workerId);

        // Folders are created before the user lookup and before any exporter runs.
        FolderStructure.CreateRequiredFolders(configuration);

        // Neither backup platform looks up a user; both build a user configuration whose export
        // and import names are fixed to "Backup".
        if (configuration.MigrationPlatform == MigrationPlatformExport.BackupGoogleCloudStorage || configuration.MigrationPlatform == MigrationPlatformExport.BackupAmazonStorage)
        {
            _userConfiguration = new UserConfiguration(configuration){ExportName = "Backup", ImportName ="Backup"};
        }
        else
        {
            // For every other platform the worker name is the lookup key, and the result can be
            // null when no user matches.
            _userConfiguration = configuration.LocateProcessingUser(workerId);
        }

        // A missing user configuration aborts construction, so RunExport is never reached for that
        // worker.
        if (_userConfiguration == null)
        {
            throw new Exception("Failed to load user configuration information for " + workerId + ". This agent has been terminated.");
        }

        // Runs after the null check above, because the deprovisioning filters read flags from the
        // user configuration.
        if (configuration.IsDeprovisioningMode)
        {
            UpdateConfigForDeprovisioningMode();
        }

        Logger.Info(Constants.Separator);
        Logger.Info("Cloud MigratorV2 - Migration Agent");
        Logger.Info("  Agent: {0}  {1} {2}",
            VersionHelper.GetZenroVoVersionName(),
            VersionHelper.GetAppVersionString(),
            PlatformHelper.ExecutingAs64Bit() ? "64bit" : "32bit");
        Logger.Info("  Start Time:                   {0}", DateTime.UtcNow.ToString("F"));
        Logger.Info("  Machine OS:                   {0}", Environment.OSVersion);
        Logger.Info("  Migration Export Platform:    {0}", configuration?.MigrationPlatform);
        Logger.Info("  Export Domain:                {0}", configuration?.ExportDomain);
        Logger.Info("  Migration Import Platform:    {0}", configuration?.MigrationPlatformImport);
        Logger.Info("  Import Domain:                {0}", configuration?.ImportDomain);
        Logger.Info("  Export User                   {0}", _userConfiguration?.ExportName);
        Logger.Info("  Import User                   {0}", _userConfiguration?.ImportName);
        Logger.Info("  Migration Type:               {0}", configuration.MigrationType);
        // This line is written only when progress stats are enabled, and it reports the import
        // domain as the target.
        if (configuration.ProgressStatsEnabled)
        {
            Logger.Info("  Progress Stats Target:        {0}", configuration?.ImportDomain);
        }
        
        Logger.Info(Constants.Separator);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns Cancelled without creating an exporter when a stop is already requested. Otherwise
    /// it returns whatever the exporter's Process yields, and an unhandled platform throws
    /// ArgumentException.
    /// </summary>
    public ResultStatus RunExport()
    {
        if (Controller.Stop)
        {
            return ResultStatus.Cancelled;
        }

        IUserExporter userExporter = null;
        switch (configuration.MigrationPlatform)
        {
            case MigrationPlatformExport.GoogleAppsMigration:
                userExporter = new mireza.Migration.Google.GoogleUserExporter(configuration);
                break;
            case MigrationPlatformExport.Pst:
                userExporter = new mireza.Migration.Pst.PstUserExporter(configuration);
                break;
            default:
                // This test runs before the inner switch, so any platform it accepts gets the
                // Exchange WS exporter even if a case below also lists it.
                if (PlatformVersionHelper.IsExchangeWSExportPlatform(configuration.MigrationPlatform))
                {
                    userExporter = new mireza.Migration.ExchangeWS.ExchangeWsUserExporter(configuration);
                    break;
                }

                switch (configuration.MigrationPlatform)
                {
                    case MigrationPlatformExport.FileSystem:
                        userExporter = new mireza.Migration.FileSystem.FileSystemUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.GroupWise65:
                    case MigrationPlatformExport.GroupWise70:
                    case MigrationPlatformExport.GroupWise80:
                    case MigrationPlatformExport.GroupWise2014:
                    case MigrationPlatformExport.GroupWiseSystemAddressBook:
                        userExporter = new mireza.Migration.GroupWise.GroupWiseUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.LotusNotes:
                        userExporter = new mireza.Migration.Notes.NotesUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.Scalix:
                        userExporter = new mireza.Migration.Scalix.ScalixUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.Imap:
                        userExporter = new mireza.Migration.Imap.ImapUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.Zimbra:
                        userExporter = new mireza.Migration.Zimbra.ZimbraUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.Box:
                        userExporter = new mireza.Migration.Box.BoxUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.Dropbox:
                        userExporter = new mireza.Migration.Dropbox.DropboxUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.MailArchive:
                        userExporter = new mireza.Migration.MailArchive.FileArchiveUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.SharePoint2013:
                    case MigrationPlatformExport.SharePoint2016:
                        userExporter = new mireza.Migration.SharePoint.SharePointOnPremiseUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.GoogleVault:
                        userExporter = new mireza.Migration.Google.GoogleVaultUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.AzureStorage:
                        userExporter = new mireza.Migration.Azure.AzureStorageUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.GoogleCloudStorage:
                        userExporter = new mireza.Migration.Google.CloudStorage.GCSUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.AmazonStorage:
                        userExporter = new mireza.Migration.Amazon.AmazonStorageUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.BackupAmazonStorage:
                        // The dependency factory is resolved from the container at export time,
                        // and only the two backup exporters take one.
                        userExporter = new mireza.Migration.Amazon.BackupAmazonStorageUserExporter(configuration, DIProvider.Resolve<IBackupDependencyFactory>());
                        break;
                    case MigrationPlatformExport.OracleCommunications:
                        userExporter = new mireza.Migration.Oracle.Communications.OracleCommunicationsUserExporter(configuration);
                        break;
                    case MigrationPlatformExport.BackupGoogleCloudStorage:
                        userExporter = new mireza.Migration.Google.BackupGoogleCloudStorageUserExporter(configuration, DIProvider.Resolve<IBackupDependencyFactory>());
                        break;
                    case MigrationPlatformExport.GoogleTakeout:
                        userExporter = new mireza.Migration.Google.GoogleTakeoutUserExporter(configuration);
                        break;
                    default:
                        throw new ArgumentException("Migration platform is not implemented.");
                }

                break;
        }
        // Every branch above either assigns an exporter or throws, so the value here is non-null,
        // and it is disposed whether Process returns or throws.
        using (userExporter)
        {
            return userExporter.Process(_userConfiguration);
        }
    }

    /// <summary>
    /// Rewrites the shared configuration so that a deprovisioning run exports only the filtered
    /// data. It reads the Process* flags of the user configuration, so it must run after that
    /// configuration is resolved.
    /// </summary>
    private void UpdateConfigForDeprovisioningMode()
    {
        Logger.Debug("De-Provisioning mode is enabled with Gmail API Filters.");

        // most org functions cannot be completed, gmail esp are people exporters.
        configuration.GoogleDelegates = false;
        // These flags are cleared whatever the export or import platform is.
        configuration.GoogleSignatures = false;
        configuration.GoogleForwarding = false;
        configuration.GooglePopSettings = false;
        configuration.GoogleImapSettings = false;
        configuration.GoogleNicknames = false;
        configuration.GoogleOutOfOffice = false;
        configuration.ExchangeWsDelegates = false;
        configuration.ExchangeWsSignatures = false;
        configuration.ExchangeWsOutOfOffice = false;

        // apply filters for mail by export service
        if (_userConfiguration.ProcessMail)
        {
            // With Office365 as the import target, mail is redirected into an archive folder only
            // when a non-blank folder name is configured. Otherwise the mail settings are left as
            // loaded.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                // exchange online has no Gmail Filter and must use an archive folder
                if (!string.IsNullOrWhiteSpace(configuration.Deprovisioning.OfficeMailFolderName))
                {
                    configuration.ArchiveFolderStructure = true;
                    configuration.ArchiveFolderStructureName = configuration.Deprovisioning.OfficeMailFolderName; // optional, ArchiveFolderStructureName
                }
            }
            else if (!string.IsNullOrWhiteSpace(configuration.Deprovisioning.GoogleEmailApiQuery))
            {
                // for gmail target use Gmail Api Filters
                configuration.GoogleExportGmailApiFilter = configuration.Deprovisioning.GoogleEmailApiQuery;
                // The Gmail query applies only to import targets other than Office365. A blank
                // query leaves the existing filter setting untouched.
                Logger.Debug("   De-Provisioning Enabled with Gmail API Filter {0}",configuration.Deprovisioning.GoogleEmailApiQuery);
            }
        }

        // apply filters for calendar
        if (_userConfiguration.ProcessCalendar)
        {
            // This is set only when the user processes calendars, and other calendar settings stay
            // as loaded.
            configuration.MigrateAllCalendars = false;
        }

        // apply filters for contacts
        if (_userConfiguration.ProcessContacts)
        {
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
            {
                // This applies only when contacts are processed and the import target is
                // GoogleApps.
                configuration.UseMyContacts = false;
            }
        }

        // apply filters for documents
        if (_userConfiguration.ProcessDocuments)
        {
            // excemption for onedrive target
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                // Both branches write the same top-level folder setting, taking its value from the
                // Office field for an Office365 target and from the Google field for all others.
                // An empty field leaves the setting unchanged.
                if (!string.IsNullOrEmpty(configuration.Deprovisioning.OfficeDriveFolderName))
                {
                    configuration.SharePointTopLevelFolder = configuration.Deprovisioning.OfficeDriveFolderName;
                }
            }
            else
            {
                // all other targets
                if (!string.IsNullOrEmpty(configuration.Deprovisioning.GoogleDocumentsFolderName))
                {
                    configuration.SharePointTopLevelFolder = configuration.Deprovisioning.GoogleDocumentsFolderName;
                }
            }
        }
    }

    #endregion
}
