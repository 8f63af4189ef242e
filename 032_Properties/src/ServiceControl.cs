using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace PoweredBy.MigrationService.Manager.UI
{
    /// <summary>
    /// Service page of the administration console: the migration service's state with start, stop
    /// and restart, its settings (ServiceSettings, saved into the service's .config file) and its
    /// event log entries. The service control manager and the event log are Windows parts; where
    /// a call fails (no such service, no event log on this system) the page says so in its status
    /// line and stays usable.
    /// </summary>
    public class ServiceControl : UserControl
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan _serviceWaitTimeout = TimeSpan.FromSeconds(60);
        private const int MaxEventLogEntries = 500;

        private readonly Label _labelStatus = new Label();
        private readonly Button _buttonStart = new Button();
        private readonly Button _buttonStop = new Button();
        private readonly Button _buttonRestart = new Button();
        private readonly Button _buttonRefresh = new Button();
        private readonly Button _buttonSave = new Button();
        private readonly PropertyGrid _propertyGrid = new PropertyGrid();
        private readonly ListView _listEventLog = new ListView();
        private readonly SplitContainer _split = new SplitContainer();

        private string _serviceName;
        private ServiceSettings _settings;

        public ServiceControl()
        {
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34, WrapContents = false };
            foreach (var (button, text, handler) in new (Button, string, EventHandler)[]
                     {
                         (_buttonStart, "Start", (s, e) => ChangeService(StartService)),
                         (_buttonStop, "Stop", (s, e) => ChangeService(StopService)),
                         (_buttonRestart, "Restart", (s, e) => ChangeService(() => { StopService(); StartService(); })),
                         (_buttonRefresh, "Refresh", (s, e) => { RefreshServiceStatus(); RefreshEventLog(); }),
                         (_buttonSave, "Save settings", (s, e) => SaveSettings())
                     })
            {
                button.Text = text;
                button.AutoSize = true;
                button.Click += handler;
                top.Controls.Add(button);
            }
            _labelStatus.AutoSize = true;
            _labelStatus.Margin = new Padding(12, 8, 3, 3);
            top.Controls.Add(_labelStatus);

            _propertyGrid.Dock = DockStyle.Fill;
            _propertyGrid.ToolbarVisible = false;

            _listEventLog.Dock = DockStyle.Fill;
            _listEventLog.View = View.Details;
            _listEventLog.FullRowSelect = true;
            _listEventLog.Columns.Add("Time", 140);
            _listEventLog.Columns.Add("Type", 90);
            _listEventLog.Columns.Add("Message", 700);

            _split.Dock = DockStyle.Fill;
            _split.Orientation = Orientation.Horizontal;
            _split.Panel1.Controls.Add(_propertyGrid);
            _split.Panel2.Controls.Add(_listEventLog);

            Controls.Add(_split);
            Controls.Add(top);
        }

        /// <summary>
        /// Binds the page to one Windows service: its state, its settings (isMigrationService: the
        /// console runs beside the migration service's executable, else two folders below it) and
        /// the event log entries it wrote under the same name.
        /// </summary>
        public void Init(string serviceName, bool isMigrationService)
        {
            _serviceName = serviceName;
            try
            {
                _settings = new ServiceSettings(isMigrationService);
                // Reading one value fails at once when the service's .config lacks its sections,
                // instead of in every row of the grid.
                _ = _settings.RunPrimaryService;
                _ = _settings.PrimaryServicePort;
                _propertyGrid.SelectedObject = _settings;
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot read the migration service settings");
                _settings = null;
                _buttonSave.Enabled = false;
            }
            RefreshServiceStatus();
            RefreshEventLog();
        }

        /// <summary>
        /// Reloads the newest entries that the service wrote to the event log (newest first).
        /// </summary>
        public void RefreshEventLog()
        {
            _listEventLog.BeginUpdate();
            try
            {
                _listEventLog.Items.Clear();
                foreach (var entry in ReadEventLog())
                {
                    _listEventLog.Items.Add(new ListViewItem(new[]
                    {
                        entry.TimeGenerated.ToString("G"), entry.EntryType.ToString(), entry.Message
                    }));
                }
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, "Cannot read the event log of {0}", _serviceName);
                _listEventLog.Items.Add(new ListViewItem(new[] { DateTime.Now.ToString("G"), "Error", "The event log cannot be read: " + exception.Message }));
            }
            finally
            {
                _listEventLog.EndUpdate();
            }
        }

        private EventLogEntry[] ReadEventLog()
        {
            if (string.IsNullOrEmpty(_serviceName) || !EventLog.SourceExists(_serviceName))
                return new EventLogEntry[0];

            using (var eventLog = new EventLog(EventLog.LogNameFromSourceName(_serviceName, "."), "."))
            {
                return eventLog.Entries.Cast<EventLogEntry>()
                               .Where(e => string.Equals(e.Source, _serviceName, StringComparison.OrdinalIgnoreCase))
                               .OrderByDescending(e => e.TimeGenerated)
                               .Take(MaxEventLogEntries)
                               .ToArray();
            }
        }

        private void RefreshServiceStatus()
        {
            try
            {
                using (var controller = OpenService())
                {
                    var status = controller.Status;
                    _labelStatus.Text = string.Format("Service '{0}': {1}", _serviceName, status);
                    _buttonStart.Enabled = status == ServiceControllerStatus.Stopped;
                    _buttonStop.Enabled = status == ServiceControllerStatus.Running && controller.CanStop;
                    _buttonRestart.Enabled = _buttonStop.Enabled;
                }
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, "Cannot query the service {0}", _serviceName);
                _labelStatus.Text = string.Format("Service '{0}' is not available on this machine ({1})", _serviceName, exception.Message);
                _buttonStart.Enabled = _buttonStop.Enabled = _buttonRestart.Enabled = false;
            }
        }

        /// <summary>
        /// The Windows service control manager's controller of the service; where Mono runs (which
        /// has no such manager) its stand-in's (stubs/ServiceControlManager), which runs the
        /// service's program in its console mode. Both have the members used here.
        /// </summary>
        private dynamic OpenService() =>
            Type.GetType("Mono.Runtime") == null ? (dynamic)new ServiceController(_serviceName) : new ServiceControlManager.ServiceController(_serviceName);

        private void StartService()
        {
            using (var controller = OpenService())
            {
                if (controller.Status == ServiceControllerStatus.Running)
                    return;
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, _serviceWaitTimeout);
            }
        }

        private void StopService()
        {
            using (var controller = OpenService())
            {
                if (controller.Status == ServiceControllerStatus.Stopped)
                    return;
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, _serviceWaitTimeout);
            }
        }

        private void ChangeService(Action change)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                change();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot change the state of the service {0}", _serviceName);
                MessageBox.Show(this, exception.Message, "Service " + _serviceName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
                RefreshServiceStatus();
                RefreshEventLog();
            }
        }

        private void SaveSettings()
        {
            if (_settings == null)
                return;
            try
            {
                _settings.Save();
                MessageBox.Show(this, "The settings are saved. Restart the service to apply them.", "Service " + _serviceName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Cannot save the migration service settings");
                MessageBox.Show(this, exception.Message, "Service " + _serviceName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
