using System.Net;
using System.Threading;
using System.Reflection;
using Tests.Data;
using Tests.Service;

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
            var listener = new HttpListener();
            var port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var asked = new List<string>();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    lock (asked) asked.Add(context.Request.Url.AbsolutePath);
                    var body = System.Text.Encoding.ASCII.GetBytes("99.0.0.0");
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                InConsole(null, $"http://127.0.0.1:{port}/latest-version", nameof(CheckUpdates), out var dialogs);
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

        private static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Runs one of the drivers below in a new application domain whose configuration is the
        /// console's own .config with the platform database's connection string and the update-check
        /// address replaced where given; the driver runs on an STA thread of its own and must end
        /// within two minutes (a message box that the form shows on an error would hold it).
        /// </summary>
        private static string[] InConsole(string connectionString, string latestVersionUrl, string driver, out string[] dialogs)
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "run the tests under xvfb-run");
            var exe = ProgramProcess.Find("AdminConsole", "ZenroVoServiceManager.exe");
            var config = System.Xml.Linq.XDocument.Load(exe + ".config");
            if (connectionString != null)
                config.Descendants("parameter").Single(p => (string)p.Attribute("name") == "connectionString").SetAttributeValue("value", connectionString);
            if (latestVersionUrl != null)
                config.Descendants("add").Single(a => (string)a.Attribute("key") == "ZenroVoLatestVersionUrl").SetAttributeValue("value", latestVersionUrl);
            var configFile = Path.Combine(Path.GetTempPath(), $"admin-{Guid.NewGuid():N}.config");
            config.Save(configFile);

            // Both the tests' folder and the console's lie below the solution's root: the domain
            // probes the tests' assemblies first, then the console's own (its stand-ins, the exe).
            var tests = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var console = Path.GetDirectoryName(exe);
            var root = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(console)));
            var setup = new AppDomainSetup
            {
                ApplicationBase = root,
                PrivateBinPath = string.Join(";", Relative(root, tests), Relative(root, console)),
                ConfigurationFile = configFile,
            };
            var domain = AppDomain.CreateDomain("admin-console-" + driver, null, setup);
            try
            {
                domain.SetData("exe", exe);
                domain.SetData("driver", driver);
                domain.DoCallBack(RunDriver);
                var error = (string)domain.GetData("error");
                Assert.True(error == null, error);
                dialogs = (string[])domain.GetData("dialogs");
                return (string[])domain.GetData("result");
            }
            finally
            {
                File.Delete(configFile);
            }
        }

        private static string Relative(string root, string folder) => folder.Substring(root.Length + 1);

        /// <summary>In the console's domain: runs the driver on an STA thread, with a time limit. A
        /// timer on that thread answers each modal window that the console opens (its update dialog,
        /// a message box) and keeps what it showed in "dialogs".</summary>
        private static void RunDriver()
        {
            var domain = AppDomain.CurrentDomain;
            var console = Assembly.LoadFrom((string)domain.GetData("exe"));
            var driver = typeof(AdminConsoleTests).GetMethod((string)domain.GetData("driver"), BindingFlags.NonPublic | BindingFlags.Static);
            // What the console logs (its errors come with the exception) goes into the failure text.
            var log = new NLog.Targets.MemoryTarget { Layout = "${level} ${logger} ${message} ${exception:format=tostring}" };
            var logging = new NLog.Config.LoggingConfiguration();
            logging.AddRule(NLog.LogLevel.Warn, NLog.LogLevel.Fatal, log);
            NLog.LogManager.Configuration = logging;
            var dialogs = new List<string>();
            var answered = new HashSet<object>();
            string[] result = null;
            string error = null;
            var thread = new Thread(() =>
            {
                var timer = (IDisposable)Activator.CreateInstance(WinForms(console, "Timer"));
                try
                {
                    timer.GetType().GetProperty("Interval").SetValue(timer, 500);
                    timer.GetType().GetEvent("Tick").AddEventHandler(timer, new EventHandler((s, e) =>
                    {
                        foreach (var dialog in OpenForms(console).Where(f => (bool)Property(f, "Modal") && (bool)Property(f, "Visible")))
                        {
                            if (answered.Contains(dialog)) continue;
                            answered.Add(dialog);
                            var type = dialog.GetType();
                            var shown = type.FullName == "mireza.Common.UI.UpdateForm"
                                ? $"{Property(Field(dialog, "_labelNewVersion"), "Text")}|{Property(Property(dialog, "LabelStatus"), "Text")}"
                                : $"{Property(dialog, "Text")}|{type.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog)}";
                            dialogs.Add(type.Name + ": " + shown);
                            type.GetProperty("DialogResult").SetValue(dialog, Enum.Parse(WinForms(console, "DialogResult"), "OK"));
                        }
                    }));
                    Call(timer, "Start");
                    result = (string[])driver.Invoke(null, new object[] { console });
                }
                catch (Exception exception) { error = (exception.InnerException ?? exception).ToString(); }
                finally { timer.Dispose(); }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes(2)))
                error = "the console's handler did not return";
            // The console's gRPC channels (its container's GrpcServiceExecuter) end here, so that no
            // gRPC thread of this domain outlives the test.
            global::Grpc.Core.GrpcEnvironment.ShutdownChannelsAsync().Wait(TimeSpan.FromSeconds(30));
            if (error != null)
                error += "\n" + string.Join("\n", dialogs) + "\n" + string.Join("\n", log.Logs);
            else
                result = result.Concat(log.Logs.Select(line => "log: " + line)).ToArray();
            domain.SetData("result", result);
            domain.SetData("dialogs", dialogs.ToArray());
            domain.SetData("error", error);
        }

        // The tests do not reference Windows Forms: its types are reached through the console's.
        private static Type WinForms(Assembly console, string name)
        {
            var form = console.GetType("MainForm", true);
            while (form.FullName != "System.Windows.Forms.Form")
                form = form.BaseType;
            return form.Assembly.GetType("System.Windows.Forms." + name, true);
        }

        private static IEnumerable<object> OpenForms(Assembly console) =>
            ((System.Collections.IEnumerable)WinForms(console, "Application").GetProperty("OpenForms").GetValue(null)).Cast<object>().ToList();

        private static string OpenWindows(Assembly console) => string.Join(" / ", OpenForms(console).Select(f => Property(f, "Text")));

        private static IDisposable NewMainForm(Assembly console)
        {
            var appSettings = Activator.CreateInstance(console.GetType("AppSettings", true));
            var form = Activator.CreateInstance(console.GetType("MainForm", true), appSettings);
            Property(form, "Handle");
            return (IDisposable)form;
        }

        private static object Call(object target, string method, params object[] arguments) =>
            target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                  .Single(m => m.Name == method && m.GetParameters().Length == arguments.Length)
                  .Invoke(target, arguments);

        private static object Field(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        private static object Property(object target, string property) => target.GetType().GetProperty(property).GetValue(target);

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
