using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.MigrationProcess.Controllers;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using mireza.Common.Configs;
using mireza.Common.DI;
using PoweredBy.Domain.VolumeSizeValidator;

/// <summary>
/// The main window of the desktop console that Program.Main runs: a MigrationForm holding the
/// user list (UserConfigurationsControl), the platform settings (MigrationSettingsPanel) and the
/// migration status (MigrationStatusView). Its menus load and save a configuration file, fetch
/// the source users, run the pre-flight and Drive readiness tools, and open the licence, script
/// runner, log export, user edit and about windows. The command line gives --file (a
/// configuration file to load) and --start (start the migration once the window is shown).
/// The Migration menu starts and stops the migration of the listed users: a ThreadController runs
/// the worker (MigrationWorker) per user and the status view shows their progress.
/// </summary>
internal sealed class MigrationContext : MigrationForm
{
    private readonly CommandLineOptions options;

    private MenuStrip menuStrip;
    private SplitContainer splitMain;
    private SplitContainer splitLeft;
    private UserConfigurationsControl userConfigurationsControl;
    private MigrationSettingsPanel migrationSettingsPanel;
    private MigrationStatusView migrationStatusView;
    private ImageList nodeImages;
    private string configurationFile;
    private bool configurationDirty;
    private System.Windows.Forms.Timer progressTimer;

    /// <summary>The licence server that ServerLicenseVerifier asks; the volume cap comes from it too.</summary>
    private const string LicenceServer = "http://licensing.example/api";

    public MigrationContext(CommandLineOptions options) : base(false)
    {
        this.options = options ?? new CommandLineOptions();
        InitializeComponent();

        BindSessionServices(userConfigurationsControl, migrationStatusView, migrationSettingsPanel);
        BindTaskRunner(CanRun, RunVerbose);
    }

    private void InitializeComponent()
    {
        nodeImages = new ImageList();
        // The settings tree assigns the "default" and "selected" keys to its nodes.
        nodeImages.Images.Add("default", new Bitmap(16, 16));
        nodeImages.Images.Add("selected", new Bitmap(16, 16));

        userConfigurationsControl = new UserConfigurationsControl { Dock = DockStyle.Fill };
        migrationSettingsPanel = new MigrationSettingsPanel { Dock = DockStyle.Fill };
        migrationStatusView = new MigrationStatusView { Dock = DockStyle.Fill };

        splitLeft = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        splitLeft.Panel1.Controls.Add(migrationSettingsPanel);
        splitLeft.Panel2.Controls.Add(userConfigurationsControl);

        splitMain = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical };
        splitMain.Panel1.Controls.Add(splitLeft);
        splitMain.Panel2.Controls.Add(migrationStatusView);

        menuStrip = new MenuStrip { Dock = DockStyle.Top };
        menuStrip.Items.Add(CreateMenu("&File",
            CreateItem("&Open Configuration...", (s, e) => OpenConfiguration()),
            CreateItem("&Save Configuration", (s, e) => SaveConfiguration(configurationFile)),
            CreateItem("Save Configuration &As...", (s, e) => SaveConfiguration(null)),
            CreateItem("Show Configuration File", (s, e) => OpenConfigurationFile()),
            new ToolStripSeparator(),
            CreateItem("E&xit", (s, e) => Close())));
        menuStrip.Items.Add(CreateMenu("&Users",
            CreateItem("&Fetch Source Users", (s, e) => StartMigration()),
            CreateItem("&Add User...", (s, e) => AddUser()),
            CreateItem("&Import Users from CSV...", (s, e) => ImportUsers()),
            CreateItem("&Export Users to CSV...", (s, e) => ExportUsers())));
        menuStrip.Items.Add(CreateMenu("&Migration",
            CreateItem("&Start Migration", (s, e) => RunMigration()),
            CreateItem("S&top Migration", (s, e) => threadController?.Stop())));
        menuStrip.Items.Add(CreateMenu("&Tools",
            CreateItem("&Test Connections...", (s, e) => ShowPlatformDialog()),
            CreateItem("&Drive Readiness Scan...", (s, e) => ShowToolDialog()),
            CreateItem("&Script Runner...", (s, e) => ShowForm(new ScriptRunnerForm())),
            CreateItem("&Export Logs...", (s, e) => ShowForm(new LogExportForm(Environment.MachineName))),
            new ToolStripSeparator(),
            CreateItem("Export Results to &CSV", (s, e) => RunResultsExport(true, false, true)),
            CreateItem("Generate Summary Re&port", (s, e) => RunResultsExport(false, true, true)),
            CreateItem("Open &Results Folder", (s, e) => OpenResultsFolder(true)),
            new ToolStripSeparator(),
            CreateItem("Clear Migration &History", (s, e) => ClearMigrationHistory()),
            CreateItem("Clear &All History", (s, e) => ClearHistoryFolder()),
            CreateItem("Clear Drive &Mappings", (s, e) => ClearDriveMappings2()),
            CreateItem("Clear &Vault Mappings", (s, e) => ClearVaultMappings2()),
            new ToolStripSeparator(),
            CreateItem("GroupWise &Trusted Application...", (s, e) => EditGroupWiseSettings()),
            CreateItem("Import GroupWise &Dictionaries", (s, e) => ImportGroupWiseDictionaries()),
            CreateItem("Export GroupWise Distribution &Lists...", (s, e) => ExportDistributionLists()),
            CreateItem("Verify &Exchange Impersonation", (s, e) => VerifyExchangeAdmin(true))));
        menuStrip.Items.Add(CreateMenu("&Help",
            CreateItem("&Licence...", (s, e) => ShowForm(new LicenseForm())),
            CreateItem("Check for &Updates", (s, e) => CheckForUpdates()),
            CreateItem("&About", (s, e) => ShowForm(new AboutForm()))));

