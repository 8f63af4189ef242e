using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

partial class UpgradeForm
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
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
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeForm));
        this.dgMachines = new System.Windows.Forms.DataGridView();
        this.checkBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.machineNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.updateStatusIconColumn = new System.Windows.Forms.DataGridViewImageColumn();
        this.updateStatusDetailsColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ipAddressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.versionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.btnOkay = new System.Windows.Forms.Button();
        this.gbSettings = new System.Windows.Forms.GroupBox();
        this.label3 = new System.Windows.Forms.Label();
        this.label4 = new System.Windows.Forms.Label();
        this.linkMigratorAlternative = new System.Windows.Forms.LinkLabel();
        this.txtUserName = new System.Windows.Forms.TextBox();
        this.txtPassword = new System.Windows.Forms.TextBox();
        this.lblUserName = new System.Windows.Forms.Label();
        this.lblPassword = new System.Windows.Forms.Label();
        this.btnCancel = new System.Windows.Forms.Button();
        this.pbWorking = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.dgMachines)).BeginInit();
        this.gbSettings.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pbWorking)).BeginInit();
        this.SuspendLayout();
        // 
        // dgMachines
        // 
        this.dgMachines.AllowUserToAddRows = false;
        this.dgMachines.AllowUserToDeleteRows = false;
        dataGridViewCellStyle3.BackColor = System.Drawing.Color.WhiteSmoke;
        dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle3.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
        dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.WhiteSmoke;
        dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgMachines.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle3;
        this.dgMachines.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.dgMachines.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        this.dgMachines.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
        this.dgMachines.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
        this.dgMachines.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.dgMachines.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
        this.dgMachines.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        this.dgMachines.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.checkBoxColumn1,
        this.machineNameColumn,
        this.updateStatusIconColumn,
        this.updateStatusDetailsColumn,
        this.ipAddressColumn,
        this.versionColumn});
        dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgMachines.DefaultCellStyle = dataGridViewCellStyle1;
        this.dgMachines.GridColor = System.Drawing.SystemColors.ControlLightLight;
        this.dgMachines.Location = new System.Drawing.Point(1, 181);
        this.dgMachines.Name = "dgMachines";
        this.dgMachines.RowHeadersVisible = false;
        dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
        dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgMachines.RowsDefaultCellStyle = dataGridViewCellStyle2;
        this.dgMachines.RowTemplate.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgMachines.RowTemplate.Height = 28;
        this.dgMachines.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
        this.dgMachines.Size = new System.Drawing.Size(816, 271);
        this.dgMachines.TabIndex = 0;
        this.dgMachines.VirtualMode = true;
        this.dgMachines.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dgMachines_CellValueNeeded);
        // 
        // checkBoxColumn1
        // 
        this.checkBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
        this.checkBoxColumn1.DataPropertyName = "Update";
        this.checkBoxColumn1.HeaderText = "Upgrade";
        this.checkBoxColumn1.Name = "Update";
        this.checkBoxColumn1.Width = 54;
        // 
        // machineNameColumn
        // 
        this.machineNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.machineNameColumn.DataPropertyName = "MachineName";
        this.machineNameColumn.FillWeight = 63.01185F;
        this.machineNameColumn.HeaderText = "Machine Name";
        this.machineNameColumn.Name = "MachineName";
        this.machineNameColumn.ReadOnly = true;
        this.machineNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // updateStatusIconColumn
        // 
        this.updateStatusIconColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
        this.updateStatusIconColumn.HeaderText = "Status";
        this.updateStatusIconColumn.Name = "UpdateStatus";
        this.updateStatusIconColumn.ReadOnly = true;
        this.updateStatusIconColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.updateStatusIconColumn.Width = 87;
        // 
        // updateStatusDetailsColumn
        // 
        this.updateStatusDetailsColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.updateStatusDetailsColumn.DataPropertyName = "UpdateDetails";
        this.updateStatusDetailsColumn.HeaderText = "Details";
        this.updateStatusDetailsColumn.Name = "UpdateDetails";
        this.updateStatusDetailsColumn.ReadOnly = true;
        this.updateStatusDetailsColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // ipAddressColumn
        // 
        this.ipAddressColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.ipAddressColumn.DataPropertyName = "IpAddress";
        this.ipAddressColumn.HeaderText = "Ip Address";
        this.ipAddressColumn.Name = "ipAddressColumn";
        this.ipAddressColumn.ReadOnly = true;
        this.ipAddressColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.ipAddressColumn.Width = 64;
        // 
        // versionColumn
        // 
        this.versionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.versionColumn.DataPropertyName = "Version";
        dataGridViewCellStyle4.Format = "N";
        dataGridViewCellStyle4.NullValue = null;
        this.versionColumn.DefaultCellStyle = dataGridViewCellStyle4;
        this.versionColumn.FillWeight = 70.27987F;
        this.versionColumn.HeaderText = "Version";
        this.versionColumn.Name = "versionColumn";
        this.versionColumn.ReadOnly = true;
        this.versionColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.versionColumn.Width = 48;
        // 
        // btnOkay
        // 
        this.btnOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnOkay.Location = new System.Drawing.Point(604, 458);
        this.btnOkay.Name = "btnOkay";
        this.btnOkay.Size = new System.Drawing.Size(101, 23);
        this.btnOkay.TabIndex = 1;
        this.btnOkay.Text = "&Update";
        this.btnOkay.UseVisualStyleBackColor = true;
        this.btnOkay.Click += new System.EventHandler(this.btnOkay_Click);
        // 
        // gbSettings
        // 
        this.gbSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.gbSettings.Controls.Add(this.label3);
        this.gbSettings.Controls.Add(this.label4);
        this.gbSettings.Controls.Add(this.linkMigratorAlternative);
        this.gbSettings.Controls.Add(this.txtUserName);
        this.gbSettings.Controls.Add(this.txtPassword);
        this.gbSettings.Controls.Add(this.lblUserName);
        this.gbSettings.Controls.Add(this.lblPassword);
        this.gbSettings.Location = new System.Drawing.Point(5, 67);
        this.gbSettings.Name = "gbSettings";
        this.gbSettings.Size = new System.Drawing.Size(810, 108);
        this.gbSettings.TabIndex = 11;
        this.gbSettings.TabStop = false;
        this.gbSettings.Text = "Settings";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(10, 60);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(507, 13);
        this.label3.TabIndex = 47;
        this.label3.Text = "• A successful upgrade procedure restarts the ZenroVoService on the remote " +
