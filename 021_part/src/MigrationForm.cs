/*
 * Runs one migration session from a Windows Forms base form: it fetches source users for the
 * chosen export platform into the shared ConfigurationProvider.Data, validates that configuration,
 * clears history and cache stores, builds results reports and handles shutdown. Nearly every
 * member reads or writes ConfigurationProvider.Data, so that static object is the state they
 * share. A subclass must call InitializeRepositories, BindSessionServices and BindTaskRunner
 * before anything else, because the other members use the container, the bound controls and the
 * two callbacks without checking them for null. The message bus and service clients are created
 * lazily through EnsureBusStarted or InitializeBus and are built only once. Long work runs through
 * the bound verbose callback, which takes the work and a status text.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using Autofac.Configuration;
using mireza.Common;
using mireza.Common.Database;
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.Core.Groups;
using mireza.Migration.Box;
using mireza.Migration.Dropbox;
using mireza.Migration.ExchangeWS;
using mireza.Migration.Google;
using mireza.Migration.GroupWise;
using mireza.Migration.MigrationProcess;
using mireza.Migration.MigrationProcess.Controllers;
using mireza.Migration.MigrationProcess.Groups;
using mireza.Migration.MigrationProcess.Interfaces;
using mireza.Migration.MigrationProcess.MigrationResults;
using mireza.Migration.MigrationProcess.Powershell;
using mireza.Migration.MigrationProcess.Service;
using mireza.Migration.Notes;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using mireza.Migration.Scalix;
using mireza.Migration.Zimbra;
using CsvHelper;
using MaterialSkin;
using NLog;
using NServiceBus;
using PoweredBy.Common;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Utils;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Events;
using PoweredBy.MigrationInterface.NServiceBus;
using ConfigurationProvider = mireza.Common.UI.ConfigurationProvider;

/// <summary>
/// Holds the session logic without any layout of its own. The controls, the run gate and the
/// progress runner all come from a subclass, so each protected method depends on which Bind calls
/// have already been made.
/// </summary>
internal class MigrationForm : SingletonForm
{
    #region Fields

    /// <summary>
    /// Serialises InitializeBus, so that two callers that race past the busFactory null check still
    /// build only one factory and one bus.
    /// </summary>
    private readonly object lockObject = new object();

    /// <summary>
    /// Set only by BindSessionServices. Fetching, history clearing, exporting and closing all call
    /// it without a null check.
    /// </summary>
    private UserConfigurationsControl usersControl;
    private MigrationStatusView statusView;
    private MigrationSettingsPanel settingsPanel;
    /// <summary>
    /// Run gate checked before StartMigration and EditGroupWiseSettings do anything; when it
    /// returns false, the method does nothing.
    /// </summary>
    private Func<bool> canRunCallback;
    /// <summary>
    /// Runs a ThreadStart with a status text. Every long step in this class is passed through it:
    /// user fetches, database creation, bus start-up, the safe-state wait, results export and
    /// stopping the service.
    /// </summary>
    private Action<ThreadStart, string> safeInvokeVerboseCallback;
    /// <summary>
    /// Written only by UpdateSafeState and read by HandleFormClosing right after
    /// WaitForSafeStateCheck, so it holds the state from the most recent check.
    /// </summary>
    private bool isInSafeState;

    /// <summary>
    /// Null until InitializeBus runs. GetMigrationState, CheckMigrationService,
    /// StopMigrationService and the multi-server results path all need it.
    /// </summary>
    protected MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient migrationService;
    /// <summary>
    /// Built by InitializeRepositories from the configuration file. InitializeBus, the history and
    /// cache clears and RunResultsExport resolve their services from it.
    /// </summary>
    protected IContainer container;
    protected IMigrationProcessRepository migrationProcessRepository;
    protected IEventsSubscriber eventsSubscriber;
    protected ISafeServiceCaller safeServiceCaller;
    protected IVolumeCapRequester volumeCapRequester;
    protected IVolumeSizeValidator volumeSizeValidator;

    /// <summary>
    /// A non-null value means the bus has been set up. InitializeBus and EnsureBusStarted both use
    /// this field as their only "already started" flag.
    /// </summary>
    protected BusFactory busFactory;
    protected IBus bus;

    /// <summary>
    /// Not assigned in this class. When it is null, results report a zero run time, the summary
    /// mail reports zero elapsed time, and HandleFormClosing skips all stop and prompt logic.
    /// </summary>
    protected IThreadController threadController;
    /// <summary>
    /// Start of the run. Results use it to name the folder when useCurrentTime is false, and in
    /// multi-server mode it is the start point of the reported run time.
    /// </summary>
    protected DateTime startTime;
    /// <summary>
    /// Stops RunResultsExport from starting a second export while one is still in progress.
    /// </summary>
    protected bool isResultsRunning;
    /// <summary>
    /// Paired with originalFilePath: CopyToTemp returns the source path when copying fails, so
    /// DeleteTempFile deletes only when the two paths differ.
    /// </summary>
    protected string tempFilePath;
    /// <summary>
    /// When true, a multi-server close skips the safe-state check and the exit prompt.
    /// </summary>
    protected bool stopHandled;
    /// <summary>
    /// Set to true after a successful fetch, a trusted-app edit or a platform change.
    /// </summary>
    protected bool isClosingOk;
    protected string originalFilePath;

    /// <summary>
    /// Average item figures passed into the results parameters. In multi-server mode
    /// GenerateResults replaces them with the service's figures.
    /// </summary>
    protected string averageItemExport = string.Empty;
    protected string averageItemImport = string.Empty;
    /// <summary>
    /// Cleared by CheckMigrationService when the service cannot be reached. Nothing in this class
    /// sets it back to true.
    /// </summary>
    protected bool serviceAvailable = true;

    /// <summary>
    /// One static logger for every instance of the form and its subclasses.
    /// </summary>
    protected static readonly Logger logger = LogManager.GetLogger("ZenroVo");
    /// <summary>
    /// Console mode. It hides the results error boxes and turns off the duplicate-name check over
    /// all users in ValidateUserConfigurations.
    /// </summary>
    protected readonly bool isSilent;
    /// <summary>
    /// Set to true near the end of HandleFormClosing and exposed through IsShuttingDown.
    /// </summary>
    private bool isShuttingDown;

    #endregion

    #region Constructors

    /// <summary>
    /// Designer container, released in Dispose when not null.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// The windowed form: isSilent stays false, so results errors are shown in message boxes.
    /// </summary>
    public MigrationForm()
    {
    }

    /// <summary>
    /// The console variant: passing true turns on the silent behaviour described on isSilent.
    /// </summary>
    protected MigrationForm(bool isConsole)
    {
        isSilent = isConsole;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds the container first, because every Resolve after it depends on it. The bus and its
    /// clients are not created here; InitializeBus does that later, using this same container.
    /// </summary>
    protected void InitializeRepositories()
    {
        container = BuildContainer();

        migrationProcessRepository = container.Resolve<IMigrationProcessRepository>();

        volumeCapRequester = container.Resolve<IVolumeCapRequester>();
        volumeSizeValidator = container.Resolve<IVolumeSizeValidator>();
        migrationProcessRepository = container.Resolve<IMigrationProcessRepository>();
        eventsSubscriber = container.Resolve<IEventsSubscriber>();
    }

    /// <summary>
    /// Stores the three controls the session methods work on. Call it before StartMigration, the
    /// history clears, the trusted-app edit or closing, because each of them uses at least one of
    /// these without a check.
    /// </summary>
    protected void BindSessionServices(UserConfigurationsControl userConfigurationsControl, MigrationStatusView migrationStatusView, MigrationSettingsPanel migrationSettingsPanel)
    {
        usersControl = userConfigurationsControl;
        statusView = migrationStatusView;
        settingsPanel = migrationSettingsPanel;
    }

    /// <summary>
    /// Stores the run gate and the progress runner. StartMigration and many other methods call them
    /// directly, so a missing bind ends in a NullReferenceException.
    /// </summary>
    protected void BindTaskRunner(Func<bool> canRun, Action<ThreadStart, string> safeInvokerVerboseCallback)
    {
        this.canRunCallback = canRun;
        this.safeInvokeVerboseCallback = safeInvokerVerboseCallback;
    }

    /// <summary>
    /// Fetches the source users and then shows a count summary. The &amp;&amp; chain runs in order:
    /// the gate, then configuration validation, then Confirm. The "reset users" question is asked
    /// only when the configuration is valid, and any false stops the method.
    /// </summary>
    protected void StartMigration()
    {
        if (canRunCallback.Invoke() && ValidateConfiguration() && Confirm())
        {
            // Folders are created and the database is checked, or created, before the fetch. The
            // fetchers and storage calls may need both; the return value of CheckDatabaseExists is
            // not used.
            EnsureFolders();
            CheckDatabaseExists();

            StringBuilder sb;
            int mailboxItems;
            int fileItems;
            int siteItems;
            int distributionListItems;
            int mailEnabledItems;
            int groupItems;

            // Taken before the fetch, so the "Total Time Taken" line covers the fetch and the
            // reload of the users control.
            var start = DateTime.Now;
            // Picks one fetcher per export platform. Each one appends to
            // ConfigurationProvider.Data.UserConfigurations and reports its own errors. A platform
            // with no branch fetches nothing but still goes on to the reload and summary below.
            if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise
                || ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise80
                || ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise80
                || ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise2014)
            {
                safeInvokeVerboseCallback.Invoke(DoGroupWisePowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GoogleDrive)
            {
                safeInvokeVerboseCallback.Invoke(DoGoogleDocumentsPowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.IsExchangeWsExport())
            {
                safeInvokeVerboseCallback.Invoke(DoExchangeWsPowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.Scalix)
            {
                safeInvokeVerboseCallback.Invoke(DoScalixPowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.Zimbra)
            {
                safeInvokeVerboseCallback.Invoke(DoZimbraPowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.LotusNotes)
            {
                safeInvokeVerboseCallback.Invoke(DoNotesPowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.Imap)
            {
                // The Imap value only shows a message and returns, so there is no reload and no
                // summary.
                this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609025555), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.Dropbox)
            {
                this.safeInvokeVerboseCallback.Invoke(DoDropboxPowershell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.Box)
            {
                safeInvokeVerboseCallback.Invoke(DoBoxPowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.IsSharePointOnPremise())
            {
                this.safeInvokeVerboseCallback.Invoke(DoSharePointOnPremisePowerShell, "Fetching Source Users . . .");
            }
            else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
            {
                safeInvokeVerboseCallback.Invoke(DoGooglePowerShell, "Fetching Source Users . . .");
            }

            // The shared list is cleared and refilled from what the users control returns after
            // ReloadUsers. The summary therefore counts that list, not what the fetcher appended.
            usersControl.ReloadUsers();
            ConfigurationProvider.Data.UserConfigurations.Clear();
            foreach (UserConfiguration user in usersControl.GetUserConfigurations())
            {
                ConfigurationProvider.Data.UserConfigurations.Add(user);
            }

            isClosingOk = true;
            // Started without waiting, so the summary below does not wait for the control to
            // finish counting.
            usersControl.RefreshCountAsync().NoWaiting();

            // An empty list ends the method with no message box.
            if (ConfigurationProvider.Data.UserConfigurations.Count > 0)
            {
                sb = new StringBuilder();
                sb.AppendLine(string.Format("Configured for {0}", EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), ConfigurationProvider.Data.MigrationPlatform)));
                sb.AppendLine();

                // Users are counted by ObjectType, while every later category is counted by
                // ExportObjectType. For example, three entries with ObjectType User and two with
                // ExportObjectType File produce "Fetched 3 Users." and one file line with 2. A
                // category line appears only when its count is above zero.
                sb.AppendLine(string.Format("Fetched {0} Users.", ConfigurationProvider.Data.UserConfigurations.Count(u => u.ObjectType == UserType.User)));

                mailboxItems = ConfigurationProvider.Data.UserConfigurations.Count(u => u.ObjectType == UserType.Mailbox);
                if (mailboxItems > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609025698), mailboxItems));
                }

                fileItems = ConfigurationProvider.Data.UserConfigurations.Count(u => u.ExportObjectType == UserType.File);
                if (fileItems > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609025736), fileItems));
                }

                siteItems = ConfigurationProvider.Data.UserConfigurations.Count(u => u.ExportObjectType == UserType.TeamSite);
                if (siteItems > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609025769), siteItems));
                }

                distributionListItems = ConfigurationProvider.Data.UserConfigurations.Count(u => u.ExportObjectType == UserType.DistributionList);
                if (distributionListItems > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609025806), distributionListItems));
                }

                mailEnabledItems = ConfigurationProvider.Data.UserConfigurations.Count(u => u.ExportObjectType == UserType.ExternalEntity);
                if (mailEnabledItems > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609025836), mailEnabledItems));
                }

                groupItems = ConfigurationProvider.Data.UserConfigurations.Count(u => u.ExportObjectType == UserType.Group);
                if (groupItems > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609025867), groupItems));
                }

                sb.AppendLine();
                // Seconds are rounded to four decimal places; an elapsed time of 12.345678 s is
                // shown as 12.3457.
                sb.AppendLine("Total Time Taken: " + Math.Round((DateTime.Now - start).TotalSeconds, 4) + " seconds");

                this.ThreadSafeShowMessageBox(sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }

    /// <summary>
    /// Builds one message with the errors grouped under their section headers. Sections appear in
    /// the order they first occur in the list, and each error keeps its list order within its
    /// section.
    /// </summary>
    protected void ShowConfigurationErrors(List<ConfigurationError> errors)
    {
        StringBuilder sb = new StringBuilder("The user has some configuration options that need correcting.");
        sb.AppendLine();
        sb.AppendLine("The following configurations were not set:");

        // For errors whose sections are A, B, A, the headers come out as A and then B, and both A
        // messages sit under the A header.
        var distinctSections = errors.Select(er => er.Section).Distinct();
        foreach (var section in distinctSections)
        {
            var configsInSection = errors.Where(er => er.Section == section);
            if (configsInSection.Count() > 0)
            {
                sb.AppendLine();
                sb.AppendLine(Helpers.DescriptionAttr(section) + " Configurations:");
            }
            foreach (var cie in configsInSection)
            {
                sb.AppendLine(cie.Message);
            }
        }

        // The same text is logged as a warning and then shown to the user.
        logger.Warn(sb.ToString());
        this.ThreadSafeShowMessageBox(sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
    }

    /// <summary>
    /// Creates the folder layout that the current configuration needs. StartMigration and both tool
    /// dialogs call it before doing any work.
    /// </summary>
    protected static void EnsureFolders()
    {
        FolderStructure.CreateRequiredFolders(ConfigurationProvider.Data);
    }

    /// <summary>
    /// Returns true when the database already exists, and also after creation has been handed to
    /// the callback. CreateDatabase handles its own errors, so a failed creation still returns true
    /// here. False comes back only when the existence check itself throws.
    /// </summary>
    protected bool CheckDatabaseExists()
    {
        bool exists = false;
        try
        {
            if (!DatabaseCreator.DatabaseExists(ConfigurationProvider.Data))
            {
                safeInvokeVerboseCallback.Invoke(CreateDatabase, StringDecoder.alt(-1609026056));
                return true;
            }

            exists = true;
        }
        catch (Exception ex)
        {
            // The action button is turned back on, so that the user can retry after an error.
            statusView.SetActionButtonEnabled(true);

            // Prefers the message of the direct inner exception when there is one. Only one level
            // is unwrapped.
            string err = ex.Message;
            if (ex.InnerException != null)
            {
                err = ex.InnerException.Message;
            }

            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609026096) + err, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        return exists;
    }

    /// <summary>
    /// Idempotent: the lock and the null check mean the factory, the bus and the two service
    /// clients are set up once per form. InitializeRepositories must have run first, because the
    /// container is used here.
    /// </summary>
    protected void InitializeBus()
    {
        lock (lockObject)
        {
            if (busFactory != null)
            {
                return;
            }

            // The endpoint comes from the service bus configuration. The factory gets the same
            // container, so the bus and the resolved services share one set of registrations.
            busFactory = new BusFactory(ServiceBusConfiguration.GetConfiguration().Endpoint, container, 60);
            bus = busFactory.CreateBus(null);
            safeServiceCaller = container.Resolve<ISafeServiceCaller>();
            migrationService = container.Resolve<MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient>();
            // The local queue is purged only after the bus and clients exist. PurgeQueue never
            // throws, so a failed purge does not undo the set-up.
            PurgeQueue();
        }
    }

    /// <summary>
    /// Purges the local queue for the configured endpoint. Any failure is logged as an error and
    /// swallowed.
    /// </summary>
    protected void PurgeQueue()
    {
        try
        {
            string endpoint = ServiceBusConfiguration.GetConfiguration().Endpoint;
            QueueHelper.PurgeLocalQueue(endpoint);
            logger.Debug(StringDecoder.alt(-1609026188), endpoint);
        }
        catch (Exception ex)
        {
            logger.Error(ex, StringDecoder.alt(-1609026221));
        }
    }

    /// <summary>
    /// Writes the distribution list members produced by the exporter as CSV records, using the
    /// invariant culture, to a file the user picks.
    /// </summary>
    protected void ExportDistributionLists()
    {
        try
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = StringDecoder.alt(-1609026255);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The using block disposes the CsvWriter when writing ends. An exception from the
                // exporter or the writer goes to the catch below and is shown with its message.
                using (CsvWriter writer = new CsvWriter(new StreamWriter(dialog.FileName), CultureInfo.InvariantCulture))
                {
                    writer.WriteRecords<GroupWiseDLMember>(GroupWiseSystemAddressBookExporter.ExportDistributionLists(ConfigurationProvider.Data));
                }
            }

            // This message box is reached whether or not a file was chosen in the dialog.
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609026265), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609026336) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Returns true at once when the bus already exists. With showProgress, start-up runs through
    /// the progress callback; any exception that escapes becomes an error box and a false result.
    /// Without it, start-up runs directly and exceptions are rethrown to the caller.
    /// </summary>
    protected bool EnsureBusStarted(bool showProgress)
    {
        if (busFactory != null)
        {
            return true;
        }

        try
        {
            if (showProgress)
            {
                safeInvokeVerboseCallback.Invoke(InitializeBus, StringDecoder.alt(-1609026378));
            }
            else
            {
                InitializeBus();
            }

            return true;
        }
        catch (Exception ex)
        {
            if (showProgress)
            {
                this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609026401) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            throw;
        }
    }

    /// <summary>
    /// Clears history for the selected users only. In multi-server mode it clears by ImportName in
    /// the configured history store; otherwise it deletes each user's two history files from the
    /// local history folder.
    /// </summary>
    protected void ClearMigrationHistory()
    {
        try
        {
            IList selectedUsers = usersControl.GetSelectedUsers();
            if (ConfigurationProvider.Data.MultiServerMigration)
            {
                List<string> userNames = selectedUsers.Cast<UserConfiguration>().Select(u => u.ImportName).ToList();
                switch (ConfigurationProvider.Data.MigrationHistoryLocation)
                {
                    case DatabasePlatform.SqlServer:
                        // Checks the SQL connection first, so that an unreachable server shows up
                        // as an error before the repository is called.
                        SqlConnectionVerifier.CheckConnection(ConfigurationProvider.Data.SqlConnectionString, 15);
                        new MigrationHistoryRepository(new SqlConnectionFactory(ConfigurationProvider.Data.SqlConnectionString), new RetryExecuterBase())
                            .ClearHistory(ConfigurationProvider.Data.ImportDomain, userNames);
                        break;
                    case DatabasePlatform.SQLite:
                        // The false flag here differs from the true that ClearHistoryFolder passes
                        // for the full user list.
                        MigrationHistoryManager.ClearMultiServer(ConfigurationProvider.Data, userNames, false);
                        break;
                    default:
                        // Any other history location throws; the catch below turns it into an
                        // error message.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                string historyFolder = ConfigurationProvider.Data.StorageContext.GetHistoryFolder(ConfigurationProvider.Data.ApplicationName);
                List<string> historyFiles = new List<string>();
                // Users that are null or have an empty ImportName get no paths, so they leave
                // nothing behind to delete.
                foreach (UserConfiguration user in selectedUsers)
                {
                    if (user != null && !string.IsNullOrEmpty(user.ImportName))
                    {
                        historyFiles.Add(historyFolder + StringDecoder.alt(-1609026467) + user.ImportName + StringDecoder.alt(-1609026506));
                        historyFiles.Add(historyFolder + StringDecoder.alt(-1609026467) + user.ImportName + StringDecoder.alt(-1609026527));
                    }
                }

                // Pooled SQLite connections are released before deleting, because an open pooled
                // connection would keep a history file locked and make File.Delete fail.
                SQLiteConnection.ClearAllPools();
                foreach (string file in historyFiles)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }

            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609026540), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609028628), Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Clears the history of every user instead of only the selected ones. On SqlServer it passes
    /// null for the user list; on SQLite it passes all configured ImportNames; in single-server
    /// mode it deletes files matching the pattern in the history folder.
    /// </summary>
    protected void ClearHistoryFolder()
    {
        try
        {
            if (ConfigurationProvider.Data.MultiServerMigration)
            {
                switch (ConfigurationProvider.Data.MigrationHistoryLocation)
                {
                    case DatabasePlatform.SqlServer:
                        // This branch starts the bus before resolving the repository. If start-up
                        // fails, EnsureBusStarted has already shown the error, so the method just
                        // returns.
                        if (!EnsureBusStarted(true))
                        {
                            return;
                        }

                        ConfigurationProvider.EnsureMultiServerSettings();
                        SqlConnectionVerifier.CheckConnection(ConfigurationProvider.Data.SqlConnectionString, 15);
                        container.Resolve<IMigrationHistoryRepository>().ClearHistory(ConfigurationProvider.Data.ImportDomain, null);
                        break;
                    case DatabasePlatform.SQLite:
                        MigrationHistoryManager.ClearMultiServer(ConfigurationProvider.Data, ConfigurationProvider.Data.UserConfigurations.Select(u => u.ImportName).ToList(), true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Pools are released before deleting, for the same file-lock reason as in
                // ClearMigrationHistory.
                SQLiteConnection.ClearAllPools();
                string historyFolder = ConfigurationProvider.Data.StorageContext.GetHistoryFolder(ConfigurationProvider.Data.ApplicationName);
                if (Directory.Exists(historyFolder))
                {
                    FileUtils.DeleteFilesWithPattern(historyFolder, StringDecoder.alt(-1609028728));
                }
            }

            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609028747), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609028796), Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Checks the admin account for application impersonation by running a PowerShell function, but
    /// only if the assembly it needs loads. Otherwise the method shows an error at once and the
    /// callback never runs.
    /// </summary>
    protected void VerifyExchangeAdmin(bool useLiveCredentials)
    {
        if (AssemblyLoader.LoadAssembly(StringDecoder.alt(-1609028890)))
        {
            // One text serves as the message for a failed check, an invalid name and an exception
            // alike.
            string message = StringDecoder.alt(-1609028919);
            safeInvokeVerboseCallback.Invoke(() =>
            {
                try
                {
                    var configuration = ConfigurationProvider.Data;
                    // useLiveCredentials picks the import-side name and password; false picks the
                    // Export fields.
                    string adminName = useLiveCredentials ? configuration.ExchangeWsAdminName : configuration.ExchangeWsAdminNameExport;
                    // A name that is not a valid email address throws here. The catch below logs
                    // it and shows the same failure message.
                    if (!StringUtil.IsValidEmail(adminName))
                    {
                        throw new Exception(StringDecoder.alt(-1609026731));
                    }

                    string adminPassword = useLiveCredentials ? configuration.ExchangeWsAdminPassword : configuration.ExchangeWsAdminPasswordExport;
                    PowerShellFunctionContext context = PowerShellFunctions.Contexts.ApplicationImpersonation(StringDecoder.alt(-1609026743), adminName, adminPassword);
                    // Success on the result decides which of the two boxes is shown. Exceptions
                    // from building or running the context go to the catch instead.
                    PowerShellFunctionResult result = new PowerShellFunctionExecutor().Execute(context, true);

                    if (!result.Success)
                    {
                        this.ThreadSafeShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609026804), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, message);
                    this.ThreadSafeShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }, StringDecoder.alt(-1609028950));
            return;
        }

        this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609028982), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Clears the drive mappings only after the user answers Yes; No and Cancel do nothing. In
    /// multi-server mode the repository clears them for the import domain; otherwise two file
    /// patterns are deleted from the static folder.
    /// </summary>
    protected void ClearDriveMappings2()
    {
        try
        {
            if (this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029041), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                if (ConfigurationProvider.Data.MultiServerMigration)
                {
                    if (!EnsureBusStarted(true))
                    {
                        return;
                    }

                    ConfigurationProvider.EnsureMultiServerSettings();
                    container.Resolve<IGoogleCacheRepository>().ClearDriveMappings(ConfigurationProvider.Data.ImportDomain);
                }
                else
                {
                    // Pools are released first, so that no pooled SQLite connection keeps the
                    // mapping files locked.
                    SQLiteConnection.ClearAllPools();
                    string staticFolder = ConfigurationProvider.Data.StorageContext.GetStaticFolder(ConfigurationProvider.Data.ApplicationName);
                    if (Directory.Exists(staticFolder))
                    {
                        FileUtils.DeleteFilesWithPattern(staticFolder, StringDecoder.alt(-1609029221));
                        FileUtils.DeleteFilesWithPattern(staticFolder, StringDecoder.alt(-1609029250));
                    }
                }

                this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029287), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029340) + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Follows the same confirm-then-clear flow as ClearDriveMappings2, but for vault mappings. In
    /// single-server mode the local store is opened through DbAccessFactory for the InternalMatter
    /// type and cleared.
    /// </summary>
    protected void ClearVaultMappings2()
    {
        try
        {
            if (this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029383), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                if (ConfigurationProvider.Data.MultiServerMigration)
                {
                    if (!EnsureBusStarted(true))
                    {
                        return;
                    }

                    ConfigurationProvider.EnsureMultiServerSettings();
                    container.Resolve<ICentralisedObjectCacheRepository>().ClearVaultMappings(ConfigurationProvider.Data.ImportDomain);
                }
                else
                {
                    DbAccessFactory.Create(ConfigurationProvider.Data, typeof(InternalMatter), StringDecoder.alt(-1609029443), true, false).Clear();
                }

                this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029463), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029491) + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Opens the trusted-application dialog that fits the GroupWise variant. The older values use
    /// GwtTrustedAppForm and also save the domain path; GroupWise2014 needs a server, a user name
    /// and a password first. Any other platform gets a warning.
    /// </summary>
    protected void EditGroupWiseSettings()
    {
        if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise
            || ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise80
            || ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise80)
        {
            if (canRunCallback.Invoke())
            {
                GwtTrustedAppForm trustedAppForm = new GwtTrustedAppForm { StartPosition = FormStartPosition.CenterParent };
                // Only non-empty stored values are put into the dialog, so blank settings leave
                // its default fields in place.
                if (!string.IsNullOrEmpty(ConfigurationProvider.Data.GroupWiseDomainPath))
                {
                    trustedAppForm.SetFolderPath(ConfigurationProvider.Data.GroupWiseDomainPath);
                }

                if (!string.IsNullOrEmpty(ConfigurationProvider.Data.GroupWiseTrustedAppName))
                {
                    trustedAppForm.SetName(ConfigurationProvider.Data.GroupWiseTrustedAppName);
                }

                if (!string.IsNullOrEmpty(ConfigurationProvider.Data.GroupWiseTrustedAppKey))
                {
                    trustedAppForm.SetResult(ConfigurationProvider.Data.GroupWiseTrustedAppKey);
                }

                if (trustedAppForm.ShowDialog(this) == DialogResult.OK)
                {
                    // On OK, the name and the key go into the settings panel's session state,
                    // while the domain path is written straight to ConfigurationProvider.Data.
                    settingsPanel.GetSessionState().GroupWiseTrustedAppName = trustedAppForm.GetName();
                    settingsPanel.GetSessionState().GroupWiseTrustedAppKey = trustedAppForm.GetResult();
                    ConfigurationProvider.Data.GroupWiseDomainPath = trustedAppForm.GetFolderPath();
                    isClosingOk = true;
                }
            }
        }
        else if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise2014)
        {
            if (canRunCallback.Invoke())
            {
                // If any of the three connection fields is empty, the method stops with an error
                // before the dialog is built, because that dialog takes the configuration in its
                // constructor.
                if (string.IsNullOrEmpty(ConfigurationProvider.Data.GroupWiseServerAddress)
                    || string.IsNullOrEmpty(ConfigurationProvider.Data.GroupwiseUserName)
                    || string.IsNullOrEmpty(ConfigurationProvider.Data.GroupwisePassword))
                {
                    this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029541), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                GroupWise2014TrustedAppForm trustedAppForm = new GroupWise2014TrustedAppForm(ConfigurationProvider.Data);
                trustedAppForm.StartPosition = FormStartPosition.CenterParent;
                if (!string.IsNullOrEmpty(ConfigurationProvider.Data.GroupWiseTrustedAppName))
                {
                    trustedAppForm.SetAppName(ConfigurationProvider.Data.GroupWiseTrustedAppName);
                }

                if (!string.IsNullOrEmpty(ConfigurationProvider.Data.GroupWiseTrustedAppKey))
                {
                    trustedAppForm.SetResult(ConfigurationProvider.Data.GroupWiseTrustedAppKey);
                }

                if (trustedAppForm.ShowDialog(this) == DialogResult.OK)
                {
                    settingsPanel.GetSessionState().GroupWiseTrustedAppName = trustedAppForm.GetAppName();
                    settingsPanel.GetSessionState().GroupWiseTrustedAppKey = trustedAppForm.GetResult();
                    isClosingOk = true;
                }
            }
        }
        else
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029601), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    /// <summary>
    /// Runs native entry points from the GroupWise install location found in the registry. The
    /// first file is required; the second is optional. The success box appears only if neither step
    /// failed.
    /// </summary>
    protected void ImportGroupWiseDictionaries()
    {
        string fileLocation = RegistryHelper.GetGroupWiseFileLocation();
        if (fileLocation == null)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609027650), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        bool hadError = false;
        // The suffix is added only when it is missing, so a location that already ends with it is
        // not doubled.
        if (!fileLocation.EndsWith(StringDecoder.alt(-1609027837)))
        {
            fileLocation += StringDecoder.alt(-1609027837);
        }

        string fileName = string.Empty;
        try
        {
            fileName = StringDecoder.alt(-1609027829);
            // A missing first file throws, so it is reported with the file name in the same way a
            // failure while running it would be.
            if (!File.Exists(fileLocation + fileName))
            {
                throw new FileNotFoundException(StringDecoder.alt(-1609027844));
            }

            NativeLibraryRunner.RunNativeEntryPoint(fileLocation, fileName);
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609027887) + fileName + StringDecoder.alt(-1609027889) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            hadError = true;
        }

        // The `<` comparison depends on the declaration order of MigrationPlatformExport: only
        // values declared before GroupWise2014 qualify. Reading users from the system address book
        // also skips this step.
        if (ConfigurationProvider.Data.MigrationPlatform < MigrationPlatformExport.GroupWise2014 && !ConfigurationProvider.Data.GroupWiseUsersFromSystemAddressBook)
        {
            try
            {
                fileName = StringDecoder.alt(-1609027958);
                // A missing second file is skipped without any message.
                if (File.Exists(fileLocation + fileName))
                {
                    NativeLibraryRunner.RunNativeEntryPoint(fileLocation, fileName);
                }
            }
            catch (Exception ex)
            {
                this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609027887) + fileName + StringDecoder.alt(-1609027973) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                hadError = true;
            }
        }

        if (!hadError)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609028052), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// UseShellExecute lets the shell open the path with its associated program, so a document or a
    /// folder path works as well as an executable.
    /// </summary>
    protected void OpenFile(string path)
    {
        try
        {
            new Process { StartInfo = { UseShellExecute = true, FileName = path } }.Start();
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609028103) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Initialises the storage context first, because both folder getters read it. Then it starts
    /// the decoded program with the prefix and the chosen folder as arguments.
    /// </summary>
    protected void OpenResultsFolder(bool resultsFolder)
    {
        try
        {
            ConfigurationProvider.Data.InitStorageContext();
            string arguments;
            if (resultsFolder)
            {
                arguments = StringDecoder.alt(-1609028150) + ConfigurationProvider.Data.StorageContext.GetBaseResultsFolder(ConfigurationProvider.Data.ApplicationName);
            }
            else
            {
                arguments = StringDecoder.alt(-1609028150) + ConfigurationProvider.Data.StorageContext.GetBaseFolder();
            }

            Process.Start(StringDecoder.alt(-1609028174), arguments);
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609028187), Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// In multi-server mode it only shows an explanation, and Yes opens the base folder. Otherwise
    /// it copies the panel's session values into the configuration, initialises storage and opens
    /// the configuration file with its associated program if the file exists.
    /// </summary>
    protected void OpenConfigurationFile()
    {
        try
        {
            if (ConfigurationProvider.Data.MultiServerMigration)
            {
                StringBuilder sb = new StringBuilder(StringDecoder.alt(-1609028216));
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(StringDecoder.alt(-1609028313));
                sb.AppendLine(StringDecoder.alt(-1609028418));
                sb.AppendLine();
                sb.AppendLine(StringDecoder.alt(-1609028518));
                sb.AppendLine();
                sb.AppendLine(StringDecoder.alt(-1609030738));
                sb.AppendLine();
                sb.AppendLine(StringDecoder.alt(-1609030908));
                if (this.ThreadSafeShowMessageBox(sb.ToString(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    OpenResultsFolder(false);
                }
            }
            else
            {
                // The copy comes before the path lookup, so the values the path is built from
                // match what the panel currently shows.
                settingsPanel.CopyConfigurationProperties(settingsPanel.GetMigrationSession(), true);
                ConfigurationProvider.Data.InitStorageContext();
                string configurationFile = GetConfigurationFilePath();
                if (File.Exists(configurationFile))
                {
                    Process.Start(configurationFile);
                }
                else
                {
                    this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609030972), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609031007), Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Joins the application folder, the application name and a fixed suffix. No separator is added
    /// here.
    /// </summary>
    protected string GetConfigurationFilePath()
    {
        return ConfigurationProvider.Data.StorageContext.GetApplicationFolder(ConfigurationProvider.Data.ApplicationName)
            + ConfigurationProvider.Data.ApplicationName + StringDecoder.alt(-1609031038);
    }

    /// <summary>
    /// Returns the results folder for the given time, creating it when missing. The same format
    /// string names the folder and fills DateTimeString in GenerateResults.
    /// </summary>
    protected string EnsureResultsFolder(DateTime resultsTime)
    {
        string resultsFolder = ConfigurationProvider.Data.StorageContext.GetResultsFolder(ConfigurationProvider.Data.ApplicationName, resultsTime.ToString(StringDecoder.alt(-1609031053)));
        if (!Directory.Exists(resultsFolder))
        {
            Directory.CreateDirectory(resultsFolder);
        }

        return resultsFolder;
    }

    /// <summary>
    /// Builds the CSV report, the PDF report or both from a saved configuration file. Errors never
    /// leave this method: they are stored in status and shown in the finally block unless the form
    /// is silent.
    /// </summary>
    protected void GenerateResults(string configurationLocation, bool generateCsv, bool generatePdf, bool useCurrentTime)
    {
        GenerateResultsStatus status = new GenerateResultsStatus();
        try
        {
            TimeSpan runTime = TimeSpan.Zero;
            if (threadController != null)
            {
                runTime = threadController.ElapsedTime;
            }

            // Join on the current thread with a timeout returns only after the timeout, so this is
            // a 500 ms pause before the folder and reports are built.
            Thread.CurrentThread.Join(500);

            // useCurrentTime picks the folder timestamp. For example, a start at 09:00 and an
            // export at 11:00 with useCurrentTime false still go into the 09:00 folder.
            DateTime resultsTime = useCurrentTime ? DateTime.Now : startTime;
            string directoryName = EnsureResultsFolder(resultsTime);
            GenerateResultsParameters parameters = new GenerateResultsParameters
            {
                DirectoryName = directoryName,
                DateTimeString = resultsTime.ToString(StringDecoder.alt(-1609031053)),
                RunTime = runTime,
                AverageItemExport = averageItemExport,
                AverageItemImport = averageItemImport,
                ConfigurationLocation = configurationLocation,
                GenerateCsv = generateCsv,
                GenerateReport = generatePdf
            };

            // In multi-server mode the bus is started here so that migrationService exists. The
            // service's averages then replace the local ones.
            if (ConfigurationProvider.Data.MultiServerMigration)
            {
                InitializeBus();
                MigrationInfo migrationInfo = MultiServerController.GetMigrationInfo(migrationProcessRepository, migrationService, safeServiceCaller, ConfigurationProvider.Data.ImportDomain, ConfigurationProvider.Data.ApplicationName);
                if (migrationInfo != null)
                {
                    parameters.AverageItemExport = migrationInfo.AverageExport.ToString(CultureInfo.InvariantCulture);
                    parameters.AverageItemImport = migrationInfo.AverageImport.ToString(CultureInfo.InvariantCulture);
                    if (migrationInfo.CompletedTime.HasValue)
                    {
                        // The run time is taken from UTC ticks on both sides, so a local start of
                        // 10:00 and a completion at 11:30 give 1 h 30 min whatever the time-zone
                        // offset.
                        parameters.RunTime = new TimeSpan(migrationInfo.CompletedTime.Value.ToUniversalTime().Ticks - startTime.ToUniversalTime().Ticks);
                    }
                }
            }

            status = MigrationResultsGenerator.GenerateResults(ConfigurationProvider.Data, parameters);
        }
        catch (Exception ex)
        {
            status.HadError = true;
            status.ErrorMessage = ex.Message;
        }
        finally
        {
            // CSV already written means a partial result, shown as a warning; otherwise the
            // failure is shown as an error.
            if (status.HadError && !isSilent)
            {
                if (status.WrittenCsv)
                {
                    this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609031081), status.ErrorMessage), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609031161), status.ErrorMessage), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while an export is already running or when neither output is requested. It
    /// saves the configuration to a temporary file, generates results from that file and then
    /// deletes it.
    /// </summary>
    protected void RunResultsExport(bool generateCsv, bool generatePdf, bool useCurrentTime)
    {
        if (!isResultsRunning && (generateCsv || generatePdf))
        {
            isResultsRunning = true;
            safeInvokeVerboseCallback.Invoke(() =>
            {
                // GetTempFileName creates an empty file with a unique name; Save below writes the
                // configuration into it.
                string configurationFile = Path.GetTempFileName();
                try
                {
                    // When Torletra is disabled the UUID is cleared. In multi-server mode it is read
                    // from the stored configuration in the repository.
                    if (!ConfigurationProvider.Data.TorletraEnabled)
                    {
                        ConfigurationProvider.Data.TorletraMigrationUuId = string.Empty;
                    }
                    else if (ConfigurationProvider.Data.MultiServerMigration)
                    {
                        IMigrationProcessInternalRepository repository = container.Resolve<IMigrationProcessInternalRepository>();
                        string applicationName = ConfigurationProvider.Data.ApplicationName;
                        var storedConfiguration = ConfigurationUtils.DeserializeConfiguration(
                            ConfigurationPreprocessor.TransformOut(repository.Get(applicationName).MigrationData, applicationName).SerializedConfigurationData,
                            applicationName,
                            true);
                        ConfigurationProvider.Data.TorletraMigrationUuId = storedConfiguration.TorletraMigrationUuId;
                    }
                }
                catch (Exception ex)
                {
                    // A failure to read the stored UUID is only logged, and the export carries on
                    // with whatever UUID the configuration holds.
                    logger.Warn(ex, StringDecoder.alt(-1609026859));
                }

                ConfigurationProvider.Data.Save(configurationFile);
                GenerateResults(configurationFile, generateCsv, generatePdf, useCurrentTime);
                File.Delete(configurationFile);

                // In multi-server mode the UUID is cleared again afterwards unless Torletra is
                // enabled.
                if (ConfigurationProvider.Data.MultiServerMigration && !ConfigurationProvider.Data.TorletraEnabled)
                {
                    ConfigurationProvider.Data.TorletraMigrationUuId = string.Empty;
                }
            }, StringDecoder.alt(-1609031203));
            // The flag is cleared as soon as the callback returns.
            isResultsRunning = false;
        }
    }

    /// <summary>
    /// Asks for confirmation only when a controller exists and its cached state counts as active
    /// under IsSafeState. Only Yes allows the exit; every other case returns true without asking.
    /// </summary>
    protected bool CanExitMigration()
    {
        if (threadController != null && IsSafeState(threadController.CachedState))
        {
            return this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609031262), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) == DialogResult.Yes;
        }

        return true;
    }

    /// <summary>
    /// True for Unknown, Running, Stopping and Paused, false for any other state, such as Error.
    /// Both the exit prompt and isInSafeState depend on this set.
    /// </summary>
    protected bool IsSafeState(MigrationProcessState state)
    {
        return state == MigrationProcessState.Unknown
            || state == MigrationProcessState.Running
            || state == MigrationProcessState.Stopping
            || state == MigrationProcessState.Paused;
    }

    /// <summary>
    /// Builds and sends the summary mail on a thread-pool task. The returned task never faults,
    /// because every exception is caught and logged.
    /// </summary>
    protected Task SendSummaryEmailAsync(int processedCount, List<string> errors)
    {
        return Task.Run(() =>
        {
            try
            {
                IEmailSendService emailService;
                // The sending service follows the import platform: IsExchangeWsImport picks one
                // implementation, and every other platform uses the other.
                if (ConfigurationProvider.Data.IsExchangeWsImport())
                {
                    emailService = new ExchangeEmailSendService();
                }
                else
                {
                    emailService = new GoogleEmailSendService();
                }

                // Reports zero elapsed time when there is no controller.
                TimeSpan elapsed = threadController != null ? threadController.ElapsedTime : TimeSpan.Zero;

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format(StringDecoder.alt(-1609026943), ConfigurationProvider.Data.ImportDomain, startTime, elapsed));

                TotalStatistics statistics = TotalStatisticsManager.GetAndLoadInstance(ConfigurationProvider.Data);
                sb.AppendLine(string.Format(StringDecoder.alt(-1609027090), processedCount, statistics.TotalImportSuccess)
                    + string.Format(StringDecoder.alt(-1609027181), statistics.TotalImportFailure, StringUtil.GetFormattedBytes(statistics.SizeImported)));

                // The error list is wrapped in two fixed strings, and only when there is at least
                // one error.
                if (errors.Count > 0)
                {
                    sb.AppendLine(string.Format(StringDecoder.alt(-1609027222), errors.Count));
                    sb.AppendLine(StringDecoder.alt(-1609027276));
                    foreach (string error in errors)
                    {
                        sb.AppendLine(error + StringDecoder.alt(-1609027266));
                    }
                    sb.AppendLine(StringDecoder.alt(-1609027286));
                }

                sb.AppendLine(string.Format(StringDecoder.alt(-1609027307), Environment.MachineName));

                Chilkat.Email email = new Chilkat.Email
                {
                    Subject = string.Format(StringDecoder.alt(-1609027382), DateTime.Now, ConfigurationProvider.Data.ImportDomain)
                };
                // The plain-text body is the same text with the two wrapper strings around the
                // error list removed; the HTML body keeps them.
                email.SetTextBody(sb.ToString().Replace(StringDecoder.alt(-1609027276), string.Empty).Replace(StringDecoder.alt(-1609027286), string.Empty), StringDecoder.alt(-1609027444));
                email.SetHtmlBody(sb.ToString());

                // Every notification address is added as a recipient with an empty display name.
                foreach (string address in ConfigurationProvider.Data.NotificationEmailAddresses)
                {
                    email.AddTo(string.Empty, address);
                }

                emailService.SendEmail(ConfigurationProvider.Data, email);
            }
            catch (Exception ex)
            {
                logger.Error(StringDecoder.alt(-1609027459), ex.Message);
            }
        });
    }

    /// <summary>
    /// Deletes the working copy only when its path differs from the source, ignoring case. When
    /// CopyToTemp fell back to the source path, nothing is deleted, so the user's own file is kept.
    /// A failed delete is only logged.
    /// </summary>
    protected void DeleteTempFile()
    {
        if (!tempFilePath.Equals(originalFilePath, StringComparison.CurrentCultureIgnoreCase))
        {
            try
            {
                File.Delete(tempFilePath);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, StringDecoder.alt(-1609031364));
            }
        }
    }

    /// <summary>
    /// Plays a sound only when sound is turned on, a file name is set and that name does not equal
    /// the decoded value. The path is the Windows directory, a fixed part and the file name. A
    /// missing file is skipped, and other errors are logged.
    /// </summary>
    protected static void PlayCompletionSound()
    {
        if (ConfigurationProvider.Data.PlaySound
            && !string.IsNullOrEmpty(ConfigurationProvider.Data.WavFileName)
            && !ConfigurationProvider.Data.WavFileName.Equals(StringDecoder.alt(-1609031419), StringComparison.InvariantCultureIgnoreCase))
        {
            try
            {
                string soundPath = StringUtil.GetWindowsDirectory();
                soundPath += StringDecoder.alt(-1609031434);
                soundPath += ConfigurationProvider.Data.WavFileName;
                if (File.Exists(soundPath))
                {
                    // SoundPlayer.Play returns at once and plays in the background.
                    new SoundPlayer { SoundLocation = soundPath }.Play();
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, StringDecoder.alt(-1609031453));
            }
        }
    }

    /// <summary>
    /// Writes every user returned by the control, not only the selected ones, as CSV at the given
    /// path. Any failure is shown in a message box.
    /// </summary>
    protected void ExportUserConfigurations(string path)
    {
        try
        {
            // The delimiter of the user lists that CsvUtils.ImportUsersFromFile (Import Users from CSV) reads.
            using (CsvWriter writer = new CsvWriter(new StreamWriter(path), new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = mireza.Migration.Core.Constants.CsvDelimiter }))
            {
                List<UserConfiguration> users = new List<UserConfiguration>();
                users.AddRange(usersControl.GetUserConfigurations().Cast<UserConfiguration>());
                writer.WriteRecords<UserConfiguration>(users);
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609031481) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Maps the three buttons: Yes keeps the migration running, No stops it, and Cancel or a closed
    /// box cancels. When nothing is running, it returns NotRunning without asking.
    /// </summary>
    protected ExitChoice PromptExitAction(bool isRunning)
    {
        if (isRunning)
        {
            DialogResult dr = this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609031527), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
            if (dr == DialogResult.Yes)
            {
                return ExitChoice.KeepRunning;
            }

            if (dr == DialogResult.No)
            {
                return ExitChoice.StopMigration;
            }

            return ExitChoice.Cancel;
        }

        return ExitChoice.NotRunning;
    }

    /// <summary>
    /// Returns false and shows a message at the first rule that fails. It checks mixed object types
    /// among same-named entries and duplicate import names.
    /// </summary>
    protected bool ValidateUserConfigurations(bool selectedOnly)
    {
        Dictionary<string, string> importNames = new Dictionary<string, string>();
        List<UserConfiguration> users = ConfigurationProvider.Data.ResolveUserConfigurations(ConfigurationProvider.Data.UserConfigurations, selectedOnly);
        bool multipleSourceAllowed = ConfigurationProvider.Data.IsMultipleSourceAllowed;

        if (multipleSourceAllowed)
        {
            // The grouping ignores case. When multiple sources are allowed, a group of two or more
            // fails if any member's ObjectType differs from its ExportObjectType; for example,
            // "Ann" exported as User and "ann" as Mailbox fail here.
            foreach (var group in users.GroupBy(u => u.ImportName.ToLower()))
            {
                if (group.Count() > 1 && group.Any(u => u.ObjectType != u.ExportObjectType))
                {
                    this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029650) + group.Key + StringDecoder.alt(-1609029782), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
        }

        foreach (UserConfiguration user in users)
        {
            // With selectedOnly, only users marked ProcessUser are checked for duplicates. Without
            // it, every user is checked unless the form is silent, in which case the loop checks
            // nothing.
            if (selectedOnly)
            {
                if (user.ProcessUser)
                {
                    // The dictionary uses the default, case-sensitive string comparison, so "Ann"
                    // and "ann" do not count as duplicates here, even though the grouping above
                    // treats them as one name.
                    if (importNames.ContainsKey(user.ImportName))
                    {
                        if (multipleSourceAllowed)
                        {
                            continue;
                        }

                        this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029793) + user.ImportName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }

                    importNames.Add(user.ImportName, string.Empty);
                }
            }
            else if (!isSilent)
            {
                if (importNames.ContainsKey(user.ImportName))
                {
                    if (multipleSourceAllowed)
                    {
                        continue;
                    }

                    this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609029996) + user.ImportName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                importNames.Add(user.ImportName, string.Empty);
            }
        }

        return true;
    }

    /// <summary>
    /// In single-server mode, returns false when another process with the decoded name is running.
    /// A process whose main module cannot be read is skipped, and if the process list itself cannot
    /// be read, the check passes.
    /// </summary>
    protected bool CheckNoOtherInstance()
    {
        if (!ConfigurationProvider.Data.MultiServerMigration)
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName(StringDecoder.alt(-1609030243)))
                {
                    try
                    {
                        string moduleName = Path.GetFileNameWithoutExtension(process.MainModule.ModuleName);
                        // The current process is left out by its id. Comparing the module name as
                        // well keeps processes that only share the process name from counting.
                        if (process.Id != Process.GetCurrentProcess().Id && StringDecoder.alt(-1609030243).Equals(moduleName))
                        {
                            this.ThreadSafeShowMessageBox(StringDecoder.alt(-1609030281), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        return true;
    }

    /// <summary>
    /// Copies the file to the system temp folder, overwriting any file already there. On any
    /// failure it returns the source path, which DeleteTempFile then recognises and leaves alone.
    /// </summary>
    protected static string CopyToTemp(string path)
    {
        string tempPath;
        try
        {
            tempPath = StringUtil.GetTempFileNameInSystemTemp();
            File.Copy(path, tempPath, true);
        }
        catch
        {
            tempPath = path;
        }

        return tempPath;
    }

    /// <summary>
    /// Marks the service unavailable when the availability check returns false or throws. If
    /// InitializeBus has not run yet, the resulting exception is caught and gives the same result.
    /// </summary>
    protected void CheckMigrationService()
    {
        try
        {
            if (!safeServiceCaller.CheckIsMigrationServiceAvailable(migrationService, 60000))
            {
                logger.Warn(StringDecoder.alt(-1609030373));
                serviceAvailable = false;
            }
        }
        catch (Exception ex)
        {
            logger.Error(string.Format(StringDecoder.alt(-1609030431), ex));
            serviceAvailable = false;
        }
    }

    /// <summary>
    /// Creates the folders before opening the platform test dialog for the current export platform,
    /// which is shown modally.
    /// </summary>
    protected void ShowPlatformDialog()
    {
        try
        {
            EnsureFolders();
            Form form = new ExportTestRunner(ConfigurationProvider.Data.MigrationPlatform);
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609030458), ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Follows the same pattern as ShowPlatformDialog, for the drive readiness dialog.
    /// </summary>
    protected void ShowToolDialog()
    {
        try
        {
            EnsureFolders();
            Form form = new DriveReadinessForm();
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609030504), ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Waits in 50 ms steps until this form has a window handle, so that the update dialog can be
    /// shown with this form as its owner.
    /// </summary>
    protected void ShowUpdateDialog(Version currentVersion, Version newVersion)
    {
        try
        {
            while (!this.IsHandleCreated)
            {
                Thread.CurrentThread.Join(50);
            }

            UpdateForm updateForm = new UpdateForm(newVersion.ToString());
            updateForm.CurrentVersion = currentVersion.ToString();
            updateForm.NewVersion = newVersion.ToString();
            // AutoCheck shows the opposite of the stored flag.
            updateForm.AutoCheck = !RegistryHelper.GetCheckUpdatesFlag();

            // Equal versions and a newer local version both get the success banner; only a newer
            // remote version gets the error banner.
            if (currentVersion == newVersion)
            {
                updateForm.LabelStatus.BackColor = MaterialSkinManager.BANNER_SUCCESS;
                updateForm.LabelStatus.ForeColor = Color.White;
                updateForm.LabelStatus.Text = string.Format(StringDecoder.alt(-1609030556), VersionHelper.GetZenroVoVersionName());
            }
            else if (currentVersion < newVersion)
            {
                updateForm.LabelStatus.BackColor = MaterialSkinManager.BANNER_ERROR;
                updateForm.LabelStatus.ForeColor = Color.White;
                updateForm.LabelStatus.Text = string.Format(StringDecoder.alt(-1609030608), VersionHelper.GetZenroVoVersionName());
            }
            else if (currentVersion > newVersion)
            {
                updateForm.LabelStatus.BackColor = MaterialSkinManager.BANNER_SUCCESS;
                updateForm.LabelStatus.ForeColor = Color.White;
                updateForm.LabelStatus.Text = StringDecoder.alt(-1609030628);
            }

            updateForm.StartPosition = FormStartPosition.CenterParent;
            // Cancel stores false in the registry flag, and every other dialog result stores true.
            if (updateForm.ShowDialog(this) == DialogResult.Cancel)
            {
                RegistryHelper.MarkCheckUpdatesFlag(false);
            }
            else
            {
                RegistryHelper.MarkCheckUpdatesFlag(true);
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format(StringDecoder.alt(-1609032741), ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Returns the service's state when the call succeeds, Unknown when the call reports failure,
    /// and Error when it throws. StopMigrationService polls through this method.
    /// </summary>
    protected MigrationProcessState GetMigrationState()
    {
        try
        {
            ServiceCallResult<MigrationProcessState> result = safeServiceCaller.GetMigrationState(migrationService, ConfigurationProvider.Data.ApplicationName);
            if (result.State == ServiceCallState.Success)
            {
                return result.Value;
            }

            return MigrationProcessState.Unknown;
        }
        catch (Exception ex)
        {
            logger.Warn(ex, string.Format(StringDecoder.alt(-1609032796), ex.Message));
            return MigrationProcessState.Error;
        }
    }

    /// <summary>
    /// Decides whether the form may close. In multi-server mode it checks the state in the
    /// background and asks what to do; in single-server mode it asks only while a run is active and
    /// then stops the controller. Unless the close is cancelled, the method ends the whole process.
    /// </summary>
    protected void HandleFormClosing(FormClosingEventArgs e)
    {
        try
        {
            if (threadController != null)
            {
                if (ConfigurationProvider.Data.MultiServerMigration)
                {
                    if (!stopHandled)
                    {
                        safeInvokeVerboseCallback.Invoke(WaitForSafeStateCheck, StringDecoder.alt(-1609032839));
                        ExitChoice choice = PromptExitAction(isInSafeState);
                        // A Windows shutdown ignores Cancel, so the close goes on.
                        if (e.CloseReason != CloseReason.WindowsShutDown && choice == ExitChoice.Cancel)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // KeepRunning leaves the in-process registry flag as it is; NotRunning and
                        // StopMigration both clear it, the second only after the service has
                        // stopped.
                        if (choice == ExitChoice.NotRunning)
                        {
                            RegistryHelper.WriteMigrationInProcessFlag(string.Empty);
                        }

                        if (choice == ExitChoice.StopMigration)
                        {
                            safeInvokeVerboseCallback.Invoke(StopMigrationService, StringDecoder.alt(-1609032870));
                            RegistryHelper.WriteMigrationInProcessFlag(string.Empty);
                        }
                    }
                }
                else
                {
                    if (e.CloseReason != CloseReason.WindowsShutDown && !CanExitMigration())
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Stop is called only after the exit has been confirmed or on a Windows
                    // shutdown.
                    threadController.Stop();
                }
            }

            usersControl.ClearUsers();

            // A results generator process that is still running is killed, so it does not outlive
            // the form.
            if (MigrationResultsGenerator.Process != null && !MigrationResultsGenerator.Process.HasExited)
            {
                MigrationResultsGenerator.Process.Kill();
            }

            SetShuttingDown(true);
        }
        catch
        {
        }

        // Reached after any exception in the block above, since all of them are swallowed. The run
        // GUID is cleared and the process exits with code 0.
        RegistryHelper.WriteToolRunGuid(string.Empty);
        Environment.Exit(0);
    }

    /// <summary>
    /// Waits for the Stop call to finish, then polls the state once a second until it is one of
    /// MultiServerController.StoppedStatuses.
    /// </summary>
    protected void StopMigrationService()
    {
        migrationService.Stop(ConfigurationProvider.Data.ApplicationName).Wait();
        while (!MultiServerController.StoppedStatuses.Contains(GetMigrationState()))
        {
            Thread.CurrentThread.Join(1000);
        }
    }

    /// <summary>
    /// Appends mailbox users, and optionally public folders, then groups, and for the Office365
    /// value optionally team sites, to the shared list. The HostedExchange value only shows a
    /// message. Failures in the group or team-site steps are logged without stopping the fetch.
    /// </summary>
    private void DoExchangeWsPowerShell()
    {
        try
        {
            if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.HostedExchange)
            {
                this.ThreadSafeShowMessageBox("Unable to recognize the Exchange Server.  Please check the connection details and retry.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // The init script runs before the management service is created, so it is in place
                // when the user list is read.
                MigrationPowershellUtil.RunInitScript(ConfigurationProvider.Data, false, ConfigurationProvider.Data.PowershellGetUserInitScript, false, true);

                MelveVia.Grpc.Common.Models.ActionResult<List<UserConfiguration>> exchSet;

                // The management service is disposed at the end of the using block, before the
                // group fetch begins.
                using (ExchangeManagementService googleds = new ExchangeManagementService(ConfigurationProvider.Data.ImportDomain, new mireza.Migration.PowerShell.Exchange.ExchangePowerShellExecuterFactory(new mireza.Migration.Core.StorageLocationManager.StorageLocationManager())))
                {
                    ConfigurationProvider.Data.UserConfigurations.AddRange(googleds.GetUserList(ConfigurationProvider.Data));

                    ExchangeWsUserExporter exchangeWsUserExporter = new ExchangeWsUserExporter(ConfigurationProvider.Data);
                    if (ConfigurationProvider.Data.ExchangeWsIncludePublicFoldersListExport)
                    {
                        ConfigurationProvider.Data.UserConfigurations.AddRange(exchangeWsUserExporter.ListPublicFolders());
                    }
                }

                exchSet = this.GetSourceUsersAndGroups();
                if (exchSet.Success)
                {
                    ConfigurationProvider.Data.UserConfigurations.AddRange(exchSet.Value);
                }
                else
                {
                    // A failed group fetch is only logged here. The users fetched above are kept.
                    logger.Error(exchSet.Status.Message);
                }

                if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.Office365 && ConfigurationProvider.Data.SharePointIncludeTeamSitesUserListExport)
                {
                    try
                    {
                        // The tenant's admin service, built from the configuration (export side).
                        mireza.Migration.Core.OneDriveSharePoint.Interfaces.ISharePointAdminService oneDriveService = new mireza.Migration.SharePoint.OneDriveSharePointObjectFactory(
                            new mireza.Migration.SharePoint.Common.ConfigurationResolver(ConfigurationProvider.Data, true, true)).CreateOneDriveAdminService();

                        // The team-site lookup receives the list as filled so far.
                        ConfigurationProvider.Data.UserConfigurations.AddRange(oneDriveService.GetTeamSites(ConfigurationProvider.Data.UserConfigurations));
                    }
                    catch (Exception ex)
                    {
                        // Failure here is not fatal.
                        logger.Warn(ex, "Office365 TeamSite fetch failed");
                    }
                }

                isClosingOk = true;
            }
        }
        catch (Exception ex)
        {
            string s = "Error Message: " + ex.Message;
            this.ThreadSafeShowMessageBox(s, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Appends the tenant's users and sorts the shared list. An empty result only shows a warning.
    /// isClosingOk is set in both cases.
    /// </summary>
    private void DoGooglePowerShell()
    {
        try
        {
            GoogleAdminService googleDS = new GoogleAdminService(
                ConfigurationProvider.Data,
                ConfigurationProvider.Data.GoogleExportDomain,
                ConfigurationProvider.Data.GoogleExportAdminName,
                true);

            List<UserConfiguration> tenantUsers =
                googleDS.GetUserList(null, null, null, true);

            if (!ListHelper.HasEntries(tenantUsers))
            {
                ThreadSafeShowMessageBox("Unable to locate Google Users.  Please check the user settings.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(tenantUsers);
                ConfigurationProvider.Data.UserConfigurations.Sort();
            }

            isClosingOk = true;
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Gathers users, calendar resources, shared drives and groups, collecting non-fatal problems
    /// into one warning shown at the end. Failures when listing users or calendar resources are not
    /// collected; they skip all later steps and are shown as an error.
    /// </summary>
    private void DoGoogleDocumentsPowerShell()
    {
        List<string> errors = new List<string>();

        try
        {
            MelveVia.Grpc.Common.Models.ActionResult<List<UserConfiguration>> allUsers;

            GoogleAdminService googleAdminService = new GoogleAdminService(ConfigurationProvider.Data,
                            ConfigurationProvider.Data.GoogleExportDomain,
                            ConfigurationProvider.Data.GoogleExportAdminName,
                            true);

            var sourceUsers = googleAdminService.GetUserList(null, null, null, true);

            if (sourceUsers.Count == 0)
            {
                errors.Add("Unable to locate Google Users.  Please check the user settings.");
            }
            else
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(sourceUsers);
            }

            List<UserConfiguration> calendarResources = new GoogleCalendarResourceService(ConfigurationProvider.Data,
                            ConfigurationProvider.Data.GoogleExportAdminName, true).GetResourceList();

            ConfigurationProvider.Data.UserConfigurations.AddRange(calendarResources);

            // Listing shared drives has its own try, so a disabled drive API adds a note and the
            // fetch continues with groups.
            try
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(googleAdminService.GetSharedDrives());
            }
            catch (Exception ex)
            {
                errors.Add("Error listing shared drives. Please verify that the Google Drive API is enabled.");
                logger.Warn(ex, "Error getting shared drives - " + ex.Message);
            }

            allUsers = GetSourceUsersAndGroups();

            if (allUsers.Success)
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(allUsers.Value);
            }
            else
            {
                errors.Add(allUsers.Status.Message);
            }

            // Sorting comes after every addition, so the users, resources, drives and groups end
            // up sorted together.
            ConfigurationProvider.Data.UserConfigurations.Sort();

            isClosingOk = true;

            if (errors.Count > 0)
            {
                ThreadSafeShowMessageBox(string.Join(Environment.NewLine, errors), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox("Error" + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Never throws. It starts from a successful result with an empty list. A null exporter helper
    /// leaves it that way, and an exception sets Success to false with the message.
    /// </summary>
    private MelveVia.Grpc.Common.Models.ActionResult<List<UserConfiguration>> GetSourceUsersAndGroups()
    {
        logger.Debug("Reading users & groups");

        MelveVia.Grpc.Common.Models.ActionResult<List<UserConfiguration>> result = new MelveVia.Grpc.Common.Models.ActionResult<List<UserConfiguration>> { Status = new MelveVia.Grpc.Common.Models.Status(true, null), Value = new List<UserConfiguration>() };

        try
        {
            IGroupsExporterHelper groupExporter = new GroupExporterHelperFactory().BuildGroupsExporterHelper(ConfigurationProvider.Data);

            if (groupExporter != null)
            {
                IEnumerable<InternalSystemGroup> groups = groupExporter.GetGroups();
                // If GetGroups or the conversion throws, this assignment never happens, so a
                // failed result still carries the empty list.
                result.Value = groups.Select(g => new UserConfiguration(ConfigurationProvider.Data, g)).ToList();

                logger.Debug(string.Format("{0} groups read", result.Value.Count));
            }
            else
            {
                logger.Debug("No group exporter available for this platform");
            }
        }
        catch (Exception ex)
        {
            result.Status.Success = false;
            result.Status.Message = "Error" + Environment.NewLine + ex.Message;
            logger.Error(ex, result.Status.Message);
        }

        return result;
    }

    /// <summary>
    /// Reads the accounts and then the resources from the same SOAP address with the same
    /// arguments, sorts them by ExportUserName and converts them with AddZimbraUser.
    /// </summary>
    private void DoZimbraPowerShell()
    {
        try
        {
            ZimbraService zimbraService = new ZimbraService(new ZimbraToken(ConfigurationProvider.Data, null), ConfigurationProvider.Data);

            List<ZimbraUser> oldTenantUsertList = zimbraService.GetAllZimbraUsers(ZimbraSoap.GetSoapUrl(ConfigurationProvider.Data, ConfigurationProvider.Data.ZimbraServerAddress), string.Empty, ConfigurationProvider.Data.ZimbraDomain);

            oldTenantUsertList.AddRange(zimbraService.GetAllZimbraResources(ZimbraSoap.GetSoapUrl(ConfigurationProvider.Data, ConfigurationProvider.Data.ZimbraServerAddress), string.Empty, ConfigurationProvider.Data.ZimbraDomain));

            if (oldTenantUsertList.Count == 0)
            {
                ThreadSafeShowMessageBox("Unable to locate Zimbra Users.  Please check the user settings.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                oldTenantUsertList = oldTenantUsertList.OrderBy(u => u.ExportUserName)
                                                     .ToList();
                AddZimbraUser(oldTenantUsertList);
            }

            isClosingOk = true;
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Builds the admin service from the Export client id, secret and admin email, with the two
    /// other arguments empty. isClosingOk is set only when users were found.
    /// </summary>
    private void DoBoxPowerShell()
    {
        try
        {
            List<UserConfiguration> oldTenantUsertList = new BoxAdminService(
                ConfigurationProvider.Data,
                string.Empty,
                string.Empty,
                ConfigurationProvider.Data.BoxClientIdExport,
                ConfigurationProvider.Data.BoxClientSecretExport,
                ConfigurationProvider.Data.BoxAdminEmailExport
            ).GetUserList();

            if (oldTenantUsertList.Count == 0)
            {
                this.ThreadSafeShowMessageBox("Unable to locate Box Users.  Please check the user settings.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(oldTenantUsertList);
                isClosingOk = true;
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Lists the users from the export-side My Site URL. The factory result is cast to the concrete
    /// type, so any other returned type throws and is reported by the catch.
    /// </summary>
    private void DoSharePointOnPremisePowerShell()
    {
        mireza.Migration.SharePoint.SharePointOnPremiseAdminService service = null;
        try
        {
            // The on-premise admin service, built from the configuration (export side).
            service = (mireza.Migration.SharePoint.SharePointOnPremiseAdminService)new mireza.Migration.SharePoint.OneDriveSharePointObjectFactory(
                new mireza.Migration.SharePoint.Common.ConfigurationResolver(ConfigurationProvider.Data, true, true)).CreateOneDriveAdminService();

            List<UserConfiguration> sharePointOnPremiseUsers = new List<UserConfiguration>();
            sharePointOnPremiseUsers = service.GetUsersList(ConfigurationProvider.Data.SharePointOnPremiseMySiteUrlExport);
            // With the SharePoint2016 value and a Central Administration URL, the warning is shown
            // but the fetch still continues.
            if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.SharePoint2016
                && !string.IsNullOrEmpty(ConfigurationProvider.Data.SharePointOnPremiseCentralAdministrationUrlExport))
            {
                this.ThreadSafeShowMessageBox("Site level permissions cannot be migrated to Office 365 when a Central Administration URL is provided.  Please leave the Central Administration URL blank if you want to migrate site level permissions to Office 365.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            if (sharePointOnPremiseUsers.Count == 0)
            {
                this.ThreadSafeShowMessageBox("Unable to locate SharePoint Users. Please check the user settings. If you are migrating content from SharePoint you will just need to enter a source site URL on the Migration >> Migration Tasks >> Sites pane.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(sharePointOnPremiseUsers);
                isClosingOk = true;
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            try
            {
                // The admin service holds nothing to release unless its type is disposable.
                (service as IDisposable)?.Dispose();
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }

    /// <summary>
    /// Turns each source account into a UserConfiguration. ObjectType and ExportObjectType both
    /// take the source object type, a random 10-character password is set, mail, calendar and
    /// contacts are switched on, and the server goes into ObjectRef.
    /// </summary>
    private static void AddZimbraUser(List<ZimbraUser> selUsers)
    {
        foreach (ZimbraUser zuser in selUsers)
        {
            UserConfiguration userConfig = new UserConfiguration(ConfigurationProvider.Data);

            userConfig.ObjectType = userConfig.ExportObjectType
                = zuser.ObjectType;

            userConfig.ImportName = zuser.ImportUserName;
            userConfig.ExportName = zuser.ExportUserName;

            userConfig.FamilyName = zuser.Surname;
            userConfig.GivenName = zuser.Forename;

            userConfig.Password = PasswordGenerator.Generate(10);

            userConfig.ProcessCalendar = true;
            userConfig.ProcessContacts = true;
            userConfig.ProcessMail = true;
            userConfig.ObjectRef = zuser.Server;

            ConfigurationProvider.Data.UserConfigurations.Add(userConfig);
        }
    }

    private void DoScalixPowerShell()
    {
        try
        {
            ScalixService scalixService = new ScalixService(ConfigurationProvider.Data);
            List<BasicUser> allScalixUsers = scalixService.GetAllScalixUsers();

            if (allScalixUsers.Count == 0)
            {
                ThreadSafeShowMessageBox("Unable to locate Scalix Users.  Please check the user settings.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                CreateScalixUserConfs(allScalixUsers);
            }

            isClosingOk = true;
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Works like AddZimbraUser, but every entry is typed as User and ObjectRef holds the mail
    /// address.
    /// </summary>
    private static void CreateScalixUserConfs(List<BasicUser> selUsers)
    {
        foreach (var user in selUsers)
        {
            UserConfiguration userConfig = new UserConfiguration(ConfigurationProvider.Data);

            userConfig.ObjectType
                = userConfig.ExportObjectType = UserType.User;

            userConfig.ImportName = user.ImportUserName;
            userConfig.ExportName = user.ExportUserName;

            userConfig.FamilyName = user.Surname;
            userConfig.GivenName = user.Forename;

            userConfig.Password = PasswordGenerator.Generate(10);

            userConfig.ProcessCalendar = true;
            userConfig.ProcessContacts = true;
            userConfig.ProcessMail = true;

            userConfig.ObjectRef = user.MailAddress;

            ConfigurationProvider.Data.UserConfigurations.Add(userConfig);
        }
    }

    /// <summary>
    /// Appends every user the service returns. An empty result only shows a warning and leaves
    /// isClosingOk unchanged.
    /// </summary>
    private void DoNotesPowerShell()
    {
        try
        {
            NotesUserService ens = new NotesUserService(ConfigurationProvider.Data);
            List<UserConfiguration> allNotesUsers = ens.GetAllUsers(true);

            if (allNotesUsers.Count == 0)
            {
                ThreadSafeShowMessageBox("Unable to locate Notes Users.  Please check the user settings.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(allNotesUsers);
                isClosingOk = true;
            }
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Picks the user source from the platform. GroupWise2014 and address-book reads run on the
    /// calling thread; the directory connection runs inside Invoke. Groups are then appended, the
    /// list is sorted and any collected errors are shown. The service is disposed in the finally
    /// block on every path.
    /// </summary>
    private void DoGroupWisePowerShell()
    {
        GroupWiseService groupWiseService = null;
        List<string> errors = new List<string>();

        try
        {
            bool migratingResources = PlatformHelper.IsResourceMigrationAllowed(ConfigurationProvider.Data.MigrationPlatformImport);

            groupWiseService = new GroupWiseService();

            List<GroupWiseUser> users = null;

            if (ConfigurationProvider.Data.MigrationPlatform == MigrationPlatformExport.GroupWise2014)
            {
                users = groupWiseService.GetGroupWise2014UserList(ConfigurationProvider.Data, migratingResources);
            }
            else if (ConfigurationProvider.Data.GroupWiseUsersFromSystemAddressBook)
            {
                // GroupWise source using System Address Book.
                users = groupWiseService.GetGroupWiseUserListAddressBook(ConfigurationProvider.Data, null);
            }
            else
            {
                // Invoke runs the connect and the read on the form's UI thread and blocks until
                // both finish, so users is set before the count check below.
                Invoke((MethodInvoker)delegate
                {
                    // A configured admin domain path is used first; only when it is empty does the
                    // code connect by domain and tree name.
                    if (!string.IsNullOrEmpty(ConfigurationProvider.Data.GroupwiseAdminDomainPath))
                    {
                        groupWiseService.Connect(ConfigurationProvider.Data.GroupwiseAdminDomainPath);
                    }
                    else
                    {
                        groupWiseService.ConnectByDN(ConfigurationProvider.Data.GroupWiseDomain, ConfigurationProvider.Data.GroupWiseTreeName);
                    }

                    users = groupWiseService.GetGroupWiseUserList(migratingResources);
                });
            }

            if (users.Count == 0)
            {
                errors.Add("Unable to locate GroupWise Users.  Please check the user settings.");
            }
            else
            {
                foreach (GroupWiseUser gwUser in users)
                {
                    ConfigurationProvider.Data.UserConfigurations.Add(GroupWiseUser.ToUserConfiguration(ConfigurationProvider.Data, gwUser));
                }
                isClosingOk = true;
            }

            MelveVia.Grpc.Common.Models.ActionResult<List<UserConfiguration>> usersAndGroups = GetSourceUsersAndGroups();
            if (usersAndGroups.Success)
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(usersAndGroups.Value);
                isClosingOk = true;
            }
            else
            {
                errors.Add(usersAndGroups.Status.Message);
            }

            ConfigurationProvider.Data.UserConfigurations.Sort();

            if (errors.Count > 0)
            {
                this.ThreadSafeShowMessageBox(string.Join(Environment.NewLine, errors), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        catch (Exception ex)
        {
            this.ThreadSafeShowMessageBox(string.Format("Error: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            if (groupWiseService != null)
            {
                groupWiseService.Dispose();
            }
        }
    }

    /// <summary>
    /// An empty team-member access token throws before any service is built, and the catch shows it
    /// as an error message.
    /// </summary>
    private void DoDropboxPowershell()
    {
        try
        {
            if (ConfigurationProvider.Data.DropboxTeamMemberFileAccessTokenExport.Length == 0)
            {
                throw new Exception(StringDecoder.alt(-1609032086));
            }

            DropboxServiceInitArgs initArgs = new DropboxServiceInitArgs(ConfigurationProvider.Data, "tem_admin", null, null); // the admin listing's user, as 046 DropboxDomainItemsCollector gives it
            List<UserConfiguration> dropboxUsers = new DropboxAdminService(ConfigurationProvider.Data, initArgs).GetAllUsers();

            if (dropboxUsers.Count == 0)
            {
                ThreadSafeShowMessageBox("Unable to locate Notes Users.  Please check the user settings.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                ConfigurationProvider.Data.UserConfigurations.AddRange(dropboxUsers);
                isClosingOk = true;
            }
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(string.Format("Error Message: {0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Returns true without asking when there are no configured users. Yes clears the control and
    /// the list first, and No goes on without clearing. Only Cancel, or closing the box, returns
    /// false and stops the fetch.
    /// </summary>
    private bool Confirm()
    {
        if (ConfigurationProvider.Data.UserConfigurations != null && ConfigurationProvider.Data.UserConfigurations.Count > 0)
        {
            var dr = this.ThreadSafeShowMessageBox("Reading users will reset any existing configured users." + Environment.NewLine + Environment.NewLine + "Do you want to continue", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                usersControl.ClearUsers();
                ConfigurationProvider.Data.UserConfigurations.Clear();
            }

            return dr == System.Windows.Forms.DialogResult.Yes || dr == System.Windows.Forms.DialogResult.No;
        }

        return true;
    }

    /// <summary>
    /// Reports the creation error, preferring the inner message. The error is not rethrown, so
    /// CheckDatabaseExists still returns true.
    /// </summary>
    private void CreateDatabase()
    {
        try
        {
            DatabaseCreator.CreateDatabase(ConfigurationProvider.Data);
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            if (ex.InnerException != null)
            {
                err = ex.InnerException.Message;
            }

            this.ThreadSafeShowMessageBox("Error Message: " + err, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Registers the components described in the application's configuration file through Autofac's
    /// ConfigurationSettingsReader. A new container is built on every call.
    /// </summary>
    protected static IContainer BuildContainer()
    {
        var builder = new ContainerBuilder();
        var source = new ConfigurationSettingsReader();
        builder.RegisterModule(source);

        return builder.Build();
    }

    public bool IsShuttingDown()
    {
        return isShuttingDown;
    }

    public void SetShuttingDown(bool shuttingDown)
    {
        isShuttingDown = shuttingDown;
    }

    /// <summary>
    /// Reads the controller's cached state, so threadController must be non-null when this runs.
    /// </summary>
    private void UpdateSafeState()
    {
        isInSafeState = IsSafeState(threadController.CachedState);
    }

    /// <summary>
    /// Runs UpdateSafeState on a thread-pool thread through BeginInvoke. Every 50 ms it pumps
    /// messages and repaints, which keeps the form responsive until the check finishes.
    /// </summary>
    private void WaitForSafeStateCheck()
    {
        IAsyncResult result = new Action(UpdateSafeState).BeginInvoke(null, null);
        while (!result.IsCompleted)
        {
            Thread.CurrentThread.Join(50);
            Application.DoEvents();
            this.Invalidate();
        }
    }

    /// <summary>
    /// On failure, shows all required-value errors grouped by section, then returns false.
    /// </summary>
    public bool ValidateConfiguration()
    {
        List<ConfigurationError> errors = new List<ConfigurationError>();
        if (!ConfigurationValidater.CheckRequiredConfigValues(ConfigurationProvider.Data, false, ref errors))
        {
            ShowConfigurationErrors(errors);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The panel and the configuration are both updated before the grid refreshes, so the grid
    /// shows the new platform.
    /// </summary>
    public void SetImportPlatform(MigrationPlatformImport platform)
    {
        settingsPanel.SetMigrationPlatformImport(platform);
        ConfigurationProvider.Data.MigrationPlatformImport = platform;
        settingsPanel.RefreshSettingsGrid();
        isClosingOk = true;
    }

    public void SetExportPlatform(MigrationPlatformExport platform)
    {
        settingsPanel.SetMigrationPlatform(platform);
        ConfigurationProvider.Data.MigrationPlatform = platform;
        settingsPanel.RefreshSettingsGrid();
        isClosingOk = true;
    }

    /// <summary>
    /// Releases the designer components when disposing, then lets the base form release its own
    /// resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Sets only the container, the autoscale mode and the window title; no controls are created
    /// here.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Text = StringDecoder.alt(-1609032387);
    }

    #endregion
}
