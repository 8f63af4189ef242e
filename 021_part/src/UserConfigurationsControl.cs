/*
 * Keeps a BindingSource of UserConfiguration rows and shows them in a DataTreeListView whose
 * columns, context menu and buttons edit that shared list. Configure must run before the control
 * is used, because the stored delegates are called from menus, image getters, aspect putters and
 * count refreshes. Rows come in through loadConfiguredUsers from ConfigurationProvider, through
 * ImportUsersFromCsv or through the new-entry dialog. Edits made through cells, check boxes and
 * menus call configurationChanged and start a background recount that writes the totals back on
 * the UI thread. Column widths are kept as ratios in each column's Tag, saved when a width changes
 * and applied again on resize; the Configure, Import and CSV actions only raise events for the
 * host to handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrightIdeasSoftware;
using mireza.Common.UI;
using mireza.Migration.Core;
using PoweredBy.Domain.Utils;

internal sealed partial class UserConfigurationsControl : UserControl
{
    /// <summary>
    /// Stored as delegates and called on each use, so labels, menus and column visibility follow
    /// whichever platforms the host returns at that moment.
    /// </summary>
    private Func<MigrationPlatformExport> exportMigration;
    private Func<MigrationPlatformImport> importMigration;
    /// <summary>
    /// Host-supplied message box; the DialogResult it returns decides whether the remove-selected
    /// handler goes on.
    /// </summary>
    private Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> showMessage;
    private Action configurationChanged;
    /// <summary>
    /// Returning false ends the remove-selected handler before any row is touched.
    /// </summary>
    private Func<bool> confirmProxyLogout;
    /// <summary>
    /// Called once for each new-entry dialog, and its result is passed to UserEditDialog.
    /// </summary>
    private Func<bool> authenticate;
    /// <summary>
    /// Plain delegate fields that are combined through the Add and Remove methods below and fired
    /// by EventsExtensions.Raise.
    /// </summary>
    private EventHandler<EventArgs> exportRequested;
    private EventHandler<EventArgs> saveRequested;
    private EventHandler<EventArgs> importRequested;

    public UserConfigurationsControl()
    {
        InitializeComponent();
        // Set after InitializeComponent, so child controls that do not set their own font take
        // this one as their ambient font.
        this.Font = SystemFonts.MessageBoxFont;
    }

    #region Event handling

    /// <summary>
    /// Uses delegate combination, so adding a handler twice makes it run twice, and removing one
    /// that was never added changes nothing.
    /// </summary>
    public void AddExportRequestedHandler(EventHandler<EventArgs> value)
    {
        exportRequested += value;
    }

    public void RemoveExportRequestedHandler(EventHandler<EventArgs> value)
    {
        exportRequested -= value;
    }

    public void AddSaveRequestedHandler(EventHandler<EventArgs> value)
    {
        saveRequested += value;
    }

    public void RemoveSaveRequestedHandler(EventHandler<EventArgs> value)
    {
        saveRequested -= value;
    }

    public void AddImportRequestedHandler(EventHandler<EventArgs> value)
    {
        importRequested += value;
    }

    public void RemoveImportRequestedHandler(EventHandler<EventArgs> value)
    {
        importRequested -= value;
    }

    #endregion 

    /// <summary>
    /// Wires the parts the designer cannot express: the image list, the getters and putters that
    /// read and write UserConfiguration, the check-box renderers and the edit decoration.
    /// </summary>
    public void Configure(
        ImageList iconList,
        Func<MigrationPlatformExport> exportMigration, Func<MigrationPlatformImport> importMigration,
        Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> messageBox,
        Action configurationChanged, Func<bool> confirmProxyLogout, Func<bool> authenticate)
    {
        this.exportMigration = exportMigration;
        this.importMigration = importMigration;
        this.showMessage = messageBox;
        this.configurationChanged = configurationChanged;
        this.confirmProxyLogout = confirmProxyLogout;
        this.authenticate = authenticate;

        this.UserObjectListView.SmallImageList = iconList;

        mireza.Common.UI.WindowsFormsExtensions.DoubleBuffered(this.UserObjectListView, true);

        this.UserObjectListView.TreeColumnRenderer.IsShowLines = false;

        // The AspectGetter takes the place of the designer's AspectName, so this column shows the
        // import-side ObjectType as an icon only, with its text blanked.
        this.olvUserExportType.AspectGetter = delegate (object x) { return ((UserConfiguration)x).ObjectType; };
        this.olvUserExportType.AspectToStringConverter = delegate (object x) { return string.Empty; };
        // Edits to the Export and Import name cells go through setValueMappingData, so both the
        // name and the reference field are written together.
        this.olvUserExportName.AspectPutter = delegate (object x, object y)
        {
            setValueMappingData(x, y, true);
        };
        this.olvUserImportRef.AspectPutter = delegate (object x, object y)
        {
            setValueMappingData(x, y, false);
        };

        this.olvUserExportType.ImageGetter = delegate (object x)
        {
            return UserTypeLabels.GetImportLabel(((UserConfiguration)x).ObjectType, this.exportMigration(), this.importMigration());
        };

        // Shows the export-side type icon. The getter takes the place of the designer's
        // ImportDataState aspect.
        this.olvUserImportIsSelectedData.AspectGetter = delegate (object x)
        {
            return ((UserConfiguration)x).ExportObjectType;
        };
        this.olvUserImportIsSelectedData.AspectToStringConverter = delegate (object x) { return string.Empty; };
        this.olvUserImportIsSelectedData.ImageGetter = delegate (object x)
        {
            return UserTypeLabels.GetExportLabel(((UserConfiguration)x).ExportObjectType, this.exportMigration());
        };

        // This column's aspect is ProcessUser, which is also the list's CheckedAspectName, so only
        // the check box shows here.
        this.olvUserImportName.AspectToStringConverter = delegate (object x) { return string.Empty; };

        // setup column restrictions
        this.olvUserExportNotes.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User, UserType.Group, UserType.UnifiedGroup, UserType.MicrosoftTeam }, new List<UserType>() { UserType.User, UserType.Archive, UserType.Group, UserType.UnifiedGroup, UserType.MicrosoftTeam });
        // Each check-box column gets its own renderer with two UserType lists. The lists are the
        // same for every column except Notes and Channels.
        this.olvUserExportContacts.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User, UserType.SharedMailbox }, new List<UserType>() { UserType.User, UserType.SharedMailbox });
        this.olvUserExportDocuments.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User, UserType.Resource, UserType.UnifiedGroup, UserType.MicrosoftTeam }, new List<UserType>() { UserType.User, UserType.Resource, UserType.UnifiedGroup, UserType.MicrosoftTeam });
        this.olvUserInfoUrl.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User }, new List<UserType>() { UserType.User });
        this.olvUserExportWorkstationPath.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User }, new List<UserType>() { UserType.User });
        this.olvUserExportSites.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User, UserType.TeamSite }, new List<UserType>() { UserType.User, UserType.TeamSite });
        this.olvUserExportWorkstationUrl.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.User, UserType.TeamSite, UserType.TeamDrive, UserType.MicrosoftTeam, UserType.UnifiedGroup }, new List<UserType>() { UserType.User, UserType.TeamSite, UserType.TeamDrive, UserType.MicrosoftTeam, UserType.UnifiedGroup });
        this.olvUserExportChannels.Renderer = new UserCheckStateRenderer(new List<UserType>() { UserType.MicrosoftTeam }, new List<UserType>() { UserType.User, UserType.MicrosoftTeam, UserType.Archive, UserType.TeamDrive, UserType.TeamSite, UserType.UnifiedGroup });

        this.UserObjectListView.HeaderWordWrap = true;

        // Draws a 3-pixel gray border around the cell being edited and lightboxes the rest of the
        // list.
        this.UserObjectListView.AddDecoration(new EditingCellBorderDecoration { UseLightbox = true, BorderPen = new Pen(Color.Gray, 3) });

        this.UserObjectListView.RootKeyValue = null; // Set to null, not to string.Empty.
    }

    public void RefreshColumnVisibility()
    {
        // Reads the recoverable-items setting from the global configuration and does nothing else.
        this.ApplyColumnVisibility(ConfigurationProvider.Data.ExchangeWsIncludeRecoverableMailItems);
    }

    public void ApplyColumnVisibility(RecoverableItemsMigration recoverableItems)
    {
        Dictionary<MigrationItemColumnName, bool> enabledExport;
        try
        {
            // The lookups below use the dictionary indexer, so every key they read must be present
            // in the returned dictionary. The Mail, Archive and reference columns are not touched
            // here and keep whatever visibility they already have.
            enabledExport = PoweredBy.Domain.Utils.MigrationItemPropertiesConfiguration.GetVisibleColumns(exportMigration(), importMigration(), recoverableItems, false);
        }
        catch (KeyNotFoundException)
        {
            // 060's column tables list a few platforms only (e.g. no IMAP source, no Amazon S3 target):
            // the columns of such a pair stay as they are instead of the configuration failing to load.
            return;
        }

        this.olvUserExportDocuments.IsVisible = enabledExport[MigrationItemColumnName.Drive];
        this.olvUserExportContacts.IsVisible = enabledExport[MigrationItemColumnName.Contacts];
        this.olvUserExportNotes.IsVisible = enabledExport[MigrationItemColumnName.Notes];
        this.olvUserInfoUrl.IsVisible = false; // no platform table has this column (060): kept hidden
        this.olvUserExportSites.IsVisible = enabledExport[MigrationItemColumnName.Sites];
        this.olvUserExportCalendar.IsVisible = enabledExport[MigrationItemColumnName.Calendar];
        this.olvUserExportTasks.IsVisible = enabledExport[MigrationItemColumnName.Tasks];
        this.olvUserExportWorkstationUrl.IsVisible = false; // no platform table has this column (060): kept hidden
        this.olvUserExportWorkstationPath.IsVisible = false; // no platform table has this column (060): kept hidden
        this.olvUserExportChannels.IsVisible = enabledExport[MigrationItemColumnName.Channels];

        // Changing IsVisible alone does not change the shown columns; RebuildColumns applies it.
        // The data source is detached and attached again around the rebuild.
        this.UserObjectListView.BeginUpdate();
        this.UserObjectListView.DataSource = null;

        // rebuild all columns for extension
        this.UserObjectListView.RebuildColumns();

        // re-register object list
        this.UserObjectListView.DataSource = this.bsUserConfigurations;
        this.UserObjectListView.Invalidate();
        this.UserObjectListView.EndUpdate();
    }

    public void SaveColumnWidthRatios()
    {
        // Width left for the flexible columns. For example, a 1000-pixel list whose fixed columns
        // add up to 200 leaves 800, so a 120-pixel column is saved as 0.15.
        var actualWidth = shrinkColumnAdjustment();

        for (int i = 0; i < UserObjectListView.Columns.Count; i++)
        {
            // Ratios are stored for fixed columns too, but resizeColumnEntries applies them only
            // to columns without a MaximumWidth.
            this.UserObjectListView.Columns[i].Tag = ((double)UserObjectListView.Columns[i].Width / (double)actualWidth);
        }
    }

    public void SetStatusText(String text)
    {
        // Can be called from any thread. Off the UI thread the label is set through Invoke.
        if (this.InvokeRequired)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                lbImportListImportedCount.Text = text;
            }));
        }
        else
        {
            this.lbImportListImportedCount.Text = text;
        }
    }

    /// <summary>
    /// Counting runs on a task started by Task.Factory.StartNew; most callers pass the task to
    /// NoWaiting and ignore the count.
    /// </summary>
    public async Task<int> RefreshCountAsync()
    {
        // threaded
        return await Task.Factory.StartNew<int>(this.countConfiguredUsers);
    }

    private int countConfiguredUsers()
    {
        try
        {
            // counters use concrete configurations only
            var concreteUsers = ConfigurationProvider.Data.ResolveUserConfigurations(this.GetUserConfigurations(), true);

            // The labels belong to the UI thread, so from the worker task they are set through
            // Invoke.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    this.lbTotal.Text = concreteUsers.Count.ToString();
                    this.lbTotalCount.Text = this.bsUserConfigurations.List.Count.ToString();
                }));
            }
            else
            {
                this.lbTotal.Text = concreteUsers.Count.ToString();
                this.lbTotalCount.Text = this.bsUserConfigurations.List.Count.ToString();
            }
            return concreteUsers.Count;
        }
        catch (Exception)
        {
            // Any failure gives 0 and leaves both labels unchanged.
            return 0;
        }
    }

    public void ClearSelection()
    {
        // Clears only the list's selection. The rows and their check states stay as they are.
        this.UserObjectListView.SelectedItem = null;
    }

    public void ClearUsers()
    {
        // Scrolls back to the first row before emptying the source. Unlike ResetUsers, this method
        // neither suspends drawing nor refreshes the counters.
        if (this.UserObjectListView.Items.Count > 0)
        {
            this.UserObjectListView.EnsureVisible(0);
        }

        this.bsUserConfigurations.Clear();
    }

    public void ResetUsers()
    {
        // Clears first and then reloads, so the rows end up in the provider's sorted order.
        this.UserObjectListView.BeginUpdate();

        if (this.UserObjectListView.Items.Count > 0)
        {
            this.UserObjectListView.EnsureVisible(0);
        }

        this.bsUserConfigurations.Clear();
        this.loadConfiguredUsers();
        this.UserObjectListView.EndUpdate();
    }

    public void ReloadUsers()
    {
        this.UserObjectListView.BeginUpdate();
        // Rows no longer in the provider's list stay shown, and existing rows keep their place.
        this.loadConfiguredUsers();
        this.UserObjectListView.EndUpdate();
    }

    public void ImportUsersFromCsv(String ConfigureFileName)
    {
        // The file name is shown before loading, so it stays on the label even when the import
        // throws.
        this.lbImportListImported.Text = ConfigureFileName;

        this.UserObjectListView.BeginUpdate();

        try
        {
            if (this.UserObjectListView.Items.Count > 0)
            {
                this.UserObjectListView.EnsureVisible(0);
            }

            // The old rows are cleared before the file is read, so a read or validation failure
            // leaves the list empty. The exception still reaches the caller after the finally
            // block has reattached the binding.
            this.bsUserConfigurations.Clear();

            // detach databinding
            this.UserObjectListView.DataSource = null;

            // ...create new collection of configured objects
            var listToImport = CsvUtils.ImportUsersFromFile(ConfigureFileName);

            // Validation runs over the whole list before any Add, so one invalid entry means none
            // of the file's rows are added.
            verifyImportListData(listToImport);
            foreach (var item in listToImport)
            {
                bsUserConfigurations.Add(item);
            }
        }
        finally
        {
            this.UserObjectListView.DataSource = this.bsUserConfigurations;
            this.UserObjectListView.EndUpdate();
        }
        // Reached only when the import succeeded.
        PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
    }

    private void verifyImportListData(List<UserConfiguration> listToImport)
    {
        foreach (var user in listToImport)
        {
            string invalidField;
            // Stops at the first entry whose string fields fail the check. The message includes
            // that entry's ImportName and the name of the bad field.
            if (user.AreStringFieldValuesInvalid(out invalidField))
            {
                throw new Exception(StringDecoder.alt(-1609038790) + user.ImportName + StringDecoder.alt(-1609038843) + invalidField + StringDecoder.alt(-1609008176));
            }
        }
    }

    public List<UserConfiguration> GetUserConfigurations()
    {
        // Returns a new list, so adding or removing items does not change the rows. The elements
        // are the same objects, though, so editing one does change its row.
        return this.bsUserConfigurations.List.Cast<UserConfiguration>().ToList();
    }

    public IList GetSelectedUsers()
    {
        // A Count of 0 is what the remove and change-type handlers check before doing anything.
        return this.UserObjectListView.SelectedObjects;
    }

    #region Optional ContextMenuStrip operations

    private void loadConfiguredUsers()
    {
        // loadConfiguredUsers adds to the existing list without clearing it and skips entries
        // already shown, so ReloadUsers keeps one row per entry; ResetUsers clears first.
        this.UserObjectListView.DataSource = null;

        // Sorted by import type and then by export name. Contains uses the equality that
        // UserConfiguration provides to skip rows already present.
        foreach (var user in ConfigurationProvider.Data.UserConfigurations.OrderBy(u => u.ObjectType).ThenBy(u => u.ExportName))
        {
            if (!this.bsUserConfigurations.Contains(user))
            {
                this.bsUserConfigurations.Add(user);
            }
        }

        this.UserObjectListView.DataSource = this.bsUserConfigurations;
    }

    private void changeSelectedUserType(UserType type)
    {
        // With nothing selected, an error is shown and no entry is changed.
        if (this.UserObjectListView.SelectedObjects.Count == 0)
        {
            this.showMessage(StringDecoder.alt(-1609008163), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        try
        {
            foreach (UserConfiguration entry in this.UserObjectListView.SelectedObjects)
            {
                // Null entries in the selection are skipped.
                if (entry == null) continue;

                if (type == UserType.Resource)
                {
                    // Entries exported as a Group keep their type when Resource is chosen. The
                    // success message is still shown for them.
                    if (entry.ExportObjectType != UserType.Group)
                    {
                        entry.ObjectType = type;
                    }
                }
                else
                {
                    entry.ObjectType = type;
                }

                // For TeamSite and TeamDrive every process flag is turned off except
                // ProcessDocuments, which is turned on.
                if (type == UserType.TeamSite || type == UserType.TeamDrive)
                {
                    if (type == UserType.TeamSite)
                    {
                        // TeamSite entries also get a fixed given name and an empty family name.
                        entry.GivenName = StringDecoder.alt(-1609008199);
                        entry.FamilyName = string.Empty;
                    }
                    entry.ProcessCalendar = false;
                    entry.ProcessContacts = false;
                    entry.ProcessDocuments = true;
                    entry.ProcessMail = false;
                    entry.ProcessNotes = false;
                    entry.ProcessSites = false;
                    entry.ProcessTasks = false;
                }

                // Checks the export-side type, so these four flags are turned off whatever target
                // type was chosen.
                if (entry.ExportObjectType == UserType.MicrosoftTeam || entry.ExportObjectType == UserType.UnifiedGroup)
                {
                    entry.ProcessContacts = false;
                    entry.ProcessNotes = false;
                    entry.ProcessSites = false;
                    entry.ProcessTasks = false;
                }
            }
            // Entries are changed in place as the loop goes. An exception partway through leaves
            // the earlier entries changed and skips this notification.
            this.configurationChanged();
            this.UserObjectListView.Refresh();
            PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
            this.showMessage(StringDecoder.alt(-1609008215), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            this.showMessage(string.Format(StringDecoder.alt(-1609008258), Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    void createAnotherUser(UserType t)
    {
        // The dialog gets a copy of the current rows. A row is added only when the dialog returns
        // OK.
        var uc = new UserEditDialog(this.exportMigration(), this.importMigration(), t, bsUserConfigurations.List.Cast<UserConfiguration>().ToList(), authenticate());
        if (uc.ShowDialog() == DialogResult.OK)
        {
            bsUserConfigurations.Add(uc.GetSelectedConfiguration());
            this.configurationChanged();
            PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
        }
    }

    private void setSelectedProcessing(bool state)
    {
        // Applies only to the selected rows. All nine flags are set to the same state, and
        // ProcessArchive is left unchanged.
        foreach (UserConfiguration entry in this.UserObjectListView.SelectedObjects)
        {
            entry.ProcessUser = state;
            entry.ProcessMail = state;
            entry.ProcessCalendar = state;
            entry.ProcessContacts = state;
            entry.ProcessDocuments = state;
            entry.ProcessTasks = state;
            entry.ProcessNotes = state;
            entry.ProcessSites = state;
            entry.ProcessChannels = state;
        }
        // Unlike the other edit paths, this one does not call configurationChanged.
        this.UserObjectListView.Refresh();
        PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
    }

    private void exportDataAsCSVFormatFileToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // This and the two click handlers below only raise their events; the host does the actual
        // work.
        PoweredBy.Common.Extensions.EventsExtensions.Raise(e, this, ref this.exportRequested);
    }

    private void btImport_Click(object sender, EventArgs e)
    {
        PoweredBy.Common.Extensions.EventsExtensions.Raise(e, this, ref this.importRequested);
    }

    private void btStartUserConfiguration_Click(object sender, EventArgs e)
    {
        PoweredBy.Common.Extensions.EventsExtensions.Raise(e, this, ref this.saveRequested);
    }

    #endregion

    /// <summary>
    /// Update sizing for all columns that are visible.
    /// </summary>
    /// <returns>actual size</returns>
    private int shrinkColumnAdjustment()
    {
        // A MaximumWidth of -1 marks a flexible column. For example, with only 24, 24 and 40 as
        // fixed widths on a 1247-pixel list, 1159 is left.
        int currentSize = UserObjectListView.Width;
        for (int i = 0; i < UserObjectListView.Columns.Count; i++)
        {
            if (((OLVColumn)UserObjectListView.Columns[i]).MaximumWidth != -1) { currentSize = currentSize - UserObjectListView.Columns[i].Width; }
        }
        return currentSize;
    }

    private void resizeColumnEntries()
    {
        try
        {
            // Columns whose Tag is still null, because no ratio has been saved yet, keep their
            // current width.
            int currentSize = this.shrinkColumnAdjustment();
            this.UserObjectListView.BeginUpdate();

            for (int i = 0; i < UserObjectListView.Columns.Count; i++)
            {
                if (((OLVColumn)UserObjectListView.Columns[i]).MaximumWidth == -1 && UserObjectListView.Columns[i].Tag != null)
                {
                    // For example, with a 0.15 ratio and 1000 flexible pixels, the column becomes
                    // 150 wide. A failure such as Convert.ToInt32 overflowing on an infinite ratio
                    // is swallowed, and EndUpdate still runs.
                    UserObjectListView.Columns[i].Width = Convert.ToInt32(currentSize * (double)UserObjectListView.Columns[i].Tag);
                }
            }
        }
        catch { }
        finally
        { if (this.UserObjectListView != null) { UserObjectListView.EndUpdate(); } }
    }

    private void UserObjectListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
    {
        try
        {
            // WinForms raises this event before the new width is applied, so the ratios saved here
            // reflect the widths just before the drag step.
            this.SaveColumnWidthRatios();
        }
        catch { }
    }

    private void UserObjectListView_Resize(object sender, EventArgs e)
    {
        this.resizeColumnEntries();
    }

    /// <summary>
    /// Update row if anything is changed. Else skip the update request.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void ObjectListView_DoubleClick(object sender, CellEditEventArgs e)
    {
        // Edits in sub-item 1 never mark the configuration as changed. Other cells do so only when
        // object.Equals finds that the old and new values differ, so null replaced by null counts
        // as unchanged.
        if (e.SubItemIndex != 1 && !Equals(e.Value, e.NewValue))
        {
            this.configurationChanged();
        }
    }

    void UserObjectListView_ItemChecked(object sender, ItemCheckedEventArgs e)
    {
        // Fires when the row check box, bound to ProcessUser, changes.
        this.configurationChanged();
        PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
    }

    void UserObjectListView_SubItemChecking(object sender, SubItemCheckingEventArgs e)
    {
        // Invalidates the whole row's bounds so that all its cells are redrawn, not only the
        // checked one.
        this.configurationChanged();
        // need to update the control
        this.UserObjectListView.Invalidate(e.ListViewItem.GetBounds(ItemBoundsPortion.Entire));
        PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
    }

    void textMatchFilter(object sender, EventArgs e)
    {
        // Empty search text leaves any active filter in place. The button labelled Clear is what
        // turns filtering off and restores the default renderer.
        if (tbSearch.Text.Length > 0)
        {
            // Matches the typed text in every column. The highlight renderer marks the matches
            // with a rounded yellow box.
            BrightIdeasSoftware.TextMatchFilter filter = new BrightIdeasSoftware.TextMatchFilter(UserObjectListView, tbSearch.Text);

            UserObjectListView.UseFiltering = true;
            UserObjectListView.ModelFilter = filter;
            UserObjectListView.DefaultRenderer = new BrightIdeasSoftware.HighlightTextRenderer(filter)
            {
                FramePen = new Pen(Color.Goldenrod),
                FillBrush = new SolidBrush(Color.Yellow),
                CornerRoundness = 3.0f,
            };
            UserObjectListView.Refresh();
        }
    }

    void ToolStripMenuItemImport(object sender, EventArgs e)
    {
        // Wired to the Refresh button in the designer, and opens the new-entry dialog for
        // UserType.User.
        createAnotherUser(UserType.User);
    }

    private void setValueMappingData(object model, object newValue, bool isExport)
    {
        // The cast throws if the editor hands over anything other than a string or null.
        string value = (string)newValue;
        var user = (UserConfiguration)model;

        if (isExport)
        {
            if (user.ExportObjectType == UserType.Group && value.StartsWith(StringDecoder.alt(-1609038627)))
            {
                // TrimStart removes every leading slash, not just one: "//sales" becomes "sales".
                value = value.TrimStart('/');
            }
            // The export side writes the same value to both ObjectRef and ExportName.
            user.ObjectRef = value;
            user.ExportName = value;
        }
        else
        {
            // The import side writes the untrimmed new value to both ImportObjectRef and
            // ImportName.
            user.ImportObjectRef = (string)newValue;
            user.ImportName = (string)newValue;
        }
        PoweredBy.Common.Extensions.ThreadsExtension.NoWaiting(RefreshCountAsync());
    }
}
