/*
 * Lets the user pick machines from a grid, enter credentials, and run a PowerShell upgrade on each
 * picked machine in parallel, showing a status icon and details per row. On Load the grid is
 * filled from the machine list given to the constructor, and the installer URL is read from global
 * settings. Clicking the upgrade button validates the input, packs it into an ExportOptions, and
 * starts a background task. That task runs one executor call per selected machine and writes
 * results back into the shared binding list. A continuation then reports the outcome and restores
 * the controls on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using PoweredBy.DataAccess;

/// <summary>
/// Window which displays a list of machines to upgrade to WinRm 3.0 and shows the result of the upgrade for each machine.
/// </summary>
public sealed class UpdateForm : SingletonForm
{
    /// <summary>
    /// Supplies the image for the virtual-mode "Status" column; every UpdateStatus value used by
    /// this form has an entry, so the lookup in the cell handler does not miss.
    /// </summary>
    private static readonly Dictionary<UpdateStatus, Icon> _statusIcons = new Dictionary<UpdateStatus, Icon>
    {
        [UpdateStatus.NotUpdated] = Icons.GetPendingIcon(),
        [UpdateStatus.Updating] = Icons.GetInProgressIcon(),
        [UpdateStatus.Updated] = Icons.GetOkIcon(),
        [UpdateStatus.Failed] = Icons.GetErrorIcon()
    };

    /// <summary>
    /// Static, so it is shared by every instance; it only keeps grid refreshes from overlapping,
    /// not the data they read.
    /// </summary>
    private static object LockObject = new object();

    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    private Version _appVersion;
    /// <summary>
    /// Filled on Load from global settings and used both by the download link and as the installer
    /// source passed to the upgrade script; an empty value blocks the upgrade.
    /// </summary>
    private string _installerUrl;

    private readonly Autofac.IContainer _container;
    private readonly IConnectionFactory _connectionFactory;

    /// <summary>
    /// Also read from worker threads through MachinesSelected while an upgrade runs, and updated by
    /// them through UpdateMachineItemToUpgradeWinRm.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private BindingList<MachineUpdate> _machines = new BindingList<MachineUpdate>();

    /// <summary>
    /// Holds the continuation returned by ContinueWith, so it completes only after
    /// LogTaskExceptions has restored the UI; the click and closing handlers test it to tell
    /// whether a run is active.
    /// </summary>
    private Task _task;
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Replaced on each upgrade click; the worker reads the username, password and installer URL
    /// back from it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ExportOptions _parameters = new ExportOptions();

    private IList<MachineInfo> _zenroVoItemFiles;

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateForm"/> class.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="zenroVoItemFiles">The machines shown in the list.</param>
    /// <exception cref="System.ArgumentNullException">
    /// container
    /// or
    /// zenroVoItemFiles
    /// </exception>
    public UpdateForm(Autofac.IContainer container, IList<MachineInfo> zenroVoItemFiles)
    {
        // Both arguments are checked here, so later code can use them without null tests.
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _zenroVoItemFiles = zenroVoItemFiles ?? throw new ArgumentNullException(nameof(zenroVoItemFiles));
        // The connection factory is needed on Load to read the installer URL from global settings.
        _connectionFactory = _container.Resolve<IConnectionFactory>();
        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
    }

    /// <summary>
    /// Assigning a new list does not rebind the grid; callers must also set the grid's DataSource,
    /// as the upgrade handler does.
    /// </summary>
    private BindingList<MachineUpdate> Machines
    {
        get => _machines;
        set => _machines = value;
    }

    private ExportOptions Parameters
    {
        get => _parameters;
        set => _parameters = value;
    }

    /// <summary>
    /// Builds a fresh list each call from the current checkbox values, so the worker, the result
    /// writer and the final summary each see the selection as it is at that moment.
    /// </summary>
    private List<MachineUpdate> MachinesSelected => Machines.Where(p => p.Update).ToList();

    private MachineUpdate Convert(MachineInfo zenroVoItemFile)
    {
        var result = new MachineUpdate
        {
            Update = true,
            Version = zenroVoItemFile.Version,
            MachineName = zenroVoItemFile.MachineName,
            IpAddress = GetIpAddress(zenroVoItemFile.MachineName).ToString(),
            UpdateStatus = UpdateStatus.NotUpdated,
            UpdateDetails = string.Empty
        };

        return result;
    }

    private string GetIpAddress(string value)
    {
        // Takes the text after the last '@', e.g. "admin@srv01" resolves "srv01"; a name with no
        // '@' is used whole.
        var hostName = value.Split('@').Last();
        string result;

        try
        {
            result = HostNameResolver.GetIPAddressFromHostName(hostName);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Error occured when trying to resolve ip address for host {hostName}");
            // On a resolution failure the host name itself is shown and later used as the target
            // address.
            result = hostName;
        }

        return result;
    }

    private void UpgradeWinRmClient_OnClickUpgrade(object sender, EventArgs args)
    {
        try
        {
            // Ignores the click while a run, including its continuation, is still in progress.
            if (_task != null && !_task.IsCompleted)
            {
                return;
            }

            var machines = Machines.ToList();
            // Machines already upgraded are dropped from the list, and the rest are reset. For
            // example, with three rows where one is Updated, the grid shows two rows, both
            // NotUpdated with empty details.
            machines.RemoveAll(p => p.UpdateStatus == UpdateStatus.Updated);

            machines.ForEach(p =>
            {
                p.UpdateStatus = UpdateStatus.NotUpdated;
                p.UpdateDetails = string.Empty;
            });

            Machines = new BindingList<MachineUpdate>(machines);
            // The grid must be pointed at the new list; otherwise it keeps showing the old one.
            dataGridViewMachines.DataSource = Machines;
            RefreshDataGridViewMachines();

            var errorMessages = new List<string>();

            // All checks run before any message is shown, so the user sees every problem at once,
            // one per line.
            if (!MachinesSelected.Any())
            {
                errorMessages.Add("Select at least one machine.");
            }

            if (string.IsNullOrEmpty(textBoxUsername.Text))
            {
                errorMessages.Add("Username is required.");
            }

            if (string.IsNullOrEmpty(textBoxPassword.Text))
            {
                errorMessages.Add("Password is required.");
            }

            if (string.IsNullOrEmpty(_installerUrl))
            {
                errorMessages.Add("Installer link is not configured.");
            }

            if (errorMessages.Any())
            {
                ThreadSafeShowMessageBox(string.Join(Environment.NewLine, errorMessages), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var parameters = new ExportOptions();
            // The ExportOptions fields carry the run's inputs: Title holds the username,
            // Description the password, Name the installer URL, and Items the selected addresses.
            parameters.SetTitle(textBoxUsername.Text);
            parameters.SetDescription(textBoxPassword.Text);
            parameters.SetName(_installerUrl);
            parameters.SetItems(MachinesSelected.Select(p => p.IpAddress).ToList());

            Parameters = parameters;

            StartUpdate();
        }
        catch (Exception exception)
        {
            _logger.Error(exception, $"Error occured" );
            ThreadSafeShowMessageBox("An error occured, check the log for more details.", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void StartUpdate()
    {
        // The button, progress image and checkbox column are changed through CallSafeThreadAction,
        // and they are restored the same way in the finally block of LogTaskExceptions.
        this.CallSafeThreadAction(DisableUpgradeButton, buttonUpgrade);
        this.CallSafeThreadAction(ShowProgress, pictureBoxProgress);
        this.CallSafeThreadAction(MakeReadOnly, dataGridViewMachines);

        // Rows are marked Updating before the task starts, so every selected row shows the
        // in-progress icon at once.
        MachinesSelected.ForEach(p =>
        {
            p.UpdateDetails = "Waiting for update...";
            p.UpdateStatus = UpdateStatus.Updating;
        });

        RefreshDataGridViewMachines();

        _cancellationTokenSource = new CancellationTokenSource();

        // The continuation runs whether the work finishes, faults or is canceled, so the UI is
        // always unlocked afterwards.
        _task = Task.Factory
                    .StartNew(UpdateMachineWinRm, _cancellationTokenSource.Token)
                    .ContinueWith(LogTaskExceptions);
    }

    private void RefreshDataGridViewMachines()
    {
        // TryEnter does not wait: if another thread is refreshing, this refresh is skipped. It
        // relies on a later refresh to show the latest row values.
        var lockTaken = Monitor.TryEnter(LockObject);

        if (lockTaken)
        {
            try
            {
                // Invoke runs the rebinding on the UI thread and blocks the caller until it
                // finishes, so worker threads can call this method.
                Invoke((MethodInvoker)RefreshBindings);
            }
            finally
            {
                Monitor.Exit(LockObject);
            }
        }
    }

    private void UpgradeWinRmClient_OnClosing(object sender, FormClosingEventArgs args)
    {
        try
        {
            if (_task != null && !_task.IsCompleted)
            {
                var dialogResult = ThreadSafeShowMessageBox("An action is in progress. Do you want to cancel it?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (dialogResult == DialogResult.OK)
                {
                    // After confirmation the token is canceled and the form keeps closing; the
                    // worker stops at its next cancellation check.
                    _cancellationTokenSource.Cancel();
                    _logger.Warn("Canceling action");
                }
                else
                {
                    // Declining keeps the form open and leaves the run going.
                    args.Cancel = true;
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error occured while closing the form");
        }
    }

    private void UpgradeWinRmClient_OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs args)
    {
        var dataGridViewColumn = dataGridViewMachines.Columns[args.ColumnIndex];

        // The image column's Name is "Status" and it has no DataPropertyName, so in virtual mode
        // its icon comes from this handler using the row's bound item.
        if (dataGridViewColumn.Name == "Status")
        {
            var dataGridViewRow = dataGridViewMachines.Rows[args.RowIndex];
            var machineItemToUpgradeWinRm = (MachineUpdate) dataGridViewRow.DataBoundItem;
            args.Value = _statusIcons[machineItemToUpgradeWinRm.UpdateStatus];
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // Only the designer container is disposed here; the status icons are static and stay
        // alive.
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        var dataGridViewCellStyle1 = new DataGridViewCellStyle();
        var dataGridViewCellStyle2 = new DataGridViewCellStyle();
        var dataGridViewCellStyle3 = new DataGridViewCellStyle();
        var dataGridViewCellStyle4 = new DataGridViewCellStyle();
        var resources = new ComponentResourceManager(typeof(UpdateForm));
        dataGridViewMachines = new DataGridView();
        Update = new DataGridViewCheckBoxColumn();
        dataGridViewTextBoxColumnMachine = new DataGridViewTextBoxColumn();
        dataGridViewImageColumnStatus = new DataGridViewImageColumn();
        Status = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumnIpAddress = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumnVersion = new DataGridViewTextBoxColumn();
        buttonUpgrade = new Button();
        groupBoxCredentials = new GroupBox();
        labelNotes = new Label();
        labelInstallerUrl = new Label();
        linkLabelInstaller = new LinkLabel();
        textBoxUsername = new TextBox();
        textBoxPassword = new TextBox();
        labelPasswordInfo = new Label();
        labelUsernameInfo = new Label();
        buttonClose = new Button();
        pictureBoxProgress = new PictureBox();
        ((ISupportInitialize)dataGridViewMachines).BeginInit();
        groupBoxCredentials.SuspendLayout();
        ((ISupportInitialize)pictureBoxProgress).BeginInit();
        SuspendLayout();
        // 
        // dataGridViewMachines
        // 
        dataGridViewMachines.AllowUserToAddRows = false;
        dataGridViewMachines.AllowUserToDeleteRows = false;
        dataGridViewCellStyle1.BackColor = Color.WhiteSmoke;
        dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
        dataGridViewCellStyle1.Padding = new Padding(0, 5, 0, 5);
        dataGridViewCellStyle1.SelectionBackColor = Color.WhiteSmoke;
        dataGridViewCellStyle1.SelectionForeColor = SystemColors.ControlText;
        dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
        dataGridViewMachines.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
        dataGridViewMachines.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dataGridViewMachines.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dataGridViewMachines.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        dataGridViewMachines.BackgroundColor = SystemColors.ControlLightLight;
        dataGridViewMachines.BorderStyle = BorderStyle.None;
        dataGridViewMachines.CellBorderStyle = DataGridViewCellBorderStyle.None;
        dataGridViewMachines.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        dataGridViewMachines.Columns.AddRange(new DataGridViewColumn[] { Update, dataGridViewTextBoxColumnMachine, dataGridViewImageColumnStatus, Status, dataGridViewTextBoxColumnIpAddress, dataGridViewTextBoxColumnVersion });
        dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = SystemColors.Window;
        dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
        dataGridViewCellStyle2.SelectionBackColor = SystemColors.Window;
        dataGridViewCellStyle2.SelectionForeColor = SystemColors.ControlText;
        dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
        dataGridViewMachines.DefaultCellStyle = dataGridViewCellStyle2;
        dataGridViewMachines.GridColor = SystemColors.ControlLightLight;
        dataGridViewMachines.Location = new Point(1, 181);
        dataGridViewMachines.Name = "dataGridViewMachines";
        dataGridViewMachines.RowHeadersVisible = false;
        dataGridViewCellStyle3.Padding = new Padding(0, 5, 0, 5);
        dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
        dataGridViewMachines.RowsDefaultCellStyle = dataGridViewCellStyle3;
        dataGridViewMachines.RowTemplate.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
        dataGridViewMachines.RowTemplate.Height = 28;
        dataGridViewMachines.SelectionMode = DataGridViewSelectionMode.CellSelect;
        dataGridViewMachines.Size = new Size(816, 271);
        dataGridViewMachines.TabIndex = 0;
        dataGridViewMachines.VirtualMode = true;
        dataGridViewMachines.CellValueNeeded += new DataGridViewCellValueEventHandler(UpgradeWinRmClient_OnCellValueNeeded);
        // 
        // Update
        // 
        Update.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
        Update.DataPropertyName = "Update";
        Update.HeaderText = "Select";
        Update.Name = "Update";
        Update.Width = 54;
        // 
        // dataGridViewTextBoxColumnMachine
        // 
        dataGridViewTextBoxColumnMachine.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        dataGridViewTextBoxColumnMachine.DataPropertyName = "MachineName";
        dataGridViewTextBoxColumnMachine.FillWeight = 63.01185F;
        dataGridViewTextBoxColumnMachine.HeaderText = "Which machine is going to be upgrade?";
        dataGridViewTextBoxColumnMachine.Name = "MachineName";
        dataGridViewTextBoxColumnMachine.ReadOnly = true;
        dataGridViewTextBoxColumnMachine.SortMode = DataGridViewColumnSortMode.NotSortable;
        // 
        // dataGridViewImageColumnStatus
        // 
        dataGridViewImageColumnStatus.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
        dataGridViewImageColumnStatus.HeaderText = "WinRm 3.0";
        dataGridViewImageColumnStatus.Name = "Status";
        dataGridViewImageColumnStatus.ReadOnly = true;
        dataGridViewImageColumnStatus.Resizable = DataGridViewTriState.True;
        dataGridViewImageColumnStatus.Width = 87;
        // 
        // Status
        // 
        Status.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        Status.DataPropertyName = "UpdateDetails";
        Status.HeaderText = "Details";
        Status.Name = "UpdateDetails";
        Status.ReadOnly = true;
        Status.SortMode = DataGridViewColumnSortMode.NotSortable;
        // 
        // dataGridViewTextBoxColumnIpAddress
        // 
        dataGridViewTextBoxColumnIpAddress.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        dataGridViewTextBoxColumnIpAddress.DataPropertyName = "IpAddress";
        dataGridViewTextBoxColumnIpAddress.HeaderText = "IpAddress";
        dataGridViewTextBoxColumnIpAddress.Name = "dataGridViewTextBoxColumn4";
        dataGridViewTextBoxColumnIpAddress.ReadOnly = true;
        dataGridViewTextBoxColumnIpAddress.SortMode = DataGridViewColumnSortMode.NotSortable;
        dataGridViewTextBoxColumnIpAddress.Width = 64;
        // 
        // dataGridViewTextBoxColumnVersion
        // 
        dataGridViewTextBoxColumnVersion.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
        dataGridViewTextBoxColumnVersion.DataPropertyName = "Version";
        dataGridViewCellStyle4.Format = "0.0.0.0";
        dataGridViewCellStyle4.NullValue = null;
        dataGridViewTextBoxColumnVersion.DefaultCellStyle = dataGridViewCellStyle4;
        dataGridViewTextBoxColumnVersion.FillWeight = 70.27987F;
        dataGridViewTextBoxColumnVersion.HeaderText = "Version";
        dataGridViewTextBoxColumnVersion.Name = "dataGridViewTextBoxColumnVersion";
        dataGridViewTextBoxColumnVersion.ReadOnly = true;
        dataGridViewTextBoxColumnVersion.SortMode = DataGridViewColumnSortMode.NotSortable;
        dataGridViewTextBoxColumnVersion.Width = 48;
        // 
        // buttonUpgrade
        // 
        buttonUpgrade.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        buttonUpgrade.Location = new Point(604, 458);
        buttonUpgrade.Name = "buttonUpgrade";
        buttonUpgrade.Size = new Size(101, 23);
        buttonUpgrade.TabIndex = 1;
        buttonUpgrade.Text = "Configure WinRm";
        buttonUpgrade.UseVisualStyleBackColor = true;
        buttonUpgrade.Click += UpgradeWinRmClient_OnClickUpgrade;
        // 
        // groupBoxCredentials
        // 
        groupBoxCredentials.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        groupBoxCredentials.Controls.Add(labelNotes);
        groupBoxCredentials.Controls.Add(labelInstallerUrl);
        groupBoxCredentials.Controls.Add(linkLabelInstaller);
        groupBoxCredentials.Controls.Add(textBoxUsername);
        groupBoxCredentials.Controls.Add(textBoxPassword);
        groupBoxCredentials.Controls.Add(labelPasswordInfo);
        groupBoxCredentials.Controls.Add(labelUsernameInfo);
        groupBoxCredentials.Location = new Point(5, 67);
        groupBoxCredentials.Name = "groupBoxCredentials";
        groupBoxCredentials.Size = new Size(810, 108);
        groupBoxCredentials.TabIndex = 11;
        groupBoxCredentials.TabStop = false;
        groupBoxCredentials.Text = "Credentials to install the software";
        // 
        // labelNotes
        // 
        labelNotes.AutoSize = true;
        labelNotes.Location = new Point(10, 60);
        labelNotes.Name = "labelNotes";
        labelNotes.Size = new Size(507, 13);
        labelNotes.TabIndex = 47;
        labelNotes.Text = "Note : Here you set the machines with Winrm or Winrm 3. All other settings you should do with Winrm before";
        // 
        // labelInstallerUrl
        // 
        labelInstallerUrl.AutoSize = true;
        labelInstallerUrl.Location = new Point(10, 45);
        labelInstallerUrl.Name = "labelInstallerUrl";
        labelInstallerUrl.Size = new Size(570, 13);
        labelInstallerUrl.TabIndex = 46;
        labelInstallerUrl.Text = "You can download WinRm for Windows 2008 R2, Windows 7 from Microsoft web site.";
        // 
        // linkLabelInstaller
        // 
        linkLabelInstaller.AutoSize = true;
        linkLabelInstaller.Location = new Point(10, 80);
        linkLabelInstaller.Name = "linkLabelInstaller";
        linkLabelInstaller.Size = new Size(224, 13);
        linkLabelInstaller.TabIndex = 45;
        linkLabelInstaller.TabStop = true;
        linkLabelInstaller.Text = "Download Winrm {0}";
        linkLabelInstaller.LinkClicked += (sender, args) =>
        {
            try
            {
                if (!string.IsNullOrEmpty(_installerUrl))
                {
                    var process = new Process();
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = _installerUrl;
                    process.Start();
                }
                else
                {
                    _logger.Debug("Process not started");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Error starting process downlaod Winrm");
                ThreadSafeShowMessageBox("Error starting process downlaod Winrm", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        };
        // 
        // textBoxUsername
        // 
        textBoxUsername.Location = new Point(116, 19);
        textBoxUsername.Name = "textBoxUsername";
        textBoxUsername.Size = new Size(210, 20);
        textBoxUsername.TabIndex = 0;
        // 
        // textBoxPassword
        // 
        textBoxPassword.Location = new Point(443, 19);
        textBoxPassword.Name = "textBoxPassword";
        textBoxPassword.PasswordChar = '*';
        textBoxPassword.Size = new Size(210, 20);
        textBoxPassword.TabIndex = 1;
        // 
        // labelPasswordInfo
        // 
        labelPasswordInfo.AutoSize = true;
        labelPasswordInfo.Location = new Point(336, 22);
        labelPasswordInfo.Name = "labelPasswordInfo";
        labelPasswordInfo.Size = new Size(103, 13);
        labelPasswordInfo.TabIndex = 1;
        labelPasswordInfo.Text = "Password Machines:";
        // 
        // labelUsernameInfo
        // 
        labelUsernameInfo.AutoSize = true;
        labelUsernameInfo.Location = new Point(10, 22);
        labelUsernameInfo.Name = "labelUsernameInfo";
        labelUsernameInfo.Size = new Size(105, 13);
        labelUsernameInfo.TabIndex = 0;
        labelUsernameInfo.Text = "Username Machines:";
        // 
        // buttonClose
        // 
        buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        buttonClose.DialogResult = DialogResult.Cancel;
        buttonClose.Location = new Point(711, 458);
        buttonClose.Name = "buttonClose";
        buttonClose.Size = new Size(101, 23);
        buttonClose.TabIndex = 2;
        buttonClose.Text = "Close";
        buttonClose.UseVisualStyleBackColor = true;
        // 
        // pictureBoxProgress
        // 
        pictureBoxProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        pictureBoxProgress.BackColor = Color.Transparent;
        pictureBoxProgress.Image = Icons.GetProgressImage();
        pictureBoxProgress.Location = new Point(12, 461);
        pictureBoxProgress.Name = "pictureBoxProgress";
        pictureBoxProgress.Size = new Size(220, 20);
        pictureBoxProgress.SizeMode = PictureBoxSizeMode.AutoSize;
        pictureBoxProgress.TabIndex = 44;
        pictureBoxProgress.TabStop = false;
        pictureBoxProgress.Visible = false;
        // 
        // UpdateForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(821, 493);
        Controls.Add(pictureBoxProgress);
        Controls.Add(buttonClose);
        Controls.Add(groupBoxCredentials);
        Controls.Add(buttonUpgrade);
        Controls.Add(dataGridViewMachines);
        Icon = (Icon)resources.GetObject("$this.Icon");
        MinimizeBox = false;
        MinimumSize = new Size(821, 493);
        Name = "WinRmUpgradeClient";
        ShowInTaskbar = false;
        SizeGripStyle = SizeGripStyle.Show;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Configure WinRm";
        FormClosing += UpgradeWinRmClient_OnClosing;
        Load += (sender, args) =>
        {
            try
            {
                Machines = new BindingList<MachineUpdate>(_zenroVoItemFiles.Select(Convert).ToList());
                _appVersion = VersionHelper.GetAppVersion();
                dataGridViewMachines.AutoGenerateColumns = false;
                dataGridViewMachines.DataSource = Machines;
                dataGridViewMachines.DoubleBuffered(true);

                var globalSettings = new GlobalSettings(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
                globalSettings.Load();
                _installerUrl = globalSettings.InstallerUrl;

                _logger.Debug($"Installer URL configured: {_installerUrl}");
                linkLabelInstaller.Text = string.Format(linkLabelInstaller.Text, _appVersion);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"Error occured on Load of WinRm Upgrade form");
                throw;
            }
        };
        ((ISupportInitialize)dataGridViewMachines).EndInit();
        groupBoxCredentials.ResumeLayout(false);
        groupBoxCredentials.PerformLayout();
        ((ISupportInitialize)pictureBoxProgress).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Runs on the UI thread through CallSafeThreadAction when a run starts; EnableUpgradeButton
    /// reverses it.
    /// </summary>
    private void DisableUpgradeButton()
    {
        buttonUpgrade.Enabled = false;
    }

    private void ShowProgress()
    {
        pictureBoxProgress.Visible = true;
    }

    private void MakeReadOnly()
    {
        // "Update" is the Name of the checkbox column, so locking it stops the selection from
        // changing during a run.
        dataGridViewMachines.Columns["Update"].ReadOnly = true;
    }

    private void UpdateMachineWinRm()
    {
        // Each selected machine gets its own executor call with a single address. The token stops
        // new iterations once the form is closed with cancellation.
        Parallel.ForEach(MachinesSelected, new ParallelOptions {CancellationToken = _cancellationTokenSource.Token}, p =>
        {
            try
            {
                // Cancellation is checked before and after the remote call. If it is thrown here,
                // the catch below records the machine as Failed with the cancellation message.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                _logger.Debug($"Update machine name {p.MachineName} ip address {p.IpAddress} started.");

                var context = PowerShellFunctions.Contexts.WinRmUpgrade(Parameters.GetName(),
                                                                        new List<string> {p.IpAddress},
                                                                        Parameters.GetTitle(),
                                                                        Parameters.GetDescription());

                var executor = _container.Resolve<IPowerShellFunctionExecutor>();
                var powerShellFunctionResult = executor.Execute(context, false);

                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                _logger.Info($"Status result from upgrading WinRm to machine ${p.MachineName} : ${powerShellFunctionResult}");

                if (powerShellFunctionResult.Success)
                {
                    var result = powerShellFunctionResult.Result.Select(i => i.ToString()).ToList();

                    // A run counts as Updated only when an output line like "Status: 0" parses to
                    // zero. For example, "Status: 3", a line that does not parse, or no such line
                    // all give Failed; in every case the details show all output lines.
                    var status = result.FirstOrDefault(i => i.StartsWith("Status:"));
                    var details = string.Join(Environment.NewLine, result);

                    var updateStatus = UpdateStatus.Failed;

                    if (!string.IsNullOrEmpty(status) && int.TryParse(status.Replace("Status:", string.Empty).Trim(), out var value))
                    {
                        if (value == 0)
                        {
                            updateStatus = UpdateStatus.Updated;
                        }
                    }

                    UpdateMachineItemToUpgradeWinRm(p.MachineName, updateStatus, details);
                }
                else
                {
                    // When the executor reports no success, its result text becomes the row's
                    // details.
                    UpdateMachineItemToUpgradeWinRm(p.MachineName, UpdateStatus.Failed, powerShellFunctionResult.ToString());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error occured while trying to updated machine ${p.MachineName}");

                UpdateMachineItemToUpgradeWinRm(p.MachineName, UpdateStatus.Failed, e.Message);
            }
        });
    }

    /// <summary>
    /// Receives the StartNew task, so its state reflects the whole parallel run.
    /// </summary>
    private void LogTaskExceptions(Task task)
    {
        try
        {
            if (task.IsCanceled)
            {
                _logger.Warn("Canceling operation to get security groups from machine");
            }
            else if (task.IsFaulted)
            {
                Exception exception = task.Exception;

                // Only the first inner exception of the aggregate is logged and shown.
                if (exception is AggregateException && exception.InnerException != null)
                {
                    exception = exception.InnerException;
                    _logger.Error(exception, $"Error occured when trying to get options for cloud solution {exception.Message}");

                    var text = $"Error occured when trying to get options for cloud solution{Environment.NewLine}{exception.Message} Check the log for more details.";

                    ThreadSafeShowMessageBox(text ?? string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // Counts failures among the rows still checked, using the statuses the workers
                // wrote.
                var anyError = MachinesSelected.Any(p => p.UpdateStatus == UpdateStatus.Failed);

                if (anyError)
                {
                    var errorsCount = MachinesSelected.Count(p => p.UpdateStatus == UpdateStatus.Failed);
                    var text = string.Format("{0} machines with error, check the log for more details", errorsCount, _appVersion);
                    ThreadSafeShowMessageBoxWithCopyToClibBoard(text , true);
                }
                else
                {
                    var text = string.Format("{0} machines was proceed and WinRm 3.0 was install with success, you must now configure WinRm option in the Edit -> Properties, and push the agents using the MigrationService Management console.", MachinesSelected.Count, _appVersion);
                    ThreadSafeShowMessageBoxWithCopyToClibBoard(text,false);
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error occured when trying to update machine rows");
            ThreadSafeShowMessageBox("An error occured, check the log for more details.", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs in every case, including when reporting throws, so the button, progress image
            // and checkbox column always return to their idle state.
            this.CallSafeThreadAction(EnableUpgradeButton, buttonUpgrade);
            this.CallSafeThreadAction(HideProgress, pictureBoxProgress);
            this.CallSafeThreadAction(MakeEditable, dataGridViewMachines);
        }
    }

    private void EnableUpgradeButton()
    {
        buttonUpgrade.Enabled = true;
    }

    private void HideProgress()
    {
        pictureBoxProgress.Visible = false;
    }

    private void MakeEditable()
    {
        dataGridViewMachines.Columns["Update"].ReadOnly = false;
    }

    private void UpdateMachineItemToUpgradeWinRm(string machineName, UpdateStatus status, string message)
    {
        // Matches by machine name among the selected rows; if two rows share a name, only the
        // first is updated, and a name not found changes nothing.
        var item = MachinesSelected.FirstOrDefault(m => m.MachineName == machineName);

        if (item != null)
        {
            item.UpdateStatus = status;
            item.UpdateDetails = message;
            RefreshDataGridViewMachines();
        }
    }

    private DialogResult ThreadSafeShowMessageBoxWithCopyToClibBoard(string text, bool isError)
    {
        // The worker path reaches this method from a background continuation, so the dialog is
        // created and shown on the UI thread and its result returned through Invoke.
        if (InvokeRequired)
        {
            return (DialogResult)Invoke((Func<DialogResult>)(() =>
            {
                var f = new MessageDialog(text,isError);
                var r = f.ShowDialog(this);
                return r;
            }));
        }

        var form = new MessageDialog(text,isError);
        var dialogResult = form.ShowDialog(this);

        return dialogResult;
    }

    private void RefreshBindings()
    {
        // Rebinding and invalidating make the grid reread both the bound details text and the
        // virtual status icon.
        dataGridViewMachines.ResetBindings();
        dataGridViewMachines.Invalidate();
    }

    #endregion

    private DataGridView dataGridViewMachines;
    private Button buttonUpgrade;
    private GroupBox groupBoxCredentials;
    private TextBox textBoxUsername;
    private TextBox textBoxPassword;
    private Label labelPasswordInfo;
    private Label labelUsernameInfo;
    private Button buttonClose;
    private PictureBox pictureBoxProgress;
    /// <summary>
    /// Designer field names do not match the column Names: this field's column is named "Update",
    /// the image column field is named "Status", and the "Status" field's column is named
    /// "UpdateDetails". Lookups by name use the Name values.
    /// </summary>
    private DataGridViewCheckBoxColumn Update;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumnMachine;
    private DataGridViewImageColumn dataGridViewImageColumnStatus;
    private DataGridViewTextBoxColumn Status;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumnIpAddress;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumnVersion;
    private LinkLabel linkLabelInstaller;
    private Label labelInstallerUrl;
    private Label labelNotes;
}
