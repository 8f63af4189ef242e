/*
 * Runs a fixed sequence of Drive migration readiness checks through a DriveReadinessScanner built
 * from the current configuration, and shows each check as a row in the base scanner form.
 * StartScan creates the scanner and a fresh cancellation source, then hands each check method to
 * the base form in order, with the source and destination data fetches handed over together as two
 * threads. Each check adds a Testing row, calls one scanner method, and then rewrites that row
 * with the returned status and text, or with a failure message if the call throws. A check whose
 * scanner call returns false sets issueFound, which decides whether the view results button
 * appears after PostScan.
 */
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Google;
using mireza.Migration.Google.DriveReadiness;
using PoweredBy.Localization;
using System;
using System.Diagnostics;
using System.Threading;

internal sealed class DriveReadinessForm : ScannerBaseForm
{
    /// <summary>
    /// Created anew by each StartScan and null until the first scan, which is why OpenResultsFile
    /// checks it before use.
    /// </summary>
    private DriveReadinessScanner scanner;

    /// <summary>
    /// Set only by the two data-fetching tasks when they throw. StartScan reads it after both
    /// threads are handed over and stops before the checks that follow.
    /// </summary>
    private bool errorCancel = false;
    /// <summary>
    /// Set to true by any check whose scanner call returns false, and read at the end of StartScan
    /// to decide whether to show the view results button.
    /// </summary>
    private bool issueFound = false;
    /// <summary>
    /// Its token is passed to both data-fetching scanner calls and is signalled by scanCancel.
    /// StartScan disposes the previous source before replacing it.
    /// </summary>
    private CancellationTokenSource ctScan;

    public DriveReadinessForm()
    {
        this.Text = "Drive Readiness Report";
        _viewResultsButton.Click += viewButton_Click;
    }

    /// <summary>
    /// When the base form's scannerStarted flag is set, this signals ctScan and returns true, so
    /// StartScan returns before adding its next test. Otherwise it returns false and changes
    /// nothing.
    /// </summary>
    private bool scanCancel()
    {
        if (scannerStarted)
        {
            ctScan.Cancel();
            return true;
        }
        return false;
    }

    public override void OpenResultsFile()
    {
        if (this.scanner != null)
        {
            // Opens ResultsPath in Windows Explorer; nothing happens if no scan has created the
            // scanner yet.
            Process.Start("explorer.exe", scanner.ResultsPath);
        }
    }

    public override void StartScan()
    {
        this.scanner = new DriveReadinessScanner(ConfigurationProvider.Data);
        // Init runs before any check is added, because every check method reads from this scanner.
        scanner.Init();
        ctScan?.Dispose();
        ctScan = new CancellationTokenSource();
        // Reset here so that a fetch failure from an earlier scan does not stop this one.
        this.errorCancel = false;
        _viewResultsButton.Visible = false;
        AddScanTest(ScannerGoogleSettings);
        AddScanTest(ScannerExternalShareSource);
        if (scanCancel()) { return; }
        AddScanTest(ScannerExternalShareDestination);
        if (scanCancel()) { return; }
        // Source and destination data are fetched on separate threads created by the base form. A
        // failure in either fetch sets errorCancel, which ends the scan here before the checks
        // that follow.
        AddScanTests(new Thread[] { CreateScanThread(ScannerGettingSourceTask), CreateScanThread(ScannerGettingDestinationTask) });
        if (this.errorCancel || scanCancel()) { return; }
        AddScanTest(ScannerCheckReplacementsFile);
        if (scanCancel()) { return; }
        AddScanTest(ScannerCheckDoubleMigration);
        if (scanCancel()) { return; }
        AddScanTest(ScannerCheckUserList);
        if (scanCancel()) { return; }
        AddScanTest(ScannerCheckListedUsers);
        if (scanCancel()) { return; }
        AddScanTest(ScannerCheckAllMigrationUsers);
        if (scanCancel()) { return; }
        AddScanTest(ScannerCheckAllMigrationGroups);
        if (scanCancel()) { return; }
        AddScanTest(ScannerCheckMigrationGroupMembers);
        // PostScan runs only when every step was reached. Any early return above skips it and
        // leaves the view results button hidden.
        scanner.PostScan();
        if (this.issueFound) { _viewResultsButton.Visible = true; }
    }

