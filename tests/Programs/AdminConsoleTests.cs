using System.Net;
using System.Threading;
using System.Reflection;
using Tests.Data;
using Tests.Service;
using static Tests.Programs.FormDriver;

namespace Tests.Programs
{
    /// <summary>
    /// The administration console's jobs (022 MainForm, ZenroVoServiceManager.exe) driven through the
    /// form's own handlers. The console builds its container from its own .config (the platform
    /// database, the primary service's gRPC client), so each test runs the form in an application
    /// domain of its own whose configuration file is the console's, with the database (and the
    /// update-check address) pointed at what the test started.
    /// </summary>
    public class AdminConsoleTests
    {
        /// <summary>
        /// A1, the service's log: Help > Download Slave Logs (DownloadToolStripMenuItemLogs_Click ->
        /// ServiceControl.RefreshEventLog) lists the event log entries that the started service wrote
        /// (its "... started in" line, source "Zenrovo"). Mono keeps the event log in files where its
        /// MONO_EVENTLOG_TYPE setting points: the service and the console are given the same folder.
        /// </summary>
        [Fact]
        public async Task Administration_console_shows_the_event_log_entries_of_the_started_service()
        {
            var events = Path.Combine(Path.GetTempPath(), $"admin-events-{Guid.NewGuid():N}");
            var eventLog = "local:" + events;
            var database = StatsProcessorTests.NewMainDatabase();
            var previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            try
            {
                using (var service = await MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["MONO_EVENTLOG_TYPE"] = eventLog }))
                {
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", eventLog);
                    var result = InConsole(database.ConnectionString, null, nameof(ShowServiceLog), out var dialogs);
                    Assert.True(dialogs.Length == 0, string.Join("\n", dialogs));
                    Assert.True(result.Any(line => line.StartsWith("Information|") && line.Contains("started in")), string.Join("\n", result) + "\n" + service.Log());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
                try { Directory.Delete(events, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// A2: on the machine that the platform database names as the primary, the console keeps its
        /// "Monitor Slaves" tab (Form1_Load) and the worker list that the tab refreshes
        /// (RefreshListOfSlaveNodes: ISafeServiceCaller.GetConnectedServers over the primary's gRPC
        /// service) shows the started service's secondary: idle, primary, with its version. (The tab's
        /// StartMonitoringSlaves first builds the console's bus, which stays blocked: BusFactory reads
        /// an NServiceBus licence resource that the first commit does not ship.)
        /// </summary>
        [Fact]
        public async Task Administration_console_lists_the_workers_of_the_started_service()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var result = InConsole(database.ConnectionString, null, nameof(ListWorkers), out var dialogs);
                Assert.True(dialogs.Length == 0, string.Join("\n", dialogs));
                Assert.Equal("monitor tab kept", result[0]);
                var rows = result.Skip(1).Where(line => !line.StartsWith("log: ")).ToList();
                Assert.True(rows.Count == 1, string.Join("\n", result) + "\n" + service.Log());
                var row = rows[0];
                Assert.Equal($"{Environment.MachineName}|Idle|primary", string.Join("|", row.Split('|').Take(3)));
                Assert.False(string.IsNullOrEmpty(row.Split('|')[3]), service.Log());
            }
        }

        /// <summary>
        /// A5: Help > Update Check (helpToolStripMenuItem2_Click) asks the address of the console's
        /// ZenroVoLatestVersionUrl setting (here a stand-in on 127.0.0.1 answering a newer version)
        /// and opens the update dialog saying that an update is available.
        /// </summary>
        [Fact]
        public void Administration_console_update_check_reports_a_newer_version()
        {
            var asked = new List<string>();
            var listener = LatestVersionStandIn("99.0.0.0", asked, out var url);
            try
            {
                InConsole(null, url, nameof(CheckUpdates), out var dialogs);
                lock (asked) Assert.Contains("/latest-version", asked);
                Assert.True(dialogs.Length == 1, string.Join("\n", dialogs));
                var shown = dialogs[0];
                Assert.StartsWith("UpdateForm: 99.0.0.0|", shown);
                Assert.Contains("A newer version of", shown);
            }
            finally
            {
                listener.Stop();
                listener.Close();
            }
        }

        /// <summary>
        /// Runs one of the drivers below in a new application domain whose configuration is the
        /// console's own .config with the platform database's connection string and the update-check
        /// address replaced where given; the driver runs on an STA thread of its own and must end
        /// within two minutes (a message box that the form shows on an error would hold it).
        /// </summary>
        private static string[] InConsole(string connectionString, string latestVersionUrl, string driver, out string[] dialogs)
        {
            return FormDriver.Run(ProgramProcess.Find("AdminConsole", "ZenroVoServiceManager.exe"), config =>
            {
                if (connectionString != null)
                    config.Descendants("parameter").Single(p => (string)p.Attribute("name") == "connectionString").SetAttributeValue("value", connectionString);
                if (latestVersionUrl != null)
                    config.Descendants("add").Single(a => (string)a.Attribute("key") == "ZenroVoLatestVersionUrl").SetAttributeValue("value", latestVersionUrl);
            }, typeof(AdminConsoleTests), driver, null, out dialogs);
        }

        private static IDisposable NewMainForm(Assembly console)
        {
            var appSettings = Activator.CreateInstance(console.GetType("AppSettings", true));
            var form = Activator.CreateInstance(console.GetType("MainForm", true), appSettings);
            Property(form, "Handle");
            return (IDisposable)form;
        }

        /// <summary>A2 driver: the form's load, then the worker list refresh until the secondary shows.</summary>
        private static string[] ListWorkers(Assembly console)
        {
            using (var form = NewMainForm(console))
            {
                Call(form, "Form1_Load", form, EventArgs.Empty);
                var kept = (bool)Call(Property(Field(form, "tabControl1"), "TabPages"), "Contains", Field(form, "tabPage2"));
                var rows = (System.Collections.IList)Field(form, "_slavesData");
                for (var attempt = 0; attempt < 30 && rows.Count == 0; attempt++)
                {
                    Call(form, "RefreshListOfSlaveNodes");
                    if (rows.Count == 0) Thread.Sleep(2000);
                }
                return new[] { kept ? "monitor tab kept" : "monitor tab removed" }
                    .Concat(rows.Cast<object>().Select(row => string.Join("|", Property(row, "MachineName"), Property(row, "Status"),
                        (bool)Property(row, "IsPrimaryService") ? "primary" : "secondary", Property(row, "VersionString"))))
                    .ToArray();
            }
        }

        /// <summary>A1 driver: the form's load, then the Download Slave Logs menu item's handler; the rows
        /// of the service page's event log list.</summary>
        private static string[] ShowServiceLog(Assembly console)
        {
            using (var form = NewMainForm(console))
            {
                Call(form, "Form1_Load", form, EventArgs.Empty);
                Call(form, "DownloadToolStripMenuItemLogs_Click", form, EventArgs.Empty);
                var items = (System.Collections.IEnumerable)Property(Field(Field(form, "serviceControl1"), "_listEventLog"), "Items");
                return items.Cast<object>()
                    .Select(item => string.Join("|", ((System.Collections.IEnumerable)Property(item, "SubItems")).Cast<object>().Skip(1).Select(sub => Property(sub, "Text"))))
                    .ToArray();
            }
        }

        /// <summary>A5 driver: the Update Check menu item's handler (the dialog it opens is answered by
        /// RunDriver's timer).</summary>
        private static string[] CheckUpdates(Assembly console)
        {
            using (var form = NewMainForm(console))
            {
                Call(form, "helpToolStripMenuItem2_Click", form, EventArgs.Empty);
                return new string[0];
            }
        }
    }
}
