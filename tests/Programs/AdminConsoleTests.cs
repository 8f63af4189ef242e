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
        /// A1, start and stop: with the migration service installed (in the service control manager's
        /// table, here its stand-in's: ZenroVo is the service program in a folder of its own, pointed
        /// at a fresh platform database), the service page shows it stopped; its Start button
        /// (ServiceControl.StartService) brings it up: the status line says Running, and the registry
        /// row names this machine with a fresh heartbeat; Stop ends it (its primary's port closes) and
        /// the status line says Stopped.
        /// </summary>
        [Fact]
        public void Administration_console_starts_and_stops_the_migration_service()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var run = Path.Combine(Path.GetTempPath(), $"admin-svc-{Guid.NewGuid():N}");
            var exe = ProgramProcess.Find("MigrationService", "MelveVia.MigrationService.exe");
            Directory.CreateDirectory(Path.Combine(run, "standin", "services"));
            try
            {
                using (var copy = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cp", $"-rs \"{Path.GetDirectoryName(exe)}\" \"{run}/service\"") { UseShellExecute = false }))
                    copy.WaitForExit();
                var settings = Path.Combine(run, "service", "connection.postgres.json");
                var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(settings));
                json["components"][0]["parameters"]["connectionString"] = database.ConnectionString;
                File.Delete(settings); // a link to the built file
                File.WriteAllText(settings, json.ToString());
                File.WriteAllText(Path.Combine(run, "standin", "services", "services.json"),
                    new Newtonsoft.Json.Linq.JObject { ["ZenroVo"] = Path.Combine(run, "service", Path.GetFileName(exe)) }.ToString());

                var result = InConsole(database.ConnectionString, null, nameof(StartAndStopService), out var dialogs, Path.Combine(run, "standin"));
                var log = Path.Combine(run, "standin", "services", "ZenroVo.log");
                var text = string.Join("\n", result) + "\n" + string.Join("\n", dialogs) + "\n" + (File.Exists(log) ? File.ReadAllText(log) : "");
                Assert.True(dialogs.Length == 0, text);
                Assert.True(result.Take(5).SequenceEqual(new[]
                {
                    "Service 'ZenroVo': Stopped|start True|stop False",
                    "Service 'ZenroVo': Running|start False|stop True",
                    $"registry {Environment.MachineName}|heartbeat True",
                    "Service 'ZenroVo': Stopped|start True|stop False",
                    "primary port closed True",
                }), text);
            }
            finally
            {
                try { Directory.Delete(run, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// A2: on the machine that the platform database names as the primary, the console keeps its
        /// "Monitor Slaves" tab (Form1_Load); selecting it (StartMonitoringSlaves) builds the console's
        /// bus (BusFactory: the engine's resource set holds no NServiceBus licence, so it runs
        /// unlicensed) and polls the worker list (RefreshListOfSlaveNodes:
        /// ISafeServiceCaller.GetConnectedServers over the primary's gRPC service), which shows the
        /// started service's secondary: idle, primary, with its version, and its status icon painted
        /// with the idle tooltip. A3: the row's "Download logs" link (dgvSlavesList_CellContentClick)
        /// opens the log window (LogExportForm), whose button, with its first entry (all logs) and a file
        /// chosen in the save dialog, downloads the worker's logs from its service over gRPC (the
        /// results-and-logs service): the file is a zip of the service's log, and the window reports
        /// completion, not an error.
        /// </summary>
        [Fact]
        public async Task Administration_console_lists_the_workers_of_the_started_service_and_downloads_their_logs()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var result = InConsole(database.ConnectionString, null, nameof(ListWorkers), out var dialogs);
                var shown = string.Join("\n", dialogs.Concat(result)) + "\n" + service.Log();
                Assert.Equal("monitor tab kept", result[0]);
                var rows = result.Skip(1).Where(line => !line.StartsWith("log: ") && !line.StartsWith("logs: ")).ToList();
                Assert.True(rows.Count == 1, string.Join("\n", result) + "\n" + service.Log());
                var row = rows[0].Split('|');
                Assert.Equal($"{Environment.MachineName}|Idle|primary", string.Join("|", row.Take(3)));
                Assert.False(string.IsNullOrEmpty(row[3]), service.Log());
                Assert.Equal("Idle: the worker runs no migration.", row[4]);
                Assert.True(dialogs.Length == 3 && dialogs[0] == "LogExportForm: Value1Of0|" && dialogs[1].StartsWith("DialogForm: ")
                    && dialogs[2].StartsWith("MessageBoxForm: ") && !dialogs[2].Contains("|Value8Of13"), shown);
                Assert.True(result.Contains("logs: MigrationService_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"), shown);
            }
        }

        /// <summary>
        /// A4: a worker of an older version (the heartbeat that a secondary on this machine's other
        /// name, localhost, sends to the started primary) makes the monitor tab's "Show All Slaves"
        /// button open the "Configure WinRm" window (UpdateForm), whose load reads the installer
        /// address from the platform database's global settings (GlobalSettings with the database
        /// provider). The upgrade behind it runs PowerShell remoting, which is not here.
        /// </summary>
        [Fact]
        public async Task Administration_console_opens_the_upgrade_window_for_an_outdated_worker()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                await new PoweredBy.MigrationInterface.Grpc.EventsPublisher(new MelveVia.Grpc.Clients.GrpcClientsFactory()).PublishSecondaryServiceHeartbeat(new MelveVia.Grpc.Common.Models.Events.HeartbeatEventArgs
                {
                    HostName = "localhost", VmName = "localhost", MaxUsers = 1, SessionId = Guid.NewGuid(), Version = "0.9.0.0",
                    State = new Dictionary<string, List<MelveVia.Grpc.Common.Models.SecondaryServiceProcessingItem>>()
                });
                var result = InConsole(database.ConnectionString, null, nameof(UpgradeWorkers), out var dialogs);
                Assert.True(dialogs.SequenceEqual(new[] { "UpdateForm: Configure WinRm|" }), string.Join("\n", dialogs.Concat(result)) + "\n" + service.Log());
                Assert.Equal(new[] { "localhost" }, result.Where(line => !line.StartsWith("log: ")));
            }
        }

        /// <summary>
        /// A5: Help > Update Check (helpToolStripMenuItem2_Click) asks the address of the console's
        /// ZenroVoLatestVersionUrl setting (here a stand-in on 127.0.0.1 answering a newer version)
        /// and opens the update dialog saying that an update is available; Help > About
        /// (aboutZenroVoToolStripMenuItem_Click) then opens the about window.
        /// </summary>
        [Fact]
        public void Administration_console_update_check_reports_a_newer_version_and_about_opens()
        {
            var asked = new List<string>();
            var listener = LatestVersionStandIn("99.0.0.0", asked, out var url);
            try
            {
                InConsole(null, url, nameof(CheckUpdates), out var dialogs);
                lock (asked) Assert.Contains("/latest-version", asked);
                Assert.True(dialogs.Length == 2, string.Join("\n", dialogs));
                var shown = dialogs[0];
                Assert.StartsWith("UpdateForm: 99.0.0.0|", shown);
                Assert.Contains("A newer version of", shown);
                Assert.Equal("AboutBox: About|", dialogs[1]);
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
        private static string[] InConsole(string connectionString, string latestVersionUrl, string driver, out string[] dialogs, string standInData = null)
        {
            return FormDriver.Run(ProgramProcess.Find("AdminConsole", "ZenroVoServiceManager.exe"), config =>
            {
                if (connectionString != null)
                    config.Descendants("parameter").Single(p => (string)p.Attribute("name") == "connectionString").SetAttributeValue("value", connectionString);
                if (latestVersionUrl != null)
                    config.Descendants("add").Single(a => (string)a.Attribute("key") == "ZenroVoLatestVersionUrl").SetAttributeValue("value", latestVersionUrl);
                if (standInData != null)
                    config.Descendants("appSettings").Single().Add(new System.Xml.Linq.XElement("add", new System.Xml.Linq.XAttribute("key", "StandInDataFolder"), new System.Xml.Linq.XAttribute("value", standInData)));
            }, typeof(AdminConsoleTests), driver, new[] { connectionString }, out dialogs);
        }

        private static IDisposable NewMainForm(Assembly console)
        {
            var appSettings = Activator.CreateInstance(console.GetType("AppSettings", true));
            var form = Activator.CreateInstance(console.GetType("MainForm", true), appSettings);
            Property(form, "Handle");
            return (IDisposable)form;
        }

        /// <summary>A2 driver: the form's load, shown, then its "Monitor Slaves" tab selected until the
        /// secondary shows and its row is painted (the status cell's tooltip). A3: then the first row's
        /// "Download logs" link; "logs: " with the entries of the zip that the log window wrote.</summary>
        private static string[] ListWorkers(Assembly console)
        {
            using (var form = NewMainForm(console))
            {
                var kept = OpenMonitorTab(console, form, 1);
                var grid = Field(form, "dgvSlavesList");
                var rows = (System.Collections.IList)Field(form, "_slavesData");
                var lines = new[] { kept ? "monitor tab kept" : "monitor tab removed" }
                    .Concat(rows.Cast<object>().Select((row, index) => string.Join("|", Property(row, "MachineName"), Property(row, "Status"),
                        (bool)Property(row, "IsPrimaryService") ? "primary" : "secondary", Property(row, "VersionString"),
                        StatusTooltip(grid, index))))
                    .ToList();
                var file = Path.Combine(Path.GetTempPath(), $"a3-logs-{Guid.NewGuid():N}.zip");
                try
                {
                    AnswerDialog = dialog => DownloadLogs(console, dialog, file);
                    var columns = Property(grid, "Columns");
                    var column = Property(columns.GetType().GetProperty("Item", new[] { typeof(string) }).GetValue(columns, new object[] { "Column_ZenroVoLog" }), "Index");
                    Call(form, "dgvSlavesList_CellContentClick", grid, Activator.CreateInstance(WinForms(console, "DataGridViewCellEventArgs"), column, 0));
                    if (File.Exists(file) && new FileInfo(file).Length > 0)
                        using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(file))
                            lines.AddRange(zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(entry => "logs: " + entry.Name));
                }
                finally
                {
                    AnswerDialog = null;
                    File.Delete(file);
                }
                return lines.ToArray();
            }
        }

        /// <summary>A3: answers the log window by clicking its download button (with the first log entry
        /// selected) and closes it once its progress picture is hidden again (the download ended); answers the
        /// save dialog with the file, typed into its file name box and saved.</summary>
        private static bool DownloadLogs(Assembly console, object dialog, string file)
        {
            if (dialog.GetType().Name == "LogExportForm")
            {
                var progress = Field(dialog, "progress");
                progress.GetType().GetEvent("VisibleChanged").AddEventHandler(progress, new EventHandler((s, e) =>
                {
                    if (!(bool)Property(progress, "Visible"))
                        dialog.GetType().GetProperty("DialogResult").SetValue(dialog, Enum.Parse(WinForms(console, "DialogResult"), "OK"));
                }));
                Call(dialog, "BeginInvoke", new Action(() => Call(Field(dialog, "btnDownload"), "OnClick", EventArgs.Empty)));
                return true;
            }
            if (dialog.GetType().Name != "DialogForm") return false;
            var controls = Controls(dialog).ToList();
            var name = controls.Single(c => c.GetType() == WinForms(console, "ComboBox") && Property(c, "DropDownStyle").ToString() == "DropDown");
            name.GetType().GetProperty("Text").SetValue(name, file);
            Call(controls.Single(c => c.GetType() == WinForms(console, "Button") && (string)Property(c, "Text") == "Save"), "PerformClick");
            return true;
        }

        /// <summary>A window's controls and theirs.</summary>
        private static IEnumerable<object> Controls(object parent) =>
            ((System.Collections.IEnumerable)Property(parent, "Controls")).Cast<object>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>A4 driver: the monitor tab until both workers show, then its "Show All Slaves" button
        /// (the window it opens is answered by RunDriver's timer); the workers it found outdated.</summary>
        private static string[] UpgradeWorkers(Assembly console)
        {
            using (var form = NewMainForm(console))
            {
                OpenMonitorTab(console, form, 2);
                var button = Field(form, "btnShowAllSlaves");
                if (!(bool)Property(button, "Enabled")) return new[] { "Show All Slaves disabled" };
                Call(button, "OnClick", EventArgs.Empty);
                return ((IEnumerable<object>)Call(form, "GetOutdatdSlaveItems")).Select(row => (string)Property(row, "MachineName")).ToArray();
            }
        }

        /// <summary>The form's load, shown, then its "Monitor Slaves" tab selected (as a click on it does)
        /// until the grid holds the given number of workers and is painted; the tab is left again (its
        /// polling stops). Returns whether the load kept the tab.</summary>
        private static bool OpenMonitorTab(Assembly console, object form, int workers)
        {
            Call(form, "Form1_Load", form, EventArgs.Empty);
            var tabs = Field(form, "tabControl1");
            var kept = (bool)Call(Property(tabs, "TabPages"), "Contains", Field(form, "tabPage2"));
            Call(form, "Show");
            tabs.GetType().GetProperty("SelectedTab").SetValue(tabs, Field(form, "tabPage2"));
            var rows = (System.Collections.IList)Field(form, "_slavesData");
            for (var attempt = 0; attempt < 60 && rows.Count < workers; attempt++)
                DoEvents(console, 1000);
            Call(Field(form, "dgvSlavesList"), "Refresh");
            DoEvents(console, 1000);
            tabs.GetType().GetProperty("SelectedIndex").SetValue(tabs, 0);
            return kept;
        }

        /// <summary>The tooltip of a row's status cell, which the grid sets when it paints the cell's icon.</summary>
        private static object StatusTooltip(object grid, int row)
        {
            var cells = Property(Call(Property(grid, "Rows"), "get_Item", row), "Cells");
            var cell = cells.GetType().GetProperty("Item", new[] { typeof(string) }).GetValue(cells, new object[] { "SlaveStatus" });
            return Property(cell, "ToolTipText");
        }

        /// <summary>A1 driver: the form's load, then the service page's Start and Stop buttons; the status
        /// line and buttons after each, the registry row and its heartbeat while the service runs, and
        /// whether the primary's port is closed after Stop.</summary>
        private static string[] StartAndStopService(Assembly console, string[] arguments)
        {
            using (var form = NewMainForm(console))
            {
                Call(form, "Form1_Load", form, EventArgs.Empty);
                var page = Field(form, "serviceControl1");
                string State() => $"{Property(Field(page, "_labelStatus"), "Text")}|start {Property(Field(page, "_buttonStart"), "Enabled")}|stop {Property(Field(page, "_buttonStop"), "Enabled")}";
                var lines = new List<string> { State() };
                try
                {
                    Call(Field(page, "_buttonStart"), "OnClick", EventArgs.Empty);
                    lines.Add(State());
                    var registry = new PoweredBy.DataAccess.PostgreRepositories.MasterRegistryRepositoryPostgre(new PoweredBy.DataAccess.PostgreConnectionFactory(arguments[0]),
                        new mireza.Common.RetryExecuterBase(new mireza.Common.RetryExecuterManualConfiguration(0, 100, 1000))).Get();
                    lines.Add($"registry {registry?.MasterEndpoint}|heartbeat {DateTime.UtcNow - registry?.Timestamp < TimeSpan.FromMinutes(1)}");
                }
                finally
                {
                    Call(Field(page, "_buttonStop"), "OnClick", EventArgs.Empty);
                }
                lines.Add(State());
                try
                {
                    using (new System.Net.Sockets.TcpClient("127.0.0.1", 5001)) lines.Add("primary port closed False");
                }
                catch (System.Net.Sockets.SocketException)
                {
                    lines.Add("primary port closed True");
                }
                return lines.ToArray();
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

        /// <summary>A5 driver: the Update Check menu item's handler, then the About item's (the dialogs they
        /// open are answered by RunDriver's timer).</summary>
        private static string[] CheckUpdates(Assembly console)
        {
            using (var form = NewMainForm(console))
            {
                Call(form, "helpToolStripMenuItem2_Click", form, EventArgs.Empty);
                Call(form, "aboutZenroVoToolStripMenuItem_Click", form, EventArgs.Empty);
                return new string[0];
            }
        }
    }
}
