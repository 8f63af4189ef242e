/*
 * Shows per-user migration progress in a virtual-mode grid, along with export and import totals,
 * done and failed counters and a notification strip, and turns grid and menu actions into events
 * for the host. Callers push UserStatistics through LoadUserStatistics, AppendUserStatistics or
 * UpsertUserStatistics. These add or update rows in the bound data set and keep userSummaries,
 * doneUserIds and failedUserIds in step. The grid's CellValueNeeded and CellFormatting handlers
 * then read back from userSummaries by user id. Configure and SetIsRunningProvider must be called
 * before the view is used, because the menu, filter and grid handlers call the callbacks and image
 * list they store. Menu items and link cells either raise a subscribed event with the selected ids
 * or open a modal MigrationResultsForm, while status text from two sources is merged under a
 * shared lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NLog;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Common.UI;
using mireza.Migration.Core;
using PoweredBy.Common.Extensions;

/// <summary>
/// This form is for user migration info
/// </summary>
internal sealed partial class MigrationStatusView : UserControl
{
    #region private members

    //Icon constants
    private static readonly Icon iconQueued = ImageResources.GetIcon05();
    /// <summary>
    /// Icons for the state column are loaded once per type and shared by all instances.
    /// OnGridCellValueNeeded picks one per row from the row's State and uses iconQueued for any
    /// state it does not list.
    /// </summary>
    private static readonly Icon iconCompleted = ImageResources.GetIcon08();
    private static readonly Icon iconStopped = ImageResources.GetIcon09();
    private static readonly Icon iconFailed = ImageResources.GetIcon01();
    private static readonly Icon iconRunning = ImageResources.GetIcon03();
    private static readonly Icon iconCompletedWithErrors = ImageResources.GetIcon07();

    /// <summary>
    /// Receives warnings from the handlers below that catch exceptions and carry on instead of
    /// rethrowing.
    /// </summary>
    private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Static, so UpdateNotification calls from every instance of the view take turns on this one
    /// lock, not only calls on the same view.
    /// </summary>
    private static object notificationLock = new object();

    /// <summary>
    /// function to verify if a row is not finished
    /// </summary>
    private Func<string, bool> isUserInProgress;

    /// <summary>
    /// Message box callback stored by Configure; the catch blocks of the results, detail and filter
    /// handlers report errors through it, so it must be set before those handlers run.
    /// </summary>
    private Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> showMessage;

    /// <summary>
    /// Images for the object type column, looked up by the label key computed in
    /// OnGridCellValueNeeded, with an "Unknown" key used as the fallback.
    /// </summary>
    private ImageList objectTypeImages;

    //Events
    private EventHandler<FileListEventArgs> exportRequested;
    /// <summary>
    /// Backing delegates for the Add/Remove pairs below. Each holds the combined handler list and
    /// is always replaced as a whole by CompareExchange, which is how the loops notice a change
    /// made by another thread.
    /// </summary>
    private EventHandler<FileListEventArgs> importRequested;
    private EventHandler<FileListEventArgs> deleteRequested;
    private EventHandler<FileListEventArgs> retryRequested;

    /// <summary>
    /// Raised with false by the action button and its Refresh item, and with true by the
    /// Multi-server item.
    /// </summary>
    private EventHandler<BooleanEventArgs> pauseToggled;

    /// <summary>
    /// Raised by the Actions button (btnRefresh) with the click's own EventArgs passed through.
    /// </summary>
    private EventHandler<EventArgs> refreshRequested;

    /// <summary>
    /// First part of the notification text; when both parts are set it is shown on the line above
    /// secondaryStatusText.
    /// </summary>
    private string primaryStatusText;

    /// <summary>
    /// Second part of the notification text, replaced only when a new value differs from it
    /// ignoring case.
    /// </summary>
    private string secondaryStatusText;

    /// <summary>
    /// Called every time the user context menu opens to learn whether a run is active; it is
    /// invoked directly, so SetIsRunningProvider must be called before the menu can open.
    /// </summary>
    private Func<bool> isRunningProvider;

    /// <summary>
    /// User ids whose state reached Stopped, Success or Warning; this class only adds to the set,
    /// and the Contains check keeps each id counted once however many updates arrive.
    /// </summary>
    private readonly HashSet<string> doneUserIds = new HashSet<string>();

    /// <summary>
    /// User ids whose state reached Failed, filled the same way as doneUserIds and shown by
    /// lblFailedCount.
    /// </summary>
    private readonly HashSet<string> failedUserIds = new HashSet<string>();

    /// <summary>
    /// Cache keyed by user id that holds each user's data set row; a key is added only on the first
    /// upsert of that id, and the grid handlers find rows through it.
    /// </summary>
    private readonly Dictionary<string, UserStatisticsCache> userSummaries = new Dictionary<string, UserStatisticsCache>();

    #endregion

    #region constructor

    public MigrationStatusView()
    {
        InitializeComponent();

        // Replaces the designer font with the system message box font; Configure sets it again
        // along with the bold title fonts.
        this.Font = SystemFonts.MessageBoxFont;
    }

    #endregion

    #region Events

    /// <summary>
    /// Adds a handler without taking a lock. It combines the handler with a snapshot of the field
    /// and swaps the result in only if the field still holds that snapshot; if another thread
    /// changed it in between, the loop retries on the newer list.
    /// </summary>
    public void AddExportRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = exportRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> combined = (EventHandler<FileListEventArgs>)Delegate.Combine(previous, handler);
            // CompareExchange returns what the field held; when that equals previous the swap took
            // place and the loop ends, otherwise current carries the newer list into the next
            // pass.
            current = System.Threading.Interlocked.CompareExchange(ref exportRequested, combined, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Same retry loop as the add method but with Delegate.Remove; removing a handler that was
    /// never added returns the list unchanged, so the swap still succeeds on the first pass.
    /// </summary>
    public void RemoveExportRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = exportRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> removed = (EventHandler<FileListEventArgs>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref exportRequested, removed, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Same lock-free add for the import event, which both copy-username menu items raise.
    /// </summary>
    public void AddImportRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = importRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> combined = (EventHandler<FileListEventArgs>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref importRequested, combined, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Lock-free removal for the import event, mirroring RemoveExportRequested.
    /// </summary>
    public void RemoveImportRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = importRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> removed = (EventHandler<FileListEventArgs>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref importRequested, removed, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Lock-free add for the delete event, which OnRerunInstallerClick raises with the selected
    /// user ids.
    /// </summary>
    public void AddDeleteRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = deleteRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> combined = (EventHandler<FileListEventArgs>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref deleteRequested, combined, previous);
        } while ((object)current != (object)previous);
    }

    public void RemoveDeleteRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = deleteRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> removed = (EventHandler<FileListEventArgs>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref deleteRequested, removed, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Lock-free add for the retry event, which OnShowSlaveClick raises with slave ids instead of
    /// user ids.
    /// </summary>
    public void AddRetryRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = retryRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> combined = (EventHandler<FileListEventArgs>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref retryRequested, combined, previous);
        } while ((object)current != (object)previous);
    }

    public void RemoveRetryRequested(EventHandler<FileListEventArgs> handler)
    {
        EventHandler<FileListEventArgs> current = retryRequested;
        EventHandler<FileListEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<FileListEventArgs> removed = (EventHandler<FileListEventArgs>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref retryRequested, removed, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Lock-free add for the pause event; its BooleanEventArgs value separates the action button
    /// (false) from the Multi-server item (true).
    /// </summary>
    public void AddPauseToggled(EventHandler<BooleanEventArgs> handler)
    {
        EventHandler<BooleanEventArgs> current = pauseToggled;
        EventHandler<BooleanEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<BooleanEventArgs> combined = (EventHandler<BooleanEventArgs>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref pauseToggled, combined, previous);
        } while ((object)current != (object)previous);
    }

    public void RemovePauseToggled(EventHandler<BooleanEventArgs> handler)
    {
        EventHandler<BooleanEventArgs> current = pauseToggled;
        EventHandler<BooleanEventArgs> previous;
        do
        {
            previous = current;
            EventHandler<BooleanEventArgs> removed = (EventHandler<BooleanEventArgs>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref pauseToggled, removed, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Lock-free add for the refresh event raised by the Actions button.
    /// </summary>
    public void AddRefreshRequested(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> current = refreshRequested;
        EventHandler<EventArgs> previous;
        do
        {
            previous = current;
            EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref refreshRequested, combined, previous);
        } while ((object)current != (object)previous);
    }

    public void RemoveRefreshRequested(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> current = refreshRequested;
        EventHandler<EventArgs> previous;
        do
        {
            previous = current;
            EventHandler<EventArgs> removed = (EventHandler<EventArgs>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref refreshRequested, removed, previous);
        } while ((object)current != (object)previous);
    }

    #endregion

    #region public members

    public Func<bool> GetIsRunningProvider()
    {
        return isRunningProvider;
    }

    /// <summary>
    /// Stores the callback that OnUsersMenuOpening calls each time to decide which user menu items
    /// are enabled.
    /// </summary>
    public void SetIsRunningProvider(Func<bool> provider)
    {
        isRunningProvider = provider;
    }

    /// <summary>
    /// Stores the in-progress check, the message box callback and the object type images that the
    /// grid and menu handlers depend on, then applies fonts and double buffering. Call it once
    /// before rows are loaded.
    /// </summary>
    public void Configure(Func<string, bool> userInProgress, Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> messageBox, ImageList images)
    {
        isUserInProgress = userInProgress;
        showMessage = messageBox;
        objectTypeImages = images;

        Font font = SystemFonts.MessageBoxFont;
        // Each title gets its own bold Font built from the message box font rather than sharing
        // one instance.
        lblOverviewTitle.Font = new Font(font, FontStyle.Bold);
        lblExportTitle.Font = new Font(font, FontStyle.Bold);
        lblImportTitle.Font = new Font(font, FontStyle.Bold);
        lblProgressTitle.Font = new Font(font, FontStyle.Bold);
        lblSummaryTitle.Font = new Font(font, FontStyle.Bold);
        lblStatus.Font = new Font(font, FontStyle.Bold);

        this.Font = SystemFonts.MessageBoxFont;

        // Double buffering on the grid reduces flicker, since the grid repaints often while rows
        // are updated.
        WindowsFormsExtensions.DoubleBuffered(dgvUsers, true);
    }

    /// <summary>
    /// Sets the Multi-server menu text from the import platform. The Exchange web-services check
    /// runs last, so its text wins whenever that check matches.
    /// </summary>
    public void ApplyPlatformImport(MigrationPlatformImport platformImport)
    {
        if (platformImport == MigrationPlatformImport.Zimbra ||
            platformImport == MigrationPlatformImport.Zimbra)
        {
            miMultiServer.Text = "Multi-server";
        }

        if (PlatformVersionHelper.IsExchangeWSImportPlatform(platformImport))
        {
            miMultiServer.Text = "Impersonate == is set to (MIGRATED)";
        }
    }

    /// <summary>
    /// Shows the current sizes of the done and failed sets; UpsertUserStatistics calls it each time
    /// either set grows.
    /// </summary>
    public void RefreshCounts()
    {
        lblDoneCount.SafeUpdateText(GetDoneUserIds().Count.ToString());
        lblFailedCount.SafeUpdateText(GetFailedUserIds().Count.ToString());
    }

    public void SetStatusMessage(string message)
    {
        var msg = message;
        // The message is copied into a local that the lambda captures, and the lambda sets the
        // label text.
        lblStatus.CallSafeThreadAction(() =>
        {
            lblStatus.Text = msg;
            // Update paints the label at once, so the new text appears even if the UI thread stays
            // busy right afterwards.
            lblStatus.Update();
        });
    }

    public void SetSlaveIdColumnVisible(bool visible)
    {
        // The column is looked up by its Name, which the designer sets to "SlaveId"; when no
        // column has that name, nothing happens.
        if (dgvUsers.Columns[colSlaveId.Name] != null)
        {
            dgvUsers.Columns[colSlaveId.Name].Visible = visible;
        }
    }

    /// <summary>
    /// Exposes the logo box, which the designer leaves hidden and disabled, so the host can set it
    /// up.
    /// </summary>
    public PictureBox GetLogoPictureBox()
    {
        return picLogo;
    }

    public bool GetActionButtonEnabled()
    {
        return btnAction.Enabled;
    }

    public void SetActionButtonEnabled(bool enabled)
    {
        btnAction.Enabled = enabled;
    }

    public bool GetRefreshButtonEnabled()
    {
        return btnRefresh.Enabled;
    }

    /// <summary>
    /// btnRefresh starts disabled in the designer, so the host must enable it here before it can be
    /// clicked.
    /// </summary>
    public void SetRefreshButtonEnabled(bool enabled)
    {
        btnRefresh.Enabled = enabled;
    }

    public void LoadUserStatistics(IEnumerable<UserStatistics> statistics)
    {
        // Runs on the UI thread through Invoke, and the caller waits until every row has been
        // processed.
        Invoke(new MethodInvoker(() =>
        {
            dgvUsers.SuspendLayout();
            WindowsFormsExtensions.SuspendDrawing(dgvUsers);

            // The grid is unbound while rows are added so it does not react to each row;
            // rebinding, ResumeDrawing and Refresh then draw everything once. The Invoke calls
            // inside UpsertUserStatistics run inline here because this code is already on the UI
            // thread.
            dgvUsers.DataSource = null;
            foreach (var userStat in statistics)
            {
                UpsertUserStatistics(userStat);
            }

            dgvUsers.DataSource = bsUserStatistics;
            dgvUsers.ResumeLayout();
            WindowsFormsExtensions.ResumeDrawing(dgvUsers);
            dgvUsers.Refresh();
        }));
    }

    public void AppendUserStatistics(List<UserStatistics> statistics)
    {
        // Same bulk pattern as LoadUserStatistics, but it suspends drawing of the whole users
        // panel and rebinds in finally, so the grid is reattached and redrawn even if the loop
        // throws.
        Invoke(new MethodInvoker(() =>
        {
            try
            {
                WindowsFormsExtensions.SuspendDrawing(pnlUsers);

                dgvUsers.DataSource = null;
                foreach (var userStat in statistics)
                {
                    UpsertUserStatistics(userStat);
                }
            }
            finally
            {
                dgvUsers.DataSource = bsUserStatistics;
                WindowsFormsExtensions.ResumeDrawing(pnlUsers);
            }
        }));
    }

    public void InvalidateGridAsync()
    {
        // BeginInvoke queues the invalidation on the grid's thread without waiting, so worker
        // threads can call this.
        dgvUsers.BeginInvoke(new MethodInvoker(InvalidateGrid));
    }

    /// <summary>
    /// Adds a row the first time a user id is seen and updates that row on later calls, then
    /// records finished and failed users. Returns true when the entry was handled or skipped, and
    /// false when an exception was logged.
    /// </summary>
    public bool UpsertUserStatistics(UserStatistics statistics)
    {
        try
        {
            // Entries without a user id cannot be keyed, so they are skipped but still reported as
            // handled.
            if (statistics.UserId == null)
            {
                return true;
            }

            var status = statistics.Status;

            // A status longer than the Status column allows is cut to MaxLength - 1 characters;
            // with a MaxLength of 100, a 150 character status keeps its first 99.
            if (status.Length > userStatisticsDataSet.GetUserStatisticsTable().StatusColumn.MaxLength)
            {
                status = status.Substring(0, userStatisticsDataSet.GetUserStatisticsTable().StatusColumn.MaxLength - 1);
            }

            if (!GetUserSummaries().ContainsKey(statistics.UserId))
            {
                // The object type comes from the user's configuration, or from the default
                // UserType name when no configured user matches the id.
                UserConfiguration user = ConfigurationProvider.Data.LocateUserFromUserId(statistics.UserId);
                string objectType = user == null ? default(UserType).ToString() : user.ObjectType.ToString();

                // Invoke rather than BeginInvoke, so the summary is in userSummaries before this
                // method returns and the next update for the same id takes the update branch.
                dgvUsers.Invoke(new MethodInvoker(() =>
                {
                    var summary = new UserStatisticsCache();

                    summary.SetStatisticsRow(userStatisticsDataSet.GetUserStatisticsTable().AddUserStatisticsRow(
                        statistics.TotalImportSuccess, statistics.TotalImportFailure, statistics.TotalExportSuccess, statistics.UserExportName,
                        statistics.UserId, status, statistics.TotalExportFailure, statistics.TotalExportWarnings, statistics.TotalImportWarnings,
                        (int)statistics.State, objectType, statistics.SlaveId, StringUtil.StrFormatByteSizeCustom((double)statistics.SizeImported, 2)));
                    // The count is read before the add, so the first user gets 0, the second 1,
                    // and so on.
                    summary.SetCount(GetUserSummaries().Count);

                    GetUserSummaries().Add(statistics.UserId, summary);
                }));
            }
            else
            {
                // The cached row is fetched now, but the field copies are queued with BeginInvoke,
                // so the caller does not wait for them to be applied.
                var row = GetUserSummaries()[statistics.UserId].GetStatisticsRow();

                dgvUsers.BeginInvoke(new MethodInvoker(() =>
                {
                    if (statistics.UserId != null)
                    {
                        row.UserExportName = statistics.UserExportName;
                        row.Status = status;
                        row.State = (int)statistics.State;
                        row.SlaveId = statistics.SlaveId;
                        row.TotalExportFailure = statistics.TotalExportFailure;
                        row.TotalExportSuccess = statistics.TotalExportSuccess;
                        row.TotalImportFailure = statistics.TotalImportFailure;
                        row.TotalImportSuccess = statistics.TotalImportSuccess;
                        row.TotalImportWarnings = statistics.TotalImportWarnings;
                        row.TotalExportWarnings = statistics.TotalExportWarnings;
                        // The size is stored already formatted with two decimals, the same way as
                        // in the add branch.
                        row.SizeImported = StringUtil.StrFormatByteSizeCustom((double)statistics.SizeImported, 2);
                    }
                }));
            }

            // Stopped, Success and Warning count as done and Failed counts as failed; other states
            // leave both counters alone. The Contains checks keep repeated updates for one user
            // from counting it twice.
            switch (statistics.State)
            {
                case MigrationState.Stopped:
                case MigrationState.Success:
                case MigrationState.Warning:
                    if ((statistics.UserId != null) && (!GetDoneUserIds().Contains(statistics.UserId)))
                    {
                        GetDoneUserIds().Add(statistics.UserId);
                        RefreshCounts();
                    }

                    break;

                case MigrationState.Failed:
                    if ((statistics.UserId != null) && (!GetFailedUserIds().Contains(statistics.UserId)))
                    {
                        GetFailedUserIds().Add(statistics.UserId);
                        RefreshCounts();
                    }

                    break;
            }

            return true;
        }
        catch (Exception exception)
        {
            // Logs with the user id and returns false, so one bad entry does not stop a bulk load.
            logger.Warn(exception, "AddOrUpdateResult Error:{userId}: {0}", statistics.UserId, exception.Message);
            return false;
        }
    }

    public HashSet<string> GetDoneUserIds()
    {
        // Returns the field itself, not a copy, so changes made by callers show up in
        // RefreshCounts.
        return doneUserIds;
    }

    public HashSet<string> GetFailedUserIds()
    {
        return failedUserIds;
    }

    public Dictionary<string, UserStatisticsCache> GetUserSummaries()
    {
        // Returns the live cache that the grid handlers read by user id.
        return userSummaries;
    }

    /// <summary>
    /// Writes the totals into the export and import panels. Counts use the "N0" format, so 12345
    /// shows as 12,345 under an en-US culture, while the percentage values are passed through
    /// unformatted.
    /// </summary>
    public void ShowTotalStatistics(TotalStatistics totals)
    {
        lblExportEmailSuccess.SafeUpdateText(totals.EmailExportSuccess.ToString("N0"));
        lblExportAppointmentSuccess.SafeUpdateText(totals.AppointmentExportSuccess.ToString("N0"));
        lblExportTaskSuccess.SafeUpdateText(totals.TaskExportSuccess.ToString("N0"));
        lblExportContactSuccess.SafeUpdateText(totals.ContactExportSuccess.ToString("N0"));
        lblExportGroupSuccess.SafeUpdateText(totals.GroupExportSuccess.ToString("N0"));
        lblExportGroupMemberSuccess.SafeUpdateText(totals.GroupMemberExportSuccess.ToString("N0"));
        lblExportDocumentSuccess.SafeUpdateText(totals.DocumentExportSuccess.ToString("N0"));
        lblExportNoteSuccess.SafeUpdateText(totals.NoteExportSuccess.ToString("N0"));
        lblExportChatSuccess.SafeUpdateText(totals.ChatMessageExportSuccess.ToString("N0"));
        lblExportOtherSuccess.SafeUpdateText(totals.OtherExportSuccess.ToString("N0"));
        lblExportSuccessPercentage.SafeUpdateText(totals.ExportSuccessPercentage);

        lblExportEmailFailure.SafeUpdateText(totals.EmailExportFailure.ToString("N0"));
        lblExportAppointmentFailure.SafeUpdateText(totals.AppointmentExportFailure.ToString("N0"));
        lblExportTaskFailure.SafeUpdateText(totals.TaskExportFailure.ToString("N0"));
        lblExportNoteFailure.SafeUpdateText(totals.NoteExportFailure.ToString("N0"));
        lblExportContactFailure.SafeUpdateText(totals.ContactExportFailure.ToString("N0"));
        lblExportGroupFailure.SafeUpdateText(totals.GroupExportFailure.ToString("N0"));
        lblExportGroupMemberFailure.SafeUpdateText(totals.GroupMemberExportFailure.ToString("N0"));
        lblExportDocumentFailure.SafeUpdateText(totals.DocumentExportFailure.ToString("N0"));
        lblExportOtherFailure.SafeUpdateText(totals.OtherExportFailure.ToString("N0"));
        lblExportFailurePercentage.SafeUpdateText(totals.ExportFailurePercentage);

        lblImportEmailSuccess.SafeUpdateText(totals.EmailImportSuccess.ToString("N0"));
        lblImportAppointmentSuccess.SafeUpdateText(totals.AppointmentImportSuccess.ToString("N0"));
        lblImportTaskSuccess.SafeUpdateText(totals.TaskImportSuccess.ToString("N0"));
        lblImportNoteSuccess.SafeUpdateText(totals.NoteImportSuccess.ToString("N0"));
        lblImportContactSuccess.SafeUpdateText(totals.ContactImportSuccess.ToString("N0"));
        lblImportGroupSuccess.SafeUpdateText(totals.GroupImportSuccess.ToString("N0"));
        lblImportGroupMemberSuccess.SafeUpdateText(totals.GroupMemberImportSuccess.ToString("N0"));
        lblImportDocumentSuccess.SafeUpdateText(totals.DocumentImportSuccess.ToString("N0"));
        lblImportOtherSuccess.SafeUpdateText(totals.OtherImportSuccess.ToString("N0"));
        lblImportSuccessPercentage.SafeUpdateText(totals.ImportSuccessPercentage);

        // The chat message totals fill the import panel's Chat* row.
        lblImportChatSuccess.SafeUpdateText(totals.ChatMessageImportSuccess.ToString("N0"));
        lblImportChatFailure.SafeUpdateText(totals.ChatMessageImportFailure.ToString("N0"));
        lblImportEmailFailure.SafeUpdateText(totals.EmailImportFailure.ToString("N0"));
        lblImportAppointmentFailure.SafeUpdateText(totals.AppointmentImportFailure.ToString("N0"));
        lblImportTaskFailure.SafeUpdateText(totals.TaskImportFailure.ToString("N0"));
        lblImportNoteFailure.SafeUpdateText(totals.NoteImportFailure.ToString("N0"));
        lblImportContactFailure.SafeUpdateText(totals.ContactImportFailure.ToString("N0"));
        lblImportGroupFailure.SafeUpdateText(totals.GroupImportFailure.ToString("N0"));
        lblImportGroupMemberFailure.SafeUpdateText(totals.GroupMemberImportFailure.ToString("N0"));
        lblImportDocumentFailure.SafeUpdateText(totals.DocumentImportFailure.ToString("N0"));
        lblImportOtherFailure.SafeUpdateText(totals.OtherImportFailure.ToString("N0"));
        lblImportFailurePercentage.SafeUpdateText(totals.ImportFailurePercentage);
    }

    public void SetServerText(string text)
    {
        lblServerValue.SafeUpdateText(text);
    }

    public void SetUserText(string text)
    {
        lblUserValue.SafeUpdateText(text);
    }

    public void SetProgressValueTwoText(string text)
    {
        lblProgressTwoValue.SafeUpdateText(text);
    }

    public void SetProgressValueOneText(string text)
    {
        lblProgressOneValue.SafeUpdateText(text);
    }

    public void SetBottomSummaryText(string text)
    {
        lblSummaryValue.SafeUpdateText(text);
    }

    public void SetExportRow13Text(string text)
    {
        // The row 13 labels show whatever text the caller supplies, not a count formatted here.
        lblExportRow13Value.SafeUpdateText(text);
    }

    public void SetImportRow13Text(string text)
    {
        lblImportRow13Value.SafeUpdateText(text);
    }

    #endregion

    #region UI Events

    private void OnChangeStateClick(object sender, EventArgs e)
    {
        // Sends the selected user ids with ChangeState through exportRequested;
        // RaiseForSelectedRows keeps only the users that are busy.
        RaiseForSelectedRows(exportRequested, TransferAction.ChangeState, colUserId.Name);
    }

    private void OnRerunInstallerClick(object sender, EventArgs e)
    {
        // Rerun installer goes through deleteRequested with every selected user id that is not
        // empty.
        RaiseForSelectedRows(deleteRequested, TransferAction.RerunInstaller, colUserId.Name);
    }

    private void OnCopyUserNameClick(object sender, EventArgs e)
    {
        // Both copy items go through importRequested and keep only the users that are not busy.
        RaiseForSelectedRows(importRequested, TransferAction.CopyUserName, colUserId.Name);
    }

    private void OnCopyUserNameWithDomainClick(object sender, EventArgs e)
    {
        RaiseForSelectedRows(importRequested, TransferAction.CopyUserNameWithDomain, colUserId.Name);
    }

    private void OnShowSlaveClick(object sender, EventArgs e)
    {
        // Sends slave ids rather than user ids, read from the SlaveId column.
        RaiseForSelectedRows(retryRequested, TransferAction.ShowSlave, colSlaveId.Name);
    }

    /// <summary>
    /// Collects the values of the selected rows and raises the event with them
    /// </summary>
    private void RaiseForSelectedRows(EventHandler<FileListEventArgs> handler, TransferAction action, string columnName)
    {
        // Gathers one value per selected row from the given column, filtered by action: copy
        // actions keep idle users, ChangeState keeps busy users, and any other action keeps every
        // non-empty value.
        var values = new List<string>();

        foreach (DataGridViewRow row in dgvUsers.SelectedRows)
        {
            if (row == null || row.Cells[columnName] == null)
            {
                continue;
            }

            // Values are trimmed, so a cell holding only spaces counts as empty and is skipped.
            string value = row.Cells[columnName].Value.ToString().Trim();

            if (string.IsNullOrEmpty(value))
            {
                continue;
            }

            switch (action)
            {
                case TransferAction.CopyUserName:
                case TransferAction.CopyUserNameWithDomain:
                    if (!IsUserBusy(row, value))
                    {
                        values.Add(value);
                    }

                    break;
                case TransferAction.ChangeState:
                    if (IsUserBusy(row, value))
                    {
                        values.Add(value);
                    }

                    break;
                default:
                    values.Add(value);
                    break;
            }
        }

        // No event is raised when nothing passed the filter, for example ChangeState with three
        // idle users selected.
        if (values.Count > 0)
        {
            var args = new FileListEventArgs();
            args.SetFileNames(values);

            // Only this flag tells the with-domain copy apart from the plain copy, since both
            // raise the same event.
            if (action == TransferAction.CopyUserNameWithDomain)
            {
                args.SetIsValid(true);
            }

            EventsExtensions.Raise(args, this, ref handler);
        }
    }

    private bool IsUserBusy(DataGridViewRow row, string userId)
    {
        // A user is busy when either the host callback reports the id in progress or the row's own
        // state resolves to InProgress; one of them is enough.
        return isUserInProgress(userId) || GetMigrationState(row) == MigrationState.InProgress;
    }

    private void OnActionClick(object sender, EventArgs e)
    {
        // The action button and its Refresh item share this handler and both raise pauseToggled
        // with false.
        EventsExtensions.Raise(new BooleanEventArgs(false), this, ref pauseToggled);
    }

    private void OnRefreshClick(object sender, EventArgs e)
    {
        EventsExtensions.Raise(e, this, ref refreshRequested);
    }

    private void OnMultiServerClick(object sender, EventArgs e)
    {
        // Raises the same event as the action button, but with true.
        EventsExtensions.Raise(new BooleanEventArgs(true), this, ref pauseToggled);
    }

    /// <summary>
    /// Get migration state from grid
    /// </summary>        
    private MigrationState GetMigrationState(int rowIndex)
    {
        // Overload that takes a row index, used by the context menu; it reads the same cells as
        // the row overload.
        return GetMigrationState(dgvUsers.Rows[rowIndex]);
    }

    /// <summary>
    /// Get migration state from grid
    /// </summary>        
    private MigrationState GetMigrationState(DataGridViewRow row)
    {
        MigrationState result;
        // Reads the hidden MigrationState column, which is bound to the integer State field.
        // Enum.TryParse accepts numeric text, so "3" becomes the member with value 3, and text
        // that does not parse becomes None.
        if (!Enum.TryParse(row.Cells[colMigrationState.Name].Value.ToString(), true, out result))
        {
            result = MigrationState.None;
        }

        // With no usable state, the lower-cased status text is searched and the first match wins:
        // "Paused" gives InProgress, "Stopped by user" gives Stopped before "run" is tested,
        // "Running" gives InProgress, "Aborted" gives Stopped, "Completed" gives Warning, and
        // anything else gives Waiting.
        if (result == MigrationState.None)
        {
            var status = row.Cells[colStatus.Name].Value.ToString().ToLower(CultureInfo.InvariantCulture);

            if (status.Contains("pause"))
            {
                result = MigrationState.InProgress;
            }
            else if (status.Contains("stopp"))
            {
                result = MigrationState.Stopped;
            }
            else if (status.Contains("run"))
            {
                result = MigrationState.InProgress;
            }
            else if (status.Contains("stop") || status.Contains("abort"))
            {
                result = MigrationState.Stopped;
            }
            else if (status.Contains("complete"))
            {
                result = MigrationState.Warning;
            }
            else
            {
                result = MigrationState.Waiting;
            }
        }

        return result;
    }

    private void OnUsersMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Every item is first made visible and the state-dependent ones enabled, because an
        // earlier opening may have hidden or disabled them.
        miShowExportFile.Visible = true;
        miShowImportFileFormatted.Visible = true;
        miShowExportFileFormatted.Visible = true;
        miShowImportFile.Visible = true;
        tssUsers1.Visible = true;
        tssUsers2.Visible = true;
        miChangeState.Visible = true;
        miCopyUserName.Visible = true;
        miCopyUserNameWithDomain.Visible = true;
        miRerunInstaller.Visible = true;
        miShowSlave.Visible = true;

        miCopyUserName.Enabled = true;
        miCopyUserNameWithDomain.Enabled = true;
        miChangeState.Enabled = true;

        try
        {
            if ((dgvUsers.RowCount == 0) || (dgvUsers.SelectedRows.Count == 0) || (dgvUsers.CurrentRow == null))
            {
                // Cancelling keeps the menu from showing at all when there is no row to act on.
                e.Cancel = true;
                return;
            }

            if (dgvUsers.SelectedRows.Count > 1)
            {
                // With several rows selected only ChangeState and the two copy items stay visible,
                // and their enabled state stays as reset above.
                miShowExportFile.Visible = false;
                miShowImportFile.Visible = false;
                miShowExportFileFormatted.Visible = false;
                miShowImportFileFormatted.Visible = false;
                tssUsers1.Visible = false;
                tssUsers2.Visible = false;
                miRerunInstaller.Visible = false;
                miShowSlave.Visible = false;
            }
            else
            {
                // Show slave is offered only when the configuration turns on multi-server
                // migration.
                miShowSlave.Visible = ConfigurationProvider.Data.MultiServerMigration;

                string userId = ((dgvUsers.CurrentRow != null) && (dgvUsers.CurrentRow.Cells[colUserId.Name] != null)) ? dgvUsers.CurrentRow.Cells[colUserId.Name].Value.ToString().Trim() : string.Empty;

                var state = dgvUsers.CurrentRow != null ? GetMigrationState(dgvUsers.CurrentRow.Index) : MigrationState.None;

                var isRunning = GetIsRunningProvider()();

                // For example, with a run active and an idle user in Waiting, copy is enabled and
                // ChangeState disabled. With a run active and a busy user, copy is disabled and
                // ChangeState enabled. With no run active, all three are disabled.
                if (ShouldRestrictMenu(userId, state, isRunning))
                {
                    miCopyUserName.Enabled = false;
                    miCopyUserNameWithDomain.Enabled = false;
                    miChangeState.Enabled = isRunning;
                }
                else
                {
                    miCopyUserName.Enabled = true;
                    miCopyUserNameWithDomain.Enabled = true;
                    miChangeState.Enabled = false;
                }
            }
        }
        catch (Exception exception)
        {
            // Errors are only logged, and the menu opens with whatever visibility and enabled
            // state were set before the failure.
            logger.Warn(exception, "Context Menu");
        }
    }

    /// <summary>
    /// Verify if the context menu items should be disabled
    /// </summary>        
    private bool ShouldRestrictMenu(string userId, MigrationState state, bool isRunning)
    {
        // True when no run is active, when the host reports the user in progress, or when the row
        // state is InProgress; an empty user id skips the host callback.
        return !isRunning || (!string.IsNullOrEmpty(userId) && isUserInProgress(userId)) || state == MigrationState.InProgress;
    }

    /// <summary>
    /// Chooses a results dialog from the column's bound property name, matched case-insensitively
    /// by substring: "TotalExportFailure" contains "exportfailure" and opens export results at
    /// Error level. Names that match nothing, such as "Status" or "UserId", open nothing.
    /// </summary>
    private void ShowResultsForColumn(string userId, string propertyName, string slaveId, int count)
    {
        if (propertyName.ToLowerInvariant().Contains("exportsuccess"))
        {
            // The success and warning branches pass 0 as the count; only the two failure branches
            // pass the clicked count on.
            ShowExportResults(userId, DetailLevel.Success, slaveId, 0);
            return;
        }

        if (propertyName.ToLowerInvariant().Contains("importsuccess"))
        {
            ShowImportResults(userId, DetailLevel.Success, slaveId, 0);
            return;
        }

        if (propertyName.ToLowerInvariant().Contains("exportfailure"))
        {
            ShowExportResults(userId, DetailLevel.Error, slaveId, count);
            return;
        }

        if (propertyName.ToLowerInvariant().Contains("importfailure"))
        {
            ShowImportResults(userId, DetailLevel.Error, slaveId, count);
            return;
        }

        if (propertyName.ToLowerInvariant().Contains("exportwarning"))
        {
            ShowExportResults(userId, DetailLevel.Warning, slaveId, 0);
            return;
        }

        if (propertyName.ToLowerInvariant().Contains("importwarning"))
        {
            ShowImportResults(userId, DetailLevel.Warning, slaveId, 0);
        }
    }

    private void ShowExportResults(string userId, DetailLevel level, string slaveId, int count)
    {
        // The second constructor argument is true here and false in ShowImportResults; the dialog
        // is modal, owned by this view and centred over it.
        var resultsForm = new MigrationResultsForm(level, true, slaveId, 0);

        // The user id is handed to the dialog as its table name.
        resultsForm.SetTableName(userId);

        resultsForm.StartPosition = FormStartPosition.CenterParent;
        resultsForm.ShowDialog(this);
    }

    private void ShowImportResults(string userId, DetailLevel level, string slaveId, int count)
    {
        var resultsForm = new MigrationResultsForm(level, false, slaveId, 0);

        resultsForm.SetTableName(userId);

        resultsForm.StartPosition = FormStartPosition.CenterParent;
        resultsForm.ShowDialog(this);
    }

    private void OnShowExportFileClick(object sender, EventArgs e)
    {
        // The four file menu items differ only in operation and detail level: Basic for the plain
        // items and Formatted for the formatted ones.
        ShowResults(ItemResult.OperationType.Export, DetailLevel.Basic);
    }

    private void OnShowImportFileClick(object sender, EventArgs e)
    {
        ShowResults(ItemResult.OperationType.Import, DetailLevel.Basic);
    }

    private void OnShowExportFileFormattedClick(object sender, EventArgs e)
    {
        ShowResults(ItemResult.OperationType.Export, DetailLevel.Formatted);
    }

    private void OnShowImportFileFormattedClick(object sender, EventArgs e)
    {
        ShowResults(ItemResult.OperationType.Import, DetailLevel.Formatted);
    }

    /// <summary>
    /// Uses only the first selected row, reading its user and slave ids; any failure is reported
    /// through the showMessage callback rather than thrown.
    /// </summary>
    private void ShowResults(ItemResult.OperationType operation, DetailLevel level)
    {
        try
        {
            if (dgvUsers.SelectedRows.Count == 0)
            {
                return;
            }

            var row = dgvUsers.SelectedRows[0];

            if (row.Cells.Count <= 0)
            {
                return;
            }

            var userId = row.Cells[colUserId.Name].Value.ToString().Trim();
            var slaveId = row.Cells[colSlaveId.Name].Value.ToString().Trim();

            if (operation == ItemResult.OperationType.Import)
            {
                ShowImportResults(userId, level, slaveId, 0);
            }
            else if (operation == ItemResult.OperationType.Export)
            {
                ShowExportResults(userId, level, slaveId, 0);
            }
        }
        catch (Exception exception)
        {
            showMessage(string.Format("Could not show the results: {0}", exception.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    #region Context menus

    private void OnGridMouseDown(object sender, MouseEventArgs e)
    {
        // Only right-clicks matter here, because they decide which rows the context menu will act
        // on.
        if (e.Button != MouseButtons.Right)
        {
            return;
        }

        DataGridView.HitTestInfo hit = dgvUsers.HitTest(e.X, e.Y);

        // A right-click on a cell of an unselected row moves the selection to that row; a
        // right-click inside an existing selection keeps a multi-row selection as it is.
        if (hit.Type == DataGridViewHitTestType.Cell && !dgvUsers.Rows[hit.RowIndex].Selected)
        {
            dgvUsers.ClearSelection();
            // Setting CurrentCell in full-row select mode also selects that row, which
            // OnUsersMenuOpening then reads.
            dgvUsers.CurrentCell = dgvUsers.Rows[hit.RowIndex].Cells[hit.ColumnIndex];
        }
    }

    private void OnGridCellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        // Link clicks and double clicks both go through HandleCellActivation, so either gesture
        // opens the same dialog.
        DataGridView grid = (DataGridView)sender;
        HandleCellActivation(grid, e);
    }

    private void OnGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        DataGridView grid = (DataGridView)sender;
        HandleCellActivation(grid, e);
    }

    private void HandleCellActivation(DataGridView grid, DataGridViewCellEventArgs e)
    {
        try
        {
            // A negative row index means a column header was clicked, which has no user behind it.
            if (e.RowIndex < 0)
            {
                return;
            }

            var row = grid.Rows[e.RowIndex];
            var column = grid.Columns[e.ColumnIndex];

            var userId = row.Cells[colUserId.Name].Value.ToString().Trim();
            var slaveId = row.Cells[colSlaveId.Name].Value.ToString().Trim();

            var propertyName = column.DataPropertyName;
            int count;

            // The clicked cell's text is parsed as the count; text that is not a number, such as a
            // status, leaves it at 0.
            int.TryParse(row.Cells[e.ColumnIndex].Value.ToString(), out count);

            ShowResultsForColumn(userId, propertyName, slaveId, count);
        }
        catch (Exception exception)
        {
            showMessage(string.Format("Could not show the details: {0}", exception.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    #endregion

    /// <summary>
    /// Keyboard counterpart of HandleCellActivation: it uses the first selected cell's row and
    /// column and always passes a count of 0.
    /// </summary>
    private void ShowResultsForSelectedCell(DataGridView grid)
    {
        try
        {
            if (grid.SelectedCells.Count <= 0)
            {
                return;
            }

            var row = grid.SelectedCells[0].OwningRow;
            var column = grid.SelectedCells[0].OwningColumn;
            var userId = row.Cells[colUserId.Name].Value.ToString().Trim();
            var slaveId = row.Cells[colSlaveId.Name].Value.ToString().Trim();
            var propertyName = column.DataPropertyName;

            ShowResultsForColumn(userId, propertyName, slaveId, 0);
        }
        catch (Exception exception)
        {
            showMessage(string.Format("Could not show the details: {0}", exception.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    private void OnGridKeyPress(object sender, KeyPressEventArgs e)
    {
        DataGridView grid = (DataGridView)sender;

        // '\r' is the Enter key, so pressing Enter opens the same details as clicking the cell.
        if (e.KeyChar == '\r')
        {
            ShowResultsForSelectedCell(grid);
        }
    }

    /// <summary>
    /// The column indices follow the designer's column order (2 user id, 4 status, 6 and 7 success
    /// links, 10 and 11 failure links), so reordering the columns there changes what is styled
    /// here.
    /// </summary>
    private void OnGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        try
        {
            if (e.Value == null)
            {
                return;
            }

            switch (e.ColumnIndex)
            {
                case 4:
                    string userId = (string)dgvUsers.Rows[e.RowIndex].Cells[2].Value;
                    // Status text is coloured from the cached row state: Success green, Stopped
                    // goldenrod, Failed and Warning red, everything else black. Ids not in the
                    // cache keep the default style.
                    if (GetUserSummaries().ContainsKey(userId))
                    {
                        switch ((MigrationState)GetUserSummaries()[userId].GetStatisticsRow().State)
                        {
                            case MigrationState.Success:
                                e.CellStyle.ForeColor = Color.DarkGreen;
                                break;
                            case MigrationState.Stopped:
                                e.CellStyle.ForeColor = Color.DarkGoldenrod;
                                break;
                            case MigrationState.Failed:
                            case MigrationState.Warning:
                                e.CellStyle.ForeColor = Color.DarkRed;
                                break;
                            default:
                                e.CellStyle.ForeColor = Color.Black;
                                break;
                        }
                    }

                    break;
                case 6:
                case 7:
                    var successCell = (DataGridViewLinkCell)dgvUsers.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    // Selected rows get the highlight text colour so the links stay readable on
                    // the highlight background.
                    successCell.LinkColor = dgvUsers.Rows[e.RowIndex].Selected ? SystemColors.HighlightText : Color.DarkGreen;
                    successCell.ActiveLinkColor = dgvUsers.Rows[e.RowIndex].Selected ? SystemColors.HighlightText : Color.DarkGreen;
                    break;
                case 10:
                case 11:
                    var failureCell = (DataGridViewLinkCell)dgvUsers.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    failureCell.LinkColor = dgvUsers.Rows[e.RowIndex].Selected ? SystemColors.HighlightText : Color.DarkRed;
                    failureCell.ActiveLinkColor = dgvUsers.Rows[e.RowIndex].Selected ? SystemColors.HighlightText : Color.DarkRed;
                    break;
                default:
                    e.CellStyle.SelectionForeColor = SystemColors.HighlightText;
                    e.CellStyle.SelectionBackColor = SystemColors.Highlight;
                    break;
            }
        }
        catch (OutOfMemoryException)
        {
            // An out-of-memory error during formatting leads to a memory flush instead of a log
            // entry; only a failure of the flush itself is logged.
            try
            {
                MemoryUtils.FlushMemory(true);
            }
            catch (Exception exception)
            {
                logger.Warn(exception, "Could not flush memory");
            }
        }
        catch (Exception exception)
        {
            logger.Warn(exception, "Cell formatting failed");
        }
    }

    private void OnGridCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // Supplies values for virtual-mode cells from the cached row of the user id in column 2.
        // Rows at or past the cache count get no value.
        if (e.RowIndex >= GetUserSummaries().Count)
        {
            return;
        }

        try
        {
            string userId = (string)dgvUsers.Rows[e.RowIndex].Cells[2].Value;
            UserStatisticsDataSet.UserStatisticsRow row = GetUserSummaries()[userId].GetStatisticsRow();

            switch (e.ColumnIndex)
            {
                case 0:
                    // Falls back to "Unknown" when the object type does not parse or its label has
                    // no image in the list.
                    string imageKey = "Unknown";
                    UserType userType;
                    if (Enum.TryParse(row.ObjectType, out userType))
                    {
                        imageKey = UserTypeLabels.GetImportLabel(userType, ConfigurationProvider.Data.MigrationPlatform, ConfigurationProvider.Data.MigrationPlatformImport);
                        if (!objectTypeImages.Images.ContainsKey(imageKey))
                        {
                            imageKey = "Unknown";
                        }
                    }

                    e.Value = objectTypeImages.Images[imageKey];
                    break;
                case 1:
                    e.Value = row.UserExportName;
                    break;
                case 2:
                    e.Value = row.UserId;
                    break;
                case 3:
                    // Starts from the queued icon, so Waiting, None and any other state not listed
                    // below show it.
                    Icon icon = iconQueued;
                    switch ((MigrationState)row.State)
                    {
                        case MigrationState.Success:
                            icon = iconCompleted;
                            break;
                        case MigrationState.Stopped:
                            icon = iconStopped;
                            break;
                        case MigrationState.Failed:
                            icon = iconFailed;
                            break;
                        case MigrationState.InProgress:
                            icon = iconRunning;
                            break;
                        case MigrationState.Warning:
                            icon = iconCompletedWithErrors;
                            break;
                    }

                    e.Value = icon;
                    break;
                case 4:
                    e.Value = row.Status;
                    break;
                case 5:
                    e.Value = row.SlaveId;
                    break;
                case 6:
                    e.Value = row.TotalExportSuccess;
                    break;
                case 7:
                    e.Value = row.TotalImportSuccess;
                    break;
                case 8:
                    e.Value = row.TotalExportFailure;
                    break;
                case 9:
                    e.Value = row.TotalImportFailure;
                    break;
            }
        }
        catch (Exception exception)
        {
            // Lookup failures are logged, and the handler leaves the cell without a value.
            logger.Warn(exception, "Cell value lookup failed");
        }
    }

    #endregion

    #region balloon

    public void SetPrimaryStatusText(string text)
    {
        // Setting the primary text always rebuilds the notification, even when the text has not
        // changed.
        primaryStatusText = text;

        UpdateNotification();
    }

    /// <summary>
    /// Joins the two texts with a newline, so "Paused" and "Quota low" show on two lines, while
    /// either text alone is shown by itself.
    /// </summary>
    private void UpdateNotification()
    {
        lock (notificationLock)
        {
            var msg = string.Empty;

            if (!string.IsNullOrEmpty(primaryStatusText))
            {
                msg = primaryStatusText;
            }

            if (!string.IsNullOrEmpty(secondaryStatusText))
            {
                if (string.IsNullOrEmpty(msg))
                {
                    msg = secondaryStatusText;
                }
                else
                {
                    msg = msg + Environment.NewLine + secondaryStatusText;
                }
            }

            lblNotification.SafeUpdateText(msg);

            // The users panel is moved and the notification shown or hidden only when visibility
            // actually changes, so repeated updates never shift the list more than once.
            if (string.IsNullOrEmpty(msg))
            {
                if (pnlNotification.Visible)
                {
                    // MoveUsersPanelUp and MoveUsersPanelDown must stay paired, since each shifts
                    // the list 38 pixels from wherever it currently is.
                    pnlUsers.CallSafeThreadAction(MoveUsersPanelUp);
                    pnlNotification.CallSafeThreadAction(HideNotification);
                }
            }
            else
            {
                if (!pnlNotification.Visible)
                {
                    pnlUsers.CallSafeThreadAction(MoveUsersPanelDown);
                    pnlNotification.CallSafeThreadAction(ShowNotification);
                }
            }
        }
    }

    public void ClearPrimaryStatusText()
    {
        // Clearing only the primary part leaves any secondary text on screen.
        primaryStatusText = string.Empty;

        UpdateNotification();
    }

    public void SetSecondaryStatusText(string text)
    {
        // Skips the update when the new text equals the current one ignoring case, so "Running"
        // followed by "RUNNING" does not refresh.
        if (string.Compare(secondaryStatusText, text, true) != 0)
        {
            secondaryStatusText = text;

            UpdateNotification();
        }
    }

    private void MoveUsersPanelUp()
    {
        // Moves the panel up 38 pixels and grows it by 38, keeping the bottom edge in place; from
        // Y 94 and height 582 it returns to the designer's 56 and 620.
        pnlUsers.Location = new Point(pnlUsers.Location.X, pnlUsers.Location.Y - 38);
        pnlUsers.Height = pnlUsers.Height + 38;
    }

    private void HideNotification()
    {
        pnlNotification.Visible = false;
    }

    private void MoveUsersPanelDown()
    {
        // Moves the panel down 38 pixels and shrinks it by 38 to make room for the notification,
        // keeping the bottom edge fixed; from Y 56 and height 620 it becomes 94 and 582.
        pnlUsers.Location = new Point(pnlUsers.Location.X, pnlUsers.Location.Y + 38);
        pnlUsers.Height = pnlUsers.Height - 38;
    }

    private void ShowNotification()
    {
        pnlNotification.Visible = true;
    }

    #endregion

    #region refresh

    /// <summary>
    /// Refresh the information
    /// </summary>
    public void RefreshGrid()
    {
        dgvUsers.Refresh();
    }

    private void OnGridEnter(object sender, EventArgs e)
    {
        // Entering the grid forces a full repaint.
        RefreshGrid();
    }

    private void InvalidateGrid()
    {
        dgvUsers.Invalidate();
    }

    #endregion

    #region filter

    /// <summary>
    /// Update the table adapter filter table
    /// </summary>
    private void OnFilterClick(object sender, EventArgs e)
    {
        try
        {
            string filter = string.Empty;
            if (!string.IsNullOrEmpty(txtFilter.Text.Trim()))
            {
                // Builds a DataView filter as a prefix match: the text "bob" gives "(UserId LIKE
                // 'bob*')", and single quotes are doubled, so "o'neil" becomes 'o''neil*'.
                filter = filter + "(UserId LIKE '" + txtFilter.Text.Trim().Replace("'", "''") + "*')";
            }

            // Index 0 means no state filter; any other index is used directly as the
            // MigrationState value, so "bob" with index 2 gives "(UserId LIKE 'bob*') and
            // MigrationState = 2".
            if (cmbStateFilter.SelectedIndex > 0)
            {
                if (filter.Length > 0)
                {
                    filter += " and ";
                }

                filter = filter + "MigrationState = " + cmbStateFilter.SelectedIndex;
            }

            if (filter.Length == 0)
            {
                // An empty expression removes the filter instead of setting an empty one.
                bsUserStatistics.RemoveFilter();
            }
            else
            {
                bsUserStatistics.Filter = filter;
            }
        }
        catch (Exception exception)
        {
            showMessage(string.Format("Could not Filter the result table: {0}", exception.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Reset the table filter
    /// </summary>
    private void OnResetFilterClick(object sender, EventArgs e)
    {
        try
        {
            // Index 0 is the same "no state filter" case that OnFilterClick skips.
            cmbStateFilter.SelectedIndex = 0;
            txtFilter.Text = string.Empty;

            bsUserStatistics.RemoveFilter();
        }
        catch (Exception exception)
        {
            showMessage(string.Format("Could not Reset the result table filter: {0}", exception.Message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    #endregion

    #region time to wait

    /// <summary>
    /// Update the time to wait information based on the time passed
    /// </summary>        
    public void ShowElapsedTime(TimeSpan elapsed)
    {
        // With a day or more the text has a day prefix, so 1 day, 2 h, 3 min and 4 s give "1d
        // 02:03:04"; under a day it is "02:03:04". The fallback used on an error drops the days.
        if (elapsed.Days > 0)
        {
            try
            {
                lblDuration.SafeUpdateText(string.Format("{0:D1}d {1:D2}:{2:D2}:{3:D2}", elapsed.Days, elapsed.Hours, elapsed.Minutes, elapsed.Seconds));
            }
            catch (Exception exception)
            {
                logger.Warn(exception, "User Migration Elapsed Time");
                lblDuration.SafeUpdateText(string.Format("{0:D2}:{1:D2}:{2:D2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds));
            }
        }
        else
        {
            lblDuration.SafeUpdateText(string.Format("{0:D2}:{1:D2}:{2:D2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds));
        }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Clear the data tables
    /// </summary>
    public void ClearUsers()
    {
        userStatisticsDataSet.Clear();
    }

    #endregion
}
