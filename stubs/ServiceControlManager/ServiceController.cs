// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController), which
// Mono does not implement. The installed services are the table services/services.json under the
// stand-in data folder ({"service name": "path of its program"}, the ImagePath of the Windows service
// database). Start runs that program from its folder in its console mode (mono PROGRAM --console);
// the service is Running once it asks for Enter to stop (its start is done), and Stop sends that
// Enter. A service runs as a child of the program that started it and ends with it (its input
// closes); its output goes to services/NAME.log in the same folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using StandIns;

namespace ServiceControlManager
{
    public sealed class ServiceController : IDisposable
    {
        private const string TableName = "services/services.json";
        private static readonly Dictionary<string, Service> Started = new Dictionary<string, Service>(StringComparer.OrdinalIgnoreCase);

        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                ImagePath();
                lock (Started)
                    return Started.TryGetValue(_name, out var service) ? service.Status : ServiceControllerStatus.Stopped;
            }
        }

        public bool CanStop => Status == ServiceControllerStatus.Running;

        public void Start()
        {
            var program = ImagePath();
            lock (Started)
            {
                if (Started.TryGetValue(_name, out var service) && service.Status != ServiceControllerStatus.Stopped)
                    throw new InvalidOperationException($"An instance of the service {_name} is already running.");
                Started[_name] = new Service(program, Path.Combine(StandInStore.Folder, "services", _name + ".log"));
            }
        }

        public void Stop()
        {
            Service service;
            lock (Started)
            {
                if (!Started.TryGetValue(_name, out service) || service.Status == ServiceControllerStatus.Stopped)
                    throw new InvalidOperationException($"The service {_name} has not been started.");
            }
            service.Stop();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                    throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }

        private string ImagePath()
        {
            foreach (var service in StandInStore.Load<Dictionary<string, string>>(TableName))
            {
                if (string.Equals(service.Key, _name, StringComparison.OrdinalIgnoreCase))
                    return service.Value;
            }
            throw new InvalidOperationException($"Service {_name} was not found on computer '.'.");
        }

        /// <summary>One run of a service's program in its console mode.</summary>
        private sealed class Service
        {
            private readonly Process _process;
            private volatile bool _up;
            private volatile bool _stopping;

            public Service(string program, string log)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(log));
                _process = new Process
                {
                    StartInfo = new ProcessStartInfo("mono", $"\"{program}\" --console")
                    {
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        WorkingDirectory = Path.GetDirectoryName(program)
                    }
                };
                DataReceivedEventHandler output = (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (this) File.AppendAllText(log, e.Data + Environment.NewLine);
                    if (e.Data.StartsWith("Press Enter", StringComparison.Ordinal)) _up = true;
                };
                _process.OutputDataReceived += output;
                _process.ErrorDataReceived += output;
                _process.Start();
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            public ServiceControllerStatus Status =>
                _process.HasExited ? ServiceControllerStatus.Stopped
                : _stopping ? ServiceControllerStatus.StopPending
                : _up ? ServiceControllerStatus.Running
                : ServiceControllerStatus.StartPending;

            public void Stop()
            {
                _stopping = true;
                _process.StandardInput.WriteLine();
                _process.StandardInput.Flush();
            }
        }
    }
}
