/*
 * Drives the last installer page. It works out success, failure or cancellation from the model's
 * FinalResult, the Burn state and the installation mode, and picks a matching title. It splits the
 * final connection string into host, port, database, user and password, which the page can show or
 * export to a text file. The constructor first sets the launch flags, then the strings and then
 * the database fields. Closing may open the web app in the browser, and it always quits the
 * bootstrapper with FinalResult as the result.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Npgsql;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Interfaces;
using PoweredBy.BA.Shared.Models;
using WixToolset.BootstrapperApplicationApi;
using PoweredBy.BA.Properties;
using FileDialog = System.Windows.Forms.FileDialog;

namespace PoweredBy.BA.Shared.ViewModels;

public class FinishViewModel : ViewModelBase<MainWindowViewModelBase>
{
    private string _title;
    private string _subtitle;
    private ICommand _closeCommand;
    private ICommand _showLogCommand;
    /// <summary>
    /// Maps each mode to its finish title, with Modify and Unknown reusing the install message.
    /// BuildStrings indexes this table directly, so any mode it looks up needs an entry.
    /// </summary>
    private static readonly Dictionary<InstallationMode, string> _successMessages = new()
    {
        { InstallationMode.Install, Resources.strInstallSucceeded },
        { InstallationMode.Modify, Resources.strInstallSucceeded },
        { InstallationMode.Update, Resources.strUpdateComplete },
        { InstallationMode.Repair, Resources.strRepairComplete },
        { InstallationMode.Uninstall, Resources.strUninstallComplete },
        { InstallationMode.Unknown, Resources.strInstallSucceeded },
        { InstallationMode.Cancel, Resources.strInstallationCanceled }
    };

    private static string LAUNCH_SERVICE_MANAGEMENT_COMMAND = $"Migrate{Path.DirectorySeparatorChar}Service{Path.DirectorySeparatorChar}ZenroVoServiceManager.exe";

    public FinishViewModel(MainWindowViewModelBase mainViewModel) : base(mainViewModel)
    {
        // Launching defaults to on when CanLaunch holds, and each launch target defaults to
        // whether that component was installed.
        LaunchOnExit = CanLaunch;
        LaunchWebApp = Model.InstallWebApp;
        LaunchServiceManagement = Model.InstallMaster;
        BuildStrings();
        InitDbDetails();
    }
        
    /// <summary>
    /// Success needs both a non-negative FinalResult and the Applied state; a result of 0 with any
    /// other state still counts as failure.
    /// </summary>
    public bool IsSuccess => Model.FinalResult >= 0 && Model.BurnInstallationState == BurnInstallationState.Applied;

    /// <summary>
    /// Database details are shown only after a successful Install action, and never after an
    /// uninstall or a failed run.
    /// </summary>
    public bool ShowDbDetails => Model.PlannedAction == LaunchAction.Install && IsSuccess;

    /// <summary>
    /// A cancelled run counts as neither a success nor a failure.
    /// </summary>
    public bool IsFailed => !IsSuccess && Model.InstallationMode != InstallationMode.Cancel;

    public string FailedPackage => Model.FailedPackage;
        
    public bool CanLaunch => IsSuccess && Model.PlannedAction == LaunchAction.Install && Model.InstallWebApp;

    public bool ShowLaunchOptions => CanLaunch && Model.InstallWebApp;

    private bool _launchOnExit;

    public bool LaunchOnExit
    {
        get => _launchOnExit;
        set
        {
            _launchOnExit = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.LaunchOnExit));
        }
    }

    private bool _launchWebApp;

    public bool LaunchWebApp
    {
        get => _launchWebApp;
        set
        {
            _launchWebApp = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.LaunchWebApp));
        }
    }

    private bool _launchServiceManagement;

    public bool LaunchServiceManagement
    {
        get => _launchServiceManagement;
        set
        {
            _launchServiceManagement = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.LaunchServiceManagement));
        }
    }

    /// <summary>
    /// The service manager can be offered only after a successful update that includes the primary
    /// service.
    /// </summary>
    public bool CanLaunchServiceManager => IsSuccess && Model.InstallationMode == InstallationMode.Update && Model.InstallMaster;
        
    public string Title
    {
        get => _title;
        set
        {
            if (_title != value)
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    public string LogFile => Model.LogFile;

    public string Subtitle
    {
        get => _subtitle;
        set
        {
            if (_subtitle!=value)
            {
                _subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }
    }

    public string HostName { get; private set; }

    public int Port { get; private set; }

    public string Database { get; private set; }

    public string UserName { get; private set; }

    public string Password { get; private set; }

    public string ErrorMessage
    {
        get
        {
            if (IsFailed)
            {
                const string errMsg = $"Further help and advice for failed installations is available in the <Hyperlink Foreground=\"#F06742\" NavigateUri=\"https://support.melvevia.example/hc/en-us/articles/360008400740\">MelveVia Migrate Knowledgebase</Hyperlink>.";
                // On failure the help sentence, written as inline Hyperlink markup, is appended to
                // the model's message by the assignment, and the combined text is returned.
                return Model.ErrorMessage += $" {errMsg}";
            }

            return Model.ErrorMessage;
        }
    }

    /// <summary>
    /// The HTTPS notice applies only to a successful install or update where the configured
    /// hostname matches the domain variable.
    /// </summary>
    public bool ShowHttpsMessage => IsSuccess && Variables.Hostname.Equals(Variables.MelveviaDomain) && (Model.InstallationMode == InstallationMode.Install || Model.InstallationMode == InstallationMode.Update);

    public string HttpsWarningMessage { get { return ""; } }

    /// <summary>
    /// Gets the next command.
    /// </summary>
    public ICommand CloseCommand => 
        _closeCommand ??= new RelayCommand(
            param =>
            {
                if (LaunchOnExit)
                {
                    string url = string.Format(ShowHttpsMessage ? "https://{0}" : "http://{0}", Variables.MelveviaDomain);
                    try
                    {
                        if (LaunchWebApp)
                        {
                            // Opens the URL through the shell so the default browser handles it. A
                            // failure only shows an information box and does not prevent the quit
                            // below.
                            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Unable to launch MelveVia Migrate. This may happen when upgrading and changing platform architecture. MelveVia Migrate can be started from the Start Menu.", "MelveVia Migrate", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

                // Runs whether or not anything was launched, handing back the recorded final
                // result.
                Model.Bootstrapper.Quit(Model.FinalResult);
            },
            _ => true
            );

    /// <summary>
    /// Opens the log through its file association.
    /// </summary>
    public ICommand ShowLogCommand =>
        _showLogCommand ??= new RelayCommand(
            param => { Process.Start(new ProcessStartInfo(Model.LogFile) { UseShellExecute = true }); },
            _ => true
            );

    private ICommand? _exportDbDetailsCommand;

    /// <summary>
    /// A save dialog prefilled with a default file name and txt extension; the chosen path goes to
    /// ExportDbDetails.
    /// </summary>
    public ICommand ExportDbDetailsCommand =>
        _exportDbDetailsCommand ??= new PathSelectionDialogCommand(
            ExportDbDetails, isSaveDialog: true, dialog =>
            {
                dialog.CheckFileExists = false;
                dialog.FileName = "MelveViaMigrate-DatabaseInfo.txt";
                dialog.DefaultExt = "txt";
            });
    
    /// <summary>
    /// Creates the file at the chosen path, overwriting any existing one, and writes five
    /// label-and-value lines, the password among them. On failure it writes the exception to the
    /// engine log and shows a warning box.
    /// </summary>
    private void ExportDbDetails(string path)
    {
        try
        {
            using var outputFile = File.CreateText(path);

            outputFile.WriteLine("Host Name: {0}", HostName);
            outputFile.WriteLine("Port: {0}", Port);
            outputFile.WriteLine("Database: {0}", Database);
            outputFile.WriteLine("User Name: {0}", UserName);
            outputFile.WriteLine("Password: {0}", Password);
        }
        catch (Exception ex)
        {
            Engine.Log(LogLevel.Error, string.Format("Unable to export database details: {0}", ex));
            // BeginInvoke queues the message box on the UI dispatcher instead of showing it from
            // this call.
            Bootstrapper.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(Bootstrapper.MainWindow, "Unable to export.", "Export Error", MessageBoxButton.OK, MessageBoxImage.Warning)));
        }
    }

    /// <summary>
    /// Fills the displayed fields from the final connection string. When the string has no Port,
    /// the builder's default of 5432 is shown.
    /// </summary>
    private void InitDbDetails()
    {
        var npgsqlConnectionStringBuilder = new NpgsqlConnectionStringBuilder(Model.SqlConnectionString);
        HostName = npgsqlConnectionStringBuilder.Host;
        Port = npgsqlConnectionStringBuilder.Port;
        Database = npgsqlConnectionStringBuilder.Database;
        UserName = npgsqlConnectionStringBuilder.Username;
        Password = npgsqlConnectionStringBuilder.Password;
    }

    private void BuildStrings()
    {
        Subtitle = string.Empty;

        // A failure overrides the table, and a cancelled run takes its own entry from it.
        Title = IsFailed ? Resources.strInstallFailed : _successMessages[Model.InstallationMode];
    }
}