        SuspendLayout();
        Text = "ZenroVo";
        ClientSize = new Size(1280, 800);
        StartPosition = FormStartPosition.CenterScreen;
        Controls.Add(splitMain);
        Controls.Add(menuStrip);
        MainMenuStrip = menuStrip;
        ResumeLayout(false);
        PerformLayout();
    }

    private static ToolStripMenuItem CreateMenu(string text, params ToolStripItem[] items)
    {
        var menu = new ToolStripMenuItem(text);
        menu.DropDownItems.AddRange(items);
        return menu;
    }

    private static ToolStripMenuItem CreateItem(string text, EventHandler onClick)
    {
        var item = new ToolStripMenuItem(text);
        item.Click += onClick;
        return item;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        // The panel looks up its ParentForm, so it is initialised once it sits on the form.
        migrationSettingsPanel.Initialize(false, nodeImages, EnableSaveLoad, OnPlatformChanged,
            ShowMessage, recoverableItems => userConfigurationsControl.ApplyColumnVisibility(recoverableItems));
        userConfigurationsControl.Configure(nodeImages,
            () => ConfigurationProvider.Data.MigrationPlatform,
            () => ConfigurationProvider.Data.MigrationPlatformImport,
            ShowMessage, () => configurationDirty = true, () => true, () => false);
        migrationStatusView.Configure(userId => false, ShowMessage, nodeImages);

        if (!string.IsNullOrEmpty(options.File))
        {
            LoadConfiguration(options.File);
        }
        else
        {
            // A new configuration takes the settings objects' defaults (their setters refuse the
            // zeros of an empty Configuration, e.g. Office365GroupTimeoutCheck).
            migrationSettingsPanel.SyncAllSettings(true);
        }

        // A multi-server migration keeps its history in the platform database, whose repositories
        // the Autofac section of App.config supplies.
        if (ConfigurationProvider.Data.MultiServerMigration)
        {
            try
            {
                InitializeRepositories();
            }
            catch (Exception ex)
            {
                ShowMessage("The multi-server services could not be set up: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        if (options.Start)
        {
            RunMigration();
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        HandleFormClosing(e);
        base.OnFormClosing(e);
    }

    private DialogResult ShowMessage(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return ThreadSafeShowMessageBox(message, buttons, icon);
    }

    private bool CanRun()
    {
        return migrationSettingsPanel.IsSettingsGridEnabled();
    }

    /// <summary>
    /// Runs the work on a background thread while the window shows the status text and keeps
    /// pumping messages, so the window stays responsive; the settings grid is locked meanwhile.
    /// </summary>
    private void RunVerbose(ThreadStart work, string statusText)
    {
        Exception failure = null;
        var thread = new Thread(() =>
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);

        migrationSettingsPanel.SetSettingsGridEnabled(false);
        migrationStatusView.SetStatusMessage(statusText);
        UseWaitCursor = true;
        try
        {
            thread.Start();
            while (!thread.Join(50))
            {
                Application.DoEvents();
            }
        }
        finally
        {
            UseWaitCursor = false;
            migrationStatusView.SetStatusMessage(string.Empty);
            migrationSettingsPanel.SetSettingsGridEnabled(true);
        }

        if (failure != null)
        {
            ShowMessage(failure.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void EnableSaveLoad()
    {
        menuStrip.Enabled = true;
    }

    private void OnPlatformChanged()
    {
        configurationDirty = true;
        migrationStatusView.ApplyPlatformImport(ConfigurationProvider.Data.MigrationPlatformImport);
        userConfigurationsControl.RefreshColumnVisibility();
    }

    private void OpenConfiguration()
    {
        using (var dialog = new OpenFileDialog { Filter = "Configuration (*.xml)|*.xml|All files (*.*)|*.*" })
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                LoadConfiguration(dialog.FileName);
            }
        }
    }

    private void LoadConfiguration(string path)
    {
        try
        {
            // Load adds the file's users to the list it holds, and ReloadUsers adds to the shown
            // list: the file's users replace those of the window (ResetUsers clears first).
            ConfigurationProvider.Data.UserConfigurations.Clear();
            ConfigurationProvider.Data.Load(path);
            configurationFile = path;
            migrationSettingsPanel.SyncAllSettings(false);
            migrationSettingsPanel.SelectPlatformNodes();
            userConfigurationsControl.ResetUsers();
            migrationStatusView.ApplyPlatformImport(ConfigurationProvider.Data.MigrationPlatformImport);
            configurationDirty = false;
            Text = "ZenroVo - " + Path.GetFileName(path);
        }
        catch (Exception ex)
        {
            ShowMessage("The configuration file could not be loaded: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void SaveConfiguration(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            using (var dialog = new SaveFileDialog { Filter = "Configuration (*.xml)|*.xml", FileName = configurationFile ?? string.Empty })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                path = dialog.FileName;
            }
        }

        try
        {
            migrationSettingsPanel.SyncAllSettings(true);
            ConfigurationProvider.Data.UserConfigurations = userConfigurationsControl.GetUserConfigurations();
            ConfigurationProvider.Data.Save(path);
            configurationFile = path;
            configurationDirty = false;
            Text = "ZenroVo - " + Path.GetFileName(path);
        }
        catch (Exception ex)
        {
            ShowMessage("The configuration file could not be saved: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void AddUser()
    {
        var dialog = new UserEditDialog(ConfigurationProvider.Data.MigrationPlatform, ConfigurationProvider.Data.MigrationPlatformImport,
            UserType.User, userConfigurationsControl.GetUserConfigurations(), false);
        if (ShowForm(dialog) == DialogResult.OK && dialog.GetSelectedConfiguration() != null)
        {
            // The shown list (it may hold users imported from CSV) gains the new user; ResetUsers
            // shows it anew, where ReloadUsers would add every user to the shown list again.
            ConfigurationProvider.Data.UserConfigurations = userConfigurationsControl.GetUserConfigurations();
            ConfigurationProvider.Data.UserConfigurations.Add(dialog.GetSelectedConfiguration());
            userConfigurationsControl.ResetUsers();
            configurationDirty = true;
        }
    }

    private void ImportUsers()
    {
        using (var dialog = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*" })
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                userConfigurationsControl.ImportUsersFromCsv(dialog.FileName);
                configurationDirty = true;
            }
        }
    }

    private void ExportUsers()
    {
        using (var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" })
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                ExportUserConfigurations(dialog.FileName);
            }
        }
    }

    /// <summary>
    /// Starts the migration of the listed users: the configuration must hold its required values;
    /// a copy of it is saved for the workers, and ThreadController.Process checks the licence key
    /// (the one the licence form stored) before it starts a worker per user. A refused start is
    /// shown and logged.
    /// </summary>
    private void RunMigration()
    {
        if (threadController != null && threadController.IsAlive)
        {
            return;
        }

        migrationSettingsPanel.SyncAllSettings(true);
        ConfigurationProvider.Data.UserConfigurations = userConfigurationsControl.GetUserConfigurations();
        if (!CanRun() || !ValidateConfiguration() || !CheckNoOtherInstance())
        {
            logger.Warn("The migration was not started");
            return;
        }

        // The folders the run writes to; the controller clears (and so creates) the database.
        EnsureFolders();
        InitializeMigrationServices();
        originalFilePath = configurationFile ?? mireza.Common.StringUtil.GetTempFileNameInSystemTemp();
        if (configurationFile == null)
        {
            ConfigurationProvider.Data.Save(originalFilePath);
        }

        tempFilePath = configurationFile == null ? originalFilePath : CopyToTemp(originalFilePath);
        if (configurationFile != null)
        {
            ConfigurationProvider.Data.Save(tempFilePath);
        }

        var parameters = new ThreadControllerParameters(ConfigurationProvider.Data, OnUsersUpdated, new FeaturesConfiguration(false))
        {
            VolumeSizeValidator = volumeSizeValidator,
            IsDesktop = true
        };
        threadController = new ThreadController(parameters) { ConfigLocation = tempFilePath, OriginalConfigLocation = originalFilePath };
        startTime = DateTime.Now;
        migrationStatusView.ClearUsers();
        logger.Info("Starting the migration of {0} users", ConfigurationProvider.Data.UserConfigurations.Count);
        Exception failure = null;
        RunVerbose(() =>
        {
            try
            {
                threadController.Process(mireza.Migration.Core.RegistryHelper.GetLicenseKey());
            }
            catch (Exception ex)
            {
                failure = ex;
                logger.Error(ex, "The migration did not start: {0}", ex.Message);
                throw;
            }
        }, "Starting Migration . . .");
        if (failure != null)
        {
            // Not started: a later start (e.g. after the licence form stored a key) begins anew.
            threadController = null;
            DeleteTempFile();
            return;
        }

        progressTimer = progressTimer ?? new System.Windows.Forms.Timer { Interval = 2000 };
        progressTimer.Tick -= OnProgressTick;
        progressTimer.Tick += OnProgressTick;
        progressTimer.Start();
    }

    /// <summary>
    /// What the controller needs beside the configuration: the licence verifier it resolves
    /// through DIProvider and the volume cap watcher (the multi-server container gives its own).
    /// </summary>
    private void InitializeMigrationServices()
    {
        if (DIProvider.ServiceProvider == null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<MemoryCacheProvider>().As<ICacheProvider>().SingleInstance();
            builder.RegisterType<ServerLicenseVerifier>().As<IServerLicenseVerifier>().SingleInstance();
            var services = builder.Build();
            DIProvider.Init(services, new AutofacServiceProvider(services));
        }

        volumeSizeValidator = volumeSizeValidator ?? new VolumeSizeValidator(new VolumeCapRequester(new MemoryCacheProvider(), new RestSharp.RestClient(LicenceServer)), null);
    }

    /// <summary>The controller's report on users (all of them when ids is null): their statistics go to the status view.</summary>
    private void OnUsersUpdated(List<string> ids, bool migrationComplete, bool all = false, int exitProcessCode = 0)
    {
        try
        {
            // The workers write their users' statistics to the database: each is read from there.
            var users = ids ?? ConfigurationProvider.Data.UserConfigurations.Select(u => u.ImportName).ToList();
            var statistics = users.Select(id => new UserStatistics(id, ConfigurationProvider.Data, false)).ToList();
            migrationStatusView.AppendUserStatistics(statistics);
            foreach (var user in statistics)
            {
                logger.Info("User {0}: {1} ({2})", user.UserId, user.Status, user.State);
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "The users' progress could not be read: {0}", ex.Message);
        }
    }

    /// <summary>While the migration runs: elapsed time and totals; at its end the final state and user statuses.</summary>
    private void OnProgressTick(object sender, EventArgs e)
    {
        migrationStatusView.ShowElapsedTime(threadController.ElapsedTime);
        migrationStatusView.ShowTotalStatistics(TotalStatisticsManager.GetAndLoadInstance(ConfigurationProvider.Data));
        if (!threadController.IsAlive)
        {
            progressTimer.Stop();
            OnUsersUpdated(null, true);
            migrationStatusView.SetStatusMessage("Migration " + threadController.CachedState);
            logger.Info("Migration ended: {0}", threadController.CachedState);
            DeleteTempFile();
            // The summary e-mail goes to the configuration's notification addresses, naming the users that failed.
            if (ConfigurationProvider.Data.NotificationEmailAddresses.Count > 0)
            {
                var users = ConfigurationProvider.Data.UserConfigurations.Where(u => u.ProcessUser).Select(u => u.ImportName).ToList();
                var failed = users.Where(id => new UserStatistics(id, ConfigurationProvider.Data, false).State == MigrationState.Failed).ToList();
                SendSummaryEmailAsync(users.Count, failed);
            }
        }
    }

    /// <summary>
    /// Help > Check for Updates: asks the address of the ZenroVoLatestVersionUrl setting (as the
    /// administration console does) for the latest version and shows it beside this one.
    /// </summary>
    private void CheckForUpdates()
    {
        try
        {
            var url = System.Configuration.ConfigurationManager.AppSettings["ZenroVoLatestVersionUrl"] ?? string.Empty;
            var latest = new WebRequestHelper(ConfigurationProvider.Data).MakeGetRequest(url, null, null, null, false, 0, null);
            if (string.IsNullOrWhiteSpace(latest))
            {
                throw new Exception("no version was returned");
            }

            ShowUpdateDialog(VersionHelper.GetAppVersion(), new Version(latest.Trim()));
        }
        catch (Exception ex)
        {
            ShowMessage("The latest version could not be determined: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private DialogResult ShowForm(Form form)
    {
        using (form)
        {
            form.StartPosition = FormStartPosition.CenterParent;
            return form.ShowDialog(this);
        }
    }
}