    void viewButton_Click(object sender, EventArgs e)
    {
    }

    private void ScannerExternalShareSource()
    {
        ScannerExternalShareOptions(true);
    }

    private void ScannerExternalShareDestination()
    {
        ScannerExternalShareOptions(false);
    }

    /// <summary>
    /// Shared by the source and destination steps. isSource selects both the side the scanner
    /// checks and the word inserted into the row description.
    /// </summary>
    private void ScannerExternalShareOptions(bool isSource)
    {
        string description = string.Format(DriveReadinessTests.ExternalSharing_Testing,
            (isSource ? "source" : "destination"));

        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            // A false return marks an issue, but the row still shows whatever status the scanner
            // chose.
            if (!scanner.CheckDriveSharing(isSource, out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            // Any exception becomes a Failed row showing its message. Unlike the fetch tasks, this
            // does not set errorCancel, so the scan goes on.
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    private void ScannerGettingSourceTask()
    {
        string description = DriveReadinessTests.Text_GettingSourceData;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            // The row first shows a start message, is then overwritten by each progress callback,
            // and finally shows Success with the scanner's summary text.
            SetTestResult(TestRow, description, TestStatus.Info, DriveReadinessTests.Text_GettingSourceData_Start);
            string results;
            // The callback's status argument is ignored; only the three counts are forwarded to
            // the row.
            scanner.GetExportDomainItems(new UsersObtainedHandler((status, users, groups, memberships) =>
            {
                OnScannerGetDataProgress(TestRow, users, groups, memberships, description, "source");
            }), ctScan.Token, out results);

            //Set To Complete and print Results
            SetTestResult(TestRow, description, TestStatus.Success, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
            // Tells StartScan to stop once both fetch threads have been handed over.
            this.errorCancel = true;
        }
    }

    private void ScannerGettingDestinationTask()
    {
        string description = DriveReadinessTests.Text_GettingDestinationData;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            SetTestResult(TestRow, description, TestStatus.Info, DriveReadinessTests.Text_GettingDestinationData_Start);
            string results;

            scanner.GetImportDomainItems(new UsersObtainedHandler((status, users, groups, memberships) =>
            {
                OnScannerGetDataProgress(TestRow, users, groups, memberships, description, "destination");
            }), ctScan.Token, out results);

            //Set To Complete and print Results
            SetTestResult(TestRow, description, TestStatus.Success, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
            // As with the source task, a failure here also ends the scan.
            this.errorCancel = true;
        }
    }

    /// <summary>
    /// A count of -1 means that kind was not reported in this callback, and the first count that is
    /// not -1 wins, checked in the order users, groups, memberships. For example, users -1, groups
    /// 12 and memberships 40 shows only the group progress text with 12 and the server word. If all
    /// three are -1, the row is left unchanged.
    /// </summary>
    private void OnScannerGetDataProgress(int testRow, long users, long groups, long memberShips, string description, string server)
    {
        if (users != -1)
        {
            SetTestResult(testRow, description, TestStatus.Info, string.Format(DriveReadinessTests.DataUsers_Progress, users, server));
        }
        else if (groups != -1)
        {
            SetTestResult(testRow, description, TestStatus.Info, string.Format(DriveReadinessTests.DataGroups_Progress, groups, server));
        }
        else if (memberShips != -1)
        {
            SetTestResult(testRow, description, TestStatus.Info, string.Format(DriveReadinessTests.DataGroupMembers_Progress, memberShips, server));
        }
    }

    private void ScannerCheckUserList()
    {
        string description = DriveReadinessTests.Text_CheckingUserList;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            if (!scanner.CheckUserList(out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    private void ScannerCheckDoubleMigration()
    {
        string description = DriveReadinessTests.Text_CheckingSameUserMigration;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            if (!scanner.CheckSameUserMigration(out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    private void ScannerCheckListedUsers()
    {
        string description = DriveReadinessTests.Text_CheckingUserListExtras;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            if (!scanner.CheckExtraUserListEntries(out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }
    private void ScannerCheckAllMigrationUsers()
    {
        string description = DriveReadinessTests.Text_CheckingUsers;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            if (!scanner.CheckUsers(out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    private void ScannerCheckAllMigrationGroups()
    {
        string description = DriveReadinessTests.Text_CheckingGroups;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            if (!scanner.CheckGroups(out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    private void ScannerCheckMigrationGroupMembers()
    {
        string description = DriveReadinessTests.Text_CheckingGroupMembers;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            if (!scanner.CheckGroupMembership(out results, out status)) { this.issueFound = true; }
            SetTestResult(TestRow, description, status, results);
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    private void ScannerCheckReplacementsFile()
    {
        // With no domain replacements file configured, the step is skipped entirely and adds no
        // row.
        if (string.IsNullOrEmpty(ConfigurationProvider.Data.DomainReplacementsFile)) { return; }

        string description = DriveReadinessTests.Text_CheckingAddressReplacements;
        int TestRow = AddTestRow(description, DriveReadinessTests.Text_Testing, TestStatus.Info);

        try
        {
            string results;
            TestStatus status;
            // Both branches write the same row; only a false result also marks an issue.
            if (!scanner.CheckDomainReplacements(out results, out status))
            {
                this.issueFound = true;
                SetTestResult(TestRow, description, status, results);
            }
            else
            {
                SetTestResult(TestRow, description, status, results);
            }
        }
        catch (Exception errResponse)
        {
            SetTestResult(TestRow, description, TestStatus.Failed, string.Format(DriveReadinessTests.TestFailed, errResponse.Message));
        }
    }

    /// <summary>
    /// Reports configuration settings as rows, where each scanner call supplies the row's result
    /// text and status. No try/catch surrounds these calls.
    /// </summary>
    private void ScannerGoogleSettings()
    {
        string itemType; TestStatus status;

        //Check if all Drive Items should be migrated
        scanner.CheckGoogleMigrateAllDriveItems(out itemType, out status);
        AddTestRow(DriveReadinessTests.Text_SettingAllDriveItems, itemType, status);

        //Check if all Drive Items settings are conflicted
        scanner.CheckConflictedMigrationSettings(out itemType, out status);
        // status is reused here. After this call it holds the conflict result, which decides
        // whether the next two settings rows are added at all.
        AddTestRow(DriveReadinessTests.Text_CheckingConflictedSettings, itemType, status);

        //If the Conflict Setting passed, check other settings
        if (status == TestStatus.Success)
        {
            //Check if other user's Drive Items should be migrated
            scanner.CheckGoogleMigrateItemsFromListedUsers(out itemType, out status);
            AddTestRow(DriveReadinessTests.Text_SettingListedUsers, itemType, status);

            //Check if all shared folder content should be migrated
            scanner.CheckGoogleMigrateNonOwnedFolderContents(out itemType, out status);
            AddTestRow(DriveReadinessTests.Text_SettingAllFolderContents, itemType, status);
        }

        //Check if AlternateUser Ownership logic should happen all the time
        scanner.CheckImportGoogleAllowAlternateUser(out itemType, out status);
        AddTestRow(DriveReadinessTests.Text_SettingAllowAlternateOwnership, itemType, status);

        //Check if Delta Drive Migration should happen
        scanner.CheckDocumentsEnableDeltaDriveMigration(out itemType, out status);
        AddTestRow(DriveReadinessTests.Text_SettingDeltaMigration, itemType, status);
    }
}
