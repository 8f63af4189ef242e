/*
 * Keeps the GUI to one running instance through a named mutex: the process that gets the mutex
 * sets its working directory, parses the command line into AppSettings and runs MainForm, while
 * any other calls ApplicationExtensions.ShowThis and exits.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using mireza.Common;
using mireza.Common.UI;

static class Launcher
{
    private static readonly Mutex _singleInstanceMutex = new Mutex(true, "{FA342AC0-FAA3-4580-BCE4-0469228BC968}");

    /// <summary>
    /// Egyetlen példányt kiváltó indítási pont
    /// </summary>
    [STAThread]
    static void Main(string[] arguments)
    {
        // A zero timeout makes this check return at once instead of waiting for the running
        // instance to close.
        var gotMutex = _singleInstanceMutex.WaitOne(TimeSpan.Zero, true);

        if (gotMutex)
        {
            // Relative paths then resolve against the executable's folder, not the folder it was
            // launched from.
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);

            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // process the parameters
            var parser = new AppSettings();
            parser.ParseArgs(arguments);
                            
            Application.Run(new MainForm(parser));

            // Released only after Run returns, so the mutex stays held while the form is open.
            _singleInstanceMutex.ReleaseMutex();
        }
        else
        {
            ApplicationExtensions.ShowThis();
        }
    }

    static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
    {
        // The message box is shown only when the exception does not end the process.
        if (!e.IsTerminating)
        {
            MessageBox.Show("Unhandled exception has occurred: " + e.ExceptionObject, "ERROR");
        }
    }
}
