/*
 * Shows a grid of remote machines, lets the user pick some and enter admin credentials, then
 * upgrades the picked machines in parallel through a PowerShell remoting call. On load, each
 * MachineInfo becomes a checked MachineUpdate row bound to the grid, and the installer URL is read
 * from global settings. The Update button validates input, captures the credentials and URL in a
 * MigrationSettings object, and starts a background task running ManageUpgradeProcess for each
 * checked row. Workers write status and details into the shared rows through SetUpdateResult and
 * refresh the grid via DataRefresh. A continuation, CheckTaskExceptions, reports the outcome and
 * re-enables the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.UI;
using mireza.Common.Extensions;
using PoweredBy.DataAccess;
using mireza.Migration.Core;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using MaterialSkin.Controls;

public sealed partial class UpgradeForm : SingletonForm
{
    private Version _appVersion;
    private string _migratorInstallerUrl;
    private readonly Autofac.IContainer _iocContainer;
    private readonly IConnectionFactory _connectionFactory;
    /// <summary>
    /// Rows bound to the grid; btnOkay_Click replaces this list rather than editing it, so code
    /// must read it through GetDataSource.
    /// </summary>
    private BindingList<MachineUpdate> _dataSource = new BindingList<MachineUpdate>();
    /// <summary>
    /// Static, so one lock is shared by every instance of the form; DataRefresh uses it to let only
    /// one grid refresh run at a time.
    /// </summary>
    private readonly static object _synchronizer = new object();
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    private Task _task;
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Credentials and installer URL captured once per run; worker threads read it while the run is
    /// active.
    /// </summary>
    private MigrationSettings _upgradeRequestConnectionInfo = new MigrationSettings();
    /// <summary>
    /// Supplies the Status column's icon, which has no bound property and is filled in
    /// dgMachines_CellValueNeeded.
    /// </summary>
    private readonly static Dictionary<UpdateStatus, Icon> _statusIcons = new Dictionary<UpdateStatus, Icon>()
    {
        {UpdateStatus.Updated, Resources.check_mark },
        {UpdateStatus.Updating, Resources.updating },
        {UpdateStatus.Failed, Resources.failed },
        {UpdateStatus.NotUpdated, Resources.not_updated }
    };
    private IList<MachineInfo> _migrations;

    public UpgradeForm(Autofac.IContainer iocContainer, IList<MachineInfo> migrations)
    {
        _iocContainer = iocContainer ?? throw new ArgumentNullException(nameof(iocContainer));
        _migrations = migrations ?? throw new ArgumentNullException(nameof(migrations));
        _connectionFactory = _iocContainer.Resolve<IConnectionFactory>();
        // Set before InitializeComponent, so font-based auto scaling measures against the message
        // box font.
        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
    }

    private BindingList<MachineUpdate> GetDataSource() => _dataSource;
    private void SetDataSource(BindingList<MachineUpdate> val) { _dataSource = val; }
    private MigrationSettings GetUpgradeRequestConnectionInfo() => _upgradeRequestConnectionInfo;
    private void SetUpgradeRequestConnectionInfo(MigrationSettings val) { _upgradeRequestConnectionInfo = val; }

    /// <summary>
    /// A fresh list each call, holding only rows whose checkbox is ticked; callers get a snapshot,
    /// not a live view.
    /// </summary>
    private List<MachineUpdate> GetMachinesToUpdate() => GetDataSource().Where(x => x.Update).ToList();

    private void MachineUpdaterForm_Load(object sender, EventArgs e)
    {
        try
        {
            // Every machine starts checked with status NotUpdated, so a plain Update click targets
            // all of them.
            SetDataSource(new BindingList<MachineUpdate>(_migrations.Select(CreateMachineUpdaterDataSource).ToList()));

            _appVersion = VersionHelper.GetAppVersion();

            dgMachines.AutoGenerateColumns = false;
            dgMachines.DataSource = GetDataSource();
            dgMachines.DoubleBuffered(true);

            var globalSettings = new GlobalSettings(_connectionFactory.ConnectionString);
            globalSettings.Load();
            _migratorInstallerUrl = globalSettings.InstallerUrl;
            _logger.Debug("Is _migratorInstallerUrl empty: {0}", _migratorInstallerUrl);
            linkMigratorAlternative.Text = string.Format(linkMigratorAlternative.Text, _appVersion);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Upgrader items loading failed.");
            // Rethrows after logging, so a failure here escapes the Load handler instead of
            // showing a partly filled grid.
            throw;
        }
    }

    private MachineUpdate CreateMachineUpdaterDataSource(MachineInfo migration)
    {
        MachineUpdate result = new MachineUpdate();
        result.Update = true;
        result.Version = migration.Version;
        result.MachineName = migration.MachineName;
        // The resolved address becomes the target host for the upgrade call, not only a display
        // value.
        result.IpAddress = GetIpAddressFromMachineName(migration.MachineName).ToString();
        result.UpdateStatus = UpdateStatus.NotUpdated;
        result.UpdateDetails = string.Empty;
        return result;
    }

    private string GetIpAddressFromMachineName(string machineName)
    {
        // Takes the text after the last '@', for example "svc@pc01" gives "pc01"; a name with no
        // '@' is used whole.
        string hostName = machineName.Split('@').Last();
        try
        {
            return HostNameResolver.GetIPAddressFromHostName(hostName);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Hostname: {0} resolution failed.", hostName);
            // Falls back to the host name so the row stays usable and the upgrade is attempted by
            // name.
            return hostName;
        }
    }

    private void btnOkay_Click(object sender, EventArgs e)
    {
        try
        {
            // Ignores clicks while a run is still in progress, so a second run cannot start over
            // the same rows.
            if (_task != null && !_task.IsCompleted)
                return;

            List<MachineUpdate> machineUpdaterDataSources = GetDataSource().ToList();
            // Machines already upgraded drop out of the grid and the rest are reset; for example
            // rows Updated, Failed and NotUpdated leave two rows, both NotUpdated with empty
            // details, and their checkboxes keep their state.
            machineUpdaterDataSources.RemoveAll(x => x.UpdateStatus == UpdateStatus.Updated); // remove successful task to upgrade
            machineUpdaterDataSources.ForEach(x => { x.UpdateStatus = UpdateStatus.NotUpdated; x.UpdateDetails = string.Empty; }); // reset failed task for retry
            SetDataSource(new BindingList<MachineUpdate>(machineUpdaterDataSources));
            dgMachines.DataSource = GetDataSource();

            DataRefresh();

            // Gathers every problem first, so the user sees all of them in one box, one per line.
            List<string> errorMessages = new List<string>();
            if (!GetMachinesToUpdate().Any())
                errorMessages.Add("Please select one or more items to update.");
            if (string.IsNullOrEmpty(txtUserName.Text))
                errorMessages.Add(Resources.MachineUpdaterForm_InvalidUserName);
            if (string.IsNullOrEmpty(txtPassword.Text))
                errorMessages.Add(Resources.MachineUpdaterForm_InvalidPassword);
            if (string.IsNullOrEmpty(_migratorInstallerUrl))
                errorMessages.Add(Resources.MachineUpdaterForm_InvalidUpdaterUrl);
            if (errorMessages.Any())
            {
                ThreadSafeShowMessageBox(string.Join(Environment.NewLine, errorMessages), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var upgradeRequestConnectionInfo = new MigrationSettings();
            upgradeRequestConnectionInfo.UserName = txtUserName.Text;
            upgradeRequestConnectionInfo.Password = txtPassword.Text;
            upgradeRequestConnectionInfo.InstallUrl = _migratorInstallerUrl;
            // Each worker sends only its own address, so this host list is stored alongside the
            // credentials but is not what ManageUpgradeProcess passes.
            upgradeRequestConnectionInfo.HostNames = GetMachinesToUpdate().Select(x => x.IpAddress).ToList();
            SetUpgradeRequestConnectionInfo(upgradeRequestConnectionInfo);
            StartUpgradeProcess();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error has occured.");
            ThreadSafeShowMessageBox(Resources.MachineUpdaterForm_ErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void StartUpgradeProcess()
    {
        this.CallSafeThreadAction(DisableUpgradeButton, btnOkay);
        this.CallSafeThreadAction(ShowProgressCircle, pbWorking);
        // Locks the checkbox column, because GetMachinesToUpdate is called again by workers and
        // the continuation and must see the same selection.
        this.CallSafeThreadAction(() => dgMachines.Columns[nameof(MachineUpdate.Update)].ReadOnly = true, dgMachines);
        GetMachinesToUpdate().ForEach(x => { x.UpdateDetails = Resources.MachineUpdaterForm_UpgradeInProgress; x.UpdateStatus = UpdateStatus.Updating; });
        DataRefresh();
        _cancellationTokenSource = new CancellationTokenSource();
        _task = Task.Factory.StartNew(() =>
        {
            // The token stops Parallel.ForEach from starting further machines once cancelled;
            // CheckTaskExceptions runs after the task however it ends.
            Parallel.ForEach(GetMachinesToUpdate(), new ParallelOptions { CancellationToken = _cancellationTokenSource.Token }, ManageUpgradeProcess);
        }, _cancellationTokenSource.Token).ContinueWith(CheckTaskExceptions);
    }

    private void DataRefresh()
    {
        // If another thread holds the lock, this call returns without refreshing rather than
        // waiting.
        if (Monitor.TryEnter(_synchronizer))
        {
            try
            {
                // Invoke blocks the calling worker until the UI thread has rebound and repainted
                // the grid.
                Invoke((MethodInvoker)(() =>
                {
                    dgMachines.ResetBindings();
                    dgMachines.Invalidate();
                }));
            }
            finally
            {
                Monitor.Exit(_synchronizer);
            }
        }
    }

    private void MachineUpdaterForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        try
        {
            if (_task != null && !_task.IsCompleted)
            {
                // Confirming only signals cancellation and lets the form close; upgrades already
                // inside Execute are not waited for.
                if (ThreadSafeShowMessageBox(Resources.MachineUpdaterForm_ExitConfirmation, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    _cancellationTokenSource.Cancel();
                    _logger.Warn("Machine configuration aborted. Air-lift machine upgrade task is not complete.");
                }
                else
                {
                    // Declining keeps the form open and the run continues.
                    e.Cancel = true;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unexpected error.");
        }
    }

    private void dgMachines_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // The grid is in virtual mode and this column has no data property, so its icon is looked
        // up from the row's current status.
        if (dgMachines.Columns[e.ColumnIndex].Name == nameof(MachineUpdate.UpdateStatus))
        {
            var item = (MachineUpdate)dgMachines.Rows[e.RowIndex].DataBoundItem;
            e.Value = _statusIcons[item.UpdateStatus];
        }
    }

    private void CheckTaskExceptions(Task task)
    {
        try
        {
            // Cancellation first, then a fault, then per-machine results; only the last path shows
            // a summary.
            if (task.IsCanceled)
            {
                _logger.Warn("Install item has been cancelled.");
                return;
            }

            if (task.IsFaulted)
            {
                Exception exception = task.Exception;
                // Only the first inner exception is reported when the task faulted.
                if (exception is AggregateException && exception.InnerException != null)
                {
                    exception = exception.InnerException;
                    _logger.Error(exception, $"The machine upgrade task failed to start. Details:{exception.Message}");
                    string message = $"The machine upgrade task failed to start. Details:{Environment.NewLine}{exception.Message}{Environment.NewLine} Please take a screenshot of this error message and contact Technical Support.";
                    ThreadSafeShowMessageBox(message ?? string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            // Counts come from the checked rows; for example 5 checked with 2 Failed reports 2 in
            // the failure message, and with none failed the success message reports 5.
            if (GetMachinesToUpdate().Any(x => x.UpdateStatus == UpdateStatus.Failed))
            {
                int failed = GetMachinesToUpdate().Count(x => x.UpdateStatus == UpdateStatus.Failed);
                string failedMessage = string.Format(Resources.MachineUpdaterForm_AfterUpgradeFailedMessage, failed, VersionHelper.GetZenroVoVersionName(), _appVersion);
                ShowMessage(failedMessage, true);
            }
            else
            {
                string successMessage = string.Format(Resources.MachineUpdaterForm_AfterUpgradeSuccessMessage, GetMachinesToUpdate().Count, VersionHelper.GetZenroVoVersionName(), _appVersion);
                ShowMessage(successMessage, false);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unexpected error.");
            ThreadSafeShowMessageBox(Resources.MachineUpdaterForm_ErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on every path, so the button, progress image and checkbox column are restored
            // even after an error.
            this.CallSafeThreadAction(EnableUpgradeButton, btnOkay);
            this.CallSafeThreadAction(HideProgressCircle, pbWorking);
            this.CallSafeThreadAction(() => { dgMachines.Columns[nameof(MachineUpdate.Update)].ReadOnly = false; }, dgMachines);
        }
    }

    private void DisableUpgradeButton() => btnOkay.Enabled = false;

    private void ShowProgressCircle() => pbWorking.Visible = true;

    private void EnableUpgradeButton() => btnOkay.Enabled = true;

    private void EnableReadOnly()
    {
        dgMachines.Columns[nameof(MachineUpdate.Update)].ReadOnly = false;
    }

    private void ManageUpgradeProcess(MachineUpdate dataSource)
    {
        try
        {
            // Checked before and after the remote call; the resulting exception is caught below,
            // so a cancelled machine is marked Failed rather than ending the whole loop.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            _logger.Debug("Upgrade request initiated for machine: {0}; IP: {1}", dataSource.MachineName, dataSource.IpAddress);
            // Resolved per machine, so each parallel worker gets its own executor from the
            // container.
            var zenroVoServiceManagerPowerShellExecutor = _iocContainer.Resolve<IPowerShellFunctionExecutor>();
            var result = zenroVoServiceManagerPowerShellExecutor.Execute(
                PowerShellFunctions.Contexts.WinRmUpgrade(GetUpgradeRequestConnectionInfo().InstallUrl, new List<string> { dataSource.IpAddress },
                GetUpgradeRequestConnectionInfo().UserName, GetUpgradeRequestConnectionInfo().Password), false);

            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            _logger.Info("Upgrade request finished for machine: {0}; Output: {1}", dataSource.MachineName, result);

            if (result.Success)
            {
                var resultOutput = result.ResultsAsStrings();
                // Success of the call alone is not enough; the output must contain an exit code
                // line equal to zero.
                var filteredOutput = resultOutput.FirstOrDefault(x => x.StartsWith("ExitCode="));
                var output = string.Join(Environment.NewLine, resultOutput);
                UpdateStatus status = UpdateStatus.Failed;
                // "ExitCode= 0" trims to "0" and marks Updated; "ExitCode=2", a non-number or a
                // missing line leaves Failed. The full output goes into the details either way.
                if (!string.IsNullOrEmpty(filteredOutput) && int.TryParse(filteredOutput.Replace("ExitCode=", string.Empty).Trim(), out int exitCode) && exitCode == 0)
                    status = UpdateStatus.Updated;

                SetUpdateResult(dataSource.MachineName, status, output);
            }
            else
            {
                // When the call itself failed, the result's text is stored as the details.
                SetUpdateResult(dataSource.MachineName, UpdateStatus.Failed, result.ToString());
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error has occurred on Machine: {0}", dataSource.MachineName);
            SetUpdateResult(dataSource.MachineName, UpdateStatus.Failed, ex.Message);
        }
    }

    private void SetUpdateResult(string machineName, UpdateStatus updateStatus, string details)
    {
        // Matches by machine name among checked rows, so with duplicate names only the first such
        // row is updated.
        MachineUpdate machineUpdaterDataSource = GetMachinesToUpdate().FirstOrDefault(x => x.MachineName == machineName);
        if (machineUpdaterDataSource != null)
        {
            machineUpdaterDataSource.UpdateStatus = updateStatus;
            machineUpdaterDataSource.UpdateDetails = details;

            DataRefresh();
        }
    }

    private DialogResult ShowMessage(string message, bool isWarning)
    {
        // Called from the continuation's thread, so the dialog is moved to the UI thread and its
        // result returned from there.
        if (InvokeRequired)
            return (DialogResult)Invoke(new Func<DialogResult>(() =>
            {
                MessageDialog confirmDialog = new MessageDialog(message, isWarning);
                return confirmDialog.ShowDialog(this);
            }));

        MessageDialog confirmDialog1 = new MessageDialog(message, isWarning);
        return confirmDialog1.ShowDialog(this);
    }

    private void HideProgressCircle() => pbWorking.Visible = false;
}
