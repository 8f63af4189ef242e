// Stand-in for the Burn engine (WixToolset.BootstrapperApplicationApi), which can't run here. It runs
// detect, plan and apply one after another on its own thread, as Burn does, and raises their events
// in Burn's order: DetectRelatedBundle, DetectPackageComplete, DetectComplete; PlanRelatedBundle,
// PlanComplete; Progress (per package), Error, ApplyComplete. "Installing" records the bundle's
// version and its packages in registration.txt in a folder on this machine: the variable or
// environment variable WIX_STANDIN_DIR, else <LocalApplicationData>/WixBurnStandIn/<bundle name>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WixToolset.BootstrapperApplicationApi
{
    internal class Engine : IEngine
    {
        private const int E_INSTALLUSEREXIT = unchecked((int)0x800704C7);
        private const int E_FAIL = unchecked((int)0x80004005);

        private readonly BootstrapperApplication _application;
        private readonly BootstrapperApplicationData _data;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _sync = new object();
        private Task _queue = Task.FromResult(0);
        private LaunchAction _plannedAction = LaunchAction.Unknown;
        private readonly List<string> _relatedBundlesToRemove = new List<string>();

        public Engine(BootstrapperApplication application, IBootstrapperCommand command)
        {
            _application = application;
            _data = new BootstrapperApplicationData();
            var version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
            _variables["WixBundleName"] = _data.Bundle.Name;
            _variables["WixBundleVersion"] = version.ToString();
            _variables["WixBundleAction"] = command.Action.ToString();
            _variables["x64"] = Environment.Is64BitOperatingSystem.ToString();
            _variables["InstallFolder"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), _data.Bundle.Name);
            _variables["WIX_STANDIN_DIR"] = Environment.GetEnvironmentVariable("WIX_STANDIN_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WixBurnStandIn", _data.Bundle.Name);
            _variables["WixBundleLog"] = Path.Combine(Path.GetTempPath(), $"{_data.Bundle.Name}_{DateTime.Now:yyyyMMddHHmmss}.log");
            // Command-line NAME=value pairs set bundle variables, as Burn does.
            foreach (var pair in command.ParseCommandLine().Variables)
            {
                _variables[pair.Key] = pair.Value;
            }
            if (!_data.ManifestFound)
            {
                Log(LogLevel.Standard, $"No {BootstrapperApplicationData.ManifestFileName} beside the application: the bundle has no packages.");
            }
        }

        private string StoreFolder => GetVariableString("WIX_STANDIN_DIR");
        private string RegistrationFile => Path.Combine(StoreFolder, "registration.txt");

        public void Log(LogLevel level, string message)
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {(level == LogLevel.Error ? "e" : "i")}: {message}{Environment.NewLine}";
            lock (_sync)
            {
                try
                {
                    File.AppendAllText(GetVariableString("WixBundleLog"), line);
                }
                catch (IOException)
                {
                    Console.Error.Write(line);
                }
            }
        }

        public string GetVariableString(string name)
        {
            lock (_sync)
            {
                return _variables.TryGetValue(name, out var value) ? value : string.Empty;
            }
        }

        public void SetVariableString(string name, string value, bool formatted)
        {
            lock (_sync)
            {
                _variables[name] = value ?? string.Empty;
            }
        }

        /// <summary>Replaces each [Name] with the variable's value, as Burn's formatting does.</summary>
        public string FormatString(string format)
        {
            return Regex.Replace(format ?? string.Empty, @"\[([A-Za-z_][A-Za-z0-9_.]*)\]", m => GetVariableString(m.Groups[1].Value));
        }

        public void Detect() => Enqueue(DetectInternal);

        public void Plan(LaunchAction action, BundleScope scope) => Enqueue(() => PlanInternal(action));

        public void Apply(IntPtr hwndParent) => Enqueue(ApplyInternal);

        public void Quit(int exitCode)
        {
            Log(LogLevel.Standard, $"Quit, exit code {exitCode}.");
            ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }

        /// <summary>Waits until the phases asked for so far have run.</summary>
        public void WaitForIdle()
        {
            Task queue;
            lock (_sync)
            {
                queue = _queue;
            }
            queue.Wait();
        }

        private void Enqueue(Action phase)
        {
            lock (_sync)
            {
                _queue = _queue.ContinueWith(_ =>
                {
                    try
                    {
                        phase();
                    }
                    catch (Exception ex)
                    {
                        Log(LogLevel.Error, $"Engine phase failed: {ex}");
                    }
                }, TaskScheduler.Default);
            }
        }

        private Registration ReadRegistration()
        {
            var registration = new Registration();
            if (!File.Exists(RegistrationFile))
            {
                return registration;
            }
            foreach (var line in File.ReadAllLines(RegistrationFile))
            {
                var eq = line.IndexOf('=');
                if (eq <= 0) continue;
                var key = line.Substring(0, eq);
                var value = line.Substring(eq + 1);
                if (key == "version") registration.Version = value;
                else if (key == "package") registration.Packages.Add(value);
            }
            return registration;
        }

        private void DetectInternal()
        {
            var registration = ReadRegistration();
            var thisVersion = GetVariableString("WixBundleVersion");
            Log(LogLevel.Standard, $"Detect begin, registered version: '{registration.Version}', this bundle: {thisVersion}.");
            if (!string.IsNullOrEmpty(registration.Version) && registration.Version != thisVersion)
            {
                _application.OnDetectRelatedBundle(new DetectRelatedBundleEventArgs(BundleCode(registration.Version), registration.Version));
            }
            foreach (var package in _data.Packages)
            {
                var present = registration.Version == thisVersion && registration.Packages.Contains(package, StringComparer.OrdinalIgnoreCase);
                _application.OnDetectPackageComplete(new DetectPackageCompleteEventArgs(package, present ? PackageState.Present : PackageState.Absent));
            }
            _application.OnDetectComplete(new DetectCompleteEventArgs(0));
        }

        private void PlanInternal(LaunchAction action)
        {
            Log(LogLevel.Standard, $"Plan begin, action: {action}.");
            _plannedAction = action;
            _relatedBundlesToRemove.Clear();
            var registration = ReadRegistration();
            if (!string.IsNullOrEmpty(registration.Version) && registration.Version != GetVariableString("WixBundleVersion"))
            {
                var args = new PlanRelatedBundleEventArgs(BundleCode(registration.Version), action == LaunchAction.Install ? RequestState.Absent : RequestState.None);
                _application.OnPlanRelatedBundle(args);
                if (args.State == RequestState.Absent)
                {
                    _relatedBundlesToRemove.Add(args.BundleCode);
                }
            }
            _application.OnPlanComplete(new PlanCompleteEventArgs(0));
        }

        private void ApplyInternal()
        {
            Log(LogLevel.Standard, $"Apply begin, action: {_plannedAction}.");
            var status = 0;
            var packages = _data.Packages;
            var done = new List<string>();
            try
            {
                if (_plannedAction == LaunchAction.Unknown || _plannedAction == LaunchAction.Help)
                {
                    throw new InvalidOperationException($"Nothing planned to apply ({_plannedAction}).");
                }
                for (var i = 0; i < packages.Count; i++)
                {
                    var progress = new ProgressEventArgs(packages[i], 100, (i + 1) * 100 / packages.Count);
                    _application.OnProgress(progress);
                    if (progress.Cancel)
                    {
                        status = E_INSTALLUSEREXIT;
                        Log(LogLevel.Standard, "Apply cancelled by the application.");
                        break;
                    }
                    done.Add(packages[i]);
                }
                if (status == 0 && packages.Count == 0)
                {
                    var progress = new ProgressEventArgs(string.Empty, 100, 100);
                    _application.OnProgress(progress);
                    status = progress.Cancel ? E_INSTALLUSEREXIT : 0;
                }
                if (status == 0)
                {
                    WriteRegistration(done);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                status = E_FAIL;
                Log(LogLevel.Error, ex.Message);
                _application.OnError(new ErrorEventArgs(packages.Skip(done.Count).FirstOrDefault() ?? string.Empty, status, ex.Message));
            }
            _application.OnApplyComplete(new ApplyCompleteEventArgs(status));
        }

        private void WriteRegistration(List<string> packages)
        {
            if (_plannedAction == LaunchAction.Uninstall)
            {
                if (File.Exists(RegistrationFile)) File.Delete(RegistrationFile);
                Log(LogLevel.Standard, "Bundle unregistered.");
                return;
            }
            foreach (var code in _relatedBundlesToRemove)
            {
                Log(LogLevel.Standard, $"Related bundle {code} removed.");
            }
            Directory.CreateDirectory(StoreFolder);
            var lines = new List<string> { "version=" + GetVariableString("WixBundleVersion") };
            lines.AddRange(packages.Select(p => "package=" + p));
            File.WriteAllLines(RegistrationFile, lines);
            Log(LogLevel.Standard, $"Bundle registered with {packages.Count} package(s).");
        }

        private string BundleCode(string version) => $"{_data.Bundle.Name} {version}";

        private class Registration
        {
            public string Version { get; set; } = string.Empty;
            public List<string> Packages { get; } = new List<string>();
        }
    }
}
