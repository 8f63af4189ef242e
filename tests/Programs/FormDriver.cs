using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Tests.Programs
{
    /// <summary>
    /// Runs a driver (a static method <c>string[] M(Assembly program)</c> or <c>string[] M(Assembly program,
    /// string[] arguments)</c> of a test class) against a WinForms program's own forms and handlers, in a new
    /// application domain whose configuration file is the program's own .config (changed where a test needs
    /// it). Used by the administration console's tests and the desktop console's tests. The tests do not
    /// reference Windows Forms: its types are reached by name.
    /// </summary>
    internal static class FormDriver
    {
        /// <summary>
        /// Runs the driver on an STA thread of its own that must end within the time limit (a message box
        /// that a form shows on an error would hold it); a timer on that thread answers each modal window
        /// that the program opens (the update dialog, a message box) with OK and keeps what it showed in
        /// dialogs. What the program logs at Warn and above is added to the result ("log: ...").
        /// </summary>
        internal static string[] Run(string exe, Action<XDocument> configure, Type driverType, string driver, string[] arguments, out string[] dialogs, int minutes = 2)
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "run the tests under xvfb-run");
            var config = XDocument.Load(exe + ".config");
            configure?.Invoke(config);
            var configFile = Path.Combine(Path.GetTempPath(), $"program-{Guid.NewGuid():N}.config");
            config.Save(configFile);

            // Both the tests' folder and the program's lie below the solution's root: the domain
            // probes the tests' assemblies first, then the program's own (its stand-ins, the exe).
            var tests = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var program = Path.GetDirectoryName(exe);
            var root = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(program)));
            var setup = new AppDomainSetup
            {
                ApplicationBase = root,
                PrivateBinPath = string.Join(";", Relative(root, tests), Relative(root, program)),
                ConfigurationFile = configFile,
            };
            var domain = AppDomain.CreateDomain("program-" + driver, null, setup);
            try
            {
                domain.SetData("exe", exe);
                domain.SetData("driverType", driverType.AssemblyQualifiedName);
                domain.SetData("driver", driver);
                domain.SetData("arguments", arguments ?? new string[0]);
                domain.SetData("minutes", minutes);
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

        /// <summary>Set by a driver (in the program's domain): fills and answers a modal window itself when it
        /// returns true (e.g. types into a dialog and clicks its OK button); otherwise the window is answered with OK.</summary>
        internal static Func<object, bool> AnswerDialog;

        private static string Relative(string root, string folder) => folder.Substring(root.Length + 1);

        private static void RunDriver()
        {
            var domain = AppDomain.CurrentDomain;
            var program = Assembly.LoadFrom((string)domain.GetData("exe"));
            var driver = Type.GetType((string)domain.GetData("driverType"), true).GetMethod((string)domain.GetData("driver"), BindingFlags.NonPublic | BindingFlags.Static);
            var arguments = (string[])domain.GetData("arguments");
            // What the program logs (its errors come with the exception) goes into the failure text.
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
                var timer = (IDisposable)Activator.CreateInstance(WinForms(program, "Timer"));
                try
                {
                    timer.GetType().GetProperty("Interval").SetValue(timer, 500);
                    timer.GetType().GetEvent("Tick").AddEventHandler(timer, new EventHandler((s, e) =>
                    {
                        foreach (var dialog in OpenForms(program).Where(f => (bool)Property(f, "Modal") && (bool)Property(f, "Visible")))
                        {
                            if (answered.Contains(dialog)) continue;
                            answered.Add(dialog);
                            var type = dialog.GetType();
                            var shown = type.FullName == "mireza.Common.UI.UpdateForm"
                                ? $"{Property(Field(dialog, "_labelNewVersion"), "Text")}|{Property(Property(dialog, "LabelStatus"), "Text")}"
                                : $"{Property(dialog, "Text")}|{type.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog)}";
                            dialogs.Add(type.Name + ": " + shown);
                            if (AnswerDialog?.Invoke(dialog) == true) continue;
                            type.GetProperty("DialogResult").SetValue(dialog, Enum.Parse(WinForms(program, "DialogResult"), "OK"));
                        }
                    }));
                    Call(timer, "Start");
                    result = (string[])driver.Invoke(null, driver.GetParameters().Length == 2 ? new object[] { program, arguments } : new object[] { program });
                }
                catch (Exception exception) { error = (exception.InnerException ?? exception).ToString(); }
                finally { timer.Dispose(); }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes((int)domain.GetData("minutes"))))
                error = "the program's handler did not return";
            // The program's gRPC channels (e.g. the administration console's GrpcServiceExecuter) end
            // here, so that no gRPC thread of this domain outlives the test.
            global::Grpc.Core.GrpcEnvironment.ShutdownChannelsAsync().Wait(TimeSpan.FromSeconds(30));
            if (error != null)
                error += "\n" + string.Join("\n", dialogs) + "\n" + string.Join("\n", log.Logs);
            else
                result = result.Concat(log.Logs.Select(line => "log: " + line)).ToArray();
            domain.SetData("result", result);
            domain.SetData("dialogs", dialogs.ToArray());
            domain.SetData("error", error);
        }

        /// <summary>
        /// A stand-in for the maker's latest-version page on 127.0.0.1: answers every request with the
        /// version (text/plain) and keeps the asked paths. Its address ends in /latest-version.
        /// </summary>
        internal static HttpListener LatestVersionStandIn(string version, List<string> asked, out string url)
        {
            var listener = new HttpListener();
            var port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    lock (asked) asked.Add(context.Request.Url.AbsolutePath);
                    var body = System.Text.Encoding.ASCII.GetBytes(version);
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            url = $"http://127.0.0.1:{port}/latest-version";
            return listener;
        }

        internal static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        internal static Type WinForms(Assembly program, string name) =>
            Type.GetType($"System.Windows.Forms.{name}, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true);

        internal static IEnumerable<object> OpenForms(Assembly program) =>
            ((System.Collections.IEnumerable)WinForms(program, "Application").GetProperty("OpenForms").GetValue(null)).Cast<object>().ToList();

        /// <summary>Lets the driver's thread handle its window messages (the forms' Invoke calls) for a while.</summary>
        internal static void DoEvents(Assembly program, int milliseconds)
        {
            WinForms(program, "Application").GetMethod("DoEvents").Invoke(null, null);
            Thread.Sleep(milliseconds);
        }

        internal static object Call(object target, string method, params object[] arguments)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                                .Where(m => m.Name == method && m.GetParameters().Length == arguments.Length).ToList();
                if (found.Count > 0)
                    return found.Single().Invoke(target, arguments);
            }
            throw new MissingMethodException(target.GetType().FullName, method);
        }

        /// <summary>A field of the object's class or of a class it derives from.</summary>
        internal static object Field(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (found != null)
                    return found.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().FullName, field);
        }

        internal static object Property(object target, string property) => target.GetType().GetProperty(property).GetValue(target);
    }
}
