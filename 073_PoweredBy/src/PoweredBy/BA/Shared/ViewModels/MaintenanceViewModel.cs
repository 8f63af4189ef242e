/*
 * Backs the maintenance screen shown when the product is already installed. Read-only properties
 * derived from the bootstrapper's version manager drive the screen's text and visibility. The
 * backup settings write through to the shared main-window model. Commands are created lazily; each
 * sets Model.InstallationMode and then either plans a launch action or switches
 * MainWindowViewModel.CurrentView to another step. The update command branches the most: it checks
 * the backup folder, then sends SQL Server upgrade scenarios to a PostgreSQL view, shows the
 * PostgreSQL upgrade step when one is recommended, and otherwise plans an install against the
 * existing server.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using mireza.Common;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Utilities;
using WixToolset.BootstrapperApplicationApi;
using MessageBox = System.Windows.MessageBox;

namespace PoweredBy.BA.Shared.ViewModels;

public class MaintenanceViewModel(MainWindowViewModelBase mainViewModel) : ViewModelBase<MainWindowViewModelBase>(mainViewModel)
{
    /// <summary>
    /// Each command field is created on first access of its property and then reused, so bindings
    /// get the same instance every time.
    /// </summary>
    private ICommand? _repairCommand;
    private ICommand? _uninstallCommand;
    private ICommand? _updateCommand;
    private ICommand? _modifyCommand;
    private ICommand? _backupFolderSelectionCommand;

    #region Visibility And IsEnabled

    /// <summary>
    /// The text is chosen by CanDowngrade: when it is false, the generic already-installed text
    /// with the multi-server note; when it is true, the notice that the newer version must be
    /// uninstalled first.
    /// </summary>
    public string Subtitle => !Model.Bootstrapper.VersionManager.CanDowngrade
        ? "This application is already installed. If you are performing an update and are using a multi-server "
          + "setup, you must upgrade all secondary servers and the primary server to the same version."
        : "A newer version is installed, you must uninstall the newer version before installing this older version.";

    public bool CanUninstall => Model.Bootstrapper.VersionManager.CanUninstall;

    public bool ShowUpgradeBlockedMessage => Model.Bootstrapper.VersionManager.IsUpgradeBlocked;

    public string UpgradeBlockedMessage =>
        $"Upgrade not possible. Your current version is not compatible with this release. Please upgrade to " +
        $"version {VersionHelper.MinVersionSupportedUpgrade} first before proceeding. Contact MelveVia Support if " +
        $"you need assistance.";

    /// <summary>
    /// This is the same condition as the update command's can-execute predicate, so anything bound
    /// to either shows the same state. For example, CanUpgrade true with IsUpgradeBlocked true
    /// gives false.
    /// </summary>
    public bool CanUpdate =>
        Model.Bootstrapper.VersionManager.CanUpgrade && !Model.Bootstrapper.VersionManager.IsUpgradeBlocked;

    /// <summary>
    /// Backup options appear only when an update is possible and this machine is the master
    /// install.
    /// </summary>
    public bool ShowBackupOptions => CanUpdate && Model.InstallMaster;

    #endregion

    #region Backup Settings

    /// <summary>
    /// Writes go straight to the shared model. The notification takes the property name from an
    /// expression, so it follows a rename of the property.
    /// </summary>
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
    /// The dialog command's callback assigns through the DatabaseBackupFolder setter rather than
    /// the model, so the change notification is raised too.
    /// </summary>
    public ICommand BackupFolderSelectionCommand
    {
        get
        {
            var handler = _backupFolderSelectionCommand
                          ?? (_backupFolderSelectionCommand = new PathSelectionDialogCommand(path =>
                          {
                              DatabaseBackupFolder = path;
                          }));
            return handler;
        }
    }

    #endregion

    public ICommand RepairCommand
    {
        get
        {
            // Repair and modify share the CanModify predicate, while uninstall uses CanUninstall.
            // The plan call's result is discarded, so the command returns without waiting on it.
            _repairCommand ??= new RelayCommand(param =>
                {
                    // The mode is set before the plan call, so the model already says Repair when
                    // planning starts.
                    Model.InstallationMode = InstallationMode.Repair;
                    _ = Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Repair);
                },
                o => Model.Bootstrapper.VersionManager.CanModify);
            return _repairCommand;
        }
    }

    public ICommand UninstallCommand
    {
        get
        {
            _uninstallCommand ??= new RelayCommand(param =>
                {
                    Model.InstallationMode = InstallationMode.Uninstall;
                    _ = Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Uninstall);
                },
                o => Model.Bootstrapper.VersionManager.CanUninstall);
            return _uninstallCommand;
        }
    }

    public ICommand UpdateCommand
    {
        get
        {
            _updateCommand ??= new RelayCommand(param =>
                {
                    // Validate backup folder path before proceeding.
                    string? error = BackupFolderValidator.Validate(DatabaseBackupFolder);
                    // A non-null result is the error text to show. The update stops here with
                    // nothing on the model changed, InstallationMode included.
                    if (error != null)
                    {
                        MessageBox.Show(error, "Invalid Backup Folder", MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }

                    Model.InstallationMode = InstallationMode.Update;

                    // An update from the SQL Server era first asks where PostgreSQL is: the primary
                    // may set up a new server, a secondary connects to the primary's.
                    if (Model.UpgradeScenario != UpgradeScenario.None)
                    {
                        // The primary machine goes to the PostgreSQL update view, and any other
                        // non-None scenario goes to the connection-details view. Planning is left
                        // to those views.
                        MainWindowViewModel.CurrentView = Model.UpgradeScenario == UpgradeScenario.UpgradeFromSqlServerPrimaryMachine
                            ? MainWindowViewModel.GetPostgreUpdateView()
                            : MainWindowViewModel.GetPostgreConnectionDetailsView();
                        return;
                    }

                    // If PostgreSQL needs to be upgraded for this release, present the Upgrade-PostgreSQL
                    // step first instead of proceeding with the update.
                    var recommendation =
                        InstallerStepHelper.GetPostgreUpgradeRecommendation(Model.InstallMaster,
                            Model.SqlConnectionString);
                    // A null recommendation means no PostgreSQL upgrade is needed. Otherwise the
                    // upgrade view gets a factory for the maintenance view to return to, plus the
                    // recommendation to present.
                    if (recommendation != null)
                    {
                        MainWindowViewModel.CurrentView = MainWindowViewModel.GetUpgradePostgreView(
                            () => MainWindowViewModel.GetMaintenanceView(),
                            recommendation,
                            isMaintenanceMode: true);
                        return;
                    }

                    // The update proceeds against the existing PostgreSQL instance.
                    Model.UseExistingSql = true;
                    _ = Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                },
                o => Model.Bootstrapper.VersionManager.CanUpgrade
                     && !Model.Bootstrapper.VersionManager.IsUpgradeBlocked);
            return _updateCommand;
        }
    }

    public ICommand ModifyCommand
    {
        get
        {
            _modifyCommand ??= new RelayCommand(param =>
                {
                    Model.InstallationMode = InstallationMode.Modify;
                    // Modify plans nothing here. It only sets the mode and moves to the features
                    // view, where the choice continues.
                    MainWindowViewModel.CurrentView = MainWindowViewModel.GetFeaturesView();
                },
                o => Model.Bootstrapper.VersionManager.CanModify);
            return _modifyCommand;
        }
    }
}
