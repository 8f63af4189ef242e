/*
 * Shows a grid of per-item migration results for one item ID, filtered by detail level and split
 * into export or import results. Every load goes through FetchResultResults. It gathers ItemResult
 * rows, copies them into a fresh typed results table and swaps that table into the grid's binding
 * source on the UI thread. When multi-server migration is configured, a paging panel and
 * server-side sorting are enabled, and the shared paging object carries page number, page size and
 * sort columns into the remote results service query. SetTableName must be called before the form
 * loads, because the title and every query read itemID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using MaterialSkin;
using MaterialSkin.Controls;

using NLog;

using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Common.UI;
using mireza.Common.Database;

using System.Threading;

internal sealed class MigrationResultsForm : MaterialForm
{
    /// <summary>
    /// Key for every query and the title label. It is set through SetTableName and is also passed
    /// to the details viewer as the user id.
    /// </summary>
    private string itemID;
    /// <summary>
    /// Chooses both the entry filter in GetEntries and the header icon. Only the Error level can go
    /// to the remote results service.
    /// </summary>
    private DetailLevel ietype;
    /// <summary>
    /// True selects the export tables and the first caption word; false selects the import ones.
    /// </summary>
    private bool isNew;
    /// <summary>
    /// When null or empty, results come from the local database even in multi-server mode.
    /// </summary>
    private string resultsServiceAddress;

    private string type = "Export";
    private string itype = "Import";
    /// <summary>
    /// Sizes the page list. After construction, only the remote service path updates it.
    /// </summary>
    private int totalRecordCount;
    /// <summary>
    /// Set while code changes the page list or its selection, so the page-number handler ignores
    /// those events instead of starting a second fetch.
    /// </summary>
    private bool isPageNav;
    /// <summary>
    /// Shared query state: zero-based page number, size 25 (matching the first page-size item) and
    /// an ascending sort on the ID column. Only the remote service calls read it; the local
    /// database path loads every matching row.
    /// </summary>
    private Paging paging = new Paging
    {
        PageNumber = 0,
        PageSize = 25,
        SortColumns = new List<SortColumn>() { new SortColumn { ColumnName = TableEntry.ColumnID.ColumnName, SortDirection = SortDirection.Ascending } }
    };

    private IContainer components;
    private Panel panelGrid;
    private SortableDataGridView resultsGrid;
    private ResultsDataSet resultsDataSet;
    private BindingSource dataGridBindingSource;
    private Panel panelTitle;
    private Label materialLabel7;
    private Label labelTitle;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem menuItemViewDetails;
    private ToolStripMenuItem menuItemReFetch;
    private ToolStripMenuItem menuItemCopy;
    private Button iconButtonResults;
    private Button buttonClose;
    private PictureBox spinner;
    private PictureBox iconResults;
    private Panel pagingPanel;
    private Button btnPageNext;
    private Button btnPagePrev;
    private ComboBox pageSelector;
    private Label labelPageSize;
    private ComboBox pageNumSelector;
    private DataGridViewTextBoxColumn colKey;
    private DataGridViewTextBoxColumn colSession;
    private DataGridViewTextBoxColumn colSpecSession;
    private DataGridViewTextBoxColumn colType;
    private DataGridViewTextBoxColumn colCode;
    private DataGridViewTextBoxColumn colReason;
    private DataGridViewTextBoxColumn colDetails;

    /// <summary>
    /// totalCount only seeds the first page list. Passing zero gives a single page until a remote
    /// fetch reports the real count.
    /// </summary>
    public MigrationResultsForm(DetailLevel detailLevel, bool isExport, string serviceAddress, int totalCount = 0)
    {
        totalRecordCount = totalCount;
        ietype = detailLevel;
        isNew = isExport;
        resultsServiceAddress = serviceAddress;

        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();

        if (ConfigurationProvider.Data.MultiServerMigration)
        {
            colSession.Visible = false;
            colSpecSession.Visible = true;

            // Page sizes are added and selected before the handlers are attached below, so these
            // initial selections start no fetch.
            pageSelector.Items.AddRange(new object[] {25,50,100,250});
            pageSelector.SelectedIndex = 0;

            // With totalCount 60 and page size 25, the list holds 1, 2, 3.
            pageNumSelector.Items.AddRange(PageNumbers(totalRecordCount, paging.PageSize.GetValueOrDefault()));
            pageNumSelector.SelectedIndex = 0;

            pageSelector.SelectedIndexChanged += PageSelector_SelectedIndexChanged;
            // The selector index is zero-based, so it is stored directly as the page number.
            // Paging controls stay disabled while the task fetches and are re-enabled by its
            // continuation.
            pageNumSelector.SelectedIndexChanged += (sender, args) =>
            {
                if (isPageNav)
                    return;

                spinner.Visible = true;
                paging.PageNumber = pageNumSelector.SelectedIndex;
                EnableDisablePagingControls(true);
                Task.Run(() => {
                    FetchResultResults();
                }).ContinueWith(task => {
                    EnableDisablePagingControls(false);
                });
            };

            pagingPanel.Visible = true;

            // Header clicks re-query with a single sort column, and the session column's data
            // property is replaced by the ID column name. This fetch runs on the calling thread,
            // not on a task.
            resultsGrid.ColumnSortHandler = (col, dir) => {
                paging.SortColumns = new List<SortColumn>()
                {
                    new SortColumn { ColumnName = String.Compare(col.DataPropertyName, colSpecSession.DataPropertyName, StringComparison.CurrentCultureIgnoreCase) == 0 ? TableEntry.ColumnID.ColumnName : col.DataPropertyName , SortDirection = dir == System.ComponentModel.ListSortDirection.Ascending ? SortDirection.Ascending : SortDirection.Descending }
                };
                FetchResultResults();
            };
        }

        resultsGrid.DoubleBuffered(true);

        // Warning and any other level fall through to the default image.
        switch (ietype)
        {
            case DetailLevel.Error:
                this.iconResults.Image = ImageResources.GetBitmap41();
                break;
            case DetailLevel.Success:
                this.iconResults.Image = ImageResources.GetBitmap86();
                break;
            default:
                this.iconResults.Image = ImageResources.GetBitmap28();
                break;
        }
    }

    public string GetTableName()
    {
        return itemID;
    }

    public void SetTableName(string tableName)
    {
        itemID = tableName;
    }

    /// <summary>
    /// Returns 1-based page labels as boxed ints for ComboBox.Items. The page count is a ceiling
    /// division with a minimum of one: 60 at 25 gives 2 remainder 10, so 3 pages; 50 gives exactly
    /// 2; 0 or 25 gives 1. pageSize must be positive whenever totalCount exceeds it, since it is
    /// used as a divisor.
    /// </summary>
    private object[] PageNumbers(int totalCount, int pageSize)
    {
        var results = new List<int>();
        int x = 1;
        if (totalCount > pageSize)
        {
            x = totalCount / pageSize;
            if (totalCount % pageSize != 0)
                x++;
        }

        for (int i = 0; i < x;i++)
        {
            results.Add(i + 1);
        }

        return results.Select(i => (object)i).ToArray();
    }

    /// <summary>
    /// Captions are filled before the first fetch. The loop waits until the window handle exists
    /// because the fetch thread hands its results back with Invoke, which needs a handle.
    /// </summary>
    private void StatsView_Load(object sender, System.EventArgs e)
    {
        ShowBusy(true);
        ProcessPanelCaptions();
        iconButtonResults.Enabled = false;

        while (!IsHandleCreated)
            Thread.Sleep(25);

        new Thread(FetchResultResults).Start();
    }

    /// <summary>
    /// The designer captions act as format strings whose placeholder is filled with the operation
    /// word, so this runs once, from Load.
    /// </summary>
    private void ProcessPanelCaptions()
    {
        if (isNew)
        {
            this.Text = string.Format(Text, type);
            materialLabel7.Text = string.Format(materialLabel7.Text, type);
        }
        else
        {
            this.Text = string.Format(Text, itype);
            materialLabel7.Text = string.Format(materialLabel7.Text, itype);
        }

        labelTitle.Text = GetTableName();
    }

    /// <summary>
    /// Manual refresh disables the button and shows the spinner, then refetches on a new thread.
    /// ShowBusy(false) at the end of a successful fetch enables the button again.
    /// </summary>
    private void iconButtonResults_Click(object sender, System.EventArgs e)
    {
        iconButtonResults.Enabled = false;
        spinner.Visible = true;
        spinner.Enabled = true;
        new Thread(FetchResultResults).Start();
    }

    /// <summary>
    /// Invoke target that sets the export table from a worker thread.
    /// </summary>
    private void SetExportDataSource(ResultsDataSet.ExportResultsTable table)
    {
        dataGridBindingSource.DataSource = table;
    }

    /// <summary>
    /// Builds a new typed table on each call, so rows never accumulate across refreshes. It can run
    /// on a worker thread or the UI thread: the source swap checks InvokeRequired, and the closing
    /// UI updates are always invoked.
    /// </summary>
    private void FetchResultResults()
    {
        try
        {
            if (isNew)
            {
                var exportTable = new ResultsDataSet.ExportResultsTable();
                foreach (ItemResult result in GetExportEntries())
                {
                    exportTable.AddExportResultsRow(result.DetailedType, result.Code, result.Id, result.Reason, result.UserId, result.Details);
                }

                if (InvokeRequired)
                    Invoke(new RecordHandler(SetExportDataSource), exportTable);
                else
                    dataGridBindingSource.DataSource = exportTable;
            }
            else
            {
                var importTable = new ResultsDataSet.ImportResultsTable();
                foreach (ItemResult result in GetImportEntries())
                {
                    importTable.AddImportResultsRow(result.DetailedType, result.Code, result.Id, result.Reason, result.UserId, result.Details);
                }

                if (InvokeRequired)
                    Invoke(new ItemHandler(table => { dataGridBindingSource.DataSource = table; }), importTable);
                else
                    dataGridBindingSource.DataSource = importTable;
            }

            // Runs after the table swap so the page list is rebuilt with any totalRecordCount the
            // remote call just set, keeping the current page selected. RefreshPaging's isPageNav
            // guard stops that selection from starting another fetch.
            this.Invoke((MethodInvoker)delegate
            {
                resultsGrid.Refresh();
                ShowBusy(false);
                RefreshPaging(this.paging.PageNumber);
                EnableDisablePagingControls(false);
            });
        }
        catch (Exception ex)
        {
            // Error reporting is itself wrapped, so a failure to marshal the message box onto the
            // form is discarded rather than thrown on the worker thread.
            try
            {
                this.Invoke((MethodInvoker)delegate
                {
                    MessageBoxEx.Show(this, String.Format("There was an error trying to show the stats for this migration, {0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            }
            catch { }
        }
    }

    /// <summary>
    /// Remote path: one page of error results according to the paging object, with the total count
    /// updated. Local path: the filtered entry list, then one Load per entry id into a new
    /// ItemResultImport. A null entry list gives an empty result.
    /// </summary>
    private List<ItemResult> GetImportEntries()
    {
        var results = new List<ItemResult>();
        if (ietype == DetailLevel.Error && ConfigurationProvider.Data.MultiServerMigration && !String.IsNullOrEmpty(resultsServiceAddress))
        {
            PoweredBy.ResultsProvider.ItemResultWrapper wrapper = new PoweredBy.ResultsProvider.ResultsServiceClient(StringDecoder.alt(-1608963801), resultsServiceAddress)
                .GetImportResults(ConfigurationProvider.Data.ApplicationName, itemID, paging, null);
            totalRecordCount = wrapper.TotalCount;
            results.AddRange(wrapper.Items.Select(CreateFromModel));
        }
        else
        {
            IDbAccess dbAccess = DbAccessFactory.Create(ConfigurationProvider.Data, typeof(ItemResultImport), itemID, true,
                ConfigurationProvider.Data.MultiServerMigration);

            var entries = GetEntries(dbAccess);

            if(entries != null)
            {
                foreach(var entry in entries)
                {
                    var ir = new ItemResultImport(ConfigurationProvider.Data, itemID);
                    dbAccess.Load(ir, entry.Id);
                    results.Add(ir);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Copies a service model into an ItemResult used to fill the table. The constructor's
    /// operation type depends on isNew, while Operation is taken from the model.
    /// </summary>
    private ItemResult CreateFromModel(PoweredBy.ResultsProvider.ItemResultModel m)
    {
        return new ItemResult(ConfigurationProvider.Data, itemID, isNew?ItemResult.OperationType.Import: ItemResult.OperationType.Export)
        {
            Code = m.Code,
            Operation = m.Operation,
            DetailedType = m.DetailedType,
            Details = m.Details,
            Id = m.Id,
            Reason = m.Reason,
            UserId = m.UserId
        };
    }

    /// <summary>
    /// Export counterpart of GetImportEntries. It uses the same remote and local paths, but with
    /// export results and ItemResultExport rows.
    /// </summary>
    private List<ItemResult> GetExportEntries()
    {
        var results = new List<ItemResult>();
        if (ietype == DetailLevel.Error && ConfigurationProvider.Data.MultiServerMigration && !String.IsNullOrEmpty(resultsServiceAddress))
        {
            PoweredBy.ResultsProvider.ItemResultWrapper wrapper = new PoweredBy.ResultsProvider.ResultsServiceClient(StringDecoder.alt(-1608963801), resultsServiceAddress)
                .GetExportResults(ConfigurationProvider.Data.ApplicationName, itemID, paging, null);
            totalRecordCount = wrapper.TotalCount;
            results.AddRange(wrapper.Items.Select(CreateFromModel));
        }
        else
        {
            IDbAccess dbAccess = DbAccessFactory.Create(ConfigurationProvider.Data, typeof(ItemResultExport), itemID, true,
                ConfigurationProvider.Data.MultiServerMigration);

            var entries = GetEntries(dbAccess);

            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    var ir = new ItemResultExport(ConfigurationProvider.Data, itemID);
                    dbAccess.Load(ir, entry.Id);
                    results.Add(ir);
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Error matches entries whose code is Failed or RetryFailed. Warning matches entries whose
    /// code is none of Failed, RetryFailed and Success. Success matches code Success. Codes are
    /// compared as the enum's integer text. Any other level leaves null, which callers treat as no
    /// rows.
    /// </summary>
    private TableEntry[] GetEntries(IDbAccess dbAccess)
    {
        TableEntry[] entries = null;
        switch (ietype)
        {
            case DetailLevel.Error:
                entries = dbAccess.GetEntriesOr(TableEntry.ColumnID.ColumnName, itemID, ItemResultCols.Code.ColumnName,
                    ((int)ItemResultCode.Failed).ToString(), ItemResultCols.Code.ColumnName,
                    ((int)ItemResultCode.RetryFailed).ToString());
                break;
            case DetailLevel.Warning:
                entries = dbAccess.GetEntriesNot(TableEntry.ColumnID.ColumnName, itemID,
                    new List<NameValueStringPair>
                    {
                        new NameValueStringPair
                        {
                            Name = ItemResultCols.Code.ColumnName,
                            Value = ((int)ItemResultCode.Failed).ToString()
                        },
                        new NameValueStringPair
                        {
                            Name = ItemResultCols.Code.ColumnName,
                            Value = ((int)ItemResultCode.RetryFailed).ToString()
                        },
                        new NameValueStringPair
                        {
                            Name = ItemResultCols.Code.ColumnName,
                            Value = ((int)ItemResultCode.Success).ToString()
                        }
                    });
                break;
            case DetailLevel.Success:
                entries = dbAccess.GetEntries(TableEntry.ColumnID.ColumnName, itemID, ItemResultCols.Code.ColumnName,
                    ((int)ItemResultCode.Success).ToString());
                break;
        }

        return entries;
    }

    /// <summary>
    /// Spinner visibility and the refresh button's enabled state are kept opposite.
    /// </summary>
    private void ShowBusy(bool busy)
    {
        spinner.Enabled = busy;
        spinner.Visible = busy;
        iconButtonResults.Enabled = !busy;
    }

    /// <summary>
    /// Busy disables all four paging controls. Idle re-enables both selectors, enables Prev only
    /// past page 0, and enables Next only while a later page exists; at page index 2 of 3, Next is
    /// disabled.
    /// </summary>
    private void EnableDisablePagingControls(bool busy)
    {
        if (busy)
        {
            this.CallSafeThreadAction(() => pageNumSelector.Enabled = false, pageNumSelector);
            this.CallSafeThreadAction(() => pageSelector.Enabled = false, pageSelector);
            this.CallSafeThreadAction(() => btnPagePrev.Enabled = false, btnPagePrev);
            this.CallSafeThreadAction(() => btnPageNext.Enabled = false, btnPageNext);
            return;
        }

        this.CallSafeThreadAction(() => pageNumSelector.Enabled = true, pageNumSelector);
        this.CallSafeThreadAction(() => pageSelector.Enabled = true, pageSelector);
        this.CallSafeThreadAction(() => btnPagePrev.Enabled = !(paging.PageNumber == 0), btnPagePrev);
        this.CallSafeThreadAction(() => btnPageNext.Enabled = paging.PageNumber + 1 < pageNumSelector.Items.Count, btnPageNext);
    }

    /// <summary>
    /// Closing disposes the form directly, which releases the components container through
    /// Dispose(bool).
    /// </summary>
    private void StatsView_FormClosing(object sender, FormClosingEventArgs e)
    {
        Dispose();
    }

    /// <summary>
    /// Maps the row's source type text to a viewer message type, defaulting to Note for unmatched
    /// text. It then opens the viewer modally with itemID as user id and the row's Id cell as
    /// message id. Cells are looked up by column Name, which the designer sets to the SourceType
    /// and Id column names.
    /// </summary>
    private void OpenResultDetail(DataGridViewRow row)
    {
        string typeValue = row.Cells[ItemResultCols.SourceType.ColumnName].Value.ToString().Trim();
        MessageType type = MessageType.Note;

        if (typeValue == TableTypes.CMover_MailItem.ToString())
            type = MessageType.Mail;
        else if (typeValue == TableTypes.CMover_CalendarItem.ToString())
            type = MessageType.Appointment;
        else if (typeValue == TableTypes.CMover_ContactItem.ToString())
            type = MessageType.Contact;
        else if (typeValue == TableTypes.CMover_TaskItem.ToString())
            type = MessageType.Task;
        else if (typeValue == TableTypes.CMover_FolderItem.ToString())
            type = MessageType.Folder;
        else if (typeValue == TableTypes.CMover_MailboxItem.ToString())
            type = MessageType.Other;

        MessageViewerForm detailsView = new MessageViewerForm();
        detailsView.SetUserId(itemID);
        detailsView.SetMessageType(type);
        detailsView.StartPosition = FormStartPosition.CenterParent;
        detailsView.SetMessageId(row.Cells[ItemResultCols.Id.ColumnName].Value.ToString().Trim());
        detailsView.ShowDialog(this);
    }

    /// <summary>
    /// Prefers a fully selected row, otherwise the row of the first selected cell. Errors while
    /// opening, such as a cell with no value, are shown in a message box.
    /// </summary>
    private void MenuItem_viewDetails_Click(object sender, EventArgs e)
    {
        DataGridViewRow row = null;
        if (resultsGrid.SelectedRows.Count > 0)
        {
            row = resultsGrid.SelectedRows[0];
        }
        else if (resultsGrid.SelectedCells.Count > 0)
        {
            row = resultsGrid.SelectedCells[0].OwningRow;
        }

        if (row != null)
        {
            try
            {
                OpenResultDetail(row);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this, $"There was an issue opening the details for this migration, {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Same refresh sequence as the header button, started from the context menu.
    /// </summary>
    private void MenuItem_reFetch_Click(object sender, EventArgs e)
    {
        iconButtonResults.Enabled = false;
        spinner.Visible = true;
        spinner.Enabled = true;
        new Thread(FetchResultResults).Start();
    }

    /// <summary>
    /// Joins selected cell values in SelectedCells order, each followed by a space, so the text
    /// ends with a trailing space. Nothing is copied when no cell is selected.
    /// </summary>
    private void MenuItem_copy_Click(object sender, EventArgs e)
    {
        StringBuilder strBuilder = new StringBuilder();

        for (int i = 0; i < resultsGrid.SelectedCells.Count; i++)
        {
            strBuilder.Append(resultsGrid.SelectedCells[i].Value.ToString().Trim());
            strBuilder.Append(' ');
        }

        if (strBuilder.Length > 0)
        {
            Clipboard.SetText(strBuilder.ToString());
        }
    }

    private void resultsGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {

    }

    /// <summary>
    /// A new page size resets to the first page and rebuilds the page list from the current count
    /// before fetching. The continuation re-enables the paging controls.
    /// </summary>
    private void PageSelector_SelectedIndexChanged(object sender, EventArgs e)
    {
        EnableDisablePagingControls(true);
        paging.PageSize = (int)pageSelector.SelectedItem;
        paging.PageNumber = 0;
        RefreshPaging(this.paging.PageNumber);
        spinner.Visible = true;
        Task.Run(FetchResultResults).ContinueWith(ContinueTaskAfterRefresh);
    }

    /// <summary>
    /// Replaces the page list for the current page size and selects pageNum, or 0 when it is null.
    /// The flag brackets the changes because setting SelectedIndex raises SelectedIndexChanged.
    /// pageNum must be below the new page count, or setting SelectedIndex throws.
    /// </summary>
    private void RefreshPaging(int? pageNum)
    {
        isPageNav = true;
        pageNumSelector.Items.Clear();
        pageNumSelector.Items.AddRange(PageNumbers(totalRecordCount, paging.PageSize.GetValueOrDefault()));
        pageNumSelector.SelectedIndex = pageNum.HasValue ? pageNum.Value : 0;
        isPageNav = false;
    }

    /// <summary>
    /// Advances only while a later page exists. isPageNav stays set across both the fetch and the
    /// selector update, so moving the selector to the new page does not refetch. The continuation
    /// clears the flag and re-enables the controls.
    /// </summary>
    private void btnPageNext_Click(object sender, EventArgs e)
    {
        if ((paging.PageNumber + 1) < pageNumSelector.Items.Count)
        {
            EnableDisablePagingControls(true);
            paging.PageNumber += 1;
            isPageNav = true;
            spinner.Visible = true;
            Task.Run(() =>
            {
                FetchResultResults();
                this.CallSafeThreadAction(() => pageNumSelector.SelectedIndex = paging.PageNumber.GetValueOrDefault(), pageNumSelector);
            }).ContinueWith(task =>
            {
                isPageNav = false;
                EnableDisablePagingControls(false);
            });
        }
    }

    /// <summary>
    /// Mirror of Next, with page 0 as the lower bound.
    /// </summary>
    private void btnPagePrev_Click(object sender, EventArgs e)
    {
        if (paging.PageNumber != 0)
        {
            EnableDisablePagingControls(true);
            paging.PageNumber -= 1;
            isPageNav = true;
            spinner.Visible = true;
            Task.Run(() =>
            {
                FetchResultResults();
                this.CallSafeThreadAction(() => pageNumSelector.SelectedIndex = paging.PageNumber.GetValueOrDefault(), pageNumSelector);
            }).ContinueWith(task =>
            {
                isPageNav = false;
                EnableDisablePagingControls(false);
            });
        }
    }

    /// <summary>
    /// Continuation for the page-size change; it only re-enables the paging controls.
    /// </summary>
    private void ContinueTaskAfterRefresh(Task task)
    {
        EnableDisablePagingControls(false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. It builds the grid with fixed, non-generated columns bound through the
    /// binding source, plus the context menu, the header controls and the paging panel (hidden
    /// until multi-server setup shows it). It also wires the Load, FormClosing and click handlers.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        DataGridViewCellStyle alternatingCellStyle = new DataGridViewCellStyle();
        DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(MigrationResultsForm));
        this.panelGrid = new Panel();
        this.resultsGrid = new SortableDataGridView();
        this.colKey = new DataGridViewTextBoxColumn();
        this.colSession = new DataGridViewTextBoxColumn();
        this.colSpecSession = new DataGridViewTextBoxColumn();
        this.colType = new DataGridViewTextBoxColumn();
        this.colCode = new DataGridViewTextBoxColumn();
        this.colReason = new DataGridViewTextBoxColumn();
        this.colDetails = new DataGridViewTextBoxColumn();
        this.contextMenuStrip1 = new ContextMenuStrip(this.components);
        this.menuItemViewDetails = new ToolStripMenuItem();
        this.menuItemCopy = new ToolStripMenuItem();
        this.menuItemReFetch = new ToolStripMenuItem();
        this.dataGridBindingSource = new BindingSource(this.components);
        this.resultsDataSet = new ResultsDataSet();
        this.panelTitle = new Panel();
        this.labelTitle = new Label();
        this.materialLabel7 = new Label();
        this.buttonClose = new Button();
        this.spinner = new PictureBox();
        this.iconButtonResults = new Button();
        this.iconResults = new PictureBox();
        this.pagingPanel = new Panel();
        this.pageNumSelector = new ComboBox();
        this.labelPageSize = new Label();
        this.btnPageNext = new Button();
        this.btnPagePrev = new Button();
        this.pageSelector = new ComboBox();
        this.panelGrid.SuspendLayout();
        ((ISupportInitialize)(this.resultsGrid)).BeginInit();
        this.contextMenuStrip1.SuspendLayout();
        ((ISupportInitialize)(this.dataGridBindingSource)).BeginInit();
        ((ISupportInitialize)(this.resultsDataSet)).BeginInit();
        this.panelTitle.SuspendLayout();
        ((ISupportInitialize)(this.spinner)).BeginInit();
        ((ISupportInitialize)(this.iconResults)).BeginInit();
        this.pagingPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // panelGrid
        // 
        this.panelGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelGrid.Controls.Add(this.resultsGrid);
        this.panelGrid.Location = new Point(12, 112);
        this.panelGrid.Name = StringDecoder.alt(-1609014315);
        this.panelGrid.Size = new Size(770, 351);
        this.panelGrid.TabIndex = 0;
        // 
        // resultsGrid
        // 
        this.resultsGrid.AllowUserToAddRows = false;
        this.resultsGrid.AllowUserToDeleteRows = false;
        alternatingCellStyle.BackColor = Color.WhiteSmoke;
        alternatingCellStyle.ForeColor = SystemColors.ControlText;
        alternatingCellStyle.SelectionBackColor = Color.WhiteSmoke;
        alternatingCellStyle.SelectionForeColor = SystemColors.ControlText;
        this.resultsGrid.AlternatingRowsDefaultCellStyle = alternatingCellStyle;
        this.resultsGrid.AutoGenerateColumns = false;
        this.resultsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        this.resultsGrid.BackgroundColor = Color.White;
        this.resultsGrid.BorderStyle = BorderStyle.Fixed3D;
        this.resultsGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
        this.resultsGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.resultsGrid.Columns.AddRange(new DataGridViewColumn[] {
            this.colKey,
            this.colSession,
            this.colSpecSession,
            this.colType,
            this.colCode,
            this.colReason,
            this.colDetails});
        this.resultsGrid.ContextMenuStrip = this.contextMenuStrip1;
        this.resultsGrid.DataSource = this.dataGridBindingSource;
        defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        defaultCellStyle.BackColor = SystemColors.Window;
        defaultCellStyle.Font = new Font(StringDecoder.alt(-1609016862), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        defaultCellStyle.ForeColor = SystemColors.ControlText;
        defaultCellStyle.SelectionBackColor = SystemColors.Window;
        defaultCellStyle.SelectionForeColor = SystemColors.ControlText;
        defaultCellStyle.WrapMode = DataGridViewTriState.False;
        this.resultsGrid.DefaultCellStyle = defaultCellStyle;
        this.resultsGrid.Dock = DockStyle.Fill;
        this.resultsGrid.Location = new Point(0, 0);
        this.resultsGrid.Name = StringDecoder.alt(-1608963863);
        this.resultsGrid.ReadOnly = true;
        this.resultsGrid.RowHeadersVisible = false;
        this.resultsGrid.RowTemplate.Height = 28;
        this.resultsGrid.Size = new Size(770, 351);
        this.resultsGrid.TabIndex = 0;
        this.resultsGrid.RowsAdded += new DataGridViewRowsAddedEventHandler(this.resultsGrid_RowsAdded);
        // 
        // colKey
        // 
        this.colKey.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.colKey.DataPropertyName = TableEntry.ColumnID.ColumnName;
        this.colKey.HeaderText = StringDecoder.alt(-1608963900);
        this.colKey.Name = StringDecoder.alt(-1609009781);
        this.colKey.ReadOnly = true;
        this.colKey.Width = 150;
        // 
        // colSession
        // 
        this.colSession.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.colSession.DataPropertyName = StringDecoder.alt(-1609016105);
        this.colSession.HeaderText = StringDecoder.alt(-1608963918);
        this.colSession.Name = StringDecoder.alt(-1608963936);
        this.colSession.ReadOnly = true;
        this.colSession.Resizable = DataGridViewTriState.True;
        this.colSession.Width = 200;
        // 
        // colSpecSession
        // 
        this.colSpecSession.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.colSpecSession.DataPropertyName = StringDecoder.alt(-1609016105);
        this.colSpecSession.HeaderText = StringDecoder.alt(-1608963918);
        this.colSpecSession.Name = ItemResultCols.Id.ColumnName;
        this.colSpecSession.ReadOnly = true;
        this.colSpecSession.Resizable = DataGridViewTriState.True;
        this.colSpecSession.ToolTipText = StringDecoder.alt(-1608963918);
        this.colSpecSession.Visible = false;
        this.colSpecSession.Width = 200;
        // 
        // colType
        // 
        this.colType.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.colType.DataPropertyName = StringDecoder.alt(-1609016071);
        this.colType.HeaderText = StringDecoder.alt(-1608963967);
        this.colType.Name = ItemResultCols.SourceType.ColumnName;
        this.colType.ReadOnly = true;
        this.colType.Width = 65;
        // 
        // colCode
        // 
        this.colCode.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.colCode.DataPropertyName = ItemResultCols.Code.ColumnName;
        this.colCode.HeaderText = ItemResultCols.Code.ColumnName;
        this.colCode.Name = StringDecoder.alt(-1608963956);
        this.colCode.ReadOnly = true;
        this.colCode.Width = 50;
        // 
        // colReason
        // 
        this.colReason.DataPropertyName = StringDecoder.alt(-1609016126);
        this.colReason.HeaderText = StringDecoder.alt(-1609016126);
        this.colReason.Name = StringDecoder.alt(-1608964016);
        this.colReason.ReadOnly = true;
        // 
        // colDetails
        // 
        this.colDetails.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        this.colDetails.DataPropertyName = StringDecoder.alt(-1609016113);
        this.colDetails.HeaderText = StringDecoder.alt(-1609016113);
        this.colDetails.MinimumWidth = 40;
        this.colDetails.Name = StringDecoder.alt(-1608964042);
        this.colDetails.ReadOnly = true;
        // 
        // contextMenuStrip1
        // 
        this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.menuItemViewDetails,
            this.menuItemCopy,
            this.menuItemReFetch});
        this.contextMenuStrip1.Name = StringDecoder.alt(-1609014051);
        this.contextMenuStrip1.Size = new Size(149, 70);
        // 
        // menuItemViewDetails
        // 
        this.menuItemViewDetails.Name = StringDecoder.alt(-1608964067);
        this.menuItemViewDetails.Size = new Size(148, 22);
        this.menuItemViewDetails.Text = StringDecoder.alt(-1608962080);
        this.menuItemViewDetails.Visible = false;
        this.menuItemViewDetails.Click += new EventHandler(this.MenuItem_viewDetails_Click);
        // 
        // menuItemCopy
        // 
        this.menuItemCopy.Name = StringDecoder.alt(-1609000287);
        this.menuItemCopy.Size = new Size(148, 22);
        this.menuItemCopy.Text = StringDecoder.alt(-1608961113);
        this.menuItemCopy.Click += new EventHandler(this.MenuItem_copy_Click);
        // 
        // menuItemReFetch
        // 
        this.menuItemReFetch.Name = StringDecoder.alt(-1608962092);
        this.menuItemReFetch.Size = new Size(148, 22);
        this.menuItemReFetch.Text = StringDecoder.alt(-1608962126);
        this.menuItemReFetch.Click += new EventHandler(this.MenuItem_reFetch_Click);
        // 
        // dataGridBindingSource
        // 
        this.dataGridBindingSource.DataMember = StringDecoder.alt(-1609016062);
        this.dataGridBindingSource.DataSource = this.resultsDataSet;
        // 
        // resultsDataSet
        // 
        this.resultsDataSet.DataSetName = StringDecoder.alt(-1609019191);
        this.resultsDataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
        // 
        // panelTitle
        // 
        this.panelTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.panelTitle.BackColor = Color.Transparent;
        this.panelTitle.BorderStyle = BorderStyle.FixedSingle;
        this.panelTitle.Controls.Add(this.labelTitle);
        this.panelTitle.Controls.Add(this.materialLabel7);
        this.panelTitle.Location = new Point(12, 74);
        this.panelTitle.Name = StringDecoder.alt(-1609013042);
        this.panelTitle.Size = new Size(658, 27);
        this.panelTitle.TabIndex = 0;
        // 
        // labelTitle
        // 
        this.labelTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.labelTitle.AutoSize = true;
        this.labelTitle.Location = new Point(87, 6);
        this.labelTitle.Name = StringDecoder.alt(-1608962144);
        this.labelTitle.Size = new Size(60, 13);
        this.labelTitle.TabIndex = 1;
        this.labelTitle.Text = StringDecoder.alt(-1608962156);
        // 
        // materialLabel7
        // 
        this.materialLabel7.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.materialLabel7.AutoSize = true;
        this.materialLabel7.Location = new Point(4, 6);
        this.materialLabel7.Name = StringDecoder.alt(-1608962172);
        this.materialLabel7.Size = new Size(65, 13);
        this.materialLabel7.TabIndex = 0;
        this.materialLabel7.Text = StringDecoder.alt(-1608962184);
        // 
        // buttonClose
        // 
        this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.buttonClose.Location = new Point(701, 469);
        this.buttonClose.Name = StringDecoder.alt(-1608997402);
        this.buttonClose.Size = new Size(75, 25);
        this.buttonClose.TabIndex = 2;
        this.buttonClose.Text = StringDecoder.alt(-1608997878);
        this.buttonClose.UseVisualStyleBackColor = true;
        this.buttonClose.Click += (sender, e) => Close();
        // 
        // spinner
        // 
        this.spinner.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.spinner.BackColor = Color.Transparent;
        this.spinner.Image = ImageResources.GetBitmap02();
        this.spinner.Location = new Point(474, 472);
        this.spinner.Name = StringDecoder.alt(-1609013702);
        this.spinner.Size = new Size(220, 20);
        this.spinner.SizeMode = PictureBoxSizeMode.AutoSize;
        this.spinner.TabIndex = 49;
        this.spinner.TabStop = false;
        // 
        // iconButtonResults
        // 
        this.iconButtonResults.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.iconButtonResults.Image = ImageResources.GetBitmap40();
        this.iconButtonResults.Location = new Point(701, 74);
        this.iconButtonResults.Name = StringDecoder.alt(-1608962196);
        this.iconButtonResults.Size = new Size(80, 27);
        this.iconButtonResults.TabIndex = 0;
        this.iconButtonResults.Text = StringDecoder.alt(-1608962209);
        this.iconButtonResults.TextAlign = ContentAlignment.MiddleRight;
        this.iconButtonResults.TextImageRelation = TextImageRelation.TextBeforeImage;
        this.iconButtonResults.UseVisualStyleBackColor = true;
        this.iconButtonResults.Click += new EventHandler(this.iconButtonResults_Click);
        // 
        // iconResults
        // 
        this.iconResults.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.iconResults.BackColor = Color.Transparent;
        this.iconResults.Image = ImageResources.GetBitmap41();
        this.iconResults.Location = new Point(678, 80);
        this.iconResults.Name = StringDecoder.alt(-1608998818);
        this.iconResults.Size = new Size(16, 16);
        this.iconResults.SizeMode = PictureBoxSizeMode.AutoSize;
        this.iconResults.TabIndex = 50;
        this.iconResults.TabStop = false;
        // 
        // pagingPanel
        // 
        this.pagingPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.pagingPanel.BackColor = Color.Transparent;
        this.pagingPanel.Controls.Add(this.pageNumSelector);
        this.pagingPanel.Controls.Add(this.labelPageSize);
        this.pagingPanel.Controls.Add(this.btnPageNext);
        this.pagingPanel.Controls.Add(this.btnPagePrev);
        this.pagingPanel.Controls.Add(this.pageSelector);
        this.pagingPanel.Location = new Point(11, 469);
        this.pagingPanel.Name = StringDecoder.alt(-1608962228);
        this.pagingPanel.Size = new Size(450, 27);
        this.pagingPanel.TabIndex = 1;
        this.pagingPanel.Visible = false;
        // 
        // pageNumSelector
        // 
        this.pageNumSelector.DropDownStyle = ComboBoxStyle.DropDownList;
        this.pageNumSelector.Location = new Point(86, 2);
        this.pageNumSelector.Name = StringDecoder.alt(-1608962242);
        this.pageNumSelector.Size = new Size(59, 21);
        this.pageNumSelector.TabIndex = 1;
        // 
        // labelPageSize
        // 
        this.labelPageSize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.labelPageSize.AutoSize = true;
        this.labelPageSize.Location = new Point(234, 6);
        this.labelPageSize.Name = StringDecoder.alt(-1609015058);
        this.labelPageSize.Size = new Size(55, 13);
        this.labelPageSize.TabIndex = 4;
        this.labelPageSize.Text = StringDecoder.alt(-1608962287);
        // 
        // btnPageNext
        // 
        this.btnPageNext.Image = ImageResources.GetBitmap08();
        this.btnPageNext.ImageAlign = ContentAlignment.MiddleLeft;
        this.btnPageNext.Location = new Point(148, 0);
        this.btnPageNext.Name = StringDecoder.alt(-1608962303);
        this.btnPageNext.Size = new Size(75, 23);
        this.btnPageNext.TabIndex = 3;
        this.btnPageNext.Text = StringDecoder.alt(-1608962313);
        this.btnPageNext.TextAlign = ContentAlignment.MiddleRight;
        this.btnPageNext.TextImageRelation = TextImageRelation.TextBeforeImage;
        this.btnPageNext.UseVisualStyleBackColor = true;
        this.btnPageNext.Click += new EventHandler(this.btnPageNext_Click);
        // 
        // btnPagePrev
        // 
        this.btnPagePrev.Image = ImageResources.GetBitmap09();
        this.btnPagePrev.ImageAlign = ContentAlignment.MiddleRight;
        this.btnPagePrev.Location = new Point(7, 0);
        this.btnPagePrev.Name = StringDecoder.alt(-1608962334);
        this.btnPagePrev.Size = new Size(75, 23);
        this.btnPagePrev.TabIndex = 2;
        this.btnPagePrev.Text = StringDecoder.alt(-1608962340);
        this.btnPagePrev.TextAlign = ContentAlignment.MiddleLeft;
        this.btnPagePrev.TextImageRelation = TextImageRelation.ImageBeforeText;
        this.btnPagePrev.UseVisualStyleBackColor = true;
        this.btnPagePrev.Click += new EventHandler(this.btnPagePrev_Click);
        // 
        // pageSelector
        // 
        this.pageSelector.DropDownStyle = ComboBoxStyle.DropDownList;
        this.pageSelector.FormattingEnabled = true;
        this.pageSelector.Location = new Point(294, 2);
        this.pageSelector.Name = StringDecoder.alt(-1608962361);
        this.pageSelector.Size = new Size(59, 21);
        this.pageSelector.TabIndex = 0;
        // 
        // MigrationResultsForm
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(794, 508);
        this.Controls.Add(this.pagingPanel);
        this.Controls.Add(this.iconResults);
        this.Controls.Add(this.spinner);
        this.Controls.Add(this.buttonClose);
        this.Controls.Add(this.iconButtonResults);
        this.Controls.Add(this.panelTitle);
        this.Controls.Add(this.panelGrid);
        this.Icon = ((Icon)(resources.GetObject(StringDecoder.alt(-1608995668))));
        this.MinimumSize = new Size(500, 508);
        this.Name = StringDecoder.alt(-1608962370);
        this.ShowInTaskbar = false;
        this.SizeGripStyle = SizeGripStyle.Show;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringDecoder.alt(-1608962412);
        this.FormClosing += new FormClosingEventHandler(this.StatsView_FormClosing);
        this.Load += new EventHandler(this.StatsView_Load);
        this.panelGrid.ResumeLayout(false);
        ((ISupportInitialize)(this.resultsGrid)).EndInit();
        this.contextMenuStrip1.ResumeLayout(false);
        ((ISupportInitialize)(this.dataGridBindingSource)).EndInit();
        ((ISupportInitialize)(this.resultsDataSet)).EndInit();
        this.panelTitle.ResumeLayout(false);
        this.panelTitle.PerformLayout();
        ((ISupportInitialize)(this.spinner)).EndInit();
        ((ISupportInitialize)(this.iconResults)).EndInit();
        this.pagingPanel.ResumeLayout(false);
        this.pagingPanel.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
