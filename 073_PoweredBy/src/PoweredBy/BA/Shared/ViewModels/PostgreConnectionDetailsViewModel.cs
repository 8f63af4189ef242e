/*
 * Collects the details of an existing PostgreSQL server during an update. Each field is written
 * straight into the shared model, and whether the update button is enabled is recomputed after
 * every change. The Next command builds a connection string from those fields and checks that the
 * server is reachable and that the named database passes validation. Only then does it mark the
 * install as an update and plan an install action. Back returns to the maintenance view and leaves
 * the entered values on the model.
 */
using System.Data.Common;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Utilities;
using WixToolset.BootstrapperApplicationApi;
using MessageBox = System.Windows.MessageBox;

namespace PoweredBy.BA.Shared.ViewModels;

public class PostgreConnectionDetailsViewModel : ViewModelBase<MainWindowViewModelBase>
{
    private AsyncRelayCommand? _nextCommand;
    private ICommand? _backCommand;

    // The update button is enabled only once all connection details are present.
    private bool _isUpdateButtonEnabled;


    #region Constructors

    /// <summary>
    /// The constructor does nothing, so the update button starts disabled even if the model already
    /// holds complete details. It stays disabled until one of the field setters runs.
    /// </summary>
    public PostgreConnectionDetailsViewModel(MainWindowViewModelBase mainViewModel) : base(mainViewModel)
    {
    }

    #endregion
    public ICommand NextCommand
    {
        get
        {
            // When CheckDatabase fails, the user has already seen its warning, and the mode and
            // plan are left untouched. OnCompleted is called after the check whether it passed or
            // failed.
            _nextCommand ??= new AsyncRelayCommand(async param =>
                {
                    if (await CheckDatabase())
                    {
                        Model.InstallationMode = InstallationMode.Update;
                        _ = Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                    }

                    _nextCommand.OnCompleted();
                },
                param => true);
            return _nextCommand;
        }
    }

    public ICommand BackCommand
    {
        get
        {
            _backCommand ??= new RelayCommand(param =>
                {
                    MainWindowViewModel.CurrentView = MainWindowViewModel.GetMaintenanceView();
                },
                param => true);
            return _backCommand;
        }
    }

    public string PostgreServerName
    {
        get => Model.PostgreServerName;
        set
        {
            // Each setter writes to the model before recomputing the button state, because
            // UpdateButtonEnable reads the model and not this view model.
            Model.PostgreServerName = value;
            IsUpdateButtonEnable = UpdateButtonEnable();
            OnPropertyChanged(this.GetPropertyName(_ => _.PostgreServerName));
        }
    }

    public int PostgreServerPort
    {
        get => Model.PostgreServerPort;
        set
        {
            Model.PostgreServerPort = value;
            IsUpdateButtonEnable = UpdateButtonEnable();
            OnPropertyChanged(this.GetPropertyName(_ => _.PostgreServerPort));
        }
    }

    public string PostgreDatabaseName
    {
        get => Model.PostgreDatabaseName;
        set
        {
            Model.PostgreDatabaseName = value;
            IsUpdateButtonEnable = UpdateButtonEnable();
            OnPropertyChanged(this.GetPropertyName(_ => _.PostgreDatabaseName));
        }
    }

    public string PostgreUsername
    {
        get => Model.PostgreUsername;
        set
        {
            Model.PostgreUsername = value;
            IsUpdateButtonEnable = UpdateButtonEnable();
            OnPropertyChanged(this.GetPropertyName(_ => _.PostgreUsername));
        }
    }

    public string PostgrePassword
    {
        get => Model.PostgrePassword;
        set
        {
            Model.PostgrePassword = value;
            IsUpdateButtonEnable = UpdateButtonEnable();
            OnPropertyChanged(this.GetPropertyName(_ => _.PostgrePassword));
        }
    }

    private async Task<bool> CheckDatabase()
    {
        try
        {
            // UseExistingSql is set before any check and stays true even when validation fails.
            Model.UseExistingSql = true;
            // The connection string is built with a builder that quotes field values where
            // needed. Example:
            // Host=db;Port=5432;Username=u;Password=p;Database=m
            var connectionStringBuilder = new DbConnectionStringBuilder
            {
                ["Host"] = Model.PostgreServerName,
                ["Port"] = Model.PostgreServerPort,
                ["Username"] = Model.PostgreUsername,
                ["Password"] = Model.PostgrePassword,
                ["Database"] = Model.PostgreDatabaseName
            };
            // The string is stored on the model before it is validated, so a failed check leaves
            // the rejected string in Model.SqlConnectionString.
            Model.SqlConnectionString = connectionStringBuilder.ConnectionString;

            // Reachability is checked first and the database itself second. Each failure shows its
            // own warning and returns false.
            if (!await SqlHelper.ValidateConnection(Engine, Model.SqlConnectionString, false))
            {
                MessageBox.Show("Unable to connect to server", "Warning", MessageBoxButton.OK);
                return false;
            }

            if (!await SqlHelper.ValidateDatabase(Model.SqlConnectionString))
            {
                MessageBox.Show(
                    $"Database '{Model.PostgreDatabaseName}' exists but it is not valid MelveVia Migrate database name. Please select other database name.",
                    "Warning", MessageBoxButton.OK);
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any exception from building or validating is logged through the engine and then
            // reported with the same unreachable-server warning.
            SqlHelper.LogMessage(Engine, ex.Message, LogLevel.Error);
            MessageBox.Show("Unable to connect to server", "Warning", MessageBoxButton.OK);
            return false;
        }
    }

    public bool IsUpdateButtonEnable
    {
        get => _isUpdateButtonEnabled;
        set
        {
            _isUpdateButtonEnabled = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.IsUpdateButtonEnable));
        }
    }

    private bool UpdateButtonEnable()
    {
        // All four text fields must hold non-whitespace text. Only then is the port turned into
        // text and passed to the port checker, whose answer decides. For example, an empty
        // password returns false without the port being checked.
        if (!string.IsNullOrWhiteSpace(Model.PostgreServerName) &&
            !string.IsNullOrWhiteSpace(Model.PostgreDatabaseName) &&
            !string.IsNullOrWhiteSpace(Model.PostgrePassword) &&
            !string.IsNullOrWhiteSpace(Model.PostgreUsername))
        {
            return PostgrePortCheckerUtil.Check(Model.PostgreServerPort.ToString());
        }

        return false;
    }
}
