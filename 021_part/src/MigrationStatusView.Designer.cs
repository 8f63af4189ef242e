partial class MigrationStatusView
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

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
    void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MigrationStatusView));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lblDoneCount = new System.Windows.Forms.Label();
            this.lblDoneCaption = new System.Windows.Forms.Label();
            this.pnlSummary = new System.Windows.Forms.Panel();
            this.lblSummaryTitle = new System.Windows.Forms.Label();
            this.lblSummaryCaption = new System.Windows.Forms.Label();
            this.lblSummaryValue = new System.Windows.Forms.Label();
            this.lblSeparatorBottom = new System.Windows.Forms.Label();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.lblProgressTitle = new System.Windows.Forms.Label();
            this.lblProgressTwoCaption = new System.Windows.Forms.Label();
            this.lblProgressOneValue = new System.Windows.Forms.Label();
            this.lblProgressOneCaption = new System.Windows.Forms.Label();
            this.lblProgressTwoValue = new System.Windows.Forms.Label();
            this.pnlImport = new System.Windows.Forms.Panel();
            this.lblImportChatFailure = new System.Windows.Forms.Label();
            this.lblImportChatSuccess = new System.Windows.Forms.Label();
            this.lblImportChatCaption = new System.Windows.Forms.Label();
            this.lblImportGroupMemberFailure = new System.Windows.Forms.Label();
            this.lblImportGroupMemberCaption = new System.Windows.Forms.Label();
            this.lblImportGroupMemberSuccess = new System.Windows.Forms.Label();
            this.lblImportNoteFailure = new System.Windows.Forms.Label();
            this.lblImportNoteSuccess = new System.Windows.Forms.Label();
            this.lblImportNoteCaption = new System.Windows.Forms.Label();
            this.lblImportTaskFailure = new System.Windows.Forms.Label();
            this.lblImportTaskCaption = new System.Windows.Forms.Label();
            this.lblImportTaskSuccess = new System.Windows.Forms.Label();
            this.lblImportFailurePercentage = new System.Windows.Forms.Label();
            this.lblImportPercentageCaption = new System.Windows.Forms.Label();
            this.lblImportSuccessPercentage = new System.Windows.Forms.Label();
            this.lblImportDocumentFailure = new System.Windows.Forms.Label();
            this.lblImportOtherFailure = new System.Windows.Forms.Label();
            this.lblImportEmailFailure = new System.Windows.Forms.Label();
            this.lblImportAppointmentFailure = new System.Windows.Forms.Label();
            this.lblImportContactFailure = new System.Windows.Forms.Label();
            this.lblImportGroupFailure = new System.Windows.Forms.Label();
            this.lblImportFailureHeader = new System.Windows.Forms.Label();
            this.lblImportDocumentSuccess = new System.Windows.Forms.Label();
            this.lblImportSuccessHeader = new System.Windows.Forms.Label();
            this.lblImportDocumentCaption = new System.Windows.Forms.Label();
            this.lblImportRow13Caption = new System.Windows.Forms.Label();
            this.lblImportOtherSuccess = new System.Windows.Forms.Label();
            this.lblImportTitle = new System.Windows.Forms.Label();
            this.lblImportEmailCaption = new System.Windows.Forms.Label();
            this.lblImportAppointmentCaption = new System.Windows.Forms.Label();
            this.lblImportContactCaption = new System.Windows.Forms.Label();
            this.lblImportGroupCaption = new System.Windows.Forms.Label();
            this.lblImportOtherCaption = new System.Windows.Forms.Label();
            this.lblImportEmailSuccess = new System.Windows.Forms.Label();
            this.lblImportAppointmentSuccess = new System.Windows.Forms.Label();
            this.lblImportContactSuccess = new System.Windows.Forms.Label();
            this.lblImportGroupSuccess = new System.Windows.Forms.Label();
            this.lblImportRow13Value = new System.Windows.Forms.Label();
            this.pnlExport = new System.Windows.Forms.Panel();
            this.lblExportChatFailure = new System.Windows.Forms.Label();
            this.lblExportChatSuccess = new System.Windows.Forms.Label();
            this.lblExportChatCaption = new System.Windows.Forms.Label();
            this.lblExportGroupMemberFailure = new System.Windows.Forms.Label();
            this.lblExportGroupMemberCaption = new System.Windows.Forms.Label();
            this.lblExportGroupMemberSuccess = new System.Windows.Forms.Label();
            this.lblExportNoteFailure = new System.Windows.Forms.Label();
            this.lblExportNoteSuccess = new System.Windows.Forms.Label();
            this.lblExportNoteCaption = new System.Windows.Forms.Label();
            this.lblExportTaskFailure = new System.Windows.Forms.Label();
            this.lblExportTaskCaption = new System.Windows.Forms.Label();
            this.lblExportTaskSuccess = new System.Windows.Forms.Label();
            this.lblExportFailurePercentage = new System.Windows.Forms.Label();
            this.lblExportPercentageCaption = new System.Windows.Forms.Label();
            this.lblExportSuccessPercentage = new System.Windows.Forms.Label();
            this.lblExportFailureHeader = new System.Windows.Forms.Label();
            this.lblExportSuccessHeader = new System.Windows.Forms.Label();
            this.lblExportDocumentFailure = new System.Windows.Forms.Label();
            this.lblExportOtherFailure = new System.Windows.Forms.Label();
            this.lblExportEmailFailure = new System.Windows.Forms.Label();
            this.lblExportAppointmentFailure = new System.Windows.Forms.Label();
            this.lblExportContactFailure = new System.Windows.Forms.Label();
            this.lblExportGroupFailure = new System.Windows.Forms.Label();
            this.lblExportDocumentSuccess = new System.Windows.Forms.Label();
            this.lblExportDocumentCaption = new System.Windows.Forms.Label();
            this.lblExportRow13Caption = new System.Windows.Forms.Label();
            this.lblExportOtherSuccess = new System.Windows.Forms.Label();
            this.lblExportTitle = new System.Windows.Forms.Label();
            this.lblExportEmailCaption = new System.Windows.Forms.Label();
            this.lblExportAppointmentCaption = new System.Windows.Forms.Label();
            this.lblExportContactCaption = new System.Windows.Forms.Label();
            this.lblExportGroupCaption = new System.Windows.Forms.Label();
            this.lblExportOtherCaption = new System.Windows.Forms.Label();
            this.lblExportEmailSuccess = new System.Windows.Forms.Label();
            this.lblExportAppointmentSuccess = new System.Windows.Forms.Label();
            this.lblExportContactSuccess = new System.Windows.Forms.Label();
            this.lblExportGroupSuccess = new System.Windows.Forms.Label();
            this.lblExportRow13Value = new System.Windows.Forms.Label();
            this.lblSeparatorFooter = new System.Windows.Forms.Label();
            this.lblUserValue = new System.Windows.Forms.Label();
            this.lblServerValue = new System.Windows.Forms.Label();
            this.lblSeparatorMiddle = new System.Windows.Forms.Label();
            this.lblSeparatorTop = new System.Windows.Forms.Label();
            this.lblUserCaption = new System.Windows.Forms.Label();
            this.lblServerCaption = new System.Windows.Forms.Label();
            this.lblOverviewTitle = new System.Windows.Forms.Label();
            this.cmsAction = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.miMultiServer = new System.Windows.Forms.ToolStripMenuItem();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStatusCaption = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.lblDuration = new System.Windows.Forms.Label();
            this.cmbStateFilter = new System.Windows.Forms.ComboBox();
            this.btnResetFilter = new System.Windows.Forms.Button();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.btnFilter = new System.Windows.Forms.Button();
            this.cmsUsers = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miShowExportFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowImportFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowExportFileFormatted = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowImportFileFormatted = new System.Windows.Forms.ToolStripMenuItem();
            this.tssUsers1 = new System.Windows.Forms.ToolStripSeparator();
            this.miChangeState = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyUserName = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyUserNameWithDomain = new System.Windows.Forms.ToolStripMenuItem();
            this.tssUsers2 = new System.Windows.Forms.ToolStripSeparator();
            this.miRerunInstaller = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowSlave = new System.Windows.Forms.ToolStripMenuItem();
            this.bsUserStatistics = new System.Windows.Forms.BindingSource(this.components);
            this.userStatisticsDataSet = new UserStatisticsDataSet();
            this.dgvUsers = new System.Windows.Forms.DataGridView();
            this.colObjectType = new System.Windows.Forms.DataGridViewImageColumn();
            this.colUserExportName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUserId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStateIcon = new System.Windows.Forms.DataGridViewImageColumn();
            this.colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSlaveId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTotalExportSuccess = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colTotalImportSuccess = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colTotalExportWarnings = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colTotalImportWarnings = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colTotalExportFailure = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colTotalImportFailure = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colImportedSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMigrationState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblNotification = new System.Windows.Forms.Label();
            this.pnlNotification = new System.Windows.Forms.Panel();
            this.pnlUsers = new System.Windows.Forms.Panel();
            this.viewSettings = new ViewSettings();
            this.btnAction = new mireza.Common.UI.SplitButton();
            this.lblFailedCount = new System.Windows.Forms.Label();
            this.lblFailedCaption = new System.Windows.Forms.Label();
            this.pnlSummary.SuspendLayout();
            this.pnlProgress.SuspendLayout();
            this.pnlImport.SuspendLayout();
            this.pnlExport.SuspendLayout();
            this.cmsAction.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.cmsUsers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsUserStatistics)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userStatisticsDataSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUsers)).BeginInit();
            this.pnlNotification.SuspendLayout();
            this.pnlUsers.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDoneCount
            // 
            this.lblDoneCount.AutoSize = true;
            this.lblDoneCount.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblDoneCount.Location = new System.Drawing.Point(184, 31);
            this.lblDoneCount.Name = "lblDoneCount";
            this.lblDoneCount.Size = new System.Drawing.Size(13, 13);
            this.lblDoneCount.TabIndex = 92;
            this.lblDoneCount.Text = "X";
            // 
            // lblDoneCaption
            // 
            this.lblDoneCaption.AutoSize = true;
            this.lblDoneCaption.Location = new System.Drawing.Point(115, 31);
            this.lblDoneCaption.Name = "lblDoneCaption";
            this.lblDoneCaption.Size = new System.Drawing.Size(60, 13);
            this.lblDoneCaption.TabIndex = 91;
            this.lblDoneCaption.Text = "Light users:";
            // 
            // pnlSummary
            // 
            this.pnlSummary.Controls.Add(this.lblSummaryTitle);
            this.pnlSummary.Controls.Add(this.lblSummaryCaption);
            this.pnlSummary.Controls.Add(this.lblSummaryValue);
            this.pnlSummary.Location = new System.Drawing.Point(9, 626);
            this.pnlSummary.Name = "pnlSummary";
            this.pnlSummary.Size = new System.Drawing.Size(238, 44);
            this.pnlSummary.TabIndex = 89;
            // 
            // lblSummaryTitle
            // 
            this.lblSummaryTitle.AutoSize = true;
            this.lblSummaryTitle.Location = new System.Drawing.Point(4, 4);
            this.lblSummaryTitle.Name = "lblSummaryTitle";
            this.lblSummaryTitle.Size = new System.Drawing.Size(62, 13);
            this.lblSummaryTitle.TabIndex = 79;
            this.lblSummaryTitle.Text = "Import rate";
            // 
            // lblSummaryCaption
            // 
            this.lblSummaryCaption.AutoSize = true;
            this.lblSummaryCaption.Location = new System.Drawing.Point(4, 25);
            this.lblSummaryCaption.Name = "lblSummaryCaption";
            this.lblSummaryCaption.Size = new System.Drawing.Size(105, 13);
            this.lblSummaryCaption.TabIndex = 80;
            this.lblSummaryCaption.Text = "Remaining time (est.)";
            // 
            // lblSummaryValue
            // 
            this.lblSummaryValue.Location = new System.Drawing.Point(112, 23);
            this.lblSummaryValue.Name = "lblSummaryValue";
            this.lblSummaryValue.Size = new System.Drawing.Size(113, 16);
            this.lblSummaryValue.TabIndex = 84;
            this.lblSummaryValue.Text = "N/A";
            this.lblSummaryValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblSeparatorBottom
            // 
            this.lblSeparatorBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSeparatorBottom.Location = new System.Drawing.Point(9, 548);
            this.lblSeparatorBottom.Name = "lblSeparatorBottom";
            this.lblSeparatorBottom.Size = new System.Drawing.Size(235, 1);
            this.lblSeparatorBottom.TabIndex = 90;
            this.lblSeparatorBottom.Text = "label2";
            // 
            // pnlProgress
            // 
            this.pnlProgress.Controls.Add(this.lblProgressTitle);
            this.pnlProgress.Controls.Add(this.lblProgressTwoCaption);
            this.pnlProgress.Controls.Add(this.lblProgressOneValue);
            this.pnlProgress.Controls.Add(this.lblProgressOneCaption);
            this.pnlProgress.Controls.Add(this.lblProgressTwoValue);
            this.pnlProgress.Location = new System.Drawing.Point(9, 553);
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Size = new System.Drawing.Size(238, 65);
            this.pnlProgress.TabIndex = 68;
            // 
            // lblProgressTitle
            // 
            this.lblProgressTitle.AutoSize = true;
            this.lblProgressTitle.Location = new System.Drawing.Point(4, 4);
            this.lblProgressTitle.Name = "lblProgressTitle";
            this.lblProgressTitle.Size = new System.Drawing.Size(90, 13);
            this.lblProgressTitle.TabIndex = 79;
            this.lblProgressTitle.Text = "Exchange API quota";
            // 
            // lblProgressTwoCaption
            // 
            this.lblProgressTwoCaption.AutoSize = true;
            this.lblProgressTwoCaption.Location = new System.Drawing.Point(4, 25);
            this.lblProgressTwoCaption.Name = "lblProgressTwoCaption";
            this.lblProgressTwoCaption.Size = new System.Drawing.Size(83, 13);
            this.lblProgressTwoCaption.TabIndex = 80;
            this.lblProgressTwoCaption.Text = "Total calls made";
            // 
            // lblProgressOneValue
            // 
            this.lblProgressOneValue.Location = new System.Drawing.Point(112, 44);
            this.lblProgressOneValue.Name = "lblProgressOneValue";
            this.lblProgressOneValue.Size = new System.Drawing.Size(113, 13);
            this.lblProgressOneValue.TabIndex = 88;
            this.lblProgressOneValue.Text = "Not reported";
            this.lblProgressOneValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblProgressOneCaption
            // 
            this.lblProgressOneCaption.AutoSize = true;
            this.lblProgressOneCaption.Location = new System.Drawing.Point(4, 44);
            this.lblProgressOneCaption.Name = "lblProgressOneCaption";
            this.lblProgressOneCaption.Size = new System.Drawing.Size(82, 13);
            this.lblProgressOneCaption.TabIndex = 87;
            this.lblProgressOneCaption.Text = "Remaining available";
            // 
            // lblProgressTwoValue
            // 
            this.lblProgressTwoValue.Location = new System.Drawing.Point(112, 25);
            this.lblProgressTwoValue.Name = "lblProgressTwoValue";
            this.lblProgressTwoValue.Size = new System.Drawing.Size(113, 13);
            this.lblProgressTwoValue.TabIndex = 84;
            this.lblProgressTwoValue.Text = "Not reported";
            this.lblProgressTwoValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pnlImport
            // 
            this.pnlImport.Controls.Add(this.lblImportChatFailure);
            this.pnlImport.Controls.Add(this.lblImportChatSuccess);
            this.pnlImport.Controls.Add(this.lblImportChatCaption);
            this.pnlImport.Controls.Add(this.lblImportGroupMemberFailure);
            this.pnlImport.Controls.Add(this.lblImportGroupMemberCaption);
            this.pnlImport.Controls.Add(this.lblImportGroupMemberSuccess);
            this.pnlImport.Controls.Add(this.lblImportNoteFailure);
            this.pnlImport.Controls.Add(this.lblImportNoteSuccess);
            this.pnlImport.Controls.Add(this.lblImportNoteCaption);
            this.pnlImport.Controls.Add(this.lblImportTaskFailure);
            this.pnlImport.Controls.Add(this.lblImportTaskCaption);
            this.pnlImport.Controls.Add(this.lblImportTaskSuccess);
            this.pnlImport.Controls.Add(this.lblImportFailurePercentage);
            this.pnlImport.Controls.Add(this.lblImportPercentageCaption);
            this.pnlImport.Controls.Add(this.lblImportSuccessPercentage);
            this.pnlImport.Controls.Add(this.lblImportDocumentFailure);
            this.pnlImport.Controls.Add(this.lblImportOtherFailure);
            this.pnlImport.Controls.Add(this.lblImportEmailFailure);
            this.pnlImport.Controls.Add(this.lblImportAppointmentFailure);
            this.pnlImport.Controls.Add(this.lblImportContactFailure);
            this.pnlImport.Controls.Add(this.lblImportGroupFailure);
            this.pnlImport.Controls.Add(this.lblImportFailureHeader);
            this.pnlImport.Controls.Add(this.lblImportDocumentSuccess);
            this.pnlImport.Controls.Add(this.lblImportSuccessHeader);
            this.pnlImport.Controls.Add(this.lblImportDocumentCaption);
            this.pnlImport.Controls.Add(this.lblImportRow13Caption);
            this.pnlImport.Controls.Add(this.lblImportOtherSuccess);
            this.pnlImport.Controls.Add(this.lblImportTitle);
            this.pnlImport.Controls.Add(this.lblImportEmailCaption);
            this.pnlImport.Controls.Add(this.lblImportAppointmentCaption);
            this.pnlImport.Controls.Add(this.lblImportContactCaption);
            this.pnlImport.Controls.Add(this.lblImportGroupCaption);
            this.pnlImport.Controls.Add(this.lblImportOtherCaption);
            this.pnlImport.Controls.Add(this.lblImportEmailSuccess);
            this.pnlImport.Controls.Add(this.lblImportAppointmentSuccess);
            this.pnlImport.Controls.Add(this.lblImportContactSuccess);
            this.pnlImport.Controls.Add(this.lblImportGroupSuccess);
            this.pnlImport.Controls.Add(this.lblImportRow13Value);
            this.pnlImport.Location = new System.Drawing.Point(9, 314);
            this.pnlImport.Name = "pnlImport";
            this.pnlImport.Size = new System.Drawing.Size(239, 230);
            this.pnlImport.TabIndex = 4;
            // 
            // lblImportChatFailure
            // 
            this.lblImportChatFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportChatFailure.Location = new System.Drawing.Point(164, 157);
            this.lblImportChatFailure.Name = "lblImportChatFailure";
            this.lblImportChatFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportChatFailure.TabIndex = 109;
            this.lblImportChatFailure.Text = "X";
            this.lblImportChatFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportChatSuccess
            // 
            this.lblImportChatSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportChatSuccess.Location = new System.Drawing.Point(90, 157);
            this.lblImportChatSuccess.Name = "lblImportChatSuccess";
            this.lblImportChatSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportChatSuccess.TabIndex = 108;
            this.lblImportChatSuccess.Text = "X";
            this.lblImportChatSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportChatCaption
            // 
            this.lblImportChatCaption.AutoSize = true;
            this.lblImportChatCaption.Location = new System.Drawing.Point(4, 157);
            this.lblImportChatCaption.Name = "lblImportChatCaption";
            this.lblImportChatCaption.Size = new System.Drawing.Size(32, 13);
            this.lblImportChatCaption.TabIndex = 107;
            this.lblImportChatCaption.Text = "Chat*";
            // 
            // lblImportGroupMemberFailure
            // 
            this.lblImportGroupMemberFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportGroupMemberFailure.Location = new System.Drawing.Point(164, 106);
            this.lblImportGroupMemberFailure.Name = "lblImportGroupMemberFailure";
            this.lblImportGroupMemberFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportGroupMemberFailure.TabIndex = 102;
            this.lblImportGroupMemberFailure.Text = "X";
            this.lblImportGroupMemberFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportGroupMemberCaption
            // 
            this.lblImportGroupMemberCaption.AutoSize = true;
            this.lblImportGroupMemberCaption.Location = new System.Drawing.Point(4, 106);
            this.lblImportGroupMemberCaption.Name = "lblImportGroupMemberCaption";
            this.lblImportGroupMemberCaption.Size = new System.Drawing.Size(85, 13);
            this.lblImportGroupMemberCaption.TabIndex = 100;
            this.lblImportGroupMemberCaption.Text = "Group members";
            // 
            // lblImportGroupMemberSuccess
            // 
            this.lblImportGroupMemberSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportGroupMemberSuccess.Location = new System.Drawing.Point(90, 106);
            this.lblImportGroupMemberSuccess.Name = "lblImportGroupMemberSuccess";
            this.lblImportGroupMemberSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportGroupMemberSuccess.TabIndex = 101;
            this.lblImportGroupMemberSuccess.Text = "X";
            this.lblImportGroupMemberSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportNoteFailure
            // 
            this.lblImportNoteFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportNoteFailure.Location = new System.Drawing.Point(164, 140);
            this.lblImportNoteFailure.Name = "lblImportNoteFailure";
            this.lblImportNoteFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportNoteFailure.TabIndex = 99;
            this.lblImportNoteFailure.Text = "X";
            this.lblImportNoteFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportNoteSuccess
            // 
            this.lblImportNoteSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportNoteSuccess.Location = new System.Drawing.Point(90, 140);
            this.lblImportNoteSuccess.Name = "lblImportNoteSuccess";
            this.lblImportNoteSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportNoteSuccess.TabIndex = 98;
            this.lblImportNoteSuccess.Text = "X";
            this.lblImportNoteSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportNoteCaption
            // 
            this.lblImportNoteCaption.AutoSize = true;
            this.lblImportNoteCaption.Location = new System.Drawing.Point(4, 140);
            this.lblImportNoteCaption.Name = "lblImportNoteCaption";
            this.lblImportNoteCaption.Size = new System.Drawing.Size(38, 13);
            this.lblImportNoteCaption.TabIndex = 97;
            this.lblImportNoteCaption.Text = "Notes";
            // 
            // lblImportTaskFailure
            // 
            this.lblImportTaskFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportTaskFailure.Location = new System.Drawing.Point(164, 55);
            this.lblImportTaskFailure.Name = "lblImportTaskFailure";
            this.lblImportTaskFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportTaskFailure.TabIndex = 96;
            this.lblImportTaskFailure.Text = "X";
            this.lblImportTaskFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportTaskCaption
            // 
            this.lblImportTaskCaption.AutoSize = true;
            this.lblImportTaskCaption.Location = new System.Drawing.Point(4, 55);
            this.lblImportTaskCaption.Name = "lblImportTaskCaption";
            this.lblImportTaskCaption.Size = new System.Drawing.Size(39, 13);
            this.lblImportTaskCaption.TabIndex = 94;
            this.lblImportTaskCaption.Text = "Mails*";
            // 
            // lblImportTaskSuccess
            // 
            this.lblImportTaskSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportTaskSuccess.Location = new System.Drawing.Point(90, 55);
            this.lblImportTaskSuccess.Name = "lblImportTaskSuccess";
            this.lblImportTaskSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportTaskSuccess.TabIndex = 95;
            this.lblImportTaskSuccess.Text = "X";
            this.lblImportTaskSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportFailurePercentage
            // 
            this.lblImportFailurePercentage.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportFailurePercentage.Location = new System.Drawing.Point(164, 191);
            this.lblImportFailurePercentage.Name = "lblImportFailurePercentage";
            this.lblImportFailurePercentage.Size = new System.Drawing.Size(64, 16);
            this.lblImportFailurePercentage.TabIndex = 93;
            this.lblImportFailurePercentage.Text = "X";
            this.lblImportFailurePercentage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportPercentageCaption
            // 
            this.lblImportPercentageCaption.AutoSize = true;
            this.lblImportPercentageCaption.Location = new System.Drawing.Point(4, 191);
            this.lblImportPercentageCaption.Name = "lblImportPercentageCaption";
            this.lblImportPercentageCaption.Size = new System.Drawing.Size(65, 13);
            this.lblImportPercentageCaption.TabIndex = 92;
            this.lblImportPercentageCaption.Text = "Documents*";
            // 
            // lblImportSuccessPercentage
            // 
            this.lblImportSuccessPercentage.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportSuccessPercentage.Location = new System.Drawing.Point(90, 191);
            this.lblImportSuccessPercentage.Name = "lblImportSuccessPercentage";
            this.lblImportSuccessPercentage.Size = new System.Drawing.Size(64, 16);
            this.lblImportSuccessPercentage.TabIndex = 91;
            this.lblImportSuccessPercentage.Text = "X";
            this.lblImportSuccessPercentage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportDocumentFailure
            // 
            this.lblImportDocumentFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportDocumentFailure.Location = new System.Drawing.Point(164, 123);
            this.lblImportDocumentFailure.Name = "lblImportDocumentFailure";
            this.lblImportDocumentFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportDocumentFailure.TabIndex = 90;
            this.lblImportDocumentFailure.Text = "X";
            this.lblImportDocumentFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportOtherFailure
            // 
            this.lblImportOtherFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportOtherFailure.Location = new System.Drawing.Point(164, 174);
            this.lblImportOtherFailure.Name = "lblImportOtherFailure";
            this.lblImportOtherFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportOtherFailure.TabIndex = 89;
            this.lblImportOtherFailure.Text = "X";
            this.lblImportOtherFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportEmailFailure
            // 
            this.lblImportEmailFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportEmailFailure.Location = new System.Drawing.Point(164, 21);
            this.lblImportEmailFailure.Name = "lblImportEmailFailure";
            this.lblImportEmailFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportEmailFailure.TabIndex = 84;
            this.lblImportEmailFailure.Text = "X";
            this.lblImportEmailFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportAppointmentFailure
            // 
            this.lblImportAppointmentFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportAppointmentFailure.Location = new System.Drawing.Point(164, 38);
            this.lblImportAppointmentFailure.Name = "lblImportAppointmentFailure";
            this.lblImportAppointmentFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportAppointmentFailure.TabIndex = 85;
            this.lblImportAppointmentFailure.Text = "X";
            this.lblImportAppointmentFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportContactFailure
            // 
            this.lblImportContactFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportContactFailure.Location = new System.Drawing.Point(164, 72);
            this.lblImportContactFailure.Name = "lblImportContactFailure";
            this.lblImportContactFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportContactFailure.TabIndex = 86;
            this.lblImportContactFailure.Text = "X";
            this.lblImportContactFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportGroupFailure
            // 
            this.lblImportGroupFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblImportGroupFailure.Location = new System.Drawing.Point(164, 89);
            this.lblImportGroupFailure.Name = "lblImportGroupFailure";
            this.lblImportGroupFailure.Size = new System.Drawing.Size(64, 13);
            this.lblImportGroupFailure.TabIndex = 87;
            this.lblImportGroupFailure.Text = "X";
            this.lblImportGroupFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportFailureHeader
            // 
            this.lblImportFailureHeader.Location = new System.Drawing.Point(180, 3);
            this.lblImportFailureHeader.Name = "lblImportFailureHeader";
            this.lblImportFailureHeader.Size = new System.Drawing.Size(49, 13);
            this.lblImportFailureHeader.TabIndex = 83;
            this.lblImportFailureHeader.Text = "Imported";
            this.lblImportFailureHeader.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportDocumentSuccess
            // 
            this.lblImportDocumentSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportDocumentSuccess.Location = new System.Drawing.Point(90, 123);
            this.lblImportDocumentSuccess.Name = "lblImportDocumentSuccess";
            this.lblImportDocumentSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportDocumentSuccess.TabIndex = 71;
            this.lblImportDocumentSuccess.Text = "X";
            this.lblImportDocumentSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportSuccessHeader
            // 
            this.lblImportSuccessHeader.Location = new System.Drawing.Point(96, 3);
            this.lblImportSuccessHeader.Name = "lblImportSuccessHeader";
            this.lblImportSuccessHeader.Size = new System.Drawing.Size(59, 13);
            this.lblImportSuccessHeader.TabIndex = 82;
            this.lblImportSuccessHeader.Text = "Exported";
            this.lblImportSuccessHeader.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportDocumentCaption
            // 
            this.lblImportDocumentCaption.AutoSize = true;
            this.lblImportDocumentCaption.Location = new System.Drawing.Point(4, 123);
            this.lblImportDocumentCaption.Name = "lblImportDocumentCaption";
            this.lblImportDocumentCaption.Size = new System.Drawing.Size(64, 13);
            this.lblImportDocumentCaption.TabIndex = 70;
            this.lblImportDocumentCaption.Text = "Tasks";
            // 
            // lblImportRow13Caption
            // 
            this.lblImportRow13Caption.AutoSize = true;
            this.lblImportRow13Caption.Location = new System.Drawing.Point(4, 209);
            this.lblImportRow13Caption.Name = "lblImportRow13Caption";
            this.lblImportRow13Caption.Size = new System.Drawing.Size(30, 13);
            this.lblImportRow13Caption.TabIndex = 68;
            this.lblImportRow13Caption.Text = "Other";
            // 
            // lblImportOtherSuccess
            // 
            this.lblImportOtherSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportOtherSuccess.Location = new System.Drawing.Point(90, 174);
            this.lblImportOtherSuccess.Name = "lblImportOtherSuccess";
            this.lblImportOtherSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportOtherSuccess.TabIndex = 69;
            this.lblImportOtherSuccess.Text = "X";
            this.lblImportOtherSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportTitle
            // 
            this.lblImportTitle.AutoSize = true;
            this.lblImportTitle.Location = new System.Drawing.Point(4, 4);
            this.lblImportTitle.Name = "lblImportTitle";
            this.lblImportTitle.Size = new System.Drawing.Size(36, 13);
            this.lblImportTitle.TabIndex = 48;
            this.lblImportTitle.Text = "Emails";
            // 
            // lblImportEmailCaption
            // 
            this.lblImportEmailCaption.AutoSize = true;
            this.lblImportEmailCaption.Location = new System.Drawing.Point(4, 21);
            this.lblImportEmailCaption.Name = "lblImportEmailCaption";
            this.lblImportEmailCaption.Size = new System.Drawing.Size(29, 13);
            this.lblImportEmailCaption.TabIndex = 49;
            this.lblImportEmailCaption.Text = "Cal";
            // 
            // lblImportAppointmentCaption
            // 
            this.lblImportAppointmentCaption.AutoSize = true;
            this.lblImportAppointmentCaption.Location = new System.Drawing.Point(4, 38);
            this.lblImportAppointmentCaption.Name = "lblImportAppointmentCaption";
            this.lblImportAppointmentCaption.Size = new System.Drawing.Size(74, 13);
            this.lblImportAppointmentCaption.TabIndex = 50;
            this.lblImportAppointmentCaption.Text = "Contacts (open)";
            // 
            // lblImportContactCaption
            // 
            this.lblImportContactCaption.AutoSize = true;
            this.lblImportContactCaption.Location = new System.Drawing.Point(4, 72);
            this.lblImportContactCaption.Name = "lblImportContactCaption";
            this.lblImportContactCaption.Size = new System.Drawing.Size(52, 13);
            this.lblImportContactCaption.TabIndex = 51;
            this.lblImportContactCaption.Text = "Contacts";
            // 
            // lblImportGroupCaption
            // 
            this.lblImportGroupCaption.AutoSize = true;
            this.lblImportGroupCaption.Location = new System.Drawing.Point(4, 89);
            this.lblImportGroupCaption.Name = "lblImportGroupCaption";
            this.lblImportGroupCaption.Size = new System.Drawing.Size(44, 13);
            this.lblImportGroupCaption.TabIndex = 52;
            this.lblImportGroupCaption.Text = "Groups";
            // 
            // lblImportOtherCaption
            // 
            this.lblImportOtherCaption.AutoSize = true;
            this.lblImportOtherCaption.Location = new System.Drawing.Point(4, 174);
            this.lblImportOtherCaption.Name = "lblImportOtherCaption";
            this.lblImportOtherCaption.Size = new System.Drawing.Size(36, 13);
            this.lblImportOtherCaption.TabIndex = 53;
            this.lblImportOtherCaption.Text = "Chats";
            // 
            // lblImportEmailSuccess
            // 
            this.lblImportEmailSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportEmailSuccess.Location = new System.Drawing.Point(90, 21);
            this.lblImportEmailSuccess.Name = "lblImportEmailSuccess";
            this.lblImportEmailSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportEmailSuccess.TabIndex = 62;
            this.lblImportEmailSuccess.Text = "X";
            this.lblImportEmailSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportAppointmentSuccess
            // 
            this.lblImportAppointmentSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportAppointmentSuccess.Location = new System.Drawing.Point(90, 38);
            this.lblImportAppointmentSuccess.Name = "lblImportAppointmentSuccess";
            this.lblImportAppointmentSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportAppointmentSuccess.TabIndex = 64;
            this.lblImportAppointmentSuccess.Text = "X";
            this.lblImportAppointmentSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportContactSuccess
            // 
            this.lblImportContactSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportContactSuccess.Location = new System.Drawing.Point(90, 72);
            this.lblImportContactSuccess.Name = "lblImportContactSuccess";
            this.lblImportContactSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportContactSuccess.TabIndex = 65;
            this.lblImportContactSuccess.Text = "X";
            this.lblImportContactSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportGroupSuccess
            // 
            this.lblImportGroupSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblImportGroupSuccess.Location = new System.Drawing.Point(90, 89);
            this.lblImportGroupSuccess.Name = "lblImportGroupSuccess";
            this.lblImportGroupSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblImportGroupSuccess.TabIndex = 66;
            this.lblImportGroupSuccess.Text = "X";
            this.lblImportGroupSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblImportRow13Value
            // 
            this.lblImportRow13Value.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblImportRow13Value.Location = new System.Drawing.Point(90, 209);
            this.lblImportRow13Value.Name = "lblImportRow13Value";
            this.lblImportRow13Value.Size = new System.Drawing.Size(64, 16);
            this.lblImportRow13Value.TabIndex = 67;
            this.lblImportRow13Value.Text = "X";
            this.lblImportRow13Value.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pnlExport
            // 
            this.pnlExport.Controls.Add(this.lblExportChatFailure);
            this.pnlExport.Controls.Add(this.lblExportChatSuccess);
            this.pnlExport.Controls.Add(this.lblExportChatCaption);
            this.pnlExport.Controls.Add(this.lblExportGroupMemberFailure);
            this.pnlExport.Controls.Add(this.lblExportGroupMemberCaption);
            this.pnlExport.Controls.Add(this.lblExportGroupMemberSuccess);
            this.pnlExport.Controls.Add(this.lblExportNoteFailure);
            this.pnlExport.Controls.Add(this.lblExportNoteSuccess);
            this.pnlExport.Controls.Add(this.lblExportNoteCaption);
            this.pnlExport.Controls.Add(this.lblExportTaskFailure);
            this.pnlExport.Controls.Add(this.lblExportTaskCaption);
            this.pnlExport.Controls.Add(this.lblExportTaskSuccess);
            this.pnlExport.Controls.Add(this.lblExportFailurePercentage);
            this.pnlExport.Controls.Add(this.lblExportPercentageCaption);
            this.pnlExport.Controls.Add(this.lblExportSuccessPercentage);
            this.pnlExport.Controls.Add(this.lblExportFailureHeader);
            this.pnlExport.Controls.Add(this.lblExportSuccessHeader);
            this.pnlExport.Controls.Add(this.lblExportDocumentFailure);
            this.pnlExport.Controls.Add(this.lblExportOtherFailure);
            this.pnlExport.Controls.Add(this.lblExportEmailFailure);
            this.pnlExport.Controls.Add(this.lblExportAppointmentFailure);
            this.pnlExport.Controls.Add(this.lblExportContactFailure);
            this.pnlExport.Controls.Add(this.lblExportGroupFailure);
            this.pnlExport.Controls.Add(this.lblExportDocumentSuccess);
            this.pnlExport.Controls.Add(this.lblExportDocumentCaption);
            this.pnlExport.Controls.Add(this.lblExportRow13Caption);
            this.pnlExport.Controls.Add(this.lblExportOtherSuccess);
            this.pnlExport.Controls.Add(this.lblExportTitle);
            this.pnlExport.Controls.Add(this.lblExportEmailCaption);
            this.pnlExport.Controls.Add(this.lblExportAppointmentCaption);
            this.pnlExport.Controls.Add(this.lblExportContactCaption);
            this.pnlExport.Controls.Add(this.lblExportGroupCaption);
            this.pnlExport.Controls.Add(this.lblExportOtherCaption);
            this.pnlExport.Controls.Add(this.lblExportEmailSuccess);
            this.pnlExport.Controls.Add(this.lblExportAppointmentSuccess);
            this.pnlExport.Controls.Add(this.lblExportContactSuccess);
            this.pnlExport.Controls.Add(this.lblExportGroupSuccess);
            this.pnlExport.Controls.Add(this.lblExportRow13Value);
            this.pnlExport.Location = new System.Drawing.Point(9, 79);
            this.pnlExport.Name = "pnlExport";
            this.pnlExport.Size = new System.Drawing.Size(239, 227);
            this.pnlExport.TabIndex = 89;
            // 
            // lblExportChatFailure
            // 
            this.lblExportChatFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportChatFailure.Location = new System.Drawing.Point(163, 157);
            this.lblExportChatFailure.Name = "lblExportChatFailure";
            this.lblExportChatFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportChatFailure.TabIndex = 108;
            this.lblExportChatFailure.Text = "X";
            this.lblExportChatFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportChatSuccess
            // 
            this.lblExportChatSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportChatSuccess.Location = new System.Drawing.Point(90, 156);
            this.lblExportChatSuccess.Name = "lblExportChatSuccess";
            this.lblExportChatSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportChatSuccess.TabIndex = 107;
            this.lblExportChatSuccess.Text = "X";
            this.lblExportChatSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportChatCaption
            // 
            this.lblExportChatCaption.AutoSize = true;
            this.lblExportChatCaption.Location = new System.Drawing.Point(4, 157);
            this.lblExportChatCaption.Name = "lblExportChatCaption";
            this.lblExportChatCaption.Size = new System.Drawing.Size(32, 13);
            this.lblExportChatCaption.TabIndex = 106;
            this.lblExportChatCaption.Text = "Chat*";
            // 
            // lblExportGroupMemberFailure
            // 
            this.lblExportGroupMemberFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportGroupMemberFailure.Location = new System.Drawing.Point(163, 106);
            this.lblExportGroupMemberFailure.Name = "lblExportGroupMemberFailure";
            this.lblExportGroupMemberFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportGroupMemberFailure.TabIndex = 105;
            this.lblExportGroupMemberFailure.Text = "X";
            this.lblExportGroupMemberFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportGroupMemberCaption
            // 
            this.lblExportGroupMemberCaption.AutoSize = true;
            this.lblExportGroupMemberCaption.Location = new System.Drawing.Point(4, 106);
            this.lblExportGroupMemberCaption.Name = "lblExportGroupMemberCaption";
            this.lblExportGroupMemberCaption.Size = new System.Drawing.Size(85, 13);
            this.lblExportGroupMemberCaption.TabIndex = 103;
            this.lblExportGroupMemberCaption.Text = "Group members";
            // 
            // lblExportGroupMemberSuccess
            // 
            this.lblExportGroupMemberSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportGroupMemberSuccess.Location = new System.Drawing.Point(90, 106);
            this.lblExportGroupMemberSuccess.Name = "lblExportGroupMemberSuccess";
            this.lblExportGroupMemberSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportGroupMemberSuccess.TabIndex = 104;
            this.lblExportGroupMemberSuccess.Text = "X";
            this.lblExportGroupMemberSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportNoteFailure
            // 
            this.lblExportNoteFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportNoteFailure.Location = new System.Drawing.Point(163, 140);
            this.lblExportNoteFailure.Name = "lblExportNoteFailure";
            this.lblExportNoteFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportNoteFailure.TabIndex = 102;
            this.lblExportNoteFailure.Text = "X";
            this.lblExportNoteFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportNoteSuccess
            // 
            this.lblExportNoteSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportNoteSuccess.Location = new System.Drawing.Point(90, 140);
            this.lblExportNoteSuccess.Name = "lblExportNoteSuccess";
            this.lblExportNoteSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportNoteSuccess.TabIndex = 101;
            this.lblExportNoteSuccess.Text = "X";
            this.lblExportNoteSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportNoteCaption
            // 
            this.lblExportNoteCaption.AutoSize = true;
            this.lblExportNoteCaption.Location = new System.Drawing.Point(4, 140);
            this.lblExportNoteCaption.Name = "lblExportNoteCaption";
            this.lblExportNoteCaption.Size = new System.Drawing.Size(38, 13);
            this.lblExportNoteCaption.TabIndex = 100;
            this.lblExportNoteCaption.Text = "Notes";
            // 
            // lblExportTaskFailure
            // 
            this.lblExportTaskFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportTaskFailure.Location = new System.Drawing.Point(163, 55);
            this.lblExportTaskFailure.Name = "lblExportTaskFailure";
            this.lblExportTaskFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportTaskFailure.TabIndex = 99;
            this.lblExportTaskFailure.Text = "X";
            this.lblExportTaskFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportTaskCaption
            // 
            this.lblExportTaskCaption.AutoSize = true;
            this.lblExportTaskCaption.Location = new System.Drawing.Point(4, 55);
            this.lblExportTaskCaption.Name = "lblExportTaskCaption";
            this.lblExportTaskCaption.Size = new System.Drawing.Size(39, 13);
            this.lblExportTaskCaption.TabIndex = 97;
            this.lblExportTaskCaption.Text = "Mails*";
            // 
            // lblExportTaskSuccess
            // 
            this.lblExportTaskSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportTaskSuccess.Location = new System.Drawing.Point(90, 55);
            this.lblExportTaskSuccess.Name = "lblExportTaskSuccess";
            this.lblExportTaskSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportTaskSuccess.TabIndex = 98;
            this.lblExportTaskSuccess.Text = "X";
            this.lblExportTaskSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportFailurePercentage
            // 
            this.lblExportFailurePercentage.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportFailurePercentage.Location = new System.Drawing.Point(163, 190);
            this.lblExportFailurePercentage.Name = "lblExportFailurePercentage";
            this.lblExportFailurePercentage.Size = new System.Drawing.Size(64, 16);
            this.lblExportFailurePercentage.TabIndex = 96;
            this.lblExportFailurePercentage.Text = "X";
            this.lblExportFailurePercentage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportPercentageCaption
            // 
            this.lblExportPercentageCaption.AutoSize = true;
            this.lblExportPercentageCaption.Location = new System.Drawing.Point(4, 192);
            this.lblExportPercentageCaption.Name = "lblExportPercentageCaption";
            this.lblExportPercentageCaption.Size = new System.Drawing.Size(65, 13);
            this.lblExportPercentageCaption.TabIndex = 95;
            this.lblExportPercentageCaption.Text = "Documents*";
            // 
            // lblExportSuccessPercentage
            // 
            this.lblExportSuccessPercentage.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportSuccessPercentage.Location = new System.Drawing.Point(90, 190);
            this.lblExportSuccessPercentage.Name = "lblExportSuccessPercentage";
            this.lblExportSuccessPercentage.Size = new System.Drawing.Size(64, 16);
            this.lblExportSuccessPercentage.TabIndex = 94;
            this.lblExportSuccessPercentage.Text = "X";
            this.lblExportSuccessPercentage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportFailureHeader
            // 
            this.lblExportFailureHeader.Location = new System.Drawing.Point(180, 3);
            this.lblExportFailureHeader.Name = "lblExportFailureHeader";
            this.lblExportFailureHeader.Size = new System.Drawing.Size(49, 13);
            this.lblExportFailureHeader.TabIndex = 81;
            this.lblExportFailureHeader.Text = "Imported";
            this.lblExportFailureHeader.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportSuccessHeader
            // 
            this.lblExportSuccessHeader.Location = new System.Drawing.Point(96, 3);
            this.lblExportSuccessHeader.Name = "lblExportSuccessHeader";
            this.lblExportSuccessHeader.Size = new System.Drawing.Size(59, 13);
            this.lblExportSuccessHeader.TabIndex = 80;
            this.lblExportSuccessHeader.Text = "Exported";
            this.lblExportSuccessHeader.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportDocumentFailure
            // 
            this.lblExportDocumentFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportDocumentFailure.Location = new System.Drawing.Point(163, 123);
            this.lblExportDocumentFailure.Name = "lblExportDocumentFailure";
            this.lblExportDocumentFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportDocumentFailure.TabIndex = 79;
            this.lblExportDocumentFailure.Text = "X";
            this.lblExportDocumentFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportOtherFailure
            // 
            this.lblExportOtherFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportOtherFailure.Location = new System.Drawing.Point(163, 174);
            this.lblExportOtherFailure.Name = "lblExportOtherFailure";
            this.lblExportOtherFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportOtherFailure.TabIndex = 78;
            this.lblExportOtherFailure.Text = "X";
            this.lblExportOtherFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportEmailFailure
            // 
            this.lblExportEmailFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportEmailFailure.Location = new System.Drawing.Point(163, 21);
            this.lblExportEmailFailure.Name = "lblExportEmailFailure";
            this.lblExportEmailFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportEmailFailure.TabIndex = 73;
            this.lblExportEmailFailure.Text = "X";
            this.lblExportEmailFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportAppointmentFailure
            // 
            this.lblExportAppointmentFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportAppointmentFailure.Location = new System.Drawing.Point(163, 38);
            this.lblExportAppointmentFailure.Name = "lblExportAppointmentFailure";
            this.lblExportAppointmentFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportAppointmentFailure.TabIndex = 74;
            this.lblExportAppointmentFailure.Text = "X";
            this.lblExportAppointmentFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportContactFailure
            // 
            this.lblExportContactFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportContactFailure.Location = new System.Drawing.Point(163, 72);
            this.lblExportContactFailure.Name = "lblExportContactFailure";
            this.lblExportContactFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportContactFailure.TabIndex = 75;
            this.lblExportContactFailure.Text = "X";
            this.lblExportContactFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportGroupFailure
            // 
            this.lblExportGroupFailure.ForeColor = System.Drawing.Color.DarkRed;
            this.lblExportGroupFailure.Location = new System.Drawing.Point(163, 89);
            this.lblExportGroupFailure.Name = "lblExportGroupFailure";
            this.lblExportGroupFailure.Size = new System.Drawing.Size(64, 13);
            this.lblExportGroupFailure.TabIndex = 76;
            this.lblExportGroupFailure.Text = "X";
            this.lblExportGroupFailure.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportDocumentSuccess
            // 
            this.lblExportDocumentSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportDocumentSuccess.Location = new System.Drawing.Point(90, 123);
            this.lblExportDocumentSuccess.Name = "lblExportDocumentSuccess";
            this.lblExportDocumentSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportDocumentSuccess.TabIndex = 72;
            this.lblExportDocumentSuccess.Text = "X";
            this.lblExportDocumentSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportDocumentCaption
            // 
            this.lblExportDocumentCaption.AutoSize = true;
            this.lblExportDocumentCaption.Location = new System.Drawing.Point(4, 123);
            this.lblExportDocumentCaption.Name = "lblExportDocumentCaption";
            this.lblExportDocumentCaption.Size = new System.Drawing.Size(64, 13);
            this.lblExportDocumentCaption.TabIndex = 71;
            this.lblExportDocumentCaption.Text = "Tasks";
            // 
            // lblExportRow13Caption
            // 
            this.lblExportRow13Caption.AutoSize = true;
            this.lblExportRow13Caption.Location = new System.Drawing.Point(4, 209);
            this.lblExportRow13Caption.Name = "lblExportRow13Caption";
            this.lblExportRow13Caption.Size = new System.Drawing.Size(30, 13);
            this.lblExportRow13Caption.TabIndex = 69;
            this.lblExportRow13Caption.Text = "Other";
            // 
            // lblExportOtherSuccess
            // 
            this.lblExportOtherSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportOtherSuccess.Location = new System.Drawing.Point(90, 174);
            this.lblExportOtherSuccess.Name = "lblExportOtherSuccess";
            this.lblExportOtherSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportOtherSuccess.TabIndex = 70;
            this.lblExportOtherSuccess.Text = "X";
            this.lblExportOtherSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportTitle
            // 
            this.lblExportTitle.AutoSize = true;
            this.lblExportTitle.Location = new System.Drawing.Point(4, 4);
            this.lblExportTitle.Name = "lblExportTitle";
            this.lblExportTitle.Size = new System.Drawing.Size(37, 13);
            this.lblExportTitle.TabIndex = 42;
            this.lblExportTitle.Text = "Emails";
            // 
            // lblExportEmailCaption
            // 
            this.lblExportEmailCaption.AutoSize = true;
            this.lblExportEmailCaption.Location = new System.Drawing.Point(4, 21);
            this.lblExportEmailCaption.Name = "lblExportEmailCaption";
            this.lblExportEmailCaption.Size = new System.Drawing.Size(29, 13);
            this.lblExportEmailCaption.TabIndex = 43;
            this.lblExportEmailCaption.Text = "Cal";
            // 
            // lblExportAppointmentCaption
            // 
            this.lblExportAppointmentCaption.AutoSize = true;
            this.lblExportAppointmentCaption.Location = new System.Drawing.Point(4, 38);
            this.lblExportAppointmentCaption.Name = "lblExportAppointmentCaption";
            this.lblExportAppointmentCaption.Size = new System.Drawing.Size(74, 13);
            this.lblExportAppointmentCaption.TabIndex = 44;
            this.lblExportAppointmentCaption.Text = "Contacts (open)";
            // 
            // lblExportContactCaption
            // 
            this.lblExportContactCaption.AutoSize = true;
            this.lblExportContactCaption.Location = new System.Drawing.Point(4, 72);
            this.lblExportContactCaption.Name = "lblExportContactCaption";
            this.lblExportContactCaption.Size = new System.Drawing.Size(52, 13);
            this.lblExportContactCaption.TabIndex = 45;
            this.lblExportContactCaption.Text = "Contacts";
            // 
            // lblExportGroupCaption
            // 
            this.lblExportGroupCaption.AutoSize = true;
            this.lblExportGroupCaption.Location = new System.Drawing.Point(4, 89);
            this.lblExportGroupCaption.Name = "lblExportGroupCaption";
            this.lblExportGroupCaption.Size = new System.Drawing.Size(44, 13);
            this.lblExportGroupCaption.TabIndex = 46;
            this.lblExportGroupCaption.Text = "Groups";
            // 
            // lblExportOtherCaption
            // 
            this.lblExportOtherCaption.AutoSize = true;
            this.lblExportOtherCaption.Location = new System.Drawing.Point(4, 174);
            this.lblExportOtherCaption.Name = "lblExportOtherCaption";
            this.lblExportOtherCaption.Size = new System.Drawing.Size(36, 13);
            this.lblExportOtherCaption.TabIndex = 47;
            this.lblExportOtherCaption.Text = "Chats";
            // 
            // lblExportEmailSuccess
            // 
            this.lblExportEmailSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportEmailSuccess.Location = new System.Drawing.Point(90, 21);
            this.lblExportEmailSuccess.Name = "lblExportEmailSuccess";
            this.lblExportEmailSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportEmailSuccess.TabIndex = 59;
            this.lblExportEmailSuccess.Text = "X";
            this.lblExportEmailSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportAppointmentSuccess
            // 
            this.lblExportAppointmentSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportAppointmentSuccess.Location = new System.Drawing.Point(90, 38);
            this.lblExportAppointmentSuccess.Name = "lblExportAppointmentSuccess";
            this.lblExportAppointmentSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportAppointmentSuccess.TabIndex = 60;
            this.lblExportAppointmentSuccess.Text = "X";
            this.lblExportAppointmentSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportContactSuccess
            // 
            this.lblExportContactSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportContactSuccess.Location = new System.Drawing.Point(90, 72);
            this.lblExportContactSuccess.Name = "lblExportContactSuccess";
            this.lblExportContactSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportContactSuccess.TabIndex = 61;
            this.lblExportContactSuccess.Text = "X";
            this.lblExportContactSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportGroupSuccess
            // 
            this.lblExportGroupSuccess.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblExportGroupSuccess.Location = new System.Drawing.Point(90, 89);
            this.lblExportGroupSuccess.Name = "lblExportGroupSuccess";
            this.lblExportGroupSuccess.Size = new System.Drawing.Size(64, 13);
            this.lblExportGroupSuccess.TabIndex = 63;
            this.lblExportGroupSuccess.Text = "X";
            this.lblExportGroupSuccess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblExportRow13Value
            // 
            this.lblExportRow13Value.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblExportRow13Value.Location = new System.Drawing.Point(90, 207);
            this.lblExportRow13Value.Name = "lblExportRow13Value";
            this.lblExportRow13Value.Size = new System.Drawing.Size(64, 16);
            this.lblExportRow13Value.TabIndex = 68;
            this.lblExportRow13Value.Text = "X";
            this.lblExportRow13Value.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblSeparatorFooter
            // 
            this.lblSeparatorFooter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSeparatorFooter.Location = new System.Drawing.Point(9, 622);
            this.lblSeparatorFooter.Name = "lblSeparatorFooter";
            this.lblSeparatorFooter.Size = new System.Drawing.Size(235, 1);
            this.lblSeparatorFooter.TabIndex = 82;
            this.lblSeparatorFooter.Text = "label1";
            // 
            // lblUserValue
            // 
            this.lblUserValue.AutoSize = true;
            this.lblUserValue.Location = new System.Drawing.Point(61, 52);
            this.lblUserValue.Name = "lblUserValue";
            this.lblUserValue.Size = new System.Drawing.Size(13, 13);
            this.lblUserValue.TabIndex = 58;
            this.lblUserValue.Text = "X";
            // 
            // lblServerValue
            // 
            this.lblServerValue.AutoSize = true;
            this.lblServerValue.Location = new System.Drawing.Point(61, 31);
            this.lblServerValue.Name = "lblServerValue";
            this.lblServerValue.Size = new System.Drawing.Size(13, 13);
            this.lblServerValue.TabIndex = 57;
            this.lblServerValue.Text = "X";
            // 
            // lblSeparatorMiddle
            // 
            this.lblSeparatorMiddle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSeparatorMiddle.Location = new System.Drawing.Point(8, 309);
            this.lblSeparatorMiddle.Name = "lblSeparatorMiddle";
            this.lblSeparatorMiddle.Size = new System.Drawing.Size(235, 1);
            this.lblSeparatorMiddle.TabIndex = 56;
            this.lblSeparatorMiddle.Text = "label1";
            // 
            // lblSeparatorTop
            // 
            this.lblSeparatorTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSeparatorTop.Location = new System.Drawing.Point(8, 75);
            this.lblSeparatorTop.Name = "lblSeparatorTop";
            this.lblSeparatorTop.Size = new System.Drawing.Size(235, 1);
            this.lblSeparatorTop.TabIndex = 55;
            this.lblSeparatorTop.Text = "label1";
            // 
            // lblUserCaption
            // 
            this.lblUserCaption.AutoSize = true;
            this.lblUserCaption.Location = new System.Drawing.Point(12, 52);
            this.lblUserCaption.Name = "lblUserCaption";
            this.lblUserCaption.Size = new System.Drawing.Size(44, 13);
            this.lblUserCaption.TabIndex = 41;
            this.lblUserCaption.Text = "Workers";
            // 
            // lblServerCaption
            // 
            this.lblServerCaption.AutoSize = true;
            this.lblServerCaption.Location = new System.Drawing.Point(11, 31);
            this.lblServerCaption.Name = "lblServerCaption";
            this.lblServerCaption.Size = new System.Drawing.Size(34, 13);
            this.lblServerCaption.TabIndex = 40;
            this.lblServerCaption.Text = "Workers";
            // 
            // lblOverviewTitle
            // 
            this.lblOverviewTitle.AutoSize = true;
            this.lblOverviewTitle.Location = new System.Drawing.Point(11, 11);
            this.lblOverviewTitle.Name = "lblOverviewTitle";
            this.lblOverviewTitle.Size = new System.Drawing.Size(34, 13);
            this.lblOverviewTitle.TabIndex = 39;
            this.lblOverviewTitle.Text = "Mailbox";
            // 
            // cmsAction
            // 
            this.cmsAction.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsAction.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRefresh,
            this.miMultiServer});
            this.cmsAction.Name = "cmsAction";
            this.cmsAction.Size = new System.Drawing.Size(163, 48);
            // 
            // miRefresh
            // 
            this.miRefresh.Name = "miRefresh";
            this.miRefresh.Size = new System.Drawing.Size(162, 22);
            this.miRefresh.Text = "&Refresh";
            this.miRefresh.Click += new System.EventHandler(this.OnActionClick);
            // 
            // miMultiServer
            // 
            this.miMultiServer.Name = "miMultiServer";
            this.miMultiServer.Size = new System.Drawing.Size(162, 22);
            this.miMultiServer.Text = "Multi-server";
            this.miMultiServer.Click += new System.EventHandler(this.OnMultiServerClick);
            // 
            // picLogo
            // 
            this.picLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Enabled = false;
            this.picLogo.Image = ((System.Drawing.Image)(resources.GetObject("emu.Image")));
            this.picLogo.Location = new System.Drawing.Point(907, 20);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(220, 20);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picLogo.TabIndex = 41;
            this.picLogo.TabStop = false;
            this.picLogo.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.AutoSize = true;
            this.lblStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblStatus.Location = new System.Drawing.Point(494, 23);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(47, 13);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Text = "Status...";
            // 
            // lblStatusCaption
            // 
            this.lblStatusCaption.AutoSize = true;
            this.lblStatusCaption.BackColor = System.Drawing.Color.Transparent;
            this.lblStatusCaption.Location = new System.Drawing.Point(448, 23);
            this.lblStatusCaption.Name = "lblStatusCaption";
            this.lblStatusCaption.Size = new System.Drawing.Size(40, 13);
            this.lblStatusCaption.TabIndex = 2;
            this.lblStatusCaption.Text = "Status:";
            // 
            // btnRefresh
            // 
            this.btnRefresh.Enabled = false;
            this.btnRefresh.Image = ImageResources.GetBitmap77();
            this.btnRefresh.Location = new System.Drawing.Point(354, 16);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(84, 28);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "Actions";
            this.btnRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.OnRefreshClick);
            // 
            // lblDuration
            // 
            this.lblDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDuration.AutoSize = true;
            this.lblDuration.Location = new System.Drawing.Point(1151, 23);
            this.lblDuration.Name = "lblDuration";
            this.lblDuration.Size = new System.Drawing.Size(49, 13);
            this.lblDuration.TabIndex = 37;
            this.lblDuration.Text = "Duration";
            // 
            // cmbStateFilter
            // 
            this.cmbStateFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbStateFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStateFilter.FormattingEnabled = true;
            this.cmbStateFilter.Items.AddRange(new object[] {
            "Column: All",
            "Column: MigrationState",
            "Column: SlaveId",
            "Column: TotalExportSuccess",
            "Exported",
            "Column: ObjectType",
            "Status..."});
            this.cmbStateFilter.Location = new System.Drawing.Point(385, 592);
            this.cmbStateFilter.Name = "cmbStateFilter";
            this.cmbStateFilter.Size = new System.Drawing.Size(121, 21);
            this.cmbStateFilter.TabIndex = 38;
            // 
            // btnResetFilter
            // 
            this.btnResetFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnResetFilter.Location = new System.Drawing.Point(594, 590);
            this.btnResetFilter.Name = "btnResetFilter";
            this.btnResetFilter.Size = new System.Drawing.Size(75, 26);
            this.btnResetFilter.TabIndex = 37;
            this.btnResetFilter.Text = "Reset";
            this.btnResetFilter.UseVisualStyleBackColor = true;
            this.btnResetFilter.Click += new System.EventHandler(this.OnResetFilterClick);
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtFilter.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.txtFilter.Location = new System.Drawing.Point(1, 593);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(378, 20);
            this.txtFilter.TabIndex = 35;
            // 
            // btnFilter
            // 
            this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFilter.Location = new System.Drawing.Point(513, 590);
            this.btnFilter.Name = "btnFilter";
            this.btnFilter.Size = new System.Drawing.Size(75, 26);
            this.btnFilter.TabIndex = 36;
            this.btnFilter.Text = "Filter";
            this.btnFilter.UseVisualStyleBackColor = true;
            this.btnFilter.Click += new System.EventHandler(this.OnFilterClick);
            // 
            // cmsUsers
            // 
            this.cmsUsers.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsUsers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miShowExportFile,
            this.miShowImportFile,
            this.miShowExportFileFormatted,
            this.miShowImportFileFormatted,
            this.tssUsers1,
            this.miChangeState,
            this.miCopyUserName,
            this.miCopyUserNameWithDomain,
            this.tssUsers2,
            this.miRerunInstaller,
            this.miShowSlave});
            this.cmsUsers.Name = "cmsUsers";
            this.cmsUsers.Size = new System.Drawing.Size(285, 250);
            this.cmsUsers.Opening += new System.ComponentModel.CancelEventHandler(this.OnUsersMenuOpening);
            // 
            // miShowExportFile
            // 
            this.miShowExportFile.Name = "miShowExportFile";
            this.miShowExportFile.Size = new System.Drawing.Size(284, 26);
            this.miShowExportFile.Text = "Show file under &Export";
            this.miShowExportFile.Click += new System.EventHandler(this.OnShowExportFileClick);
            // 
            // miShowImportFile
            // 
            this.miShowImportFile.Name = "miShowImportFile";
            this.miShowImportFile.Size = new System.Drawing.Size(284, 26);
            this.miShowImportFile.Text = "Show file under &Import";
            this.miShowImportFile.Click += new System.EventHandler(this.OnShowImportFileClick);
            // 
            // miShowExportFileFormatted
            // 
            this.miShowExportFileFormatted.Name = "miShowExportFileFormatted";
            this.miShowExportFileFormatted.Size = new System.Drawing.Size(284, 26);
            this.miShowExportFileFormatted.Text = "Show file under Export, Formatted";
            this.miShowExportFileFormatted.Click += new System.EventHandler(this.OnShowExportFileFormattedClick);
            // 
            // miShowImportFileFormatted
            // 
            this.miShowImportFileFormatted.Name = "miShowImportFileFormatted";
            this.miShowImportFileFormatted.Size = new System.Drawing.Size(284, 26);
            this.miShowImportFileFormatted.Text = "Show file under Import, Formatted";
            this.miShowImportFileFormatted.Click += new System.EventHandler(this.OnShowImportFileFormattedClick);
            // 
            // tssUsers1
            // 
            this.tssUsers1.Name = "tssUsers1";
            this.tssUsers1.Size = new System.Drawing.Size(281, 6);
            // 
            // miChangeState
            // 
            this.miChangeState.Image = ImageResources.GetBitmap77();
            this.miChangeState.Name = "miChangeState";
            this.miChangeState.Size = new System.Drawing.Size(284, 26);
            this.miChangeState.Text = "Change state to &Waiting";
            this.miChangeState.Click += new System.EventHandler(this.OnChangeStateClick);
            // 
            // miCopyUserName
            // 
            this.miCopyUserName.Image = ImageResources.GetBitmap10();
            this.miCopyUserName.Name = "miCopyUserName";
            this.miCopyUserName.Size = new System.Drawing.Size(284, 26);
            this.miCopyUserName.Text = "Copy username to cl&ipboard";
            this.miCopyUserName.Click += new System.EventHandler(this.OnCopyUserNameClick);
            // 
            // miCopyUserNameWithDomain
            // 
            this.miCopyUserNameWithDomain.Image = ImageResources.GetBitmap10();
            this.miCopyUserNameWithDomain.Name = "miCopyUserNameWithDomain";
            this.miCopyUserNameWithDomain.Size = new System.Drawing.Size(284, 26);
            this.miCopyUserNameWithDomain.Text = "Copy username with domain to clip&board";
            this.miCopyUserNameWithDomain.Click += new System.EventHandler(this.OnCopyUserNameWithDomainClick);
            // 
            // tssUsers2
            // 
            this.tssUsers2.Name = "tssUsers2";
            this.tssUsers2.Size = new System.Drawing.Size(281, 6);
            // 
            // miRerunInstaller
            // 
            this.miRerunInstaller.Name = "miRerunInstaller";
            this.miRerunInstaller.Size = new System.Drawing.Size(284, 26);
            this.miRerunInstaller.Text = "Rerun user installer";
            this.miRerunInstaller.Click += new System.EventHandler(this.OnRerunInstallerClick);
            // 
            // miShowSlave
            // 
            this.miShowSlave.Name = "miShowSlave";
            this.miShowSlave.Size = new System.Drawing.Size(284, 26);
            this.miShowSlave.Text = "Show slave...";
            this.miShowSlave.Click += new System.EventHandler(this.OnShowSlaveClick);
            // 
            // bsUserStatistics
            // 
            this.bsUserStatistics.DataMember = "UserStatistics";
            this.bsUserStatistics.DataSource = this.userStatisticsDataSet;
            // 
            // userStatisticsDataSet
            // 
            this.userStatisticsDataSet.DataSetName = "UserStatisticsDS";
            this.userStatisticsDataSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // dgvUsers
            // 
            this.dgvUsers.AllowUserToAddRows = false;
            this.dgvUsers.AllowUserToDeleteRows = false;
            this.dgvUsers.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgvUsers.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvUsers.AutoGenerateColumns = false;
            this.dgvUsers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvUsers.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dgvUsers.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgvUsers.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvUsers.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvUsers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvUsers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colObjectType,
            this.colUserExportName,
            this.colUserId,
            this.colStateIcon,
            this.colStatus,
            this.colSlaveId,
            this.colTotalExportSuccess,
            this.colTotalImportSuccess,
            this.colTotalExportWarnings,
            this.colTotalImportWarnings,
            this.colTotalExportFailure,
            this.colTotalImportFailure,
            this.colImportedSize,
            this.colMigrationState});
            this.dgvUsers.ContextMenuStrip = this.cmsUsers;
            this.dgvUsers.DataSource = this.bsUserStatistics;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Green;
            dataGridViewCellStyle3.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.Green;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvUsers.DefaultCellStyle = dataGridViewCellStyle3;
            this.dgvUsers.GridColor = System.Drawing.SystemColors.ControlLightLight;
            this.dgvUsers.Location = new System.Drawing.Point(1, 0);
            this.dgvUsers.Name = "dgvUsers";
            this.dgvUsers.ReadOnly = true;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Green;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.Green;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvUsers.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dgvUsers.RowHeadersVisible = false;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgvUsers.RowsDefaultCellStyle = dataGridViewCellStyle5;
            this.dgvUsers.RowTemplate.Height = 28;
            this.dgvUsers.RowTemplate.ReadOnly = true;
            this.dgvUsers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvUsers.Size = new System.Drawing.Size(973, 578);
            this.dgvUsers.TabIndex = 3;
            this.dgvUsers.VirtualMode = true;
            this.dgvUsers.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnGridCellContentClick);
            this.dgvUsers.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnGridCellDoubleClick);
            this.dgvUsers.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.OnGridCellFormatting);
            this.dgvUsers.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.OnGridCellValueNeeded);
            this.dgvUsers.Enter += new System.EventHandler(this.OnGridEnter);
            this.dgvUsers.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnGridKeyPress);
            this.dgvUsers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnGridMouseDown);
            // 
            // colObjectType
            // 
            this.colObjectType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colObjectType.HeaderText = "";
            this.colObjectType.MinimumWidth = 22;
            this.colObjectType.Name = "colObjectType";
            this.colObjectType.ReadOnly = true;
            this.colObjectType.Width = 22;
            // 
            // colUserExportName
            // 
            this.colUserExportName.DataPropertyName = "UserExportName";
            this.colUserExportName.FillWeight = 32F;
            this.colUserExportName.HeaderText = "Username";
            this.colUserExportName.MinimumWidth = 110;
            this.colUserExportName.Name = "colUserExportName";
            this.colUserExportName.ReadOnly = true;
            // 
            // colUserId
            // 
            this.colUserId.DataPropertyName = "UserId";
            this.colUserId.FillWeight = 32F;
            this.colUserId.HeaderText = "Email";
            this.colUserId.MinimumWidth = 110;
            this.colUserId.Name = "colUserId";
            this.colUserId.ReadOnly = true;
            // 
            // colStateIcon
            // 
            this.colStateIcon.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colStateIcon.FillWeight = 7.629379F;
            this.colStateIcon.HeaderText = "";
            this.colStateIcon.MinimumWidth = 22;
            this.colStateIcon.Name = "colStateIcon";
            this.colStateIcon.ReadOnly = true;
            this.colStateIcon.Width = 22;
            // 
            // colStatus
            // 
            this.colStatus.DataPropertyName = "Status";
            this.colStatus.FillWeight = 200F;
            this.colStatus.HeaderText = "Status";
            this.colStatus.MinimumWidth = 160;
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            // 
            // colSlaveId
            // 
            this.colSlaveId.DataPropertyName = "SlaveId";
            this.colSlaveId.FillWeight = 50F;
            this.colSlaveId.HeaderText = "Slave";
            this.colSlaveId.Name = "SlaveId";
            this.colSlaveId.ReadOnly = true;
            // 
            // colTotalExportSuccess
            // 
            this.colTotalExportSuccess.ActiveLinkColor = System.Drawing.Color.DarkGreen;
            this.colTotalExportSuccess.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTotalExportSuccess.DataPropertyName = "TotalExportSuccess";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            dataGridViewCellStyle6.ForeColor = System.Drawing.Color.Green;
            dataGridViewCellStyle6.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalExportSuccess.DefaultCellStyle = dataGridViewCellStyle6;
            this.colTotalExportSuccess.FillWeight = 10F;
            this.colTotalExportSuccess.HeaderText = "Exp";
            this.colTotalExportSuccess.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.colTotalExportSuccess.LinkColor = System.Drawing.Color.DarkGreen;
            this.colTotalExportSuccess.MinimumWidth = 60;
            this.colTotalExportSuccess.Name = "colTotalExportSuccess";
            this.colTotalExportSuccess.ReadOnly = true;
            this.colTotalExportSuccess.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalExportSuccess.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colTotalExportSuccess.ToolTipText = "Double click to see details";
            this.colTotalExportSuccess.TrackVisitedState = false;
            this.colTotalExportSuccess.VisitedLinkColor = System.Drawing.Color.DarkGreen;
            this.colTotalExportSuccess.Width = 60;
            // 
            // colTotalImportSuccess
            // 
            this.colTotalImportSuccess.ActiveLinkColor = System.Drawing.Color.DarkGreen;
            this.colTotalImportSuccess.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTotalImportSuccess.DataPropertyName = "TotalImportSuccess";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle7.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle7.ForeColor = System.Drawing.Color.Green;
            dataGridViewCellStyle7.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle7.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.colTotalImportSuccess.DefaultCellStyle = dataGridViewCellStyle7;
            this.colTotalImportSuccess.FillWeight = 10F;
            this.colTotalImportSuccess.HeaderText = "Imp";
            this.colTotalImportSuccess.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.colTotalImportSuccess.LinkColor = System.Drawing.Color.DarkGreen;
            this.colTotalImportSuccess.MinimumWidth = 60;
            this.colTotalImportSuccess.Name = "colTotalImportSuccess";
            this.colTotalImportSuccess.ReadOnly = true;
            this.colTotalImportSuccess.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalImportSuccess.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colTotalImportSuccess.ToolTipText = "Double click to see details";
            this.colTotalImportSuccess.TrackVisitedState = false;
            this.colTotalImportSuccess.VisitedLinkColor = System.Drawing.Color.DarkGreen;
            this.colTotalImportSuccess.Width = 60;
            // 
            // colTotalExportWarnings
            // 
            this.colTotalExportWarnings.ActiveLinkColor = System.Drawing.Color.DarkGoldenrod;
            this.colTotalExportWarnings.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTotalExportWarnings.DataPropertyName = "TotalExportWarnings";
            this.colTotalExportWarnings.FillWeight = 10F;
            this.colTotalExportWarnings.HeaderText = "ExpWarn";
            this.colTotalExportWarnings.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.colTotalExportWarnings.LinkColor = System.Drawing.Color.DarkGoldenrod;
            this.colTotalExportWarnings.MinimumWidth = 60;
            this.colTotalExportWarnings.Name = "colTotalExportWarnings";
            this.colTotalExportWarnings.ReadOnly = true;
            this.colTotalExportWarnings.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalExportWarnings.TrackVisitedState = false;
            this.colTotalExportWarnings.Visible = false;
            this.colTotalExportWarnings.VisitedLinkColor = System.Drawing.Color.DarkGoldenrod;
            this.colTotalExportWarnings.Width = 60;
            // 
            // colTotalImportWarnings
            // 
            this.colTotalImportWarnings.ActiveLinkColor = System.Drawing.Color.DarkGoldenrod;
            this.colTotalImportWarnings.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTotalImportWarnings.DataPropertyName = "TotalImportWarnings";
            this.colTotalImportWarnings.FillWeight = 10F;
            this.colTotalImportWarnings.HeaderText = "ImpWarn";
            this.colTotalImportWarnings.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.colTotalImportWarnings.LinkColor = System.Drawing.Color.DarkGoldenrod;
            this.colTotalImportWarnings.MinimumWidth = 60;
            this.colTotalImportWarnings.Name = "TotalImportWarnings";
            this.colTotalImportWarnings.ReadOnly = true;
            this.colTotalImportWarnings.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalImportWarnings.TrackVisitedState = false;
            this.colTotalImportWarnings.Visible = false;
            this.colTotalImportWarnings.VisitedLinkColor = System.Drawing.Color.DarkGoldenrod;
            this.colTotalImportWarnings.Width = 60;
            // 
            // colTotalExportFailure
            // 
            this.colTotalExportFailure.ActiveLinkColor = System.Drawing.Color.DarkRed;
            this.colTotalExportFailure.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTotalExportFailure.DataPropertyName = "TotalExportFailure";
            dataGridViewCellStyle8.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            dataGridViewCellStyle8.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle8.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.colTotalExportFailure.DefaultCellStyle = dataGridViewCellStyle8;
            this.colTotalExportFailure.FillWeight = 10F;
            this.colTotalExportFailure.HeaderText = "ExpErr";
            this.colTotalExportFailure.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.colTotalExportFailure.LinkColor = System.Drawing.Color.DarkRed;
            this.colTotalExportFailure.MinimumWidth = 60;
            this.colTotalExportFailure.Name = "colTotalExportFailure";
            this.colTotalExportFailure.ReadOnly = true;
            this.colTotalExportFailure.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalExportFailure.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colTotalExportFailure.ToolTipText = "Double click to see details";
            this.colTotalExportFailure.TrackVisitedState = false;
            this.colTotalExportFailure.VisitedLinkColor = System.Drawing.Color.DarkRed;
            this.colTotalExportFailure.Width = 60;
            // 
            // colTotalImportFailure
            // 
            this.colTotalImportFailure.ActiveLinkColor = System.Drawing.Color.Empty;
            this.colTotalImportFailure.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTotalImportFailure.DataPropertyName = "TotalImportFailure";
            dataGridViewCellStyle9.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            dataGridViewCellStyle9.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle9.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.colTotalImportFailure.DefaultCellStyle = dataGridViewCellStyle9;
            this.colTotalImportFailure.FillWeight = 10F;
            this.colTotalImportFailure.HeaderText = "ImpErr";
            this.colTotalImportFailure.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.colTotalImportFailure.LinkColor = System.Drawing.Color.Empty;
            this.colTotalImportFailure.MinimumWidth = 60;
            this.colTotalImportFailure.Name = "colTotalImportFailure";
            this.colTotalImportFailure.ReadOnly = true;
            this.colTotalImportFailure.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTotalImportFailure.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colTotalImportFailure.ToolTipText = "Double click to see details";
            this.colTotalImportFailure.TrackVisitedState = false;
            this.colTotalImportFailure.VisitedLinkColor = System.Drawing.Color.Empty;
            this.colTotalImportFailure.Width = 60;
            // 
            // colImportedSize
            // 
            this.colImportedSize.DataPropertyName = "ImportedSize";
            this.colImportedSize.FillWeight = 10F;
            this.colImportedSize.HeaderText = "Data";
            this.colImportedSize.MinimumWidth = 70;
            this.colImportedSize.Name = "ImportedSize";
            this.colImportedSize.ReadOnly = true;
            // 
            // colMigrationState
            // 
            this.colMigrationState.DataPropertyName = "State";
            this.colMigrationState.HeaderText = "MigrationState";
            this.colMigrationState.Name = "colMigrationState";
            this.colMigrationState.ReadOnly = true;
            this.colMigrationState.Visible = false;
            // 
            // lblNotification
            // 
            this.lblNotification.AutoSize = true;
            this.lblNotification.Location = new System.Drawing.Point(3, 4);
            this.lblNotification.Name = "lblNotification";
            this.lblNotification.Size = new System.Drawing.Size(541, 13);
            this.lblNotification.TabIndex = 0;
            this.lblNotification.Text = "This panel displays information about the user import processes, both current and" +
                " past. You can change the setting in ADJUST DISPLAY";
            // 
            // pnlNotification
            // 
            this.pnlNotification.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlNotification.BackColor = System.Drawing.Color.LightYellow;
            this.pnlNotification.Controls.Add(this.lblNotification);
            this.pnlNotification.Location = new System.Drawing.Point(265, 60);
            this.pnlNotification.Name = "pnlNotification";
            this.pnlNotification.Size = new System.Drawing.Size(973, 35);
            this.pnlNotification.TabIndex = 44;
            this.pnlNotification.Visible = false;
            // 
            // pnlUsers
            // 
            this.pnlUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlUsers.Controls.Add(this.cmbStateFilter);
            this.pnlUsers.Controls.Add(this.btnResetFilter);
            this.pnlUsers.Controls.Add(this.txtFilter);
            this.pnlUsers.Controls.Add(this.dgvUsers);
            this.pnlUsers.Controls.Add(this.btnFilter);
            this.pnlUsers.Location = new System.Drawing.Point(264, 56);
            this.pnlUsers.Name = "pnlUsers";
            this.pnlUsers.Size = new System.Drawing.Size(974, 620);
            this.pnlUsers.TabIndex = 45;
            // 
            // viewSettings
            // 
            this.viewSettings.SetEnabled(true);
            // 
            // btnAction
            // 
            this.btnAction.AutoSize = true;
            this.btnAction.ContextMenuStrip = this.cmsAction;
            this.btnAction.Image = ImageResources.GetBitmap75();
            this.btnAction.Location = new System.Drawing.Point(264, 16);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(84, 28);
            this.btnAction.SplitMenuStrip = this.cmsAction;
            this.btnAction.TabIndex = 42;
            this.btnAction.Text = "Refresh";
            this.btnAction.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnAction.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.btnAction.UseVisualStyleBackColor = true;
            this.btnAction.Click += new System.EventHandler(this.OnActionClick);
            // 
            // lblFailedCount
            // 
            this.lblFailedCount.AutoSize = true;
            this.lblFailedCount.ForeColor = System.Drawing.Color.DarkRed;
            this.lblFailedCount.Location = new System.Drawing.Point(184, 52);
            this.lblFailedCount.Name = "lblFailedCount";
            this.lblFailedCount.Size = new System.Drawing.Size(13, 13);
            this.lblFailedCount.TabIndex = 94;
            this.lblFailedCount.Text = "X";
            // 
            // lblFailedCaption
            // 
            this.lblFailedCaption.AutoSize = true;
            this.lblFailedCaption.Location = new System.Drawing.Point(115, 52);
            this.lblFailedCaption.Name = "lblFailedCaption";
            this.lblFailedCaption.Size = new System.Drawing.Size(38, 13);
            this.lblFailedCaption.TabIndex = 93;
            this.lblFailedCaption.Text = "Failed:";
            // 
            // MigrationStatusView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblFailedCount);
            this.Controls.Add(this.lblFailedCaption);
            this.Controls.Add(this.btnAction);
            this.Controls.Add(this.lblDoneCount);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.lblDoneCaption);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblSeparatorBottom);
            this.Controls.Add(this.lblStatusCaption);
            this.Controls.Add(this.pnlSummary);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.lblDuration);
            this.Controls.Add(this.pnlNotification);
            this.Controls.Add(this.pnlProgress);
            this.Controls.Add(this.pnlUsers);
            this.Controls.Add(this.pnlImport);
            this.Controls.Add(this.pnlExport);
            this.Controls.Add(this.lblOverviewTitle);
            this.Controls.Add(this.lblSeparatorFooter);
            this.Controls.Add(this.lblServerCaption);
            this.Controls.Add(this.lblUserValue);
            this.Controls.Add(this.lblUserCaption);
            this.Controls.Add(this.lblServerValue);
            this.Controls.Add(this.lblSeparatorTop);
            this.Controls.Add(this.lblSeparatorMiddle);
            this.Name = "MigrationStatusView";
            this.Size = new System.Drawing.Size(1242, 679);
            this.pnlSummary.ResumeLayout(false);
            this.pnlSummary.PerformLayout();
            this.pnlProgress.ResumeLayout(false);
            this.pnlProgress.PerformLayout();
            this.pnlImport.ResumeLayout(false);
            this.pnlImport.PerformLayout();
            this.pnlExport.ResumeLayout(false);
            this.pnlExport.PerformLayout();
            this.cmsAction.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.cmsUsers.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bsUserStatistics)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userStatisticsDataSet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUsers)).EndInit();
            this.pnlNotification.ResumeLayout(false);
            this.pnlNotification.PerformLayout();
            this.pnlUsers.ResumeLayout(false);
            this.pnlUsers.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
    }
    #endregion

    private System.Windows.Forms.Label lblDoneCount;
    private System.Windows.Forms.Label lblDoneCaption;
    private System.Windows.Forms.Panel pnlSummary;
    private System.Windows.Forms.Label lblSummaryTitle;
    private System.Windows.Forms.Label lblSummaryCaption;
    private System.Windows.Forms.Label lblSummaryValue;
    private System.Windows.Forms.Label lblSeparatorBottom;
    private System.Windows.Forms.Panel pnlProgress;
    private System.Windows.Forms.Label lblProgressTitle;
    private System.Windows.Forms.Label lblProgressTwoCaption;
    private System.Windows.Forms.Label lblProgressOneValue;
    private System.Windows.Forms.Label lblProgressOneCaption;
    private System.Windows.Forms.Label lblProgressTwoValue;
    private System.Windows.Forms.Panel pnlImport;
    private System.Windows.Forms.Label lblImportNoteFailure;
    private System.Windows.Forms.Label lblImportNoteSuccess;
    private System.Windows.Forms.Label lblImportNoteCaption;
    private System.Windows.Forms.Label lblImportTaskFailure;
    private System.Windows.Forms.Label lblImportTaskCaption;
    private System.Windows.Forms.Label lblImportTaskSuccess;
    private System.Windows.Forms.Label lblImportFailurePercentage;
    private System.Windows.Forms.Label lblImportPercentageCaption;
    private System.Windows.Forms.Label lblImportSuccessPercentage;
    private System.Windows.Forms.Label lblImportDocumentFailure;
    private System.Windows.Forms.Label lblImportOtherFailure;
    private System.Windows.Forms.Label lblImportEmailFailure;
    private System.Windows.Forms.Label lblImportAppointmentFailure;
    private System.Windows.Forms.Label lblImportContactFailure;
    private System.Windows.Forms.Label lblImportGroupFailure;
    private System.Windows.Forms.Label lblImportFailureHeader;
    private System.Windows.Forms.Label lblImportDocumentSuccess;
    private System.Windows.Forms.Label lblImportSuccessHeader;
    private System.Windows.Forms.Label lblImportDocumentCaption;
    private System.Windows.Forms.Label lblImportRow13Caption;
    private System.Windows.Forms.Label lblImportOtherSuccess;
    private System.Windows.Forms.Label lblImportTitle;
    private System.Windows.Forms.Label lblImportEmailCaption;
    private System.Windows.Forms.Label lblImportAppointmentCaption;
    private System.Windows.Forms.Label lblImportContactCaption;
    private System.Windows.Forms.Label lblImportGroupCaption;
    private System.Windows.Forms.Label lblImportOtherCaption;
    private System.Windows.Forms.Label lblImportEmailSuccess;
    private System.Windows.Forms.Label lblImportAppointmentSuccess;
    private System.Windows.Forms.Label lblImportContactSuccess;
    private System.Windows.Forms.Label lblImportGroupSuccess;
    private System.Windows.Forms.Label lblImportRow13Value;
    private System.Windows.Forms.Panel pnlExport;
    private System.Windows.Forms.Label lblExportNoteFailure;
    private System.Windows.Forms.Label lblExportNoteSuccess;
    private System.Windows.Forms.Label lblExportNoteCaption;
    private System.Windows.Forms.Label lblExportTaskFailure;
    private System.Windows.Forms.Label lblExportTaskCaption;
    private System.Windows.Forms.Label lblExportTaskSuccess;
    private System.Windows.Forms.Label lblExportFailurePercentage;
    private System.Windows.Forms.Label lblExportPercentageCaption;
    private System.Windows.Forms.Label lblExportSuccessPercentage;
    private System.Windows.Forms.Label lblExportFailureHeader;
    private System.Windows.Forms.Label lblExportSuccessHeader;
    private System.Windows.Forms.Label lblExportDocumentFailure;
    private System.Windows.Forms.Label lblExportOtherFailure;
    private System.Windows.Forms.Label lblExportEmailFailure;
    private System.Windows.Forms.Label lblExportAppointmentFailure;
    private System.Windows.Forms.Label lblExportContactFailure;
    private System.Windows.Forms.Label lblExportGroupFailure;
    private System.Windows.Forms.Label lblExportDocumentSuccess;
    private System.Windows.Forms.Label lblExportDocumentCaption;
    private System.Windows.Forms.Label lblExportRow13Caption;
    private System.Windows.Forms.Label lblExportOtherSuccess;
    private System.Windows.Forms.Label lblExportTitle;
    private System.Windows.Forms.Label lblExportEmailCaption;
    private System.Windows.Forms.Label lblExportAppointmentCaption;
    private System.Windows.Forms.Label lblExportContactCaption;
    private System.Windows.Forms.Label lblExportGroupCaption;
    private System.Windows.Forms.Label lblExportOtherCaption;
    private System.Windows.Forms.Label lblExportEmailSuccess;
    private System.Windows.Forms.Label lblExportAppointmentSuccess;
    private System.Windows.Forms.Label lblExportContactSuccess;
    private System.Windows.Forms.Label lblExportGroupSuccess;
    private System.Windows.Forms.Label lblExportRow13Value;
    private System.Windows.Forms.Label lblSeparatorFooter;
    private System.Windows.Forms.Label lblUserValue;
    private System.Windows.Forms.Label lblServerValue;
    private System.Windows.Forms.Label lblSeparatorMiddle;
    private System.Windows.Forms.Label lblSeparatorTop;
    private System.Windows.Forms.Label lblUserCaption;
    private System.Windows.Forms.Label lblServerCaption;
    private System.Windows.Forms.Label lblOverviewTitle;
    private mireza.Common.UI.SplitButton btnAction;
    private System.Windows.Forms.PictureBox picLogo;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.Label lblStatusCaption;
    private System.Windows.Forms.Button btnRefresh;
    private System.Windows.Forms.Label lblDuration;
    private System.Windows.Forms.ComboBox cmbStateFilter;
    private System.Windows.Forms.Button btnResetFilter;
    private System.Windows.Forms.TextBox txtFilter;
    private System.Windows.Forms.Button btnFilter;
    private System.Windows.Forms.ContextMenuStrip cmsUsers;
    private System.Windows.Forms.ToolStripMenuItem miShowExportFile;
    private System.Windows.Forms.ToolStripMenuItem miShowImportFile;
    private System.Windows.Forms.ToolStripMenuItem miShowExportFileFormatted;
    private System.Windows.Forms.ToolStripMenuItem miShowImportFileFormatted;
    private System.Windows.Forms.ToolStripSeparator tssUsers1;
    private System.Windows.Forms.ToolStripMenuItem miChangeState;
    private System.Windows.Forms.ToolStripMenuItem miCopyUserName;
    private System.Windows.Forms.ToolStripMenuItem miCopyUserNameWithDomain;
    private System.Windows.Forms.ToolStripSeparator tssUsers2;
    private System.Windows.Forms.ToolStripMenuItem miRerunInstaller;
    private System.Windows.Forms.ToolStripMenuItem miShowSlave;
    private System.Windows.Forms.BindingSource bsUserStatistics;
    private System.Windows.Forms.DataGridView dgvUsers;
    private System.Windows.Forms.Label lblNotification;
    private System.Windows.Forms.Panel pnlNotification;
    private System.Windows.Forms.Panel pnlUsers;
    private UserStatisticsDataSet userStatisticsDataSet;
    private ViewSettings viewSettings;
    private System.Windows.Forms.ContextMenuStrip cmsAction;
    private System.Windows.Forms.ToolStripMenuItem miRefresh;
    private System.Windows.Forms.ToolStripMenuItem miMultiServer;
    private System.Windows.Forms.Label lblFailedCount;
    private System.Windows.Forms.Label lblFailedCaption;
    private System.Windows.Forms.Label lblImportGroupMemberFailure;
    private System.Windows.Forms.Label lblImportGroupMemberCaption;
    private System.Windows.Forms.Label lblImportGroupMemberSuccess;
    private System.Windows.Forms.Label lblExportGroupMemberFailure;
    private System.Windows.Forms.Label lblExportGroupMemberCaption;
    private System.Windows.Forms.Label lblExportGroupMemberSuccess;
    private System.Windows.Forms.Label lblExportChatFailure;
    private System.Windows.Forms.Label lblExportChatSuccess;
    private System.Windows.Forms.Label lblExportChatCaption;
    private System.Windows.Forms.Label lblImportChatFailure;
    private System.Windows.Forms.Label lblImportChatSuccess;
    private System.Windows.Forms.Label lblImportChatCaption;
    private System.Windows.Forms.DataGridViewImageColumn colObjectType;
    private System.Windows.Forms.DataGridViewTextBoxColumn colUserExportName;
    private System.Windows.Forms.DataGridViewTextBoxColumn colUserId;
    private System.Windows.Forms.DataGridViewImageColumn colStateIcon;
    private System.Windows.Forms.DataGridViewTextBoxColumn colStatus;
    private System.Windows.Forms.DataGridViewTextBoxColumn colSlaveId;
    private System.Windows.Forms.DataGridViewLinkColumn colTotalExportSuccess;
    private System.Windows.Forms.DataGridViewLinkColumn colTotalImportSuccess;
    private System.Windows.Forms.DataGridViewLinkColumn colTotalExportWarnings;
    private System.Windows.Forms.DataGridViewLinkColumn colTotalImportWarnings;
    private System.Windows.Forms.DataGridViewLinkColumn colTotalExportFailure;
    private System.Windows.Forms.DataGridViewLinkColumn colTotalImportFailure;
    private System.Windows.Forms.DataGridViewTextBoxColumn colImportedSize;
    private System.Windows.Forms.DataGridViewTextBoxColumn colMigrationState;
}
