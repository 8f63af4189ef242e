/*
 * Administration window for the migration service, with a service control page and, on the master
 * server only, a page that lists connected secondary machines in a virtual-mode grid. Form1_Load
 * reads this app's version, wires the grid and header menu, starts a background update check, and
 * sets the master flag from the registry entry. Selecting the monitor page runs
 * StartMonitoringSlaves, which creates the bus once and then calls RefreshListOfSlaveNodes every
 * ten seconds until leaving the page cancels _cancellationTokenSource. Each refresh merges the
 * service's answer into the shared SlavesData list and _slaveViewSlaveIds set under a static lock.
 * Row links restart a remote agent service or open a log export dialog.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Clients.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using Autofac.Configuration;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.MigrationProcess.Service;
using MaterialSkin;
using MaterialSkin.Controls;
using NServiceBus;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus;
using PoweredBy.MigrationService.Manager.UI;

public sealed class MainForm : SingletonForm
{
    #region Private Members I

    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Built on first access to Value from the modules named in configuration. A failure in
    /// InitializeComponent is rethrown, and Lazy then rethrows that same exception on every later
    /// access.
    /// </summary>
    private readonly Lazy<Autofac.IContainer> _container = new Lazy<Autofac.IContainer>(() => InitializeContainer());
    /// <summary>
    /// Static, so one lock covers every instance of the form. RefreshListOfSlaveNodes only tries
    /// it, so a refresh that overlaps a running one is skipped rather than queued.
    /// </summary>
    private static object _lock = new object();
    private static readonly Bitmap _primaryIcon = Icons.Primary;

    /// <summary>
    /// Grid data source. Items are only appended and changed in place, never removed, so a row's
    /// index stays the same for its whole life.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly BindingList<MachineInfo> _slavesData = new BindingList<MachineInfo>();

    /// <summary>
    /// Machine names already added to SlavesData. The refresh checks it so a machine gets one row;
    /// names are never removed, so a machine that drops out keeps its row as NotResponding.
    /// </summary>
    private readonly HashSet<string> _slaveViewSlaveIds = new HashSet<string>();

    /// <summary>
    /// Holds the only four statuses the grid can draw; Updating reuses the MigratingData icon.
    /// </summary>
    private static readonly Dictionary<SlaveStatus, Icon> _statusIconMap = new Dictionary<SlaveStatus, Icon>
                                                                        {
                                                                            { SlaveStatus.Idle, Icons.check2 },
                                                                            { SlaveStatus.MigratingData, Icons.statusOk },
                                                                            { SlaveStatus.NotResponding, Icons.statusError },
                                                                      { SlaveStatus.Updating, Icons.statusOk }
                                                                        };

    /// <summary>
    /// Replaced at the start of each monitoring session and null until the first one, so cancelling
    /// before any session throws, and that exception is caught in tabControl1_SelectedIndexChanged.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private System.ComponentModel.IContainer _components = null;
    /// <summary>
    /// Set only in Form1_Load; controls whether the monitor page exists and whether monitoring
    /// starts automatically.
    /// </summary>
    private bool _isMasterServer;
    /// <summary>
    /// Created once by MonitorSlavesUsingWebApi and reused by later monitoring sessions.
    /// </summary>
    private IBus _slaveBus;
    /// <summary>
    /// This application's own version, read in Form1_Load. Rows whose version is lower count as
    /// outdated.
    /// </summary>
    private Version _slaveBuildVersion;
    private readonly AppSettings appSettings;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem ToolStripMenuItemFile;
    private ToolStripMenuItem clsToolStripMenuItem;
    private ToolStripMenuItem ToolStripMenuItemHeleper;
    private ToolStripMenuItem helpToolStripMenuItem2;
    private ToolStripMenuItem ToolStripMenuItemHelp;
    private ToolStripMenuItem DownloadToolStripMenuItemLogs;
    private ToolStripMenuItem aboutZenroVoToolStripMenuItem;
    private ToolStripMenuItem updateCheckToolStripMenuItem1;
    private ServiceControl serviceControl1;
    private Panel serviceControlPanel;
    private PictureBox pbFullScreenMode;
    private ContextMenuStrip contextMenuHeaderMetro;
    private MaterialTabControl tabControl1;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private DataGridView dgvSlavesList;
    private Button btnShowAllSlaves;
    private MaterialTabSelector materialTabSelector1;
    private DataGridViewImageColumn Column_SlaveStatus;
    private DataGridViewTextBoxColumn Column_MachineName;
    private DataGridViewImageColumn Column_IsPrimaryService;
    private DataGridViewTextBoxColumn Column_NumberOfRunningTasks;
    private DataGridViewTextBoxColumn Uptime;
    private DataGridViewTextBoxColumn Column_Version;
    private DataGridViewTextBoxColumn Column_LastMigrationStartTime;
    private DataGridViewLinkColumn action_Column;
    private DataGridViewLinkColumn Column_ZenroVoLog;

    public MainForm(AppSettings appSettings)
    {
        // Builds the controls first; appSettings is only read later in Form1_Load, when
        // ShowRemoteConnectionTab decides whether to open the monitor page.
        InitializeComponent();
        this.appSettings = appSettings;
    }

    #endregion Private Members I

    #region Private properties

    /// <summary>
    /// Gests a <see cref="BindingList{MachineInfo}" /> instance to bind to UI element
    /// </summary>
    /// <value>The slaves data.</value>
    private BindingList<MachineInfo> SlavesData
    {
        get
        {
            return _slavesData;
        }
    }

    #endregion Private properties

    #region Event Handlers

    /// <summary>
    /// Handles the Click event of the aboutZenroVoToolStripMenuItem control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void aboutZenroVoToolStripMenuItem_Click(object sender, EventArgs e)
    {
        mireza.AboutBox about = new mireza.AboutBox(string.Empty) { StartPosition = FormStartPosition.CenterParent };
        about.ShowDialog(this);
    }

    /// <summary>
    /// Handles the Click event of the DownloadToolStripMenuItemLogs control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void DownloadToolStripMenuItemLogs_Click(object sender, EventArgs e)
    {
        serviceControl1.RefreshEventLog();
    }

    /// <summary>
    /// Handles the Click event of the exitToolStripMenuItem control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void exitToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Ends the process at once with exit code 0, without the usual form closing sequence.
        Environment.Exit(0);
    }

    /// <summary>
    /// Handles the Click event of the updateCheckToolStripMenuItem1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void helpToolStripMenuItem2_Click(object sender, EventArgs e)
    {
        // Forced mode: no start delay, the dialog appears even when the versions match, and any
        // failure is reported to the user.
        CheckOnlineUpdates(true);
    }

    /// <summary>
    /// Handles the Click event of the helpToolStripMenuItem2 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void helpToolStripMenuItemHelper_Click(object sender, EventArgs e)
    {
        try
        {
            Process process = new Process();
            // Shell execute lets the operating system open the help address with its default
            // handler instead of treating it as an executable path.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = ZenroVoResource.ZenroVoHelpUrl;
            process.Start();
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(ZenroVoMessages.UnableToOpenZenroVoHelpUrl + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Checks the online updates.
    /// </summary>
    private void CheckOnlineUpdates()
    {
        // Parameterless overload so it can serve as the ThreadStart of the background update
        // thread; it runs the quiet, automatic check.
        CheckOnlineUpdates(false);
    }

    /// <summary>
    /// Checks the online updates.
    /// </summary>
    /// <param name="forceVersionCheck"> if set to <c>true</c> [force version check]. </param>
    private void CheckOnlineUpdates(bool forceVersionCheck)
    {
        try
        {
            Version _isVersion = VersionHelper.GetAppVersion();
            // Joining the current thread can never complete, so this is a plain 4000 ms pause,
            // taken only by the automatic check.
            if (!forceVersionCheck) Thread.CurrentThread.Join(4000);
            string latestVersionString = new WebRequestHelper(ConfigurationProvider.Data).MakeGetRequest(ZenroVoResource.ZenroVoLatestVersionUrl, null, null, null, false, 0, null);

            if (!String.IsNullOrEmpty(latestVersionString))
            {
                // The Version constructor throws on text it cannot parse; the catch below then
                // stays silent unless the check was forced.
                Version _latestVersion = new Version(latestVersionString);

                if (forceVersionCheck || _latestVersion > _isVersion)
                {
                    // The automatic check runs on a background thread, so the dialog is marshalled
                    // to the UI thread; a forced check from the menu is already there and runs
                    // synchronously.
                    Invoke(new Action(() => ShowUpdateDialog(_isVersion, _latestVersion)));
                }
            }
            else
            {
                // An empty answer is treated like any other failure and goes to the catch.
                throw new Exception(Resources.ZenroVoException_VersionisEmptyorNull);
            }
        }
        catch (Exception ex)
        {
            // Automatic checks swallow every error so a startup without network shows nothing.
            if (forceVersionCheck)
            {
                ThreadSafeShowMessageBox(Resources.ZenroVoMessage_CannotDetermineVersion + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Shows the update dialog.
    /// </summary>
    /// <param name="_isVersion"> The _is version. </param>
    /// <param name="_latestVersion"> The _latest version. </param>
    protected void ShowUpdateDialog(Version _isVersion, Version _latestVersion)
    {
        try
        {
            // Polls every 50 ms until the window handle exists, because the dialog needs this form
            // as its owner.
            while (!IsHandleCreated)
                Thread.CurrentThread.Join(50);

            mireza.Common.UI.UpdateForm formDisplayer = new mireza.Common.UI.UpdateForm(_latestVersion.ToString());
            formDisplayer.CurrentVersion = _isVersion.ToString();
            formDisplayer.NewVersion = _latestVersion.ToString();
            // Shows the stored update flag negated.
            formDisplayer.AutoCheck = !RegistryHelper.GetCheckUpdatesFlag();

            // Equal versions show the up-to-date banner, a newer published version shows the
            // update banner, and an installed version above the published one shows the beta
            // message.
            if (_isVersion == _latestVersion)
            {
                formDisplayer.LabelStatus.BackColor = MaterialSkinManager.BANNER_SUCCESS;
                formDisplayer.LabelStatus.ForeColor = Color.White;
                formDisplayer.LabelStatus.Text = string.Format(ZenroVoMessages.ZenroVoStatusUpToDate, VersionHelper.GetZenroVoVersionName());
            }
            else if (_isVersion < _latestVersion)
            {
                formDisplayer.LabelStatus.BackColor = MaterialSkinManager.BANNER_ERROR;
                formDisplayer.LabelStatus.ForeColor = Color.White;
                formDisplayer.LabelStatus.Text = string.Format(ZenroVoMessages.ZenroVoStatusUpdateAvailable, VersionHelper.GetZenroVoVersionName());
            }
            else if (_isVersion > _latestVersion)
            {
                formDisplayer.LabelStatus.BackColor = MaterialSkinManager.BANNER_SUCCESS;
                formDisplayer.LabelStatus.ForeColor = Color.White;
                formDisplayer.LabelStatus.Text = ZenroVoMessages.ZenroVoOnBetaMessage;
            }

            formDisplayer.StartPosition = FormStartPosition.CenterParent;
            DialogResult dr = formDisplayer.ShowDialog(this);

            // Cancel stores false, and any other dialog result stores true, in the same registry
            // flag read above.
            if (dr == DialogResult.Cancel)
            {
                RegistryHelper.MarkCheckUpdatesFlag(false);
            }
            else
            {
                RegistryHelper.MarkCheckUpdatesFlag(true);
            }
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(
                string.Format(ZenroVoMessages.Error_FailedToCheckOnlineUpdates, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Handles the Click event of the pbFullScreenMode control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void HandleMaximizeImageClick(object sender, EventArgs e)
    {
        // Opens the header context menu at the cursor; Form1_Load fills it with the hidden menu
        // strip's three top-level items.
        contextMenuHeaderMetro.Show(Cursor.Position);
    }

    /// <summary>
    /// Handles the MouseEnter event of the pbFullScreenMode control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void HandleMaximizeImageMouseEnter(object sender, EventArgs e)
    {
        // Hover highlight, undone by HandleMaximizeImageClose on mouse leave.
        pbFullScreenMode.BackColor = MaterialSkinManager.FLAT_BUTTON_BACKGROUND_HOVER_DARK;
        pbFullScreenMode.Refresh();
    }

    /// <summary>
    /// Handles the MouseLeave event of the pbFullScreenMode control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void HandleMaximizeImageClose(object sender, EventArgs e)
    {
        pbFullScreenMode.BackColor = Color.Transparent;
    }

    /// <summary>
    /// Refreshes the list of slave nodes.
    /// </summary>
    private void RefreshListOfSlaveNodes()
    {
        //Used monitor look to avoid concurrent remote calls
        if (Monitor.TryEnter(_lock))
        {
            try
            {
                //Query web service to get list of active slaves
                IPrimaryMigrationServiceClient migrationService =
                    _container.Value.Resolve<IPrimaryMigrationServiceClient>();

                ISafeServiceCaller safeServiceCaller =
                    _container.Value.Resolve<ISafeServiceCaller>();


                ServiceCallResult<List<ActiveSecondaryServiceData>> getConnectedServerResult =
                               safeServiceCaller.GetConnectedServers(migrationService, 10000);

                // A failed call or a null value becomes an empty list, so every known row is
                // marked NotResponding below instead of an exception being raised.
                List<ActiveSecondaryServiceData> slaves = getConnectedServerResult.State == ServiceCallState.Success && getConnectedServerResult.Value != null ? getConnectedServerResult.Value : new List<ActiveSecondaryServiceData>();
                // ToDictionary throws if two entries share a machine name, and that lands in the
                // catch that shows the error box.
                Dictionary<string, ActiveSecondaryServiceData> slaveNameToDataMap = slaves.ToDictionary(s => s.MachineName);

                //Find slaves that are not connected toggle there status to NotResponding
                for (int i = 0; i < SlavesData.Count; i++)
                {
                    var slaveData = SlavesData[i];
                    //Could not locate slave in the active slaves list, this slave is not responding
                    if (!slaveNameToDataMap.ContainsKey(slaveData.MachineName))
                    {
                        // Only the status changes; the row and its last known details stay in the
                        // grid.
                        slaveData.Status = SlaveStatus.NotResponding;
                    }
                    else
                    {
                        // Map Active Slave Data model to Slave Data model used by the UI
                        var activeSlave = slaveNameToDataMap[slaveData.MachineName];
                        // Updates the existing MachineInfo object in place, so the row keeps its
                        // index.
                        UpdateSlaveFromData(activeSlave, slaveData);
                    }
                }

                //Add any new active slave that is not in the in memory list yet
                //at the end to keep mapping with same list and index for existing items
                foreach (var activeSlave in slaves)
                {
                    // A machine reported for the first time, say "svc@node3", has no entry in the
                    // set yet, so it is mapped to a new MachineInfo and appended.
                    if (!_slaveViewSlaveIds.Contains(activeSlave.MachineName))
                    {
                        var slaveData = UpdateSlaveFromData(activeSlave, null);
                        //Perform thread safe add new item before notifying user interface
                        this.CallSafeThreadAction(() => SlavesData.Add(slaveData), dgvSlavesList);
                        // Recorded after the add, so the next poll treats the machine as existing
                        // and only updates it.
                        _slaveViewSlaveIds.Add(activeSlave.MachineName);
                    }
                }

                //Perform thread safe change of datasource before notifying user interface
                Invoke((Action)delegate
                {
                    // The grid is in virtual mode, so resetting bindings and invalidating makes it
                    // raise CellValueNeeded again for the unbound status, primary and link
                    // columns.
                    dgvSlavesList.ResetBindings();
                    dgvSlavesList.Invalidate();
                });

                // Computed on the polling thread from the list just updated; the button is enabled
                // only when at least one row is older than this app.
                bool hasOutdatedSlaves = GetOutdatdSlaveItems().Count > 0;
                this.CallSafeThreadAction(() => btnShowAllSlaves.Enabled = hasOutdatedSlaves, btnShowAllSlaves);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to get slave nodes list");
                ThreadSafeShowMessageBox(String.Concat("Failed to get slave nodes list", Environment.NewLine, e.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Released only by the caller that acquired it; a caller that failed TryEnter
                // returns without refreshing.
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    ///  Stored a column header value for status image column.
    /// </summary>
    /// <param name="e">The <see cref="DataGridViewCellValueEventArgs"/> instance containing the event data.</param>
    /// <param name="slaveData">The slave data.</param>
    private void GridViewSlaves_CellValueNeeded_Status(DataGridViewCellValueEventArgs e, MachineInfo slaveData)
    {
        // The map has no entry for a status outside its four values, and the indexer then throws
        // KeyNotFoundException before the switch below runs.
        // The image column paints images (Mono's cell takes no icon), so the status icon is handed
        // on as one.
        e.Value = _statusIconMap[slaveData.Status].ToBitmap();
        // Fetches the cell being painted so its tooltip can match the status.
        DataGridViewCell dataGridViewCell = dgvSlavesList.Rows[e.RowIndex].Cells[e.ColumnIndex];
        //Add status info
        if (dataGridViewCell != null)
        {
            // This switch only sets the tooltip text; the icon was already chosen from the map.
            switch (slaveData.Status)
            {
                case SlaveStatus.Idle:
                    dataGridViewCell.ToolTipText = ZenroVoMessages.SlaveStatusToolTip_Idle;
                    break;

                case SlaveStatus.MigratingData:
                    dataGridViewCell.ToolTipText = ZenroVoMessages.SlaveStatusToolTip_MigratingData;
                    break;

                case SlaveStatus.NotResponding:
                    dataGridViewCell.ToolTipText = ZenroVoMessages.SlaveStatusToolTip_NotResponding;
                    break;

                case SlaveStatus.Updating:
                    dataGridViewCell.ToolTipText = ZenroVoMessages.SlaveStatusToolTip_Updating;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Handles the CellValueNeeded event of the dgvSlavesList control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DataGridViewCellValueEventArgs"/> instance containing the event data.</param>
    private void dgvSlavesList_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // Runs only for cells without a data property, namely the status, primary and two link
        // columns.
        DataGridViewColumn currentColumn = dgvSlavesList.Columns[e.ColumnIndex];
        var currentRow = dgvSlavesList.Rows[e.RowIndex];
        var slaveData = (MachineInfo)currentRow.DataBoundItem;

        switch (currentColumn.Name)
        {
            // This matches the status column, whose Name is "SlaveStatus" even though its field is
            // Column_SlaveStatus.
            case "SlaveStatus":
                GridViewSlaves_CellValueNeeded_Status(e, slaveData);
                break;

            case "Column_IsPrimaryService":
                // Non-primary rows leave the value null; Form1_Load sets this column's NullValue
                // to null so an empty cell shows no placeholder image.
                if (slaveData.IsPrimaryService)
                {
                    e.Value = _primaryIcon;
                }
                break;

            case "action_Column":
                // Link columns have no bound data, so their text is supplied here for every row.
                e.Value = ZenroVoResource.ZenroVoRestartSlaveActionText;
                break;

            case "Column_ZenroVoLog":
                e.Value = ZenroVoResource.ZenroVoDownloadSlaveLogsActionText;
                break;
        }
    }

    private void GridViewSlaves_CellContentClick_OnRestartSlaveClick(string slaveHost)
    {
        // Only letters, digits, '-', '.' and '_' are accepted because the name is inserted into a
        // PowerShell command line below; for example "node-01.corp" passes and "node 01" is
        // refused.
        if (!slaveHost.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '.' || c == '_'))
        {
            ThreadSafeShowMessageBox(String.Format(ZenroVoMessages.Error_CannotRestartSlaveServiceMessage, slaveHost, "Invalid machine name."), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        try
        {
            // Runs Get-Service against the remote computer for the MigrationServiceAgent service
            // and pipes the result into Restart-Service.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                // Restart-Service waits for the stop before it starts the service again.
                FileName = "powershell.exe",
                Arguments = "-NoProfile -Command \"Get-Service -ComputerName " + slaveHost + " -Name MigrationServiceAgent | Restart-Service\""
            };

            // Returns as soon as PowerShell is launched; only a failure to launch reaches the
            // catch, not an error from the remote restart.
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            ThreadSafeShowMessageBox(String.Format(ZenroVoMessages.Error_CannotRestartSlaveServiceMessage, slaveHost, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void GridViewSlaves_CellContentClick_OnShowSlaveLogClick(string slaveHost)
    {
        // Modal dialog scoped to the one host taken from the clicked row.
        LogExportForm _slaveLogDownloaderWindow = new LogExportForm(slaveHost);
        _slaveLogDownloaderWindow.ShowDialog(this);
    }

    private void dgvSlavesList_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        // A click on the header row arrives with index -1 and is ignored.
        if (e.RowIndex < 0)
            return;

        var currentRow = dgvSlavesList.Rows[e.RowIndex];

        // Only link cells trigger an action; clicks on other cells fall out here.
        if (!(dgvSlavesList.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewLinkCell dataGridViewCell))
            return;

        var slaveData = ((MachineInfo)currentRow.DataBoundItem);
        // Keeps the text after the last '@', so "svc@host01" becomes "host01"; a name with no '@'
        // is used as it is.
        string machineName = slaveData.MachineName.Split('@').Last();

        string columnNameIs = dgvSlavesList.Columns[e.ColumnIndex].Name;
        switch (columnNameIs)
        {
            case "Column_ZenroVoLog":
                this.GridViewSlaves_CellContentClick_OnShowSlaveLogClick(machineName);
                break;

            case "action_Column":
                this.GridViewSlaves_CellContentClick_OnRestartSlaveClick(machineName);
                break;
        }
    }

    /// <summary>
    /// Handles the Click event of the btnShowAllSlaves control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void btnShowAllSlaves_Click(object sender, EventArgs e)
    {
        try
        {
            // Refreshes first so the outdated check uses current data; if a monitoring refresh
            // holds the lock, this call returns at once and the existing rows are used.
            RefreshListOfSlaveNodes();
            IList<MachineInfo> slaveItems = GetOutdatdSlaveItems();
            if (slaveItems.Count == 0)
            {
                ThreadSafeShowMessageBox(ZenroVoResource.ZenroVoMessages_AllWorkersAreUpdated, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Builds the outdated list again rather than reusing slaveItems, with the same result
            // unless a background refresh changed the data in between.
            var formSlaveManager = new UpdateForm(_container.Value, GetOutdatdSlaveItems());
            formSlaveManager.ShowDialog();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to upgrade power shell scripts on all slave nodes.");
            ThreadSafeShowMessageBox("Failed to upgrade power shell scripts on all slave nodes.", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private IList<MachineInfo> GetOutdatdSlaveItems()
    {
        // Copies the binding list first, then keeps each row whose version is below this app's
        // version.
        IList<MachineInfo> _items = SlavesData.ToList().FindAll(IsSlaveWorkerVersionIsOld);

        return _items;
    }

    /// <summary>
    /// Handles the SelectedIndexChanged event of the tabControl1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The monitor page being selected starts a session, and any other selection cancels the
        // running one.
        bool monitorMode = tabControl1.SelectedTab == tabPage2;

        if (monitorMode)
        {
            // Fire and forget: each selection of the monitor page starts a new session, which
            // replaces _cancellationTokenSource.
            Task.Factory.StartNew(StartMonitoringSlaves);
        }
        else
        {
            try
            {
                //Signal to cancel monitoring loop
                _cancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "cancellation task to stop monitoring slave nodes is not started for this monitoring session.");
            }
        }
    }

    #endregion Event Handlers

    #region Private Methods

    /// <summary>
    /// Dispose the specified disposing.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    protected override void Dispose(bool disposing)
    {
        // Disposes the designer container that owns the context menu.
        if (disposing && (_components != null))
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The grid runs in virtual mode, and the status column's Name is
    /// "SlaveStatus", which is the name the CellValueNeeded switch tests.
    /// </summary>
    private void InitializeComponent()
    {
        this._components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        this.menuStrip1 = new System.Windows.Forms.MenuStrip();
        this.ToolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
        this.clsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.ToolStripMenuItemHeleper = new System.Windows.Forms.ToolStripMenuItem();
        this.DownloadToolStripMenuItemLogs = new System.Windows.Forms.ToolStripMenuItem();
        this.ToolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
        this.updateCheckToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        this.helpToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
        this.aboutZenroVoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.serviceControl1 = new PoweredBy.MigrationService.Manager.UI.ServiceControl();
        this.serviceControlPanel = new System.Windows.Forms.Panel();
        this.contextMenuHeaderMetro = new System.Windows.Forms.ContextMenuStrip(this._components);
        this.tabControl1 = new MaterialSkin.Controls.MaterialTabControl();
        this.tabPage1 = new System.Windows.Forms.TabPage();
        this.tabPage2 = new System.Windows.Forms.TabPage();
        this.btnShowAllSlaves = new System.Windows.Forms.Button();
        this.dgvSlavesList = new System.Windows.Forms.DataGridView();
        this.Column_SlaveStatus = new System.Windows.Forms.DataGridViewImageColumn();
        this.Column_MachineName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.Column_IsPrimaryService = new System.Windows.Forms.DataGridViewImageColumn();
        this.Column_NumberOfRunningTasks = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.Uptime = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.Column_Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.Column_LastMigrationStartTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.action_Column = new System.Windows.Forms.DataGridViewLinkColumn();
        this.Column_ZenroVoLog = new System.Windows.Forms.DataGridViewLinkColumn();
        this.pbFullScreenMode = new System.Windows.Forms.PictureBox();
        this.materialTabSelector1 = new MaterialSkin.Controls.MaterialTabSelector();
        this.menuStrip1.SuspendLayout();
        this.serviceControlPanel.SuspendLayout();
        this.tabControl1.SuspendLayout();
        this.tabPage1.SuspendLayout();
        this.tabPage2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dgvSlavesList)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.pbFullScreenMode)).BeginInit();
        this.SuspendLayout();
        // 
        // menuStrip1
        // 
        this.menuStrip1.Dock = System.Windows.Forms.DockStyle.None;
        this.menuStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
        this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.ToolStripMenuItemFile,
        this.ToolStripMenuItemHeleper,
        this.ToolStripMenuItemHelp});
        this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
        this.menuStrip1.Location = new System.Drawing.Point(136, 1);
        this.menuStrip1.Name = "menuStrip1";
        this.menuStrip1.Size = new System.Drawing.Size(53, 63);
        this.menuStrip1.TabIndex = 0;
        this.menuStrip1.Text = "menuStrip1";
        this.menuStrip1.Visible = false;
        // 
        // ToolStripMenuItemFile
        // 
        this.ToolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.clsToolStripMenuItem});
        this.ToolStripMenuItemFile.Name = "ToolStripMenuItemFile";
        this.ToolStripMenuItemFile.Size = new System.Drawing.Size(46, 19);
        this.ToolStripMenuItemFile.Text = "File";
        // 
        // clsToolStripMenuItem
        // 
        this.clsToolStripMenuItem.Name = "clsToolStripMenuItem";
        this.clsToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
        this.clsToolStripMenuItem.Text = "Exit";
        this.clsToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
        // 
        // ToolStripMenuItemHeleper
        // 
        this.ToolStripMenuItemHeleper.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.DownloadToolStripMenuItemLogs});
        this.ToolStripMenuItemHeleper.Name = "ToolStripMenuItemHeleper";
        this.ToolStripMenuItemHeleper.Size = new System.Drawing.Size(46, 19);
        this.ToolStripMenuItemHeleper.Text = "Help";
        // 
        // DownloadToolStripMenuItemLogs
        // 
        this.DownloadToolStripMenuItemLogs.Name = "DownloadToolStripMenuItemLogs";
        this.DownloadToolStripMenuItemLogs.Size = new System.Drawing.Size(168, 22);
        this.DownloadToolStripMenuItemLogs.Text = "Download Slave Logs";
        this.DownloadToolStripMenuItemLogs.Click += new System.EventHandler(this.DownloadToolStripMenuItemLogs_Click);
        // 
        // ToolStripMenuItemHelp
        // 
        this.ToolStripMenuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.updateCheckToolStripMenuItem1,
        this.helpToolStripMenuItem2,
        this.aboutZenroVoToolStripMenuItem});
        this.ToolStripMenuItemHelp.Name = "ToolStripMenuItemHelp";
        this.ToolStripMenuItemHelp.Size = new System.Drawing.Size(46, 19);
        this.ToolStripMenuItemHelp.Text = "Help";
        // 
        // updateCheckToolStripMenuItem1
        // 
        this.updateCheckToolStripMenuItem1.Image = Icons.gear_16;
        this.updateCheckToolStripMenuItem1.Name = "updateCheckToolStripMenuItem1";
        this.updateCheckToolStripMenuItem1.Size = new System.Drawing.Size(259, 22);
        this.updateCheckToolStripMenuItem1.Text = "Update Check";
        this.updateCheckToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem2_Click);
        // 
        // helpToolStripMenuItem2
        // 
        this.helpToolStripMenuItem2.Name = "helpToolStripMenuItem2";
        this.helpToolStripMenuItem2.Size = new System.Drawing.Size(259, 22);
        this.helpToolStripMenuItem2.Text = "Help";
        this.helpToolStripMenuItem2.Click += new System.EventHandler(this.helpToolStripMenuItemHelper_Click);
        // 
        // aboutZenroVoToolStripMenuItem
        // 
        this.aboutZenroVoToolStripMenuItem.Name = "aboutZenroVoToolStripMenuItem";
        this.aboutZenroVoToolStripMenuItem.Size = new System.Drawing.Size(259, 22);
        this.aboutZenroVoToolStripMenuItem.Text = "About";
        this.aboutZenroVoToolStripMenuItem.Click += new System.EventHandler(this.aboutZenroVoToolStripMenuItem_Click);
        // 
        // serviceControl1
        // 
        this.serviceControl1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.serviceControl1.Font = new System.Drawing.Font("Segoe UI", 9F);
        this.serviceControl1.Location = new System.Drawing.Point(0, 0);
        this.serviceControl1.Name = "serviceControl1";
        this.serviceControl1.Size = new System.Drawing.Size(1142, 567);
        this.serviceControl1.TabIndex = 1;
        // 
        // serviceControlPanel
        // 
        this.serviceControlPanel.Controls.Add(this.serviceControl1);
        this.serviceControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.serviceControlPanel.Location = new System.Drawing.Point(3, 3);
        this.serviceControlPanel.Name = "serviceControlPanel";
        this.serviceControlPanel.Size = new System.Drawing.Size(1142, 567);
        this.serviceControlPanel.TabIndex = 2;
        // 
        // contextMenuHeaderMetro
        // 
        this.contextMenuHeaderMetro.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.contextMenuHeaderMetro.ImageScalingSize = new System.Drawing.Size(18, 18);
        this.contextMenuHeaderMetro.Name = "contextMenuHeaderMetro";
        this.contextMenuHeaderMetro.Size = new System.Drawing.Size(61, 4);
        // 
        // tabControl1
        // 
        this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.tabControl1.Controls.Add(this.tabPage1);
        this.tabControl1.Controls.Add(this.tabPage2);
        this.tabControl1.Depth = 0;
        this.tabControl1.ItemSize = new System.Drawing.Size(100, 24);
        this.tabControl1.Location = new System.Drawing.Point(2, 66);
        this.tabControl1.MouseState = MaterialSkin.MouseState.HOVER;
        this.tabControl1.Name = "tabControl1";
        this.tabControl1.Padding = new System.Drawing.Point(7, 3);
        this.tabControl1.SelectedIndex = 0;
        this.tabControl1.Size = new System.Drawing.Size(1156, 605);
        this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
        this.tabControl1.TabIndex = 38;
        this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
        // 
        // tabPage1
        // 
        this.tabPage1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.tabPage1.Controls.Add(this.serviceControlPanel);
        this.tabPage1.Location = new System.Drawing.Point(4, 28);
        this.tabPage1.Name = "tabPage1";
        this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
        this.tabPage1.Size = new System.Drawing.Size(1148, 573);
        this.tabPage1.TabIndex = 0;
        this.tabPage1.Text = "Slaves Overview";
        // 
        // tabPage2
        // 
        this.tabPage2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.tabPage2.Controls.Add(this.btnShowAllSlaves);
        this.tabPage2.Controls.Add(this.dgvSlavesList);
        this.tabPage2.Location = new System.Drawing.Point(4, 28);
        this.tabPage2.Name = "tabPage2";
        this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
        this.tabPage2.Size = new System.Drawing.Size(1148, 573);
        this.tabPage2.TabIndex = 1;
        this.tabPage2.Text = "Monitor Slaves";
        // 
        // btnShowAllSlaves
        // 
        this.btnShowAllSlaves.Enabled = false;
        this.btnShowAllSlaves.Location = new System.Drawing.Point(6, 6);
        this.btnShowAllSlaves.Name = "btnShowAllSlaves";
        this.btnShowAllSlaves.Size = new System.Drawing.Size(139, 23);
        this.btnShowAllSlaves.TabIndex = 46;
        this.btnShowAllSlaves.Text = "Show All Slaves";
        this.btnShowAllSlaves.UseVisualStyleBackColor = true;
        this.btnShowAllSlaves.Click += new System.EventHandler(this.btnShowAllSlaves_Click);
        // 
        // dgvSlavesList
        // 
        this.dgvSlavesList.AllowUserToAddRows = false;
        this.dgvSlavesList.AllowUserToDeleteRows = false;
        dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
        dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
        dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.WhiteSmoke;
        dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvSlavesList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
        this.dgvSlavesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.dgvSlavesList.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        this.dgvSlavesList.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
        this.dgvSlavesList.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
        this.dgvSlavesList.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.dgvSlavesList.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
        this.dgvSlavesList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        this.dgvSlavesList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.Column_SlaveStatus,
        this.Column_MachineName,
        this.Column_IsPrimaryService,
        this.Column_NumberOfRunningTasks,
        this.Uptime,
        this.Column_Version,
        this.Column_LastMigrationStartTime,
        this.action_Column,
        this.Column_ZenroVoLog});
        dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvSlavesList.DefaultCellStyle = dataGridViewCellStyle2;
        this.dgvSlavesList.GridColor = System.Drawing.SystemColors.ControlLightLight;
        this.dgvSlavesList.Location = new System.Drawing.Point(3, 36);
        this.dgvSlavesList.Name = "dgvSlavesList";
        this.dgvSlavesList.ReadOnly = true;
        this.dgvSlavesList.RowHeadersVisible = false;
        dataGridViewCellStyle4.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
        dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvSlavesList.RowsDefaultCellStyle = dataGridViewCellStyle4;
        this.dgvSlavesList.RowTemplate.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvSlavesList.RowTemplate.Height = 28;
        this.dgvSlavesList.Size = new System.Drawing.Size(1145, 534);
        this.dgvSlavesList.TabIndex = 7;
        this.dgvSlavesList.VirtualMode = true;
        // 
        // Column_SlaveStatus
        // 
        this.Column_SlaveStatus.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.Column_SlaveStatus.FillWeight = 96.4467F;
        this.Column_SlaveStatus.HeaderText = "SlaveStatus";
        this.Column_SlaveStatus.Name = "SlaveStatus";
        this.Column_SlaveStatus.ReadOnly = true;
        this.Column_SlaveStatus.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.Column_SlaveStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.Column_SlaveStatus.Width = 62;
        // 
        // Column_MachineName
        // 
        this.Column_MachineName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.Column_MachineName.DataPropertyName = "MachineName";
        this.Column_MachineName.FillWeight = 63.01185F;
        this.Column_MachineName.HeaderText = "Machine Name";
        this.Column_MachineName.Name = "MachineName";
        this.Column_MachineName.ReadOnly = true;
        // 
        // Column_IsPrimaryService
        // 
        this.Column_IsPrimaryService.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
        this.Column_IsPrimaryService.HeaderText = "Primary";
        this.Column_IsPrimaryService.Name = "Column_IsPrimaryService";
        this.Column_IsPrimaryService.ReadOnly = true;
        this.Column_IsPrimaryService.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.Column_IsPrimaryService.Width = 86;
        // 
        // Column_NumberOfRunningTasks
        // 
        this.Column_NumberOfRunningTasks.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.Column_NumberOfRunningTasks.DataPropertyName = "NumberOfRunningTasks";
        this.Column_NumberOfRunningTasks.HeaderText = "Running Tasks";
        this.Column_NumberOfRunningTasks.Name = "Running Tasks";
        this.Column_NumberOfRunningTasks.ReadOnly = true;
        this.Column_NumberOfRunningTasks.Width = 67;
        // 
        // Uptime
        // 
        this.Uptime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.Uptime.DataPropertyName = "Uptime";
        dataGridViewCellStyle3.Format = "N0";
        dataGridViewCellStyle3.NullValue = null;
        this.Uptime.DefaultCellStyle = dataGridViewCellStyle3;
        this.Uptime.FillWeight = 70.27987F;
        this.Uptime.HeaderText = "Uptime";
        this.Uptime.Name = "Uptime";
        this.Uptime.ReadOnly = true;
        this.Uptime.Width = 65;
        // 
        // Column_Version
        // 
        this.Column_Version.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.Column_Version.DataPropertyName = "Version";
        this.Column_Version.FillWeight = 126.3291F;
        this.Column_Version.HeaderText = "Slave Version";
        this.Column_Version.Name = "Version";
        this.Column_Version.ReadOnly = true;
        this.Column_Version.Width = 140;
        // 
        // Column_LastMigrationStartTime
        // 
        this.Column_LastMigrationStartTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.Column_LastMigrationStartTime.DataPropertyName = "LastMigrationStartTime";
        this.Column_LastMigrationStartTime.FillWeight = 37F;
        this.Column_LastMigrationStartTime.HeaderText = "Last Migration Start";
        this.Column_LastMigrationStartTime.Name = "Column_LastMigrationStartTime";
        this.Column_LastMigrationStartTime.ReadOnly = true;
        this.Column_LastMigrationStartTime.Width = 104;
        // 
        // action_Column
        // 
        this.action_Column.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.action_Column.HeaderText = "Action";
        this.action_Column.Name = "action_Column";
        this.action_Column.ReadOnly = true;
        this.action_Column.Width = 93;
        // 
        // Column_ZenroVoLog
        // 
        this.Column_ZenroVoLog.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.Column_ZenroVoLog.HeaderText = "Migrator Log";
        this.Column_ZenroVoLog.Name = "Column_ZenroVoLog";
        this.Column_ZenroVoLog.ReadOnly = true;
        this.Column_ZenroVoLog.Width = 87;
        // 
        // pbFullScreenMode
        // 
        this.pbFullScreenMode.BackColor = System.Drawing.Color.Transparent;
        this.pbFullScreenMode.Image = Icons.minimize;
        this.pbFullScreenMode.Location = new System.Drawing.Point(2, 1);
        this.pbFullScreenMode.Name = "pbFullScreenMode";
        this.pbFullScreenMode.Size = new System.Drawing.Size(23, 22);
        this.pbFullScreenMode.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.pbFullScreenMode.TabIndex = 36;
        this.pbFullScreenMode.TabStop = false;
        this.pbFullScreenMode.Click += new System.EventHandler(this.HandleMaximizeImageClick);
        this.pbFullScreenMode.MouseEnter += new System.EventHandler(this.HandleMaximizeImageMouseEnter);
        this.pbFullScreenMode.MouseLeave += new System.EventHandler(this.HandleMaximizeImageClose);
        // 
        // materialTabSelector1
        // 
        this.materialTabSelector1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.materialTabSelector1.BaseTabControl = this.tabControl1;
        this.materialTabSelector1.Depth = 0;
        this.materialTabSelector1.Location = new System.Drawing.Point(0, 26);
        this.materialTabSelector1.MouseState = MaterialSkin.MouseState.HOVER;
        this.materialTabSelector1.Name = "materialTabSelector1";
        this.materialTabSelector1.Size = new System.Drawing.Size(1165, 41);
        this.materialTabSelector1.TabIndex = 3;
        this.materialTabSelector1.Text = "materialTabSelector1";
        // 
        // MainForm
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.ClientSize = new System.Drawing.Size(1161, 674);
        this.Controls.Add(this.materialTabSelector1);
        this.Controls.Add(this.tabControl1);
        this.Controls.Add(this.pbFullScreenMode);
        this.Controls.Add(this.menuStrip1);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MainMenuStrip = this.menuStrip1;
        this.MinimumSize = new System.Drawing.Size(948, 538);
        this.Name = "SlaveManagerForm";
        this.Load += new System.EventHandler(this.Form1_Load);
        this.menuStrip1.ResumeLayout(false);
        this.menuStrip1.PerformLayout();
        this.serviceControlPanel.ResumeLayout(false);
        this.tabControl1.ResumeLayout(false);
        this.tabPage1.ResumeLayout(false);
        this.tabPage2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dgvSlavesList)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.pbFullScreenMode)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Maps the <see cref="ActiveSecondaryServiceData" /> to <see cref="MachineInfo" />
    /// </summary>
    /// <param name="sourceSlave">The source slave.</param>
    /// <param name="targetSlave"> The target slave. </param>
    /// <returns>The updated machine info.</returns>
    internal static MachineInfo UpdateSlaveFromData(ActiveSecondaryServiceData sourceSlave, MachineInfo targetSlave)
    {
        if (targetSlave == null)
        {
            // Only the name is set at creation; the other fields are filled below, the same way as
            // for an existing row.
            targetSlave = new MachineInfo{MachineName = sourceSlave.MachineName};
        }

        // The service reports UTC; the grid shows local time.
        targetSlave.LastMigrationStartTime = sourceSlave.LastMigrationStartTimeUtc.ToLocalTime();
        targetSlave.NumberOfRunningTasks = sourceSlave.RunningMigrationsCount;
        targetSlave.Status = SlaveStatusMapper.ToSlaveStatus(sourceSlave);

        // An empty version or the unknown marker becomes the marker parsed as a Version, shown
        // with an " (Unknown)" suffix.
        if (string.IsNullOrEmpty(sourceSlave.Version) || sourceSlave.Version == ServiceBusConstants.UnknownVersion)
        {
            targetSlave.Version = new Version(ServiceBusConstants.UnknownVersion);
            targetSlave.VersionString = string.Format("{0} (Unknown)", targetSlave.Version);
        }
        else
        {
            bool parseResult = Version.TryParse(sourceSlave.Version, out var parsedVersion);
            if (parseResult)
            {
                targetSlave.Version = parsedVersion;
                targetSlave.VersionString = parsedVersion.ToString();
            }
            else
            {
                _logger.Warn("could not parse value of version");
                // Unparseable text becomes version 0.0, which sorts below any real build, so the
                // row counts as outdated.
                targetSlave.Version = new Version();
                targetSlave.VersionString = targetSlave.Version.ToString();
            }
        }

        // A case-insensitive suffix match on this computer's name, so "svc@HOST01" on host01 is
        // marked primary.
        targetSlave.IsPrimaryService =
            sourceSlave.MachineName.EndsWith(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);

        // For example, 1 day 2 h 3 min 4 s shows as "1:02:03:04", while 2 h 3 min 4 s shows as
        // "02:03:04".
        var ts = DateTime.UtcNow - sourceSlave.StartTime;
        targetSlave.Uptime = ts.Days > 0 ?
            ts.ToString(@"d\:hh\:mm\:ss") :
            ts.ToString(@"hh\:mm\:ss");

        return targetSlave;
    }

    /// <summary>
    /// Monitor remote slave nodes using service task
    /// </summary>
    private async Task MonitorSlavesUsingNServiceBusEndpoint()
    {
        // A new source per session. The polling loop reads this field each time, so replacing it
        // moves control of the old loop to the new source.
        _cancellationTokenSource = new CancellationTokenSource();
        // StartNew with an async lambda returns a task that completes at the lambda's first await,
        // so awaiting it does not wait for the loop to finish, and errors after the first delay
        // never reach StartMonitoringSlaves.
        await Task.Factory.StartNew(async () =>
                                         {
                                             while (!_cancellationTokenSource.IsCancellationRequested)
                                             {
                                                 RefreshListOfSlaveNodes();
                                                 // Cancelling makes Task.Delay throw
                                                 // TaskCanceledException, which ends the loop inside
                                                 // the inner task.
                                                 await Task.Delay(10000, _cancellationTokenSource.Token);
                                             }
                                         }, TaskCreationOptions.LongRunning);
    }

    private void MonitorSlavesUsingWebApi()
    {
        // The bus is built only once per form; later monitoring sessions reuse it.
        if (_slaveBus == null)
        {
            try
            {
                ServiceBusConfiguration slaveConfiguration = ServiceBusConfiguration.GetConfiguration();

                var busFactory = new BusFactory(slaveConfiguration.Endpoint, _container.Value, 60);

                _slaveBus = busFactory.CreateBus();

            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to monitor slave nodes");
                // Rethrown so StartMonitoringSlaves shows the error and skips polling.
                throw;
            }
        }
    }

    /// <summary>
    /// Starts the monitoring slaves.
    /// </summary>
    private async Task StartMonitoringSlaves()
    {
        try
        {
            // The bus is set up before polling starts, so a bus failure means no polling for this
            // session.
            MonitorSlavesUsingWebApi();
            await MonitorSlavesUsingNServiceBusEndpoint();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to query RemoteIIS Management Service service to get all active slaves.");
            ThreadSafeShowMessageBox("Failed to query SQL Server Service to get all active slaves."
                + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private static Autofac.IContainer InitializeContainer()
    {
        try
        {
            ContainerBuilder containerBuilder = new ContainerBuilder();
            ConfigurationSettingsReader reader = new ConfigurationSettingsReader();
            // Registers the Autofac modules listed in the application's configuration.
            containerBuilder.RegisterModule(reader);
            var container = containerBuilder.Build();

            return container;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Failed to initialize IOC container");
            throw;
        }
    }

    private bool IsSlaveWorkerVersionIsOld(MachineInfo data)
    {
        return data.Version < _slaveBuildVersion;
    }

    private void Form1_Load(object sender, EventArgs e)
    {
        try
        {
            _logger.Trace("Form1_Load");

            //Get ref to current app version
            _slaveBuildVersion = VersionHelper.GetAppVersion();

            //Update form title with current version
            this.Text = VersionHelper.GetZenroVoVersionName() + " Administration";

            // The menu strip itself is hidden, so its File and Help items are reached through the
            // header context menu.
            this.contextMenuHeaderMetro.Items.Add(ToolStripMenuItemFile);
            this.contextMenuHeaderMetro.Items.Add(ToolStripMenuItemHeleper);
            contextMenuHeaderMetro.Items.Add(ToolStripMenuItemHelp);

            //Add event handlers
            this.dgvSlavesList.CellValueNeeded += new DataGridViewCellValueEventHandler(dgvSlavesList_CellValueNeeded);
            this.dgvSlavesList.CellContentClick += dgvSlavesList_CellContentClick;
            // Turned off before DataSource is set, so only the designer columns appear and none
            // are generated from MachineInfo properties.
            this.dgvSlavesList.AutoGenerateColumns = false;
            this.dgvSlavesList.DataSource = SlavesData;
            dgvSlavesList.DoubleBuffered(true);

            ((DataGridViewImageColumn)dgvSlavesList.Columns["Column_IsPrimaryService"]).DefaultCellStyle.NullValue = null; //Remove default icon (red x)
            this.serviceControl1.Init(@"ZenroVo", true);

            // A background thread does not keep the process alive. The parameterless overload
            // gives the quiet check with its 4 s pause, off the UI thread.
            Thread threadUpdateCheck = new Thread(CheckOnlineUpdates) { Name = "Check ZenroVo Updates", IsBackground = true };
            threadUpdateCheck.Start();

            _logger.Trace(ZenroVoMessages.Trace_StartedLoadSlaveListFromAPI);

            //Go fetch master information
            IMasterRegistryRepository masterRegistryRepository = _container.Value.Resolve<IMasterRegistryRepository>();
            // May return null; the null case leaves _isMasterServer false.
            MasterRegistryEntry master = masterRegistryRepository.Get();

            bool masterEndpointAvailable = master != null && !string.IsNullOrEmpty(master.MasterEndpoint);
            if (masterEndpointAvailable)
            {
                // The endpoint must end with '.' followed by this machine's name, ignoring case,
                // so a different host whose name merely ends with the same letters is not matched.
                // The primary service's guard (060 PrimaryServiceGuard) registers the bare machine name.
                _isMasterServer = string.Equals(master.MasterEndpoint, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase)
                    || master.MasterEndpoint.EndsWith('.' + Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);
            }

            _logger.Trace(string.Format(ZenroVoMessages.Trace_RetrivevdMasterInformationFromRegistry, Environment.MachineName, master?.MasterEndpoint, _isMasterServer));

            //The monitoring tab is only available on the master server
            if (!_isMasterServer)
            {
                // Non-master machines lose the monitor page and the help item.
                tabControl1.TabPages.Remove(tabPage2);
                helpToolStripMenuItem2.Visible = false;
            }

            _logger.Trace(ZenroVoMessages.Trace_CompletedLoadSlaveListFromAPI);

            //Start refreshing info in monitoring tabs 
            //if we are on the master server and the settings ask for the remote monitoring tab
            if (appSettings.ShowRemoteConnectionTab && _isMasterServer)
            {
                //Force the control to fire tabControl1_SelectedIndexChanged
                tabControl1.SelectedIndex = tabControl1.TabPages.IndexOf(tabPage2);
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Error loading zenrovo form user interface");
            // Any load failure is logged and shown; the form stays open with whatever had been set
            // up so far.
            this.ThreadSafeShowMessageBox(
                "Failed to refresh slave list." + exception.Message,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    #endregion Private Methods
}
