using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MaterialSkin.Controls;
using mireza.Common;

/// <summary>
/// Base window of the pre-flight test runners (ExportTestRunner, DriveReadinessForm): a grid with
/// one row per test (description, status, result). Start runs RunTests and then StartScan on a
/// worker thread; the tests add rows (InitTest/AddTestRow) and later set their outcome
/// (SetTest/SetTestResult), which is marshalled onto the UI thread. Stop asks the scan to end
/// by setting scannerStarted, which the scans poll between tests (DriveReadinessForm.scanCancel).
/// </summary>
internal class ScannerBaseForm : MaterialForm
{
    protected readonly Button _viewResultsButton;
    /// <summary>True once Stop (or closing the window) has asked the running tests to end.</summary>
    protected volatile bool scannerStarted;
    /// <summary>True once a test of the current run has failed; the runners stop early on it.</summary>
    protected volatile bool haveErrors;

    private readonly DataGridView grid;
    private readonly Button startButton;
    private readonly Button closeButton;
    private readonly Dictionary<int, DataGridViewRow> rows = new Dictionary<int, DataGridViewRow>();
    private int nextId;
    private Thread worker;
    private bool startOnShow;

    public ScannerBaseForm()
    {
        Text = "Tests";
        ClientSize = new Size(900, 520);
        StartPosition = FormStartPosition.CenterParent;

        grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells
        };
        grid.Columns.Add("Test", "Test");
        grid.Columns.Add("Status", "Status");
        grid.Columns.Add("Result", "Result");
        grid.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        grid.Columns[1].Width = 90;
        grid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        grid.Columns[2].DefaultCellStyle.WrapMode = DataGridViewTriState.True;

        startButton = new Button { Text = "Start", Width = 100 };
        startButton.Click += (s, e) => ToggleScan();
        _viewResultsButton = new Button { Text = "View Results", Width = 110, Visible = false };
        _viewResultsButton.Click += (s, e) => OpenResultsFile();
        closeButton = new Button { Text = "Close", Width = 100, DialogResult = DialogResult.Cancel };

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
        buttons.Controls.Add(closeButton);
        buttons.Controls.Add(startButton);
        buttons.Controls.Add(_viewResultsButton);

        Controls.Add(grid);
        Controls.Add(buttons);
        CancelButton = closeButton;
    }

    /// <summary>Called once when the window is first shown, before any test runs.</summary>
    public virtual void OnSetup()
    {
    }

    /// <summary>The connection tests of the runner; the base has none.</summary>
    public virtual void RunTests()
    {
    }

    /// <summary>The scan of the runner; the base has none.</summary>
    public virtual void StartScan()
    {
    }

    /// <summary>Opens what the scan wrote; the base wrote nothing.</summary>
    public virtual void OpenResultsFile()
    {
    }

    /// <summary>
    /// Whether the tests start as soon as the window is shown (the readiness dialog's "Run scan"
    /// opens the form this way) instead of waiting for Start.
    /// </summary>
    public void SetStartOnShow(bool startWhenShown)
    {
        startOnShow = startWhenShown;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        OnSetup();
        if (startOnShow)
        {
            ToggleScan();
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        scannerStarted = true;
        base.OnFormClosing(e);
    }

    private void ToggleScan()
    {
        if (worker != null && worker.IsAlive)
        {
            // The scans poll this flag between tests and leave.
            scannerStarted = true;
            startButton.Enabled = false;
            return;
        }

        grid.Rows.Clear();
        rows.Clear();
        haveErrors = false;
        scannerStarted = false;
        startButton.Text = "Stop";
        worker = new Thread(() =>
        {
            try
            {
                RunTests();
                if (!scannerStarted)
                {
                    StartScan();
                }
            }
            catch (Exception ex)
            {
                int id = InitTest("Tests stopped", string.Empty, TestStatus.Failed);
                SetTest(id, "Tests stopped", TestStatus.Failed, ex.Message);
            }
            finally
            {
                OnUi(() =>
                {
                    startButton.Text = "Start";
                    startButton.Enabled = true;
                });
            }
        });
        worker.IsBackground = true;
        worker.SetApartmentState(ApartmentState.STA);
        worker.Start();
    }

    /// <summary>Adds a test row and returns its id.</summary>
    protected int InitTest(string description, string details, TestStatus status)
    {
        int id = Interlocked.Increment(ref nextId);
        OnUi(() =>
        {
            int index = grid.Rows.Add(description, status.ToString(), details);
            rows[id] = grid.Rows[index];
            grid.FirstDisplayedScrollingRowIndex = index;
        });
        return id;
    }

    /// <summary>Sets the description, status and result of the test row with the given id.</summary>
    protected void SetTest(int id, string description, TestStatus status, string results)
    {
        if (status == TestStatus.Failed)
        {
            haveErrors = true;
        }

        OnUi(() =>
        {
            DataGridViewRow row;
            if (!rows.TryGetValue(id, out row))
            {
                return;
            }

            row.Cells[0].Value = description;
            row.Cells[1].Value = status.ToString();
            row.Cells[2].Value = results;
        });
    }

    protected int AddTestRow(string description, string text, TestStatus status)
    {
        return InitTest(description, text, status);
    }

    protected void SetTestResult(int row, string description, TestStatus status, string results)
    {
        SetTest(row, description, status, results);
    }

    /// <summary>Runs one test unless the scan was stopped; an exception it throws becomes a failed row.</summary>
    protected void RunTest(Action test)
    {
        if (scannerStarted)
        {
            return;
        }

        try
        {
            test();
        }
        catch (Exception ex)
        {
            haveErrors = true;
            int id = InitTest(test.Method.Name, string.Empty, TestStatus.Failed);
            SetTest(id, test.Method.Name, TestStatus.Failed, ex.Message);
        }
    }

    protected void AddScanTest(Action test)
    {
        RunTest(test);
    }

    /// <summary>A thread that runs the test like RunTest; AddScanTests starts and waits for it.</summary>
    protected Thread CreateScanThread(Action test)
    {
        return new Thread(() => RunTest(test)) { IsBackground = true };
    }

    /// <summary>Runs the threads side by side and returns when all have finished.</summary>
    protected void AddScanTests(Thread[] threads)
    {
        foreach (Thread thread in threads)
        {
            thread.Start();
        }

        foreach (Thread thread in threads)
        {
            thread.Join();
        }
    }

    private void OnUi(Action action)
    {
        if (IsDisposed)
        {
            return;
        }

        if (InvokeRequired)
        {
            Invoke(action);
        }
        else
        {
            action();
        }
    }
}
