/*
 * Backs the installer's feature-selection screen by passing UI choices straight into the shared
 * Model and announcing the dependent properties that change with them. The choices cover the
 * primary and secondary services, an existing or embedded PostgreSQL server, and the install and
 * backup folders. NextCommand runs a staged check. Synchronous checks and Yes/No confirmations
 * come first, and the asynchronous PostgreSQL version and existing-database checks run only if
 * every earlier step passed. Only when no errors remain does it open the system requirements view
 * or a PostgreSQL upgrade view, or plan the bundle's Install action. Derived classes supply
 * SetBasicMode and ValidateDatabaseCommand, which must be assigned before Next runs against an
 * existing server.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Npgsql;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Interfaces;
using PoweredBy.BA.Shared.Models;
using PoweredBy.BA.Utilities;
using PoweredBy.BA.Properties;
using WixToolset.BootstrapperApplicationApi;
using mireza.Migration.Core.Windows;
using static mireza.Migration.Core.Windows.Win32Native;
using Registry = Microsoft.Win32.Registry;

#nullable enable

namespace PoweredBy.BA.Shared.ViewModels;

public abstract class FeaturesViewModelBase<TMainWindowViewModel> : ViewModelBase<TMainWindowViewModel>
    where TMainWindowViewModel : MainWindowViewModelBase
{
    /// <summary>
    /// Created on the first read of NextCommand and reused after that.
    /// </summary>
    private ICommand? _nextCommand;

    /// <summary>
    /// The lowest registry major version that passes the Windows check: a machine reporting 10
    /// passes, one reporting 6 fails.
    /// </summary>
    private int _WINDOWSVERSIONINSTALLREQUIREMENT = 10;

    protected FeaturesViewModelBase(TMainWindowViewModel mainViewModel) : base(mainViewModel)
    {
        // Fills the license-terms resource format with the bundle name.
        Title = string.Format(Resources.strInstallLicenseTerms, Model.BundleInfo.Name);
    }

    public string LicenseFile { get; set; } = null!;

    public string Title { get; set; }

    public AsyncRelayCommand ValidateDatabaseCommand { get; set; } = null!;

    /// <summary>
    /// Gets or sets whether the user has selected the Basic button or not. This basically just toggles the panel
    /// in the UI that shows database and path configurations.
    /// </summary>
    public bool IsBasicMode
    {
        get { return Model.IsBasicMode; }
        set
        {
            Model.IsBasicMode = value;
            // ShowDbConfig is computed from IsBasicMode, so both are announced or the
            // configuration panel would not refresh.
            OnPropertyChanged(this.GetPropertyName(_ => _.IsBasicMode));
            OnPropertyChanged(this.GetPropertyName(_ => _.ShowDbConfig));

            // SetBasicMode runs only when basic mode is switched on; switching it off keeps
            // whatever the user had set.
            if (Model.IsBasicMode)
            {
                SetBasicMode();
            }
        }
    }

    protected abstract void SetBasicMode();

    /// <summary>
    /// Starts true so Next is usable at once; it is false only while NextCommand's checks are
    /// running.
    /// </summary>
    private bool _nextCommandReady = true;

    public bool NextCommandReady
    {
        get { return _nextCommandReady; }
        private set
        {
            _nextCommandReady = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.NextCommandReady));
        }
    }

    /// <summary>
    /// Gets whether we show the configuration options.
    /// </summary>
    public bool ShowDbConfig => !Model.IsBasicMode;

    /// <summary>
    /// PostgreSQL can be installed unless the model's NoSql flag is set.
    /// </summary>
    public bool AllowPostgreSqlInstall => !Model.NoSql;

    /// <summary>
    /// Passes straight through to the model and raises no change notification.
    /// </summary>
    public int MaxUsersPerSlave { get => Model.MaxUsersPerSlave; set => Model.MaxUsersPerSlave = value; }

    public bool InstallMaster
    {
        get => Model.InstallMaster;
        set
        {
            Model.InstallMaster = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.InstallMaster));
            // ShowBackupOptions depends on InstallMaster.
            OnPropertyChanged(this.GetPropertyName(_ => _.ShowBackupOptions));
        }
    }

    public bool InstallSlave
    {
        get => Model.InstallSlave;
        set
        {
            Model.InstallSlave = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.InstallSlave));
        }
    }

    public bool UseExistingSql
    {
        get => Model.UseExistingSql;
        set
        {
            Model.UseExistingSql = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.UseExistingSql));
            OnPropertyChanged(this.GetPropertyName(_ => _.ShowBackupOptions));
            // Leaving existing-server mode restores the embedded connection string, while choosing
            // an existing server keeps the current text.
            if (!UseExistingSql)
            {
                SqlConnectionString = Model.EmbeddedConnectionString;
            }
        }
    }

    /// <summary>
    /// Backup options apply only to a primary service on an existing server; either flag off hides
    /// them.
    /// </summary>
    public bool ShowBackupOptions => UseExistingSql && InstallMaster;

    public string SqlConnectionString
    {
        get => Model.SqlConnectionString;
        set
        {
            Model.SqlConnectionString = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.SqlConnectionString));
        }
    }
    
    public string InstallDir
    {
        get => Model.InstallDir;
        set
        {
            Model.InstallDir = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.InstallDir));
        }
    }

    /// <summary>
    /// Reads the host from the current connection string; it serves as the key under which the
    /// version-check errors are recorded.
    /// </summary>
    private string PostgreHost => new NpgsqlConnectionStringBuilder(Model.SqlConnectionString).Host!;

    public bool PersistDatabaseBackups
    {
        get => Model.PersistDatabaseBackups;
        set
        {
            Model.PersistDatabaseBackups = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.PersistDatabaseBackups));
        }
    }

    public string DatabaseBackupFolder
    {
        get => Model.DatabaseBackupFolder;
        set
        {
            Model.DatabaseBackupFolder = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.DatabaseBackupFolder));
        }
    }

    /// <summary>
    /// Read by ValidateExistingDatabase once ValidateDatabaseCommand has finished, so that command
    /// is expected to set this flag and the summary error.
    /// </summary>
    public bool IsConnectionStringValid { get; set; }

    public string? ConnectionStringSummaryError { get; set; }

    public bool IsWindowsVersionOK { get; set; }

    /// <summary>
    /// Gets the command that moves to the next screen in the installation.
    /// </summary>
    public ICommand NextCommand
    {
        get
        {
            // The action is an async lambda that the command cannot await, so NextCommandReady is
            // lowered for the whole run and raised again at the end.
            _nextCommand ??= new RelayCommand(
                new Action<object>(async param =>
                    {
                        NextCommandReady = false;
                        // Base validation runs first, and the checks below then add their own
                        // errors through AddError.
                        Validate();

                        // Turned false both by failed checks and by a No answer to a warning. The
                        // warnings add no error, yet every synchronous check still runs, so all
                        // problems show at once.
                        bool readyForInstall = true;
                        // Windows NetBIOS names are limited to 15 characters. A 16-character DNS
                        // host name brings up the prompt, and a 15-character one does not.
                        if (WindowsStringUtil.GetComputerNameEx(ComputerNameFormat.ComputerNameDnsHostname).Length > 15)
                        {
                            if (MessageBox.Show(
                                "The server on which you are installing MelveVia Migrate has a name longer than 15 characters. This can cause problems communicating with other servers in a multi-server setup. Are you sure you want to continue with the installation?",
                                "Warning", MessageBoxButton.YesNo) ==
                            MessageBoxResult.No)
                            {
                                readyForInstall = false;
                            }
                        }

                        // The Windows version matters only when PostgreSQL will be installed; with
                        // an existing server the short-circuit skips the registry read entirely.
                        if (!UseExistingSql && !isWindowsVersionValidForSQLInstall())
                        {
                            AddError(this.GetPropertyName(_ => _.IsWindowsVersionOK),
                                "New installations of MelveVia Migrate require Windows 10+ or Windows Server 2016+.");

                            readyForInstall = false;
                        }

                        // A secondary-only install gets no local database from a primary, so it
                        // has to point at an existing server.
                        if (InstallSlave && !InstallMaster && !UseExistingSql)
                        {
                            AddError(this.GetPropertyName(_ => _.SqlConnectionString),
                                "You are installing the secondary service without the primary service. Please select 'Use Existing PostgreSQL Server'.");

                            readyForInstall = false;
                        }

                        // The localhost warning appears only for an existing server with a
                        // non-empty connection string that SqlHelper reports as using localhost.
                        // Answering No blocks the install without recording an error.
                        if (UseExistingSql && !string.IsNullOrEmpty(SqlConnectionString) && SqlHelper.CheckIsLocalhostUsing(SqlConnectionString) && MessageBox.Show("Using 'localhost' as the Host will lead to connection issues with the central database if you plan to add secondary servers to your migration environment. Please use the machine's hostname or IP address instead. Are you sure you want to proceed with the installation?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            readyForInstall = false;
                        }

                        if (ShowBackupOptions)
                        {
                            // The validator returns null for an acceptable folder, or a message
                            // that becomes the folder's error.
                            string? backupError = BackupFolderValidator.Validate(DatabaseBackupFolder);
                            if (backupError != null)
                            {
                                AddError(this.GetPropertyName(_ => _.DatabaseBackupFolder), backupError);
                                readyForInstall = false;
                            }
                        }

                        // The slower PostgreSQL checks run only if nothing above failed or was
                        // declined.
                        if (readyForInstall)
                        {
                            // A version problem is reported and recorded inside IsValidSqlVersion,
                            // so nothing here needs to add an error for it.
                            bool isSqlVersionValid = await IsValidSqlVersion();

                            if (isSqlVersionValid)
                            {
                                if (UseExistingSql)
                                {
                                    await ValidateExistingDatabase();
                                }
                                else
                                {
                                    // For an embedded install, an already installed PostgreSQL
                                    // server is an error, and the user is sent to the
                                    // existing-server option.
                                    if (SqlHelper.IsPostgreSqlServerInstalled())
                                    {
                                        AddError(this.GetPropertyName(_ => _.SqlConnectionString), "PostgreSQL Server is already installed. Please select 'Use Existing PostgreSQL Server'.");
                                    }
                                }
                            }

                            if (!HasErrors)
                            {
                                if (isSqlVersionValid)
                                {
                                    if (!HasErrors)
                                    {
                                        // Before we move on, lets just make sure the user has selected something to install
                                        ValidateFeatures();
                                    }

                                    if (!HasErrors)
                                    {
                                        // A Modify run keeps its mode; every other mode is turned
                                        // into Install here.
                                        if (Model.InstallationMode != InstallationMode.Modify)
                                        {
                                            Model.InstallationMode = InstallationMode.Install;
                                        }

                                        if (readyForInstall)
                                        {
                                            // A fresh install can take a detour. The system
                                            // requirements view wins over a PostgreSQL upgrade
                                            // recommendation, and only when neither applies is the
                                            // Install action planned directly. A Modify run plans
                                            // Install at once.
                                            if (Model.InstallationMode == InstallationMode.Install)
                                            {
                                                PostgreUpgradeRecommendation? postgreUpgradeRecommendation = InstallerStepHelper.GetPostgreUpgradeRecommendation(Model.InstallMaster, SqlConnectionString);
                                                if (InstallerStepHelper.ShowSystemRequirementsView(Model.InstallMaster, MainWindowViewModel))
                                                {
                                                    MainWindowViewModel.CurrentView = MainWindowViewModel.GetSystemRequirementsView();
                                                }
                                                else if (postgreUpgradeRecommendation != null)
                                                {
                                                    // The upgrade view gets a factory for the features
                                                    // view so it can come back here.
                                                    MainWindowViewModel.CurrentView = MainWindowViewModel.GetUpgradePostgreView(() => MainWindowViewModel.GetFeaturesView(), postgreUpgradeRecommendation, false);
                                                }
                                                else
                                                {
                                                    Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                                                }
                                            }
                                            else
                                            {
                                                Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Reached after every check that does not throw, whether or not errors
                        // were recorded, so Next becomes usable again.
                        NextCommandReady = true;
                    }),
                _ => true);

            return _nextCommand;
        }
    }

    /// <summary>
    /// Looks up CurrentMajorVersionNumber, and if it is absent, falls back to CurrentVersion under
    /// the second key. The (int) unboxing works only for a DWORD value, so a string value, a
    /// missing key or any other exception goes to the catch. The catch records an error under
    /// IsWindowsVersionOK and returns false.
    /// </summary>
    private bool isWindowsVersionValidForSQLInstall()
    {
        bool isWindowsVersionValid = false;
        // Reset first so that a pass from an earlier click cannot leave it true.
        IsWindowsVersionOK = false;
        try
        {
            RegistryKey? localKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            RegistryKey? legacyLocalKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsft\\Windows NT\\CurrentVersion");
            object? winMajorVersionNumber = localKey!.GetValue("CurrentMajorVersionNumber") ?? legacyLocalKey!.GetValue("CurrentVersion");
            if (winMajorVersionNumber != null && (int)winMajorVersionNumber >= _WINDOWSVERSIONINSTALLREQUIREMENT)
            {
                IsWindowsVersionOK = true;
                isWindowsVersionValid = true;
            }
        }
        catch (Exception e1)
        {
            AddError(nameof(IsWindowsVersionOK), $"Error trying to retrieve Windows version from Registry at SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion: {e1.Message}");
        }

        return isWindowsVersionValid;
    }
    /// <summary>
    /// For an existing server the version is checked asynchronously through the connection string,
    /// and otherwise the locally installed server is checked. Both a version that is too old and
    /// any exception, such as a failed connection, show a message box and record an error under
    /// PostgreHost before returning false.
    /// </summary>
    private async Task<bool> IsValidSqlVersion()
    {
        bool isVersionValid = true;
        try
        {
            bool postgreSqlServerRequiresUpgrade = false;
            if (UseExistingSql)
            {
                postgreSqlServerRequiresUpgrade = await SqlHelper.ExistingPostgreServerRequiresUpgrade(SqlConnectionString);
            }
            else
            {
                postgreSqlServerRequiresUpgrade = SqlHelper.PostgreSqlServerRequiresUpgrade();
            }

            if (postgreSqlServerRequiresUpgrade)
            {
                var msg = "PostgreSQL Server has version below 17.4. Please choose another or manually upgrade to 17.4";
                MessageBox.Show(msg, "Warning", MessageBoxButton.OK);
                AddError(this.GetPropertyName(_ => _.PostgreHost), msg);
                isVersionValid = false;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            AddError(this.GetPropertyName(_ => _.PostgreHost), ex.Message);
            isVersionValid = false;
        }

        return isVersionValid;
    }

    /// <summary>
    /// Starts ValidateDatabaseCommand and awaits its Execution task, then reads the
    /// IsConnectionStringValid result the command left behind. Any exception, including a command
    /// that was never assigned, becomes one generic connection-string error.
    /// </summary>
    private async Task ValidateExistingDatabase()
    {
        try
        {
            ValidateDatabaseCommand.Execute(null);
            await ValidateDatabaseCommand.Execution!;

            if (!IsConnectionStringValid)
            {
                AddError(this.GetPropertyName(_ => _.SqlConnectionString), ConnectionStringSummaryError!);
            }
        }
        catch
        {
            AddError(this.GetPropertyName(_ => _.SqlConnectionString), "Unable to validate existing database");
        }
    }

    /// <summary>
    /// Checks for valid feature installation in the case of Basic install
    /// </summary>
    private void ValidateFeatures()
    {
        // Reports an error only when a database source exists and neither service is selected. A
        // database source means an existing server was chosen or PostgreSQL is already installed.
        if ((UseExistingSql || SqlHelper.IsPostgreSqlServerInstalled()) && !InstallMaster && !InstallSlave)
        {
            AddError(this.GetPropertyName(_ => _.IsBasicMode), "Please select any feature to install.");
        }
    }

    private ICommand? _folderSelectionDialogCommand;

    /// <summary>
    /// Both folder pickers are cached and assign through the property setters, so the chosen path
    /// raises change notifications.
    /// </summary>
    public ICommand InstallPathSelectionCommand => _folderSelectionDialogCommand ??= new PathSelectionDialogCommand(path => InstallDir = path);

    private ICommand? _backupFolderSelectionCommand;

    public ICommand BackupFolderSelectionCommand => _backupFolderSelectionCommand ??= new PathSelectionDialogCommand(path => DatabaseBackupFolder = path);
}