"machine.";
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(10, 45);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(570, 13);
        this.label4.TabIndex = 46;
        this.label4.Text = "• To access an admin share on the remote machine, the provided account needs to b" +
"e in the local administrator group.";
        // 
        // linkMigratorAlternative
        // 
        this.linkMigratorAlternative.AutoSize = true;
        this.linkMigratorAlternative.Location = new System.Drawing.Point(10, 80);
        this.linkMigratorAlternative.Name = "linkMigratorAlternative";
        this.linkMigratorAlternative.Size = new System.Drawing.Size(224, 13);
        this.linkMigratorAlternative.TabIndex = 45;
        this.linkMigratorAlternative.TabStop = true;
        this.linkMigratorAlternative.Text = "Install ZenroVo using another installer.";
        this.linkMigratorAlternative.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler((sender, e) =>
        {
            try
            {
                if (!string.IsNullOrEmpty(_migratorInstallerUrl))
                {
                    new Process { StartInfo = { UseShellExecute = true, FileName = _migratorInstallerUrl } }.Start();
                }
                else 
                { 
                    _logger.Debug("_migratorInstallerUrl is empty. Cannot browse for other migrator installer.");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, Resources.MachineUpdaterForm_ErrorUpgraderInstaller);
                ThreadSafeShowMessageBox(Resources.MachineUpdaterForm_ErrorUpgraderInstaller, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        });
        // 
        // txtUserName
        // 
        this.txtUserName.Location = new System.Drawing.Point(116, 19);
        this.txtUserName.Name = "txtUserName";
        this.txtUserName.Size = new System.Drawing.Size(210, 20);
        this.txtUserName.TabIndex = 0;
        // 
        // txtPassword
        // 
        this.txtPassword.Location = new System.Drawing.Point(443, 19);
        this.txtPassword.Name = "txtPassword";
        this.txtPassword.PasswordChar = '*';
        this.txtPassword.Size = new System.Drawing.Size(210, 20);
        this.txtPassword.TabIndex = 1;
        // 
        // lblUserName
        // 
        this.lblUserName.AutoSize = true;
        this.lblUserName.Location = new System.Drawing.Point(336, 22);
        this.lblUserName.Name = "lblUserName";
        this.lblUserName.Size = new System.Drawing.Size(103, 13);
        this.lblUserName.TabIndex = 1;
        this.lblUserName.Text = "Password (minimum):";
        // 
        // lblPassword
        // 
        this.lblPassword.AutoSize = true;
        this.lblPassword.Location = new System.Drawing.Point(10, 22);
        this.lblPassword.Name = "lblPassword";
        this.lblPassword.Size = new System.Drawing.Size(105, 13);
        this.lblPassword.TabIndex = 0;
        this.lblPassword.Text = "Admin User (domain):";
        // 
        // btnCancel
        // 
        this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(711, 458);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(101, 23);
        this.btnCancel.TabIndex = 2;
        this.btnCancel.Text = "&Close";
        this.btnCancel.UseVisualStyleBackColor = true;
        // 
        // pbWorking
        // 
        this.pbWorking.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.pbWorking.BackColor = System.Drawing.Color.Transparent;
        this.pbWorking.Image = Resources.working;
        this.pbWorking.Location = new System.Drawing.Point(12, 461);
        this.pbWorking.Name = "pbWorking";
        this.pbWorking.Size = new System.Drawing.Size(220, 20);
        this.pbWorking.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.pbWorking.TabIndex = 44;
        this.pbWorking.TabStop = false;
        this.pbWorking.Visible = false;
        // 
        // UpgradeForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(821, 493);
        this.Controls.Add(this.pbWorking);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.gbSettings);
        this.Controls.Add(this.btnOkay);
        this.Controls.Add(this.dgMachines);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(821, 493);
        this.Name = "MachineUpdaterForm";
        this.ShowInTaskbar = false;
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Remote Machine Upgrader";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MachineUpdaterForm_FormClosing);
        this.Load += new System.EventHandler(this.MachineUpdaterForm_Load);
        ((System.ComponentModel.ISupportInitialize)(this.dgMachines)).EndInit();
        this.gbSettings.ResumeLayout(false);
        this.gbSettings.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pbWorking)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.DataGridView dgMachines;
    private System.Windows.Forms.Button btnOkay;
    private System.Windows.Forms.GroupBox gbSettings;
    private System.Windows.Forms.TextBox txtUserName;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Label lblUserName;
    private System.Windows.Forms.Label lblPassword;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.PictureBox pbWorking;
    private System.Windows.Forms.DataGridViewCheckBoxColumn checkBoxColumn1;
    private System.Windows.Forms.DataGridViewTextBoxColumn machineNameColumn;
    private System.Windows.Forms.DataGridViewImageColumn updateStatusIconColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn updateStatusDetailsColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ipAddressColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn versionColumn;
    private System.Windows.Forms.LinkLabel linkMigratorAlternative;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
}
