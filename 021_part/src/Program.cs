/*
 * Starts the desktop application as a single instance and shows every failure to the user. Main
 * runs RunApplication only inside a named lock; otherwise it brings the instance already running
 * to the front. RunApplication registers the error handlers, logs the environment, parses the
 * arguments and runs the main form. The two handlers share the static mainForm: they log the
 * exception and show an error dialog only while that form is alive, owned by it.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Windows.Forms;
using mireza.Common;
using NLog;

static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        var arguments = args;


        // FIX: An issue with Google Drive (and OneDrive) uploads not working.
        // See: https://github.com/dotnet/wcf/issues/2864
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                                          System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

        // A false result means RunApplication never ran in this process.
        if (!MutexLocker.ExecuteIfLockObtained(
            () =>
            {
                RunApplication(arguments);
            }, "ZenroVoProcess"))
        {
            // FIX: #6524 Allow the current instance to be brought back into focus
            ApplicationExtensions.ShowThis();
        }
    }

    /// <summary>
    /// Reached for exceptions on any thread that nothing caught; it logs first, so the error is
    /// recorded even when no dialog can be shown.
    /// </summary>
    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var exception = e.ExceptionObject as Exception;
        if (exception != null)
            Logger.Error(exception, "Error in Processing", exception.Message);

        if (!mainForm.IsDisposedOrNull())
        {
            var errorDialog = new ErrorDialog(true) { StartPosition = FormStartPosition.CenterScreen };
            // The exact type is compared, so a subclass of EndpointNotFoundException gets the
            // generic message with the stack trace.
            if (e.ExceptionObject.GetType() == typeof(EndpointNotFoundException))
            {
                errorDialog.SetMessage("A process to manage the service endpoint could not be found. In order to use this socket type, please contact technical support.");
            }
            else
            {
                errorDialog.SetMessage("The following exception occured: " + ((Exception)e.ExceptionObject).Message + "\r\n" + ((Exception)e.ExceptionObject).StackTrace);
            }

            ShowDialogForm(errorDialog);
        }
    }
    /// <summary>
    /// Handles exceptions raised on the UI thread, with the same logging and dialog as above but no
    /// special message.
    /// </summary>
    private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        var exception = e.Exception;
        if (exception != null)
            Logger.Error(exception, "Error in Processing", exception.Message);

        if (!mainForm.IsDisposedOrNull())
        {
            var errorDialog = new ErrorDialog(true) { StartPosition = FormStartPosition.CenterScreen };
            errorDialog.SetMessage("The following exception occured: " + e.Exception.Message + "\r\n" + e.Exception.StackTrace);
            ShowDialogForm(errorDialog);
        }
    }

    /// <summary>
    /// With mainForm set, the dialog is modal to it; otherwise it opens without an owner.
    /// </summary>
    private static void ShowDialogForm(Form form)
    {
        if (mainForm != null)
        {
            form.ShowDialog(mainForm);
            return;
        }

        form.ShowDialog();
    }


    internal static void RunApplication(string[] args)
    {
        // The handlers are registered before anything else, so failures later in startup reach
        // them.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.Automatic);
        Application.ThreadException += OnThreadException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        // Relative paths then resolve against the executable's folder, not the folder it was
        // launched from.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        NLogContext.SetUserNameGlobalContext(null);
        Logger.Info("= = = = ZenroVo = = = =");
        Logger.Info("Process Version: {0}  ({1})", VersionHelper.GetZenroVoVersionName(), VersionHelper.GetInfoAppVersionString(), mireza.Migration.Core.PlatformHelper.ExecutingAs64Bit() ? "64-bit" : "32-bit");
        Logger.Info("CurrentDirectory: {0}", Directory.GetCurrentDirectory());
        Logger.Info("User: {0}", Environment.UserName);
        Logger.Info("OS version: {0}", Environment.OSVersion);
        Logger.Info(".NET version: {0}", Environment.Version);
        Logger.Info("= = = = ZenroVo = = = =");

        // NOTE: Setting windows application = true changes the name of the default data directory
        var options = new CommandLineOptions() { WindowsApplication = true };

        try
        {
            options.ParseArgs(args, typeof(mireza.Migration.Core.Configuration));

            // Assigned before Run so the exception handlers can use it as the dialog owner.
            mainForm = new MigrationContext(options);
            Application.Run(mainForm);
            mainForm.BringToFront();
        }
        catch (Exception ex)
        {
            // Startup failures land here, including parsing errors; the message includes one level
            // of inner exception.
            StringBuilder message = new StringBuilder();
            message.AppendLine("The following exception occurred: " + ex.Message);
            message.AppendLine(ex.StackTrace);
            if (ex.InnerException != null)
            {
                message.AppendLine();
                message.AppendLine("Related: " + ex.InnerException.Message);
                message.AppendLine(ex.InnerException.StackTrace);
            }

            MessageBox.Show(message.ToString(), "ZenroVo", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Null until RunApplication creates the form; both exception handlers read it.
    /// </summary>
    private static MigrationContext mainForm;

    private static readonly Logger Logger = LogManager.GetLogger("ZenroVo");

}
