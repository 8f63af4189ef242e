/*
 * Handles the PostgreSQL step of an update from the SQL Server setup on the primary machine. Here
 * the user either lets setup install a new PostgreSQL server or points it at an existing one. The
 * constructor resets the choice to a new server and prefills the connection fields from a stored
 * connection string when one loads. Next runs CheckDatabase: for an existing server it builds and
 * validates a connection string, and for a new server it refuses if PostgreSQL is already
 * installed. On success, a master install that is not using an existing server and has a
 * connection string registers the database, and then an install is planned as an update.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Utilities;
using WixToolset.BootstrapperApplicationApi;
using MessageBox = System.Windows.MessageBox;

namespace PoweredBy.BA.Shared.ViewModels;

public class PostgresUpdateViewModel : ViewModelBase<MainWindowViewModelBase>
{
    private AsyncRelayCommand? _nextCommand;
    private ICommand? _backCommand;

    // When connecting to an existing server, the update button is enabled only once all connection
    // details are present.
    private bool _isUpdateButtonEnabled = true;

    #region Constructors

    /// <summary>
    /// Starting with the new-server choice fits the enable flag's initial true, because a new
    /// server needs no details. The stored values are set on the model directly rather than through
    /// this class's setters, so IsUpdateButtonEnable is not recomputed here.
    /// </summary>
    public PostgresUpdateViewModel(MainWindowViewModelBase mainViewModel) : base(mainViewModel)
    {
        Model.ConnectToExistingPostgreServer = false;
        try
        {
            var storage = new SettingsStorage();
            var settings = storage.Load();
            // Only a non-blank stored string is parsed. With none, the fields keep whatever the
            // model already held.
            if (!string.IsNullOrWhiteSpace(settings?.ConnectionString))
            {
                var csBuilder = new Npgsql.NpgsqlConnectionStringBuilder(settings?.ConnectionString);
                Model.PostgreServerName = csBuilder.Host;
                Model.PostgreServerPort = csBuilder.Port;
                Model.PostgreDatabaseName = csBuilder.Database;
                Model.PostgreUsername = csBuilder.Username;
                Model.PostgrePassword = csBuilder.Password;
            }
        }
        catch (Exception ex)
        {
            // A failure to load the settings or parse the string is logged as an error, and the
            // constructor carries on with the model as it stands.
            Engine.Log(LogLevel.Error, $"Attempt to parse Postgre connection string failed: { ex.Message }");
        }
    }

    #endregion
    public AsyncRelayCommand NextCommand
    {
        get
        {
            _nextCommand ??= new AsyncRelayCommand(async param =>
                {
                    if (await CheckDatabase())
                    {
                        // The database is registered only on the master install when a new server
                        // is being set up and a connection string is already on the model. On the
                        // new-server path, CheckDatabase itself does not set that string.
                        if (Model is { InstallMaster: true, UseExistingSql: false }
                            && !string.IsNullOrWhiteSpace(Model.SqlConnectionString))
                        {
                            Model.Bootstrapper.RegisterDB();
                        }

                        Model.InstallationMode = InstallationMode.Update;
                        _ = Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                    }

                    // OnCompleted runs after the check whether it passed or failed.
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
                    // Going back also resets the choice to a new server, and through the setter
                    // that enables the update button again.
                    ConnectToExistingPostgreServer = false;
                },
                param => true);
            return _backCommand;
        }
    }

    /// <summary>
    /// Turning the option on recomputes the button from the current fields. Turning it off enables
    /// the button regardless of them. For example, with a blank username, on gives false and off
    /// gives true.
    /// </summary>
    public bool ConnectToExistingPostgreServer
    {
        get => Model.ConnectToExistingPostgreServer;
        set
        {
            Model.ConnectToExistingPostgreServer = value;
            if (Model.ConnectToExistingPostgreServer)
            {
                IsUpdateButtonEnable = UpdateButtonEnable();
            }
            else
            {
                IsUpdateButtonEnable = true;
            }

            OnPropertyChanged(this.GetPropertyName(_ => _.ConnectToExistingPostgreServer));
        }
    }

    public string PostgreServerName
    {
        get => Model.PostgreServerName;
        set
        {
            // Each setter writes the model first and then recomputes the button from the model's
            // values.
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
        if (!string.IsNullOrWhiteSpace(Model.PostgreServerName) &&
            !string.IsNullOrWhiteSpace(Model.PostgreDatabaseName) &&
            !string.IsNullOrWhiteSpace(Model.PostgrePassword) &&
            !string.IsNullOrWhiteSpace(Model.PostgreUsername))
        {
            return PostgrePortCheckerUtil.Check(Model.PostgreServerPort.ToString());
        }

        return false;
    }

    private async Task<bool> CheckDatabase()
    {
        try
        {
            // For an existing server, the connection string is built with Npgsql's builder and
            // stored on the model before it is validated.
            if (Model.ConnectToExistingPostgreServer)
            {
                Model.UseExistingSql = true;
                Model.SqlConnectionString =
                    new Npgsql.NpgsqlConnectionStringBuilder
                    {
                        Host = Model.PostgreServerName,
                        Port = Model.PostgreServerPort,
                        Username = Model.PostgreUsername,
                        Password = Model.PostgrePassword,
                        Database = Model.PostgreDatabaseName
                    }.ConnectionString;

                return await IsValidDatabase();
            }

            // For a new server, setup refuses when PostgreSQL is already installed on this machine
            // and points the user to the existing-server option. UseExistingSql is left as it was
            // in that case.
            if (SqlHelper.IsPostgreSqlServerInstalled())
            {
                MessageBox.Show(
                    "PostgreSQL Server is already installed. Please select 'Use Existing PostgreSQL Server'.",
                    "Warning", MessageBoxButton.OK);
                return false;
            }

            // This is reached only when no server is installed. False tells later steps, including
            // the register check in NextCommand, that a new server will be set up.
            Model.UseExistingSql = false;
            return true;
        }
        catch (Exception ex)
        {
            // Exceptions from building the string or from the installed-server check are logged
            // through the engine and shown as the unreachable-server warning.
            SqlHelper.LogMessage(Engine, ex.Message, LogLevel.Error);
            MessageBox.Show("Unable to connect to server", "Warning", MessageBoxButton.OK);
            return false;
        }
    }

    private async Task<bool> IsValidDatabase()
    {
        try
        {
            // The version check runs before database validation. Its error is shown in a box and
            // also recorded against Model.PostgreServerName through AddError, so bound validation
            // can display it.
            if (await SqlHelper.ExistingPostgreServerRequiresUpgrade(Model.SqlConnectionString))
            {
                var errMessage = "PostgreSQL Server version is older than 17.4. Please choose another server or manually upgrade to version 17.4.";
                MessageBox.Show(errMessage, "Warning", MessageBoxButton.OK);
                AddError(this.GetPropertyName(_ => _.Model.PostgreServerName), errMessage);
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
        catch (Exception e)
        {
            // Exceptions here show their raw message and return false. Unlike those in
            // CheckDatabase, they are not logged through the engine.
            MessageBox.Show(e.Message);
            return false;
        }
    }
}
