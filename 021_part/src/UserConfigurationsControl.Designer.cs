using System;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using mireza.Migration.Core;
using PoweredBy.Domain.Utils;

partial class UserConfigurationsControl
{
    /// <summary> 
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Verwendete Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Vom Komponenten-Designer generierter Code

    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung. 
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.UserHandlingPanel = new System.Windows.Forms.Panel();
        this.RefreshButtonUsers = new System.Windows.Forms.Button();
        this.UserObjectListView = new BrightIdeasSoftware.DataTreeListView();
        this.olvUserImportName = new BrightIdeasSoftware.OLVColumn();
        this.olvUserImportIsSelectedData = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportName = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportType = new BrightIdeasSoftware.OLVColumn();
        this.olvUserImportRef = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportRef = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportMail = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportArchive = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportCalendar = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportTasks = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportNotes = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportContacts = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportDocuments = new BrightIdeasSoftware.OLVColumn();
        this.olvUserInfoUrl = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportWorkstationPath = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportWorkstationUrl = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportSites = new BrightIdeasSoftware.OLVColumn();
        this.olvUserExportChannels = new BrightIdeasSoftware.OLVColumn();
        this.cmsImport = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.imToolStripMenuItemImportUser = new System.Windows.Forms.ToolStripMenuItem();
        this.imToolStripMenuItemImportResource = new System.Windows.Forms.ToolStripMenuItem();
        this.imToolStripMenuItemImportGroup = new System.Windows.Forms.ToolStripMenuItem();
        this.addWorkstationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addDataStoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addApplicationUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addTeamToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addArchiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addDelegationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
        this.deleteSelectedRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.selectAllRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.rowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.deselectAllRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.exportDataAsCSVFormatFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.changeToUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToResourceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToArchiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToWorkstationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToDataStoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToApplicationUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.changeToTeamToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.bsUserConfigurations = new System.Windows.Forms.BindingSource(this.components);
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.btSearch = new System.Windows.Forms.Button();
        this.tbSearch = new System.Windows.Forms.TextBox();
        this.btClear = new System.Windows.Forms.Button();
        this.btImport = new System.Windows.Forms.Button();
        this.btStartUserConfiguration = new System.Windows.Forms.Button();
        this.gbStatics = new System.Windows.Forms.GroupBox();
        this.lbImportListImported = new System.Windows.Forms.Label();
        this.lbImportListImportedCount = new System.Windows.Forms.Label();
        this.panString = new System.Windows.Forms.Label();
        this.panDate = new System.Windows.Forms.Label();
        this.lbTotal = new System.Windows.Forms.Label();
        this.lbSelected = new System.Windows.Forms.Label();
        this.lbTotalCount = new System.Windows.Forms.Label();
        this.lbSelectedCount = new System.Windows.Forms.Label();
        this.UserHandlingPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.UserObjectListView)).BeginInit();
        this.cmsImport.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.bsUserConfigurations)).BeginInit();
        this.groupBox1.SuspendLayout();
        this.gbStatics.SuspendLayout();
        this.SuspendLayout();
        // 
        // UserHandlingPanel
        // 
        this.UserHandlingPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.UserHandlingPanel.BackColor = System.Drawing.Color.White;
        this.UserHandlingPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.UserHandlingPanel.Controls.Add(this.RefreshButtonUsers);
        this.UserHandlingPanel.Controls.Add(this.UserObjectListView);
        this.UserHandlingPanel.Controls.Add(this.groupBox1);
        this.UserHandlingPanel.Controls.Add(this.btImport);
        this.UserHandlingPanel.Controls.Add(this.btStartUserConfiguration);
        this.UserHandlingPanel.Controls.Add(this.gbStatics);
        this.UserHandlingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.UserHandlingPanel.Location = new System.Drawing.Point(0, 0);
        this.UserHandlingPanel.Name = "UserHandlingPanel";
        this.UserHandlingPanel.Size = new System.Drawing.Size(1250, 580);
        this.UserHandlingPanel.TabIndex = 1;
        // 
        // RefreshButtonUsers
        // 
        this.RefreshButtonUsers.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.RefreshButtonUsers.Image = ImageResources.GetBitmap82();
        this.RefreshButtonUsers.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.RefreshButtonUsers.Location = new System.Drawing.Point(1132, 458);
        this.RefreshButtonUsers.Name = "RefreshButtonUsers";
        this.RefreshButtonUsers.Size = new System.Drawing.Size(108, 29);
        this.RefreshButtonUsers.TabIndex = 43;
        this.RefreshButtonUsers.Text = "Refresh";
        this.RefreshButtonUsers.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.RefreshButtonUsers.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
        this.RefreshButtonUsers.UseVisualStyleBackColor = true;
        this.RefreshButtonUsers.Click += new System.EventHandler(this.ToolStripMenuItemImport);
        // 
        // UserObjectListView
        // 
        this.UserObjectListView.AllColumns.Add(this.olvUserImportName);
        this.UserObjectListView.AllColumns.Add(this.olvUserImportIsSelectedData);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportName);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportType);
        this.UserObjectListView.AllColumns.Add(this.olvUserImportRef);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportRef);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportMail);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportArchive);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportCalendar);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportTasks);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportNotes);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportContacts);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportDocuments);
        this.UserObjectListView.AllColumns.Add(this.olvUserInfoUrl);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportWorkstationPath);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportWorkstationUrl);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportSites);
        this.UserObjectListView.AllColumns.Add(this.olvUserExportChannels);
        this.UserObjectListView.AlternateRowBackColor = System.Drawing.Color.WhiteSmoke;
        this.UserObjectListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.UserObjectListView.BackColor = System.Drawing.SystemColors.ControlLightLight;
        this.UserObjectListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.UserObjectListView.CellEditActivation = BrightIdeasSoftware.ObjectListView.CellEditActivateMode.DoubleClick;
        this.UserObjectListView.CheckBoxes = true;
        this.UserObjectListView.CheckedAspectName = "ProcessUser";
        this.UserObjectListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.olvUserImportName,
        this.olvUserImportIsSelectedData,
        this.olvUserExportName,
        this.olvUserExportType,
        this.olvUserImportRef,
        this.olvUserExportRef,
        this.olvUserExportMail,
        this.olvUserExportArchive,
        this.olvUserExportCalendar,
        this.olvUserExportTasks,
        this.olvUserExportNotes,
        this.olvUserExportContacts,
        this.olvUserExportDocuments,
        this.olvUserInfoUrl,
        this.olvUserExportWorkstationPath,
        this.olvUserExportWorkstationUrl,
        this.olvUserExportSites,
        this.olvUserExportChannels});
        this.UserObjectListView.ContextMenuStrip = this.cmsImport;
        this.UserObjectListView.DataSource = this.bsUserConfigurations;
        this.UserObjectListView.FullRowSelect = true;
        this.UserObjectListView.HideSelection = false;
        this.UserObjectListView.KeyAspectName = "ExportId";
        this.UserObjectListView.Location = new System.Drawing.Point(0, 0);
        this.UserObjectListView.MenuLabelUncheckAllSelected = "Uncheck ALL (but not the current selected)";
        this.UserObjectListView.Name = "UserObjectListView";
        this.UserObjectListView.OwnerDraw = true;
        this.UserObjectListView.ParentKeyAspectName = "";
        this.UserObjectListView.RootKeyValueString = "";
        this.UserObjectListView.RowHeight = 30;
        this.UserObjectListView.SelectColumnsMenuStaysOpen = false;
        this.UserObjectListView.SelectColumnsOnRightClick = false;
        this.UserObjectListView.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.None;
        this.UserObjectListView.ShowCommandMenuOnRightClick = true;
        this.UserObjectListView.ShowGroups = false;
        this.UserObjectListView.ShowImagesOnSubItems = true;
        this.UserObjectListView.Size = new System.Drawing.Size(1247, 436);
        this.UserObjectListView.TabIndex = 30;
        this.UserObjectListView.TintSortColumn = true;
        this.UserObjectListView.UseAlternatingBackColors = true;
        this.UserObjectListView.UseCompatibleStateImageBehavior = false;
        this.UserObjectListView.UseSubItemCheckBoxes = true;
        this.UserObjectListView.View = System.Windows.Forms.View.Details;
        this.UserObjectListView.VirtualMode = true;
        this.UserObjectListView.CellEditFinishing += new BrightIdeasSoftware.CellEditEventHandler(this.ObjectListView_DoubleClick);
        this.UserObjectListView.SubItemChecking += new System.EventHandler<BrightIdeasSoftware.SubItemCheckingEventArgs>(this.UserObjectListView_SubItemChecking);
        this.UserObjectListView.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.UserObjectListView_ColumnWidthChanging);
        this.UserObjectListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.UserObjectListView_ItemChecked);
        this.UserObjectListView.Resize += new System.EventHandler(this.UserObjectListView_Resize);
        // 
        // olvUserImportName
        // 
        this.olvUserImportName.AspectName = "ProcessUser";
        this.olvUserImportName.AspectToStringFormat = "{0:G}";
        this.olvUserImportName.CellPadding = null;
        this.olvUserImportName.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserImportName.Hideable = false;
        this.olvUserImportName.Text = "Inc.";
        this.olvUserImportName.Width = 70;
        // 
        // olvUserImportIsSelectedData
        // 
        this.olvUserImportIsSelectedData.AspectName = "ImportDataState";
        this.olvUserImportIsSelectedData.CellPadding = null;
        this.olvUserImportIsSelectedData.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserImportIsSelectedData.Hideable = false;
        this.olvUserImportIsSelectedData.IsEditable = false;
        this.olvUserImportIsSelectedData.MaximumWidth = 24;
        this.olvUserImportIsSelectedData.MinimumWidth = 24;
        this.olvUserImportIsSelectedData.Text = "";
        this.olvUserImportIsSelectedData.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserImportIsSelectedData.Width = 24;
        // 
        // olvUserExportName
        // 
        this.olvUserExportName.AspectName = "ExportName";
        this.olvUserExportName.CellPadding = null;
        this.olvUserExportName.FillsFreeSpace = true;
        this.olvUserExportName.Hideable = false;
        this.olvUserExportName.Text = "Export";
        this.olvUserExportName.Width = 104;
        // 
        // olvUserExportType
        // 
        this.olvUserExportType.AspectName = "ExportObjectType";
        this.olvUserExportType.CellPadding = null;
        this.olvUserExportType.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportType.Hideable = false;
        this.olvUserExportType.IsEditable = false;
        this.olvUserExportType.MaximumWidth = 24;
        this.olvUserExportType.MinimumWidth = 24;
        this.olvUserExportType.Text = "";
        this.olvUserExportType.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportType.UseInitialLetterForGroup = true;
        this.olvUserExportType.Width = 24;
        // 
        // olvUserImportRef
        // 
        this.olvUserImportRef.AspectName = "ObjectType";
        this.olvUserImportRef.CellPadding = null;
        this.olvUserImportRef.FillsFreeSpace = true;
        this.olvUserImportRef.Hideable = false;
        this.olvUserImportRef.Text = "Import";
        this.olvUserImportRef.Width = 120;
        // 
        // olvUserExportRef
        // 
        this.olvUserExportRef.AspectName = "ExportRef";
        this.olvUserExportRef.CellPadding = null;
        this.olvUserExportRef.Text = "Export Ref";
        this.olvUserExportRef.Width = 90;
        // 
        // olvUserExportMail
        // 
        this.olvUserExportMail.AspectName = "ProcessMail";
        this.olvUserExportMail.CellPadding = null;
        this.olvUserExportMail.Text = "Mail";
        this.olvUserExportMail.Width = 90;
        // 
        // olvUserExportArchive
        // 
        this.olvUserExportArchive.AspectName = "ProcessArchive";
        this.olvUserExportArchive.CellPadding = null;
        this.olvUserExportArchive.Text = "Archive";
        this.olvUserExportArchive.Width = 80;
        // 
        // olvUserExportCalendar
        // 
        this.olvUserExportCalendar.AspectName = "ProcessCalendar";
        this.olvUserExportCalendar.CellPadding = null;
        this.olvUserExportCalendar.Text = "Calendar";
        this.olvUserExportCalendar.Width = 100;
        // 
        // olvUserExportTasks
        // 
        this.olvUserExportTasks.AspectName = "ProcessTasks";
        this.olvUserExportTasks.CellPadding = null;
        this.olvUserExportTasks.Text = "Tasks";
        this.olvUserExportTasks.Width = 100;
        // 
        // olvUserExportNotes
        // 
        this.olvUserExportNotes.AspectName = "ProcessNotes";
        this.olvUserExportNotes.CellPadding = null;
        this.olvUserExportNotes.CheckBoxes = true;
        this.olvUserExportNotes.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportNotes.MaximumWidth = 40;
        this.olvUserExportNotes.MinimumWidth = 40;
        this.olvUserExportNotes.Text = "Notes";
        this.olvUserExportNotes.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportNotes.Width = 40;
        // 
        // olvUserExportContacts
        // 
        this.olvUserExportContacts.AspectName = "ProcessContacts";
        this.olvUserExportContacts.CellPadding = null;
        this.olvUserExportContacts.CheckBoxes = true;
        this.olvUserExportContacts.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportContacts.MaximumWidth = 60;
        this.olvUserExportContacts.MinimumWidth = 60;
        this.olvUserExportContacts.Text = "Contacts";
        this.olvUserExportContacts.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // olvUserExportDocuments
        // 
        this.olvUserExportDocuments.AspectName = "ProcessDocuments";
        this.olvUserExportDocuments.CellPadding = null;
        this.olvUserExportDocuments.CheckBoxes = true;
        this.olvUserExportDocuments.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportDocuments.MaximumWidth = 60;
        this.olvUserExportDocuments.MinimumWidth = 60;
        this.olvUserExportDocuments.Text = "Documents";
        this.olvUserExportDocuments.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // olvUserInfoUrl
        // 
        this.olvUserInfoUrl.AspectName = "ApplicationUrl";
        this.olvUserInfoUrl.CellPadding = null;
        this.olvUserInfoUrl.CheckBoxes = true;
        this.olvUserInfoUrl.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserInfoUrl.MaximumWidth = 50;
        this.olvUserInfoUrl.MinimumWidth = 50;
        this.olvUserInfoUrl.Text = "URL";
        this.olvUserInfoUrl.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserInfoUrl.Width = 50;
        // 
        // olvUserExportWorkstationPath
        // 
        this.olvUserExportWorkstationPath.AspectName = "WorkstationPath";
        this.olvUserExportWorkstationPath.CellPadding = null;
        this.olvUserExportWorkstationPath.CheckBoxes = true;
        this.olvUserExportWorkstationPath.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportWorkstationPath.MaximumWidth = 60;
        this.olvUserExportWorkstationPath.MinimumWidth = 60;
        this.olvUserExportWorkstationPath.Text = "Workstation Path";
        this.olvUserExportWorkstationPath.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // olvUserExportWorkstationUrl
        // 
        this.olvUserExportWorkstationUrl.AspectName = "WorkstationUrl";
        this.olvUserExportWorkstationUrl.CellPadding = null;
        this.olvUserExportWorkstationUrl.CheckBoxes = true;
        this.olvUserExportWorkstationUrl.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportWorkstationUrl.MaximumWidth = 50;
        this.olvUserExportWorkstationUrl.MinimumWidth = 50;
        this.olvUserExportWorkstationUrl.Text = "Workstation URL";
        this.olvUserExportWorkstationUrl.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportWorkstationUrl.Width = 50;
        // 
        // olvUserExportSites
        // 
        this.olvUserExportSites.AspectName = "ProcessSites";
        this.olvUserExportSites.CellPadding = null;
        this.olvUserExportSites.CheckBoxes = true;
        this.olvUserExportSites.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportSites.MaximumWidth = 50;
        this.olvUserExportSites.MinimumWidth = 50;
        this.olvUserExportSites.Text = "Sites";
        this.olvUserExportSites.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportSites.Width = 50;
        // 
        // olvUserExportChannels
        // 
        this.olvUserExportChannels.AspectName = "ProcessChannels";
        this.olvUserExportChannels.CellPadding = null;
        this.olvUserExportChannels.CheckBoxes = true;
        this.olvUserExportChannels.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportChannels.MaximumWidth = 70;
        this.olvUserExportChannels.MinimumWidth = 70;
        this.olvUserExportChannels.Text = "Channels";
        this.olvUserExportChannels.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.olvUserExportChannels.Width = 70;
        // 
        // cmsImport
        // 
        this.cmsImport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.imToolStripMenuItemImportUser,
        this.imToolStripMenuItemImportResource,
        this.imToolStripMenuItemImportGroup,
        this.addWorkstationToolStripMenuItem,
        this.addDataStoreToolStripMenuItem,
        this.addApplicationUserToolStripMenuItem,
        this.addTeamToolStripMenuItem,
        this.addArchiveToolStripMenuItem,
        this.addDelegationToolStripMenuItem,
        this.toolStripMenuItem3,
        this.deleteSelectedRowsToolStripMenuItem,
        this.selectAllRowsToolStripMenuItem,
        this.rowsToolStripMenuItem,
        this.deselectAllRowsToolStripMenuItem,
        this.toolStripSeparator1,
        this.exportDataAsCSVFormatFileToolStripMenuItem,
        this.toolStripSeparator2,
        this.changeToUserToolStripMenuItem,
        this.changeToResourceToolStripMenuItem,
        this.changeToArchiveToolStripMenuItem,
        this.changeToGroupToolStripMenuItem,
        this.changeToWorkstationToolStripMenuItem,
        this.changeToDataStoreToolStripMenuItem,
        this.changeToApplicationUserToolStripMenuItem,
        this.changeToTeamToolStripMenuItem});
        this.cmsImport.Name = "cmsImport";
        this.cmsImport.Size = new System.Drawing.Size(291, 506);
        this.cmsImport.Opening += new System.ComponentModel.CancelEventHandler((object sender, System.ComponentModel.CancelEventArgs e) =>
        {
            var enabledImport = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(exportMigration(), importMigration());
            var enabledExport = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(exportMigration(), importMigration());
            var hasSelected = UserObjectListView.SelectedObjects.Cast<UserConfiguration>().Any(us => us.ExportObjectType == UserType.SharedMailbox);

            changeToArchiveToolStripMenuItem.Visible = enabledImport.Contains(UserType.Archive) && !hasSelected;
            changeToGroupToolStripMenuItem.Visible = enabledImport.Contains(UserType.Group) && !hasSelected;
            changeToResourceToolStripMenuItem.Visible = enabledImport.Contains(UserType.Resource) && !hasSelected;
            changeToUserToolStripMenuItem.Visible = enabledImport.Contains(UserType.User) && !hasSelected;
            changeToDataStoreToolStripMenuItem.Visible = enabledImport.Contains(UserType.TeamDrive) && !hasSelected;
            changeToWorkstationToolStripMenuItem.Visible = enabledImport.Contains(UserType.TeamSite);
            changeToApplicationUserToolStripMenuItem.Visible = enabledImport.Contains(UserType.UnifiedGroup);
            changeToTeamToolStripMenuItem.Visible = enabledImport.Contains(UserType.MicrosoftTeam);

            imToolStripMenuItemImportGroup.Visible = enabledExport.Contains(UserType.Group);
            addWorkstationToolStripMenuItem.Visible = enabledExport.Contains(UserType.TeamSite);
            imToolStripMenuItemImportUser.Visible = enabledExport.Contains(UserType.User);
            imToolStripMenuItemImportResource.Visible = enabledExport.Contains(UserType.Resource);
            addDataStoreToolStripMenuItem.Visible = enabledExport.Contains(UserType.TeamDrive);
            addApplicationUserToolStripMenuItem.Visible = enabledExport.Contains(UserType.UnifiedGroup);
            addArchiveToolStripMenuItem.Visible = enabledExport.Contains(UserType.Archive);
            addDelegationToolStripMenuItem.Visible = enabledExport.Contains(UserType.SharedMailbox);
            addTeamToolStripMenuItem.Visible = enabledExport.Contains(UserType.MicrosoftTeam);
        });
        // 
        // imToolStripMenuItemImportUser
        // 
        this.imToolStripMenuItemImportUser.Image = ImageResources.GetBitmap82();
        this.imToolStripMenuItemImportUser.Name = "imToolStripMenuItemImportUser";
        this.imToolStripMenuItemImportUser.Size = new System.Drawing.Size(290, 22);
        this.imToolStripMenuItemImportUser.Text = "Export User";
        this.imToolStripMenuItemImportUser.Click += new System.EventHandler((object sender, EventArgs e) => { this.createAnotherUser(UserType.User); });
        // 
        // imToolStripMenuItemImportResource
        // 
        this.imToolStripMenuItemImportResource.Image = ImageResources.GetBitmap60();
        this.imToolStripMenuItemImportResource.Name = "imToolStripMenuItemImportResource";
        this.imToolStripMenuItemImportResource.Size = new System.Drawing.Size(290, 22);
        this.imToolStripMenuItemImportResource.Text = "Export Resource";
        this.imToolStripMenuItemImportResource.Click += new System.EventHandler((object sender, EventArgs e) => { this.createAnotherUser(UserType.Resource); });
        // 
        // imToolStripMenuItemImportGroup
        // 
        this.imToolStripMenuItemImportGroup.Image = ImageResources.GetBitmap33();
        this.imToolStripMenuItemImportGroup.Name = "imToolStripMenuItemImportGroup";
        this.imToolStripMenuItemImportGroup.Size = new System.Drawing.Size(290, 22);
        this.imToolStripMenuItemImportGroup.Text = "Export Group";
        this.imToolStripMenuItemImportGroup.Click += (sender, e) => { this.createAnotherUser(UserType.Group); };
        // 
        // addWorkstationToolStripMenuItem
        // 
        this.addWorkstationToolStripMenuItem.Image = ImageResources.GetBitmap79();
        this.addWorkstationToolStripMenuItem.Name = "addWorkstationToolStripMenuItem";
        this.addWorkstationToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.addWorkstationToolStripMenuItem.Text = StringDecoder.alt(-1609007626);
        this.addWorkstationToolStripMenuItem.Click += (sender, e) => { this.createAnotherUser(UserType.TeamSite); };
        // 
        // addDataStoreToolStripMenuItem
        // 
        this.addDataStoreToolStripMenuItem.Image = ImageResources.GetBitmap01();
        this.addDataStoreToolStripMenuItem.Name = "addDataStoreToolStripMenuItem";
        this.addDataStoreToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.addDataStoreToolStripMenuItem.Text = StringDecoder.alt(-1609007672);
        this.addDataStoreToolStripMenuItem.Click += (sender, e) => { this.createAnotherUser(UserType.TeamDrive); };
        // 
        // addApplicationUserToolStripMenuItem
        // 
        this.addApplicationUserToolStripMenuItem.Image = ImageResources.GetBitmap83();
        this.addApplicationUserToolStripMenuItem.Name = "addApplicationUserToolStripMenuItem";
        this.addApplicationUserToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.addApplicationUserToolStripMenuItem.Text = StringDecoder.alt(-1609007738);
        this.addApplicationUserToolStripMenuItem.Click += (sender, e) => { this.createAnotherUser(UserType.UnifiedGroup); };
        // 
        // addTeamToolStripMenuItem
        // 
        this.addTeamToolStripMenuItem.Image = ImageResources.GetBitmap50();
        this.addTeamToolStripMenuItem.Name = "addTeamToolStripMenuItem";
        this.addTeamToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.addTeamToolStripMenuItem.Text = StringDecoder.alt(-1609007799);
        this.addTeamToolStripMenuItem.Click += (sender, e) => { this.createAnotherUser(UserType.MicrosoftTeam); };
        // 
        // addArchiveToolStripMenuItem
        // 
        this.addArchiveToolStripMenuItem.Image = ImageResources.GetBitmap83();
        this.addArchiveToolStripMenuItem.Name = "addArchiveToolStripMenuItem";
        this.addArchiveToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.addArchiveToolStripMenuItem.Text = StringDecoder.alt(-1609007847);
        this.addArchiveToolStripMenuItem.Click += (sender, e) => { this.createAnotherUser(UserType.Archive); };
        // 
        // addDelegationToolStripMenuItem
        // 
        this.addDelegationToolStripMenuItem.Image = ImageResources.GetBitmap83();
        this.addDelegationToolStripMenuItem.Name = "addDelegationToolStripMenuItem";
        this.addDelegationToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.addDelegationToolStripMenuItem.Text = StringDecoder.alt(-1609007893);
        this.addDelegationToolStripMenuItem.Click += (sender, e) => { this.createAnotherUser(UserType.SharedMailbox); };
        // 
        // toolStripMenuItem3
        // 
        this.toolStripMenuItem3.Name = "toolStripMenuItem3";
        this.toolStripMenuItem3.Size = new System.Drawing.Size(287, 6);
        // 
        // deleteSelectedRowsToolStripMenuItem
        // 
        this.deleteSelectedRowsToolStripMenuItem.Image = ImageResources.GetBitmap28();
        this.deleteSelectedRowsToolStripMenuItem.Name = "deleteSelectedRowsToolStripMenuItem";
        this.deleteSelectedRowsToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.deleteSelectedRowsToolStripMenuItem.Text = "Remove Selected";
        this.deleteSelectedRowsToolStripMenuItem.Click += (object sender, EventArgs e) =>
        {
            if (!this.confirmProxyLogout()) return;

            if (this.GetSelectedUsers().Count == 0)
            {
                this.showMessage(StringDecoder.alt(-1609008163), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (this.showMessage(string.Format(StringDecoder.alt(-1609008365), System.Environment.NewLine), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                try
                {
                    this.UserObjectListView.BeginUpdate();

                    // detach databinding
                    this.UserObjectListView.DataSource = null;

                    if (this.GetUserConfigurations().Count > 0)
                    {
                        this.UserObjectListView.EnsureVisible(0);
                    }

                    foreach (UserConfiguration entry in this.GetSelectedUsers())
                    {
                        this.bsUserConfigurations.Remove(entry);
                    }

                    this.UserObjectListView.SelectedObject = null;

                    this.UserObjectListView.DataSource = this.bsUserConfigurations;

                    this.UserObjectListView.EndUpdate();

                    PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());

                    this.configurationChanged();

                    this.showMessage(StringDecoder.alt(-1609008656), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    this.showMessage(string.Format(StringDecoder.alt(-1609008682), System.Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.UserObjectListView.DataSource = this.bsUserConfigurations;

                    this.UserObjectListView.EndUpdate();
                }
            }
        };
        // 
        // selectAllRowsToolStripMenuItem
        // 
        this.selectAllRowsToolStripMenuItem.Name = "selectAllRowsToolStripMenuItem";
        this.selectAllRowsToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.selectAllRowsToolStripMenuItem.Text = "Select All";
        this.selectAllRowsToolStripMenuItem.Click += new System.EventHandler((object sender, EventArgs e) => { this.UserObjectListView.SelectAll(); });
        // 
        // rowsToolStripMenuItem
        // 
        this.rowsToolStripMenuItem.Name = "rowsToolStripMenuItem";
        this.rowsToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.rowsToolStripMenuItem.Text = "Check all entries";
        this.rowsToolStripMenuItem.Click += new System.EventHandler((object sender, EventArgs e) => { this.setSelectedProcessing(true); });
        // 
        // deselectAllRowsToolStripMenuItem
        // 
        this.deselectAllRowsToolStripMenuItem.Name = "deselectAllRowsToolStripMenuItem";
        this.deselectAllRowsToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.deselectAllRowsToolStripMenuItem.Text = "Uncheck ALL";
        this.deselectAllRowsToolStripMenuItem.Click += new System.EventHandler((object sender, EventArgs e) => { this.setSelectedProcessing(false); });
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(287, 6);
        // 
        // exportDataAsCSVFormatFileToolStripMenuItem
        // 
        this.exportDataAsCSVFormatFileToolStripMenuItem.Image = ImageResources.GetBitmap15();
        this.exportDataAsCSVFormatFileToolStripMenuItem.Name = "exportDataAsCSVFormatFileToolStripMenuItem";
        this.exportDataAsCSVFormatFileToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.exportDataAsCSVFormatFileToolStripMenuItem.Text = "Export user configurations as CSV formatted file";
        this.exportDataAsCSVFormatFileToolStripMenuItem.Click += new System.EventHandler(this.exportDataAsCSVFormatFileToolStripMenuItem_Click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(287, 6);
        // 
        // changeToUserToolStripMenuItem
        // 
        this.changeToUserToolStripMenuItem.Image = ImageResources.GetBitmap82();
        this.changeToUserToolStripMenuItem.Name = "changeToUserToolStripMenuItem";
        this.changeToUserToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToUserToolStripMenuItem.Text = StringDecoder.alt(-1609010425);
        this.changeToUserToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.User); };
        // 
        // changeToResourceToolStripMenuItem
        // 
        this.changeToResourceToolStripMenuItem.Image = ImageResources.GetBitmap60();
        this.changeToResourceToolStripMenuItem.Name = "changeToResourceToolStripMenuItem";
        this.changeToResourceToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToResourceToolStripMenuItem.Text = StringDecoder.alt(-1609010507);
        this.changeToResourceToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.Resource); };
        // 
        // changeToArchiveToolStripMenuItem
        // 
        this.changeToArchiveToolStripMenuItem.Image = ImageResources.GetBitmap69();
        this.changeToArchiveToolStripMenuItem.Name = "changeToArchiveToolStripMenuItem";
        this.changeToArchiveToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToArchiveToolStripMenuItem.Text = StringDecoder.alt(-1609010582);
        this.changeToArchiveToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.Archive); };
        // 
        // changeToGroupToolStripMenuItem
        // 
        this.changeToGroupToolStripMenuItem.Image = ImageResources.GetBitmap33();
        this.changeToGroupToolStripMenuItem.Name = "changeToGroupToolStripMenuItem";
        this.changeToGroupToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToGroupToolStripMenuItem.Text = StringDecoder.alt(-1609010676);
        this.changeToGroupToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.Group); };
        // 
        // changeToWorkstationToolStripMenuItem
        // 
        this.changeToWorkstationToolStripMenuItem.Image = ImageResources.GetBitmap79();
        this.changeToWorkstationToolStripMenuItem.Name = "changeToWorkstationToolStripMenuItem";
        this.changeToWorkstationToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToWorkstationToolStripMenuItem.Text = StringDecoder.alt(-1609010781);
        this.changeToWorkstationToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.TeamSite); };
        // 
        // changeToDataStoreToolStripMenuItem
        // 
        this.changeToDataStoreToolStripMenuItem.Image = ImageResources.GetBitmap01();
        this.changeToDataStoreToolStripMenuItem.Name = "changeToDataStoreToolStripMenuItem";
        this.changeToDataStoreToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToDataStoreToolStripMenuItem.Text = StringDecoder.alt(-1609010856);
        this.changeToDataStoreToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.TeamDrive); };
        // 
        // changeToApplicationUserToolStripMenuItem
        // 
        this.changeToApplicationUserToolStripMenuItem.Image = ImageResources.GetBitmap83();
        this.changeToApplicationUserToolStripMenuItem.Name = "changeToApplicationUserToolStripMenuItem";
        this.changeToApplicationUserToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToApplicationUserToolStripMenuItem.Text = StringDecoder.alt(-1609010955);
        this.changeToApplicationUserToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.UnifiedGroup); };
        // 
        // changeToTeamToolStripMenuItem
        // 
        this.changeToTeamToolStripMenuItem.Image = ImageResources.GetBitmap50();
        this.changeToTeamToolStripMenuItem.Name = "changeToTeamToolStripMenuItem";
        this.changeToTeamToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
        this.changeToTeamToolStripMenuItem.Text = StringDecoder.alt(-1609011049);
        this.changeToTeamToolStripMenuItem.Click += (sender, e) => { this.changeSelectedUserType(UserType.MicrosoftTeam); };
        //
        // bsUserConfigurations
        //
        this.bsUserConfigurations.Sort = "";
        //
        // groupBox1
        //
        this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
        this.groupBox1.Controls.Add(this.btSearch);
        this.groupBox1.Controls.Add(this.tbSearch);
        this.groupBox1.Controls.Add(this.btClear);
        this.groupBox1.Location = new System.Drawing.Point(3, 442);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(1118, 55);
        this.groupBox1.TabIndex = 42;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Search";
        //
        // btSearch
        //
        this.btSearch.Location = new System.Drawing.Point(476, 18);
        this.btSearch.Name = "btSearch";
        this.btSearch.Size = new System.Drawing.Size(75, 27);
        this.btSearch.TabIndex = 37;
        this.btSearch.Text = "Clear";
        this.btSearch.UseVisualStyleBackColor = true;
        this.btSearch.Click += new System.EventHandler((object sender, EventArgs e) => {
            this.tbSearch.Text = string.Empty;
            this.UserObjectListView.DefaultRenderer = new BrightIdeasSoftware.BaseRenderer();
            this.UserObjectListView.UseFiltering = false;
            this.UserObjectListView.Refresh();
        });
        //
        // tbSearch
        //
        this.tbSearch.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
        this.tbSearch.Location = new System.Drawing.Point(10, 20);
        this.tbSearch.Name = "tbSearch";
        this.tbSearch.Size = new System.Drawing.Size(378, 20);
        this.tbSearch.TabIndex = 35;
        //
        // btClear
        //
        this.btClear.Location = new System.Drawing.Point(395, 18);
        this.btClear.Name = "btClear";
        this.btClear.Size = new System.Drawing.Size(75, 27);
        this.btClear.TabIndex = 36;
        this.btClear.Text = "Search";
        this.btClear.UseVisualStyleBackColor = true;
        this.btClear.Click += new System.EventHandler(this.textMatchFilter);
        //
        // btImport
        //
        this.btImport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btImport.Image = ImageResources.GetBitmap40();
        this.btImport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.btImport.Location = new System.Drawing.Point(1132, 538);
        this.btImport.Name = "btImport";
        this.btImport.Size = new System.Drawing.Size(108, 29);
        this.btImport.TabIndex = 41;
        this.btImport.Text = "Import";
        this.btImport.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.btImport.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
        this.btImport.UseVisualStyleBackColor = true;
        this.btImport.Click += new System.EventHandler(this.btImport_Click);
        //
        // btStartUserConfiguration
        //
        this.btStartUserConfiguration.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btStartUserConfiguration.Image = ImageResources.GetBitmap82();
        this.btStartUserConfiguration.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.btStartUserConfiguration.Location = new System.Drawing.Point(1132, 506);
        this.btStartUserConfiguration.Name = "btStartUserConfiguration";
        this.btStartUserConfiguration.Size = new System.Drawing.Size(108, 29);
        this.btStartUserConfiguration.TabIndex = 40;
        this.btStartUserConfiguration.Text = "Configure";
        this.btStartUserConfiguration.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.btStartUserConfiguration.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
        this.btStartUserConfiguration.UseVisualStyleBackColor = true;
        this.btStartUserConfiguration.Click += new System.EventHandler(this.btStartUserConfiguration_Click);
        //
        // gbStatics
        //
        this.gbStatics.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
        this.gbStatics.Controls.Add(this.lbImportListImported);
        this.gbStatics.Controls.Add(this.lbImportListImportedCount);
        this.gbStatics.Controls.Add(this.panString);
        this.gbStatics.Controls.Add(this.panDate);
        this.gbStatics.Controls.Add(this.lbTotal);
        this.gbStatics.Controls.Add(this.lbSelected);
        this.gbStatics.Controls.Add(this.lbTotalCount);
        this.gbStatics.Controls.Add(this.lbSelectedCount);
        this.gbStatics.Location = new System.Drawing.Point(4, 502);
        this.gbStatics.Name = "gbStatics";
        this.gbStatics.Size = new System.Drawing.Size(1117, 65);
        this.gbStatics.TabIndex = 29;
        this.gbStatics.TabStop = false;
        this.gbStatics.Text = "Users";
        //
        // lbImportListImported
        //
        this.lbImportListImported.AutoSize = true;
        this.lbImportListImported.Location = new System.Drawing.Point(296, 41);
        this.lbImportListImported.Name = "lbImportListImported";
        this.lbImportListImported.Size = new System.Drawing.Size(33, 13);
        this.lbImportListImported.TabIndex = 35;
        this.lbImportListImported.Text = "User";
        //
        // lbImportListImportedCount
        //
        this.lbImportListImportedCount.AutoSize = true;
        this.lbImportListImportedCount.Location = new System.Drawing.Point(296, 22);
        this.lbImportListImportedCount.Name = "lbImportListImportedCount";
        this.lbImportListImportedCount.Size = new System.Drawing.Size(33, 13);
        this.lbImportListImportedCount.TabIndex = 34;
        this.lbImportListImportedCount.Text = "User";
        //
        // panString
        //
        this.panString.AutoSize = true;
        this.panString.Location = new System.Drawing.Point(193, 41);
        this.panString.Name = "panString";
        this.panString.Size = new System.Drawing.Size(90, 13);
        this.panString.TabIndex = 33;
        this.panString.Text = "Invalid Text (empty)";
        //
        // panDate
        //
        this.panDate.AutoSize = true;
        this.panDate.Location = new System.Drawing.Point(193, 22);
        this.panDate.Name = "panDate";
        this.panDate.Size = new System.Drawing.Size(88, 13);
        this.panDate.TabIndex = 32;
        this.panDate.Text = "Invalid Date (error)";
        //
        // lbTotal
        //
        this.lbTotal.Location = new System.Drawing.Point(119, 41);
        this.lbTotal.Name = "lbTotal";
        this.lbTotal.Size = new System.Drawing.Size(46, 13);
        this.lbTotal.TabIndex = 31;
        this.lbTotal.Text = "Total";
        //
        // lbSelected
        //
        this.lbSelected.AutoSize = true;
        this.lbSelected.Location = new System.Drawing.Point(8, 41);
        this.lbSelected.Name = "lbSelected";
        this.lbSelected.Size = new System.Drawing.Size(96, 13);
        this.lbSelected.TabIndex = 30;
        this.lbSelected.Text = "Selected for import";
        //
        // lbTotalCount
        //
        this.lbTotalCount.Location = new System.Drawing.Point(119, 22);
        this.lbTotalCount.Name = "lbTotalCount";
        this.lbTotalCount.Size = new System.Drawing.Size(46, 13);
        this.lbTotalCount.TabIndex = 1;
        this.lbTotalCount.Text = "Total";
        //
        // lbSelectedCount
        //
        this.lbSelectedCount.AutoSize = true;
        this.lbSelectedCount.Location = new System.Drawing.Point(8, 22);
        this.lbSelectedCount.Name = "lbSelectedCount";
        this.lbSelectedCount.Size = new System.Drawing.Size(86, 13);
        this.lbSelectedCount.TabIndex = 0;
        this.lbSelectedCount.Text = "Selected total";
        //
        // UserConfigurationsControl
        //
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.BackColor = System.Drawing.Color.White;
        this.Controls.Add(this.UserHandlingPanel);
        this.Name = "UserHandlingPanel";
        this.Size = new System.Drawing.Size(1250, 580);
        this.UserHandlingPanel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.UserObjectListView)).EndInit();
        this.cmsImport.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.bsUserConfigurations)).EndInit();
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.gbStatics.ResumeLayout(false);
        this.gbStatics.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Panel UserHandlingPanel;
    private System.Windows.Forms.ContextMenuStrip cmsImport;
    private System.Windows.Forms.BindingSource bsUserConfigurations;
    private System.Windows.Forms.ToolStripMenuItem imToolStripMenuItemImportUser;
    private System.Windows.Forms.ToolStripMenuItem imToolStripMenuItemImportResource;
    private System.Windows.Forms.ToolStripMenuItem imToolStripMenuItemImportGroup;
    private System.Windows.Forms.ToolStripMenuItem addWorkstationToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem addDataStoreToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem addApplicationUserToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem addTeamToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem addArchiveToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem addDelegationToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
    private System.Windows.Forms.ToolStripMenuItem deleteSelectedRowsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem selectAllRowsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem rowsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem deselectAllRowsToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem exportDataAsCSVFormatFileToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem changeToUserToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToResourceToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToArchiveToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToGroupToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToWorkstationToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToDataStoreToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToApplicationUserToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeToTeamToolStripMenuItem;
    private GroupBox groupBox1;
    private Button btSearch;
    private TextBox tbSearch;
    private Button btClear;
    private Button btImport;
    private Button btStartUserConfiguration;
    private GroupBox gbStatics;
    private Label lbImportListImported;
    private Label lbImportListImportedCount;
    private Label panString;
    private Label panDate;
    private Label lbTotal;
    private Label lbSelected;
    private Label lbTotalCount;
    private Label lbSelectedCount;
    private Button RefreshButtonUsers;

    private BrightIdeasSoftware.DataTreeListView UserObjectListView;
    private OLVColumn olvUserImportName;
    private OLVColumn olvUserImportIsSelectedData;
    private OLVColumn olvUserExportName;
    private OLVColumn olvUserExportType;
    private OLVColumn olvUserImportRef;
    private OLVColumn olvUserExportRef;
    private OLVColumn olvUserExportMail;
    private OLVColumn olvUserExportArchive;
    private OLVColumn olvUserExportCalendar;
    private OLVColumn olvUserExportTasks;
    private OLVColumn olvUserExportNotes;
    private OLVColumn olvUserExportContacts;
    private OLVColumn olvUserExportDocuments;
    private OLVColumn olvUserInfoUrl;
    private OLVColumn olvUserExportWorkstationPath;
    private OLVColumn olvUserExportWorkstationUrl;
    private OLVColumn olvUserExportSites;
    private OLVColumn olvUserExportChannels;
}
