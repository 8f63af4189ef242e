using System;

internal sealed class ExportTestRunner : ScannerBaseForm
{
    private bool groupWiseDomainPasswordTestSuccess;
    private readonly mireza.Migration.Core.MigrationPlatformExport exportPlatform;

    private string groupwiseDomainTreeErrorMessage = string.Empty;

    public ExportTestRunner(mireza.Migration.Core.MigrationPlatformExport exportPlatform)
    {
        this.exportPlatform = exportPlatform;
    }

    public override void OnSetup()
    {
    }

    public override void RunTests()
    {
        // The database and Redis checks run only for multi-server migrations. Single-server runs
        // go straight to the licence check.
        if (mireza.Common.UI.ConfigurationProvider.Data.MultiServerMigration)
        {
            RunTest(RunDatabaseCreation);
            RunTest(() =>
            {
                var testProxyId = InitTest("Testing Redis connection to " + "\"machine:port\"",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    var redisConnection = mireza.Migration.Core.RedisConnectionHelper.GetConnection(
                        mireza.Common.UI.ConfigurationProvider.Data, "Redis ConnectionTest");
                    // IsConnected can be false without an exception being thrown, so both this
                    // branch and the catch report an error.
                    if (redisConnection.IsConnected)
                    {
                        SetTest(testProxyId, "Testing Redis connection to " + "\"machine:port\"",
                            mireza.Common.TestStatus.Success, "Connected to Redis.");
                    }
                    else
                    {
                        SetTest(testProxyId, "Testing Redis connection to " + "\"machine:port\"",
                            mireza.Common.TestStatus.Failed, "Could not connect to Redis");
                    }
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, "Testing Redis connection to " + "\"machine:port\"",
                        mireza.Common.TestStatus.Failed, "Could not connect to Redis. Error: " + ex.Message);
                }
            });
        }

        RunTest(RunLicenceCheck);

        // A failing database, Redis or licence check stops the run before any source or target
        // platform is contacted.
        if (haveErrors)
        {
            return;
        }

        // All four GroupWise variants share the extended API check and the security tests. The
        // extended check is skipped when users come from the system address book.
        if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GroupWise65 ||
            exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GroupWise2014 ||
            exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GroupWise80 ||
            exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GroupWise70)
        {
            // Call the groupwise API
            if (!mireza.Common.UI.ConfigurationProvider.Data.GroupWiseUsersFromSystemAddressBook)
            {
                RunCheckGroupWiseExtended();
            }

            // Skipping the security tests here relies on haveErrors. RunCheckGroupWiseExtended
            // reports its own failure as Advice, not Error.
            if (haveErrors)
            {
                return;
            }

            RunTest(RunGroupWiseSecurityTests);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GroupWise)
        {
            RunTest(RunCheckGroupWise);
            if (haveErrors)
            {
                return;
            }

            RunTest(RunGroupWiseSecurityTests);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.Scalix)
        {
            RunTest(RunCheckScalix);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.Zimbra)
        {
            // The three Zimbra stages depend on each other. A failed admin or SOAP stage returns
            // out of the lambda, so the later stages never get a status row.
            RunTest(() =>
            {
                var testProxyId = InitTest("Test Admin Authentication",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    mireza.Migration.Zimbra.ZimbraUserExporter.TestAdminConnection(
                        mireza.Common.UI.ConfigurationProvider.Data);
                    SetTest(testProxyId, "Test Admin Authentication",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    var errorMsg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        // Adds the inner exception's message on a second line, because the outer
                        // message alone often hides the underlying cause.
                        errorMsg = errorMsg + "\r\n" + ex.InnerException.Message;
                    }

                    SetTest(testProxyId, "Test Admin Authentication",
                        mireza.Common.TestStatus.Failed, $"Failed: {errorMsg}");
                    return;
                }

                try
                {
                    testProxyId = InitTest("Test SOAP API Authentication",
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                    mireza.Migration.Zimbra.ZimbraUserExporter.TestDelegatedSOAPConnection(
                        mireza.Common.UI.ConfigurationProvider.Data);
                    SetTest(testProxyId, "Test SOAP API Authentication",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    var errorMsg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        errorMsg = errorMsg + "\r\n" + ex.InnerException.Message;
                    }

                    SetTest(testProxyId, "Test SOAP API Authentication",
                        mireza.Common.TestStatus.Failed, $"Failed: {errorMsg}");
                    return;
                }

                try
                {
                    testProxyId = InitTest("Test REST API Authentication",
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                    mireza.Migration.Zimbra.ZimbraUserExporter.TestDelegatedRESTConnection(
                        mireza.Common.UI.ConfigurationProvider.Data);
                    SetTest(testProxyId, "Test REST API Authentication",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    var errorMsg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        errorMsg = errorMsg + "\r\n" + ex.InnerException.Message;
                    }

                    SetTest(testProxyId, "Test REST API Authentication",
                        mireza.Common.TestStatus.Failed, $"Failed: {errorMsg}");
                }
            });

            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GoogleAppsMigration)
        {
            // Call the googles API
            RunTest(TestGoogleExportApiConnections);
            if (haveErrors)
            {
                return;
            }
        }
        else if (mireza.Migration.Core.PlatformVersionHelper.IsExchangeWSExportPlatform(exportPlatform))
        {
            RunTest(() =>
            {
                var testProxyId = InitTest($"Initialize connection to Exchange Web Services (EWS)",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                // Declared outside the try so the binding and document tests below can use the
                // exporter. Those later tests run only after construction and Init have succeeded.
                mireza.Migration.ExchangeWS.ExchangeWsUserExporter exporter = null;

                try
                {
                    exporter = new mireza.Migration.ExchangeWS.ExchangeWsUserExporter(
                        mireza.Common.UI.ConfigurationProvider.Data);
                    // The test user's sign-in uses the admin password, not a password of its own.
                    var serviceResolverArgs =
                        new mireza.Migration.ExchangeWS.ServiceResolver.ExchangeServiceResolverArgs
                        {
                            UserId = "testUser1",
                            AdminEmail = mireza.Common.UI.ConfigurationProvider.Data
                                .ExchangeWsAdminNameExport,
                            AdminPassword = mireza.Common.UI.ConfigurationProvider.Data
                                .ExchangeWsAdminPasswordExport,
                            UserEmail = mireza.Common.AsUserEmailHelper.ImportExportAsEmailAddress(
                                mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsTestUserNameExport,
                                mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsDomainNameExport,
                                false),
                            UserPassword = mireza.Common.UI.ConfigurationProvider.Data
                                .ExchangeWsAdminPasswordExport
                        };
                    exporter.Init(serviceResolverArgs, false);

                    SetTest(testProxyId, "Initialize connection to Exchange Web Services (EWS)",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, "Initialize connection to Exchange Web Services (EWS)",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                    // Returning here stops the later steps from calling methods on an exporter
                    // that was never initialised.
                    return;
                }

                testProxyId = InitTest($"Test Binding to Exchange Web Services (EWS)",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                // A binding failure does not stop the document and Graph tests. Each later step
                // reports its own outcome.
                try
                {
                    exporter.TestConnection();

                    SetTest(testProxyId, "Test Binding to Exchange Web Services (EWS)",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, "Test Binding to Exchange Web Services (EWS)",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }

                testProxyId = InitTest($"Test Document Access with Exchange Web Services (EWS)",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);

                try
                {
                    exporter.InitDocumentExporter(
                        new mireza.Migration.Core.UserConfiguration
                        {
                            ProcessDocuments = true,
                            ExportObjectType = mireza.Migration.Core.UserType.User
                        },
                        mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsTestUserNameExport, true);

                    SetTest(testProxyId, "Test Document Access with Exchange Web Services (EWS)",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, "Test Document Access with Exchange Web Services (EWS)",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }

                // The rehydrator availability test runs only when an archive URI is configured.
                if (!String.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data
                        .ExchangeWsArchive2AnywhereUri))
                {
                    RunArchive2AnywhereTests(
                        mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsArchive2AnywhereUri);
                }

                // The Graph test needs both a client id and a client secret. If either one is
                // empty, the test is not shown at all.
                if (!String.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data
                        .MicrosoftGraphClientIdExport) &&
                    !String.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data
                        .MicrosoftGraphClientSecretExport))
                {
                    testProxyId = InitTest($"Test Connection with Microsoft Graph",
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                    try
                    {
                        var exporterMicrosoftGraph =
                            new mireza.Migration.SharePoint.O365Group.O365GroupExporterHelper(
                                mireza.Common.UI.ConfigurationProvider.Data);
                        exporterMicrosoftGraph.TestConnectionGetGroupDetails(
                            mireza.Common.UI.ConfigurationProvider.Data.Office365GroupEmailExport);

                        SetTest(testProxyId, "Test Connection with Microsoft Graph",
                            mireza.Common.TestStatus.Success, Strings.Successful);
                    }
                    catch (Exception ex)
                    {
                        SetTest(testProxyId, "Test Connection with Microsoft Graph",
                            mireza.Common.TestStatus.Failed,
                            Strings.FailedWithErrorPrefix + ex.Message + ".");
                    }
                }
            });
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.LotusNotes)
        {
            RunTest(() =>
            {
                var testProxyId = InitTest(
                    "Initializing connection to Notes server via Notes C API",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    mireza.Migration.Notes.NotesNativeHelper.InitNotesNative(
                        mireza.Common.UI.ConfigurationProvider.Data,
                        mireza.Common.UI.ConfigurationProvider.Data.NotesAdminUsername,
                        mireza.Common.UI.ConfigurationProvider.Data.NotesAdminPassword);
                    SetTest(testProxyId,
                        "Initializing connection to Notes server via Notes C API",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId,
                        "Initializing connection to Notes server via Notes C API",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }

                testProxyId =
                    InitTest("Verifying access to Notes mail database",
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    var testExporter =
                        new mireza.Migration.Notes.NotesUserExporter(
                            mireza.Common.UI.ConfigurationProvider.Data);
                    testExporter.TestConnection();
                    SetTest(testProxyId,
                        "Verifying access to Notes mail database",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId,
                        "Verifying access to Notes mail database",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }
            });

            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.Imap)
        {
            // Call the imap API
            RunTest(() =>
            {
                var testProxyId = InitTest($"Testing IMAP Connection",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    var testExporter =
                        new mireza.Migration.Imap.ImapUserExporter(
                            mireza.Common.UI.ConfigurationProvider.Data);
                    testExporter.TestConnection();
                    SetTest(testProxyId, $"Testing IMAP Connection",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, $"Testing IMAP Connection",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }
            });

            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.Dropbox)
        {
            RunTest(RunCheckDropboxExport);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.Box)
        {
            RunTest(RunCheckBox);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.Pst)
        {
            RunTest(RunPstArchiveTests);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.ConsumerGmail)
        {
            // Call the imap API
            RunTest(() =>
            {
                var testProxyId = InitTest($"Testing Gmail IMAP Connection",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    var testExporter =
                        new mireza.Migration.Google.GoogleUserExporter(
                            mireza.Common.UI.ConfigurationProvider.Data);
                    testExporter.TestConsumerImapConnection();
                    SetTest(testProxyId, $"Testing Gmail IMAP Connection",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, $"Testing Gmail IMAP Connection",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }
            });

            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.FileSystem)
        {
            // Call the imap API
            RunTest(() =>
            {
                var testProxyId = InitTest($"Testing PST Connection",
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    var testExporter =
                        new mireza.Migration.Imap.ImapUserExporter(
                            mireza.Common.UI.ConfigurationProvider.Data);
                    testExporter.TestConnection();
                    SetTest(testProxyId, $"Testing PST Connection",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, $"Testing PST Connection",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }
            });

            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.MailArchive)
        {
            RunTest(RunCheckImapArchive);
            if (haveErrors)
            {
                return;
            }
        }
        else if (exportPlatform == mireza.Migration.Core.MigrationPlatformExport.GoogleVault)
        {
            RunTest(() =>
            {
                var testProxyId =
                    InitTest("Test Vault API connection", Strings.ConfigureExport,
                        mireza.Common.TestStatus.Progress);
                try
                {
                    var exporter =
                        new mireza.Migration.Google.GoogleVaultUserExporter(
                            mireza.Common.UI.ConfigurationProvider.Data);
                    exporter.TestConnection();

                    SetTest(testProxyId, "Test Vault API connection",
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testProxyId, "Test Vault API connection",
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
                }
            });
            if (haveErrors)
            {
                return;
            }
        }
        else if (mireza.Migration.Core.Configuration.IsSharePointOnPremise(exportPlatform))
        {
            RunTest(() =>
            {
                var exporter =
                    new mireza.Migration.SharePoint.SharePointOnPremiseUserExporter(
                        mireza.Common.UI.ConfigurationProvider.Data);

                // Despite its name, this variable holds the admin account name. Any domain prefix
                // is stripped, so "CORP\admin" becomes "admin".
                var spAdminPassword = mireza.Common.UI.ConfigurationProvider.Data
                    .SharePointOnPremiseAdminNameExport;
                var index = spAdminPassword.LastIndexOf('\\');
                if (index != -1)
                {
                    spAdminPassword = spAdminPassword.Substring(index + 1);
                }

                // The on-premise admin service, built from the configuration (export side): its
                // resolver reads the admin account from the configuration itself.
                var admin = (mireza.Migration.SharePoint.SharePointOnPremiseAdminService)new mireza.Migration.SharePoint.OneDriveSharePointObjectFactory(
                    new mireza.Migration.SharePoint.Common.ConfigurationResolver(mireza.Common.UI.ConfigurationProvider.Data, true, true)).CreateOneDriveAdminService();

                // A format string. Each step's label is filled into {0}.
                var spTestName = "SharePoint On-Premise: {0}";
                var mySiteTestFailed = false;
                var spteamSiteTestFailed = false;
                var testProxyId = InitTest(
                    string.Format(spTestName, "Get Test SharePoint server version from My Document Library"),
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                try
                {
                    admin.GetSharePointVersion(mireza.Common.UI.ConfigurationProvider.Data
                        .SharePointOnPremiseMySiteUrlExport);
                    SetTest(testProxyId,
                        string.Format(spTestName, "Get Test SharePoint server version from My Document Library"),
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    // These flags make each later access test depend on the matching version
                    // check. A failed My Site check skips the OneDrive test, and a failed team
                    // site check skips the document tests.
                    mySiteTestFailed = true;
                    SetTest(testProxyId,
                        string.Format(spTestName, "Get Test SharePoint server version from My Document Library"),
                        mireza.Common.TestStatus.Failed,
                        Strings.FailedWithErrorPrefix + ex.Message);
                }

                try
                {
                    testProxyId = InitTest(string.Format(spTestName, "Get Team Site SharePoint server version"),
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                    var teamSiteUrlTest = admin.GetTeamSiteUrlTest();
                    admin.GetSharePointVersion(teamSiteUrlTest);
                    SetTest(testProxyId, string.Format(spTestName, "Get Team Site SharePoint server version"),
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    spteamSiteTestFailed = true;
                    SetTest(testProxyId, string.Format(spTestName, "Get Team Site SharePoint server version"),
                        mireza.Common.TestStatus.Failed,
                        Strings.FailedWithErrorPrefix + ex.Message);
                }

                // The admin service is disposed once both version checks are done. It is not used
                // after this point.
                (admin as IDisposable)?.Dispose();

                if (!mySiteTestFailed)
                {
                    try
                    {
                        testProxyId = InitTest(
                            string.Format(spTestName, "Test OneDrive Access with SharePoint Web Service"),
                            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                        var userConfig = new mireza.Migration.Core.UserConfiguration
                        {
                            ExportName = mireza.Common.UI.ConfigurationProvider.Data
                                .SharePointOnPremiseTestUserNameExport,
                            ImportName = mireza.Common.UI.ConfigurationProvider.Data
                                .SharePointOnPremiseTestUserNameExport,
                        };
                        exporter.InitDocumentExporter(userConfig, false);
                        SetTest(testProxyId,
                            string.Format(spTestName, "Test OneDrive Access with SharePoint Web Service"),
                            mireza.Common.TestStatus.Success, Strings.Successful);
                    }
                    catch (Exception ex)
                    {
                        SetTest(testProxyId,
                            string.Format(spTestName, "Test OneDrive Access with SharePoint Web Service"),
                            mireza.Common.TestStatus.Failed,
                            Strings.FailedWithErrorPrefix + ex.Message);
                    }
                }

                if (!spteamSiteTestFailed)
                {
                    try
                    {
                        testProxyId = InitTest(
                            string.Format(spTestName, "Test Document Access with SharePoint Web Service"),
                            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                        // PrepareReadTestContent supplies the file name and export options. The
                        // read test below uses them, and it is nested so that it runs only after
                        // the document exporter has initialised.
                        exporter.PrepareReadTestContent(out var testFileName,
                            out var spExportOptions, out _);
                        exporter.InitDocumentExporter(spExportOptions, true);
                        SetTest(testProxyId,
                            string.Format(spTestName, "Test Document Access with SharePoint Web Service"),
                            mireza.Common.TestStatus.Success, Strings.Successful);

                        try
                        {
                            testProxyId = InitTest(
                                string.Format(spTestName, "Test read content with SharePoint Web Service"),
                                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                            // The read test is passed the prepared library title.
                            exporter.TestReadContent(testFileName);
                            SetTest(testProxyId,
                                string.Format(spTestName, "Test read content with SharePoint Web Service"),
                                mireza.Common.TestStatus.Success, Strings.Successful);
                        }
                        catch (Exception ex)
                        {
                            SetTest(testProxyId,
                                string.Format(spTestName, "Test read content with SharePoint Web Service"),
                                mireza.Common.TestStatus.Failed,
                                Strings.FailedWithErrorPrefix + ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        SetTest(testProxyId,
                            string.Format(spTestName, "Test Document Access with SharePoint Web Service"),
                            mireza.Common.TestStatus.Failed,
                            Strings.FailedWithErrorPrefix + ex.Message);
                    }
                }
            });

            if (haveErrors)
            {
                return;
            }
        }

        // Target-side checks come last and run only if no source-side failure returned early.
        // Targets not listed here get no target checks.
        switch (mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatformImport)
        {
            case mireza.Migration.Core.MigrationPlatformImport.GooglePlatform:
            case mireza.Migration.Core.MigrationPlatformImport.GoogleApps:
                // Call the googles API
                RunTest(() => RunCheckGmail());
                break;
            case mireza.Migration.Core.MigrationPlatformImport.Dropbox:
                // Call the dropbox API
                RunTest(RunCheckDropbox);
                break;
            default:
                // Under the default case, only Exchange Web Services targets have their own tests.
                if (mireza.Common.UI.ConfigurationProvider.Data.IsExchangeWsImport())
                {
                    RunTest(RunExchangeWsImportTests);
                }

                break;
        }
    }

    /// <summary>
    /// Maps each licence state to one status row. A state not listed in the switch leaves the row
    /// showing Testing.
    /// </summary>
    private void RunLicenceCheck()
    {
        var testId = InitTest("Licence", Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        var licenseChecker = new mireza.Migration.Core.ServerLicenseVerifier(new mireza.Common.MemoryCacheProvider());
        var licenseKey = mireza.Migration.Core.RegistryHelper.GetLicenseKey();
        try
        {
            switch (licenseChecker.GetLicenseState(licenseKey,
                        mireza.Common.UI.ConfigurationProvider.Data.LicenseDomain,
                        mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatform,
                        mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatformImport))
            {
                // A missing key is reported as Advice, not Error, so the product can still be
                // tested in trial mode.
                case mireza.Migration.Core.LicenseState.Demo:
                    SetTest(testId, "Licence", mireza.Common.TestStatus.Warning,
                        "No license key specified - product will be run in trial mode and will stop running after number of days configured in obtemex.config.");
                    break;
                case mireza.Migration.Core.LicenseState.Expired:
                    SetTest(testId, "Licence", mireza.Common.TestStatus.Failed,
                        "License expired. Please obtain a new key from support.");
                    break;
                case mireza.Migration.Core.LicenseState.InvalidDomain:
                    SetTest(testId, "Licence", mireza.Common.TestStatus.Failed,
                        "Product Domain is not valid for this license.");
                    break;
                case mireza.Migration.Core.LicenseState.InvalidVersion:
                    SetTest(testId, "Licence", mireza.Common.TestStatus.Failed,
                        "License is not valid.");
                    break;
                case mireza.Migration.Core.LicenseState.InvalidPlatform:
                    SetTest(testId, "Licence", mireza.Common.TestStatus.Failed,
                        "License does not cover export platform.");
                    break;
                case mireza.Migration.Core.LicenseState.Valid:
                    SetTest(testId, "Licence", mireza.Common.TestStatus.Success, "License is valid.");
                    break;
            }
        }
        catch (Exception ex)
        {
            SetTest(testId, "Licence", mireza.Common.TestStatus.Failed, "Error verifying product license. Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Each read-access test runs even if an earlier one failed. Only a failed application setup
    /// stops the sequence.
    /// </summary>
    private void TestGoogleExportApiConnections()
    {
        var sourceExporter =
            new mireza.Migration.Google.GoogleUserExporter(mireza.Common.UI.ConfigurationProvider.Data);
        var testName = "Testing Gmail REST Connections - {0}";
        RunSubTests(testName);

        var testId = InitTest(string.Format(testName, "Create Application"),
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            sourceExporter.InitTests();
            SetTest(testId, string.Format(testName, "Create Application"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Create Application"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            // Every later service call needs the application set up by InitTests, so there is no
            // point continuing after it fails.
            return;
        }

        switch (mireza.Common.UI.ConfigurationProvider.Data.GoogleExportEmailApi)
        {
            case mireza.Migration.Core.GoogleExportEmailApi.Imap:
                // IMAP
                try
                {
                    testId = InitTest(string.Format(testName, "IMAP Connection"),
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                    sourceExporter.TestImapConnection();
                    SetTest(testId, string.Format(testName, "IMAP Connection"),
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testId, string.Format(testName, "IMAP Connection"),
                        mireza.Common.TestStatus.Failed,
                        Strings.FailedWithErrorPrefix + ex.Message + " Please check your configuration and Gmail Imap settings. You can check your Imap settings on the Web (according this APP \"General Instructions about GOOGLE Sources\").");
                }

                break;
            case mireza.Migration.Core.GoogleExportEmailApi.GMailAPI:
                try
                {
                    testId = InitTest(string.Format(testName, "Verify Role Assignment"),
                        Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                    sourceExporter.TestEmailGMailApi(
                        mireza.Common.UI.ConfigurationProvider.Data.GoogleExportAdminName, true);
                    SetTest(testId, string.Format(testName, "Verify Role Assignment"),
                        mireza.Common.TestStatus.Success, Strings.Successful);
                }
                catch (Exception ex)
                {
                    SetTest(testId, string.Format(testName, "Verify Role Assignment"),
                        mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
                }

                break;
            default:
                // Any email API setting other than IMAP or the Gmail API aborts the whole test
                // with an exception instead of a status row.
                throw new ArgumentOutOfRangeException();
        }


        try
        {
            testId = InitTest(string.Format(testName, "User Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestUserService();
            SetTest(testId, string.Format(testName, "User Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "User Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testId = InitTest(string.Format(testName, "Group Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestGroupService();
            SetTest(testId, string.Format(testName, "Group Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Group Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testId = InitTest(string.Format(testName, "Calendar Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestCalendarService(true);
            SetTest(testId, string.Format(testName, "Calendar Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Calendar Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testId = InitTest(string.Format(testName, "Contacts Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestContactsService();
            SetTest(testId, string.Format(testName, "Contacts Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            // Contacts failures are passed through TryGetErrorDescription, which may turn the raw
            // message into a more readable description.
            var errMsg = mireza.Migration.Google.GDataErrorMessage.TryGetErrorDescription(ex.Message);
            SetTest(testId, string.Format(testName, "Contacts Read Access"),
                mireza.Common.TestStatus.Failed,
                Strings.FailedWithErrorPrefix + errMsg +
                " Please check your Contacts Imap settings in Gmail: https://contacts.google.com/syncsettings?hlor=en");
        }

        try
        {
            testId = InitTest(string.Format(testName, "Drive Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestDriveService(true);
            SetTest(testId, string.Format(testName, "Drive Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Drive Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testId = InitTest(string.Format(testName, "Sites Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            throw new NotSupportedException("The classic Google Sites API is no longer offered: sites cannot be read."); // was sourceExporter.TestSitesService()
            SetTest(testId, string.Format(testName, "Sites Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            // The "InvalidSitesDomain" message, compared ignoring case, is downgraded to Advice.
            // Any other Sites failure stays an Error.
            if ("InvalidSitesDomain".Equals(ex.Message, StringComparison.InvariantCultureIgnoreCase))
            {
                SetTest(testId, string.Format(testName, "Sites Read Access"),
                    mireza.Common.TestStatus.Warning, Strings.UserDoesNoteHaveAccessToSites);
            }
            else
            {
                var errMsg = mireza.Migration.Google.GDataErrorMessage.TryGetErrorDescription(ex.Message);
                SetTest(testId, string.Format(testName, "Sites Read Access"),
                    mireza.Common.TestStatus.Failed,
                    Strings.FailedWithErrorPrefix + errMsg +
                    " Please check your Contacts Imap settings in Gmail: https://contacts.google.com/syncsettings?hlor=en");
            }
        }

        try
        {
            testId = InitTest(string.Format(testName, "Tasks Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestTasksService(true);
            SetTest(testId, string.Format(testName, "Tasks Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Tasks Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testId = InitTest(string.Format(testName, "Account Settings Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestSettingsService();
            SetTest(testId, string.Format(testName, "Account Settings Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Account Settings Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message +
                                                         " Please check your account status, ensure you can access https://apps-apis.google.com/a/feeds/emailsettings/2.0/<yourdomain>/my_username");
        }

        try
        {
            testId = InitTest(string.Format(testName, "Resource Calendar Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            sourceExporter.TestResourceCalendarService(
                mireza.Common.UI.ConfigurationProvider.Data.GoogleExportAdminName, true);
            SetTest(testId, string.Format(testName, "Resource Calendar Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testId, string.Format(testName, "Resource Calendar Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message +
                                                         " Please check your account status, ensure you can access https://apps-apis.google.com/a/feeds/emailsettings/2.0/<yourdomain>/my_username");
        }
    }

    /// <summary>
    /// Without a configured archive URI, a PST source gets no tests at all.
    /// </summary>
    private void RunPstArchiveTests()
    {
        if (!string.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data.PstArchive2AnywhereUri))
        {
            RunArchive2AnywhereTests(mireza.Common.UI.ConfigurationProvider.Data.PstArchive2AnywhereUri);
        }
    }

    /// <summary>
    /// Mirrors the export-side EWS checks, using the target's admin credentials. As on the export
    /// side, the admin password is also passed for the test user.
    /// </summary>
    private void RunExchangeWsImportTests()
    {
        var testProxyId = InitTest("Initialize connection to target Exchange Web Services (EWS)",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        mireza.Migration.ExchangeWS.ExchangeWsUserImporter importer = null;
        try
        {
            importer = new mireza.Migration.ExchangeWS.ExchangeWsUserImporter(
                mireza.Common.UI.ConfigurationProvider.Data,
                "testUser1",
                mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsAdminName,
                mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsAdminPassword,
                mireza.Common.AsUserEmailHelper.ImportExportAsEmailAddress(
                    mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsTestUserName,
                    mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsDomainName,
                    false),
                mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsAdminPassword);
            SetTest(testProxyId, "Initialize connection to target Exchange Web Services (EWS)",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, "Initialize connection to target Exchange Web Services (EWS)",
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
            // Returning keeps the later steps from using a null importer.
            return;
        }

        testProxyId = InitTest("Test Binding to target Exchange Web Services (EWS)",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            importer.TestConnection();
            SetTest(testProxyId, "Test Binding to target Exchange Web Services (EWS)",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, "Test Binding to target Exchange Web Services (EWS)",
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
        }

        testProxyId = InitTest("Test OneDrive Access on target",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            importer.TestConnectionsSharePoint(
                mireza.Common.UI.ConfigurationProvider.Data.ExchangeWsTestUserName);
            SetTest(testProxyId, "Test OneDrive Access on target",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, "Test OneDrive Access on target",
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
        }

        // The Graph test on the target is shown only when both the client id and the client secret
        // are set.
        if (!string.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data.MicrosoftGraphClientId) &&
            !string.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data.MicrosoftGraphClientSecret))
        {
            testProxyId = InitTest("Test Connection with Microsoft Graph on target",
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            try
            {
                importer.TestO365Group(mireza.Common.UI.ConfigurationProvider.Data.Office365GroupEmail, true);
                SetTest(testProxyId, "Test Connection with Microsoft Graph on target",
                    mireza.Common.TestStatus.Success, Strings.Successful);
            }
            catch (Exception ex)
            {
                SetTest(testProxyId, "Test Connection with Microsoft Graph on target",
                    mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
            }
        }
    }

    private void RunCheckImapArchive()
    {
        var testProxyId = InitTest("Testing IMAP Archive Connection",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            var testExporter =
                new mireza.Migration.Imap.ImapUserExporter(
                    mireza.Common.UI.ConfigurationProvider.Data);
            testExporter.TestConnection();
            SetTest(testProxyId, "Testing IMAP Archive Connection",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, "Testing IMAP Archive Connection",
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
        }
    }

    /// <summary>
    /// The status depends only on whether GetEvStatus throws. Its return value is not looked at.
    /// </summary>
    private void RunArchive2AnywhereTests(string archive2AnywhereStub)
    {
        var exportTestStatusId = InitTest($"Rehydrator availability",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            mireza.Migration.Core.StubRehyrator.GetEvStatus(archive2AnywhereStub);
            SetTest(exportTestStatusId, $"Rehydrator availability",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(exportTestStatusId, $"Rehydrator availability",
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message + ".");
        }
    }

    /// <summary>
    /// Each stage returns on failure, so every later stage can assume the earlier ones passed.
    /// </summary>
    private void RunCheckDropbox()
    {
#if DROPBOX_IMPORT_MONITOR // 004 DropboxImportMonitor stays left out: no job imports into Dropbox (cloudconn); the checks below return with it
        var testName = "Checking Drive Prerequisites - {0}";
        RunSubTests(testName);

        mireza.Migration.Dropbox.DropboxImportMonitor helper = null;

        var testProxyId = InitTest(string.Format(testName, "Create API Application"),
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            helper = new mireza.Migration.Dropbox.DropboxImportMonitor(
                mireza.Common.UI.ConfigurationProvider.Data);
            SetTest(testProxyId, string.Format(testName, "Create API Application"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testName, "Create API Application"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            return;
        }

        try
        {
            testProxyId = InitTest(string.Format(testName, "Test User OAuth Connection"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.Init(
                new mireza.Migration.Core.UserConfiguration
                {
                    ObjectType = mireza.Migration.Core.UserType.User,
                    ImportName = mireza.Common.UI.ConfigurationProvider.Data.DropboxTestUserName
                },
                new mireza.Migration.Core.UserStatistics(), true);
            SetTest(testProxyId, string.Format(testName, "Test User OAuth Connection"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testName, "Test User OAuth Connection"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            return;
        }

        try
        {
            testProxyId = InitTest(string.Format(testName, "Test Team Folder OAuth Connection"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            // A fresh monitor is built for the team folder stages. The one initialised for the
            // user account above is replaced.
            helper = new mireza.Migration.Dropbox.DropboxImportMonitor(
                mireza.Common.UI.ConfigurationProvider.Data);
            SetTest(testProxyId, string.Format(testName, "Test Team Folder OAuth Connection"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testName, "Test Team Folder OAuth Connection"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            return;
        }

        try
        {
            testProxyId = InitTest(string.Format(testName, "Test Team Folder Connection"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.Init(new mireza.Migration.Core.UserConfiguration
                {
                    ObjectType = mireza.Migration.Core.UserType.TeamSpaceFolder, // the team (space) folder
                    ImportName = mireza.Common.UI.ConfigurationProvider.Data.DropboxTestTeamFolder,
                },
                new mireza.Migration.Core.UserStatistics(), true);

            SetTest(testProxyId, string.Format(testName, "Test Team Folder Connection"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testName, "Test Team Folder Connection"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }
#else
        // Importing into Dropbox is not offered: the pre-flight check says so instead of testing.
        var testProxyId = InitTest("Checking Drive Prerequisites - Dropbox import", Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        SetTest(testProxyId, "Checking Drive Prerequisites - Dropbox import", mireza.Common.TestStatus.Failed, "Importing into Dropbox is not supported.");
#endif
    }

    /// <summary>
    /// The label says which import platform is being checked. Example: "Checking Gmail
    /// Prerequisites for Old Gmail Consumer Domains - Drive Read Access".
    /// </summary>
    private void RunCheckGmail()
    {
        string testName = $"Checking Gmail Prerequisites";

        if (mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatformImport ==
            mireza.Migration.Core.MigrationPlatformImport.GoogleApps)
        {
            testName += " for Old Gmail Consumer Domains";
        }

        var testNameFormat = testName + " - {0}";
        RunSubTests(testNameFormat);

        mireza.Migration.Google.GoogleUserImporter helper =
            new mireza.Migration.Google.GoogleUserImporter(
                mireza.Common.UI.ConfigurationProvider.Data,
                null);

        var testProxyId = InitTest(string.Format(testNameFormat, "Create Application"),
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            helper.InitTests();
            SetTest(testProxyId, string.Format(testNameFormat, "Create Application"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Create Application"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            return;
        }

        // Check Roles here
        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Verify Role Assignment"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestEmailGMailApi(
                mireza.Common.UI.ConfigurationProvider.Data.GMailAdminName, false);
            SetTest(testProxyId, string.Format(testNameFormat, "Verify Role Assignment"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Verify Role Assignment"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        // eGmailRest targets are checked only for application setup and role assignment. The
        // read-access tests below apply only to Google Workspace.
        if (mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatformImport ==
            mireza.Migration.Core.MigrationPlatformImport.GoogleApps)
        {
            return;
        }

        // test group Read Access
        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Group Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestEmailGroups(mireza.Common.UI.ConfigurationProvider.Data.GMailAdminName);
            SetTest(testProxyId, string.Format(testNameFormat, "Group Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Group Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "User Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestUserService();
            SetTest(testProxyId, string.Format(testNameFormat, "User Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "User Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Group Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestGroupService();
            SetTest(testProxyId, string.Format(testNameFormat, "Group Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Group Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Calendar Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestCalendarService(false);
            SetTest(testProxyId, string.Format(testNameFormat, "Calendar Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Calendar Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Contacts Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestContactsService();
            SetTest(testProxyId, string.Format(testNameFormat, "Contacts Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            var errMsg = mireza.Migration.Google.GDataErrorMessage.TryGetErrorDescription(ex.Message);
            SetTest(testProxyId, string.Format(testNameFormat, "Contacts Read Access"),
                mireza.Common.TestStatus.Failed,
                Strings.FailedWithErrorPrefix + errMsg +
                " Please check your Contacts Imap settings in Gmail: https://contacts.google.com/syncsettings?hlor=en");
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Drive Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestDriveService(false);
            SetTest(testProxyId, string.Format(testNameFormat, "Drive Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Drive Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Sites Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            throw new NotSupportedException("The classic Google Sites API is no longer offered: sites cannot be written."); // was helper.TestSitesService()
            SetTest(testProxyId, string.Format(testNameFormat, "Sites Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            // As on the export side, an "InvalidSitesDomain" failure is shown as Advice instead of
            // Error.
            if ("InvalidSitesDomain".Equals(ex.Message, StringComparison.InvariantCultureIgnoreCase))
            {
                SetTest(testProxyId, string.Format(testNameFormat, "Sites Read Access"),
                    mireza.Common.TestStatus.Warning, Strings.AdviceSitesNotEnabledForDomain);
            }
            else
            {
                var errMsg = mireza.Migration.Google.GDataErrorMessage.TryGetErrorDescription(ex.Message);
                SetTest(testProxyId, string.Format(testNameFormat, "Sites Read Access"),
                    mireza.Common.TestStatus.Failed,
                    Strings.FailedWithErrorPrefix + errMsg +
                    " Please check your Contacts Imap settings in Gmail: https://contacts.google.com/syncsettings?hlor=en");
            }
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Tasks Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestTasksService(false);
            SetTest(testProxyId, string.Format(testNameFormat, "Tasks Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Tasks Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Account Settings Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestSettingsService();
            SetTest(testProxyId, string.Format(testNameFormat, "Account Settings Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Account Settings Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message +
                                                         " Please check your account status, ensure you can access https://apps-apis.google.com/a/feeds/emailsettings/2.0/<yourdomain>/my_username");
        }

        try
        {
            testProxyId = InitTest(string.Format(testNameFormat, "Resource Calendar Read Access"),
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            helper.TestResourceCalendarService(
                mireza.Common.UI.ConfigurationProvider.Data.GMailAdminName, false);
            SetTest(testProxyId, string.Format(testNameFormat, "Resource Calendar Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Resource Calendar Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message +
                                                         " Please check your account status, ensure you can access https://apps-apis.google.com/a/feeds/emailsettings/2.0/<yourdomain>/my_username");
        }
    }

    private void TestGroupWiseSecurity()
    {
        try
        {
            // Both result fields are reset before every attempt. Otherwise a success or message
            // left over from an earlier run could be read after Join.
            groupwiseDomainTreeErrorMessage = string.Empty;
            groupWiseDomainPasswordTestSuccess = false;
            var trustedAccess =
                new mireza.Migration.GroupWise.GroupWiseTrustedConnection(
                    mireza.Common.UI.ConfigurationProvider.Data.GroupWiseTrustedAppName,
                    mireza.Common.UI.ConfigurationProvider.Data.GroupWiseTrustedAppKey);
            trustedAccess.TestConnection(mireza.Common.UI.ConfigurationProvider.Data.GroupWiseServerAddress,
                mireza.Common.UI.ConfigurationProvider.Data.GroupWiseServerPort,
                mireza.Common.UI.ConfigurationProvider.Data.GroupwiseUserName,
                mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatform >=
                mireza.Migration.Core.MigrationPlatformExport.GroupWise2014);

            // Set only after TestConnection returns without throwing. Any exception leaves it
            // false and records its message instead.
            groupWiseDomainPasswordTestSuccess = true;
        }
        catch (Exception ex)
        {
            groupwiseDomainTreeErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Tests only that the configured connection string connects. It does not create the database.
    /// </summary>
    private void RunDatabaseCreation()
    {
        var testName = string.Format("Connect to SQL Server database \"{0}\"", "Migration Database");
        var testProxyId = InitTest(testName, Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            mireza.Migration.Core.DatabaseCreator.TestConnection(
                mireza.Common.UI.ConfigurationProvider.Data,
                mireza.Common.UI.ConfigurationProvider.Data.SqlConnectionString,
                mireza.Common.UI.ConfigurationProvider.Data.ApplicationName);
            SetTest(testProxyId, testName,
                mireza.Common.TestStatus.Success, Strings.ConnectedToSqlServer);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, testName,
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }
    }

    private void RunCheckDropboxExport()
    {
        var testName = "Testing Dropbox Connection - {0}";
        var testExporter = new mireza.Migration.Dropbox.DropboxUserExporter(
            mireza.Common.UI.ConfigurationProvider.Data);

        var connectionSuccessful = false;
        var testProxyId = InitTest(string.Format(testName, "Connection"), Strings.ConfigureExport,
            mireza.Common.TestStatus.Progress);
        try
        {
            testExporter.TestConnection();
            SetTest(testProxyId, string.Format(testName, "Connection"),
                mireza.Common.TestStatus.Success, Strings.Successful);
            connectionSuccessful = true;
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testName, "Connection"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }

        // Content read access is tried only after a successful connection. Otherwise it would fail
        // for the same reason.
        if (connectionSuccessful)
        {
            try
            {
                testProxyId = InitTest(string.Format(testName, "Content Read Access"), Strings.ConfigureExport,
                    mireza.Common.TestStatus.Progress);
                testExporter.TestAsUser();
                SetTest(testProxyId, string.Format(testName, "Content Read Access"),
                    mireza.Common.TestStatus.Success, Strings.Successful);
            }
            catch (Exception ex)
            {
                SetTest(testProxyId, string.Format(testName, "Content Read Access"),
                    mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            }
        }
    }

    private void RunCheckScalix()
    {
        var testProxyId = InitTest("Testing Scalix Connection",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            var scalixService = new mireza.Migration.Scalix.ScalixService(
                mireza.Common.UI.ConfigurationProvider.Data);
            // Any successful user query is enough to prove the connection. The result is thrown
            // away.
            scalixService.GetScalixUsers("al", null);
            SetTest(testProxyId, $"Testing Scalix Connection",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            var testMessage = ex.Message;
            if (ex.InnerException != null)
            {
                testMessage = testMessage + Environment.NewLine + ex.InnerException.Message;
            }

            SetTest(testProxyId, $"Testing Scalix Connection",
                mireza.Common.TestStatus.Failed, $"Failed: {testMessage}");
        }

        // The export client test runs even when the service test above has failed.
        try
        {
            testProxyId = InitTest("Testing Scalix Export Client Connection",
                Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
            var exporter = new mireza.Migration.Scalix.ScalixUserExporter(
                mireza.Common.UI.ConfigurationProvider.Data);
            var userConfig = new mireza.Migration.Core.UserConfiguration(
                mireza.Common.UI.ConfigurationProvider.Data)
            {
                ExportName = mireza.Common.UI.ConfigurationProvider.Data.ScalixTestUsername
            };
            exporter.TestConnection(userConfig);
            SetTest(testProxyId, $"Testing Scalix Export Client Connection",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            var testMessage = ex.Message;
            // For web errors, the server's response body is added to the message when there is
            // one.
            var responseMessage = mireza.Common.StringUtil.GetWebExceptionResponse(ex as System.Net.WebException);
            if (!string.IsNullOrEmpty(responseMessage))
            {
                testMessage = testMessage + Environment.NewLine + responseMessage;
            }

            SetTest(testProxyId, $"Testing Scalix Export Client Connection",
                mireza.Common.TestStatus.Failed, $"Failed: {testMessage}");
        }
    }

    private void RunCheckGroupWise()
    {
        var groupWiseService = new mireza.Migration.GroupWise.GroupWiseService();
        var testProxyId = InitTest("Testing GroupWise 2014 Connection",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            groupWiseService.TestGroupWise2014Connection(
                mireza.Common.UI.ConfigurationProvider.Data);
            SetTest(testProxyId, "Testing GroupWise 2014 Connection",
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, "Testing GroupWise 2014 Connection",
                mireza.Common.TestStatus.Failed,
                $"Abort: {ex.Message}. This may be because GroupWise is an earlier build that does not support REST.");
        }
    }

    private void RunCheckGroupWiseExtended()
    {
        mireza.Migration.GroupWise.GroupWiseService groupWiseService = null;
        var testProxyId = InitTest("Connecting to GroupWise Extended API",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            groupWiseService = new mireza.Migration.GroupWise.GroupWiseService();
            // A configured admin domain path takes precedence. Otherwise the service connects by
            // domain and tree name.
            if (!string.IsNullOrEmpty(mireza.Common.UI.ConfigurationProvider.Data.GroupwiseAdminDomainPath))
            {
                groupWiseService.Connect(
                    mireza.Common.UI.ConfigurationProvider.Data.GroupwiseAdminDomainPath);
            }
            else
            {
                groupWiseService.ConnectByDN(
                    mireza.Common.UI.ConfigurationProvider.Data.GroupWiseDomain,
                    mireza.Common.UI.ConfigurationProvider.Data.GroupWiseTreeName);
            }

            var userList = groupWiseService.GetUserIDList();
            // Both branches report Pass. An empty user list is not treated as a failure.
            if (userList.Count == 0)
            {
                SetTest(testProxyId, "Connecting to GroupWise Extended API",
                    mireza.Common.TestStatus.Success, Strings.Successful);
            }
            else
            {
                SetTest(testProxyId, "Connecting to GroupWise Extended API",
                    mireza.Common.TestStatus.Success, Strings.Successful);
            }
        }
        catch (Exception ex)
        {
            // A failure here is reported as Advice, not Error, so it does not by itself end the
            // run.
            SetTest(testProxyId, "Connecting to GroupWise Extended API",
                mireza.Common.TestStatus.Warning,
                $"Failed: {ex.Message}" +
                $"Please check your settings and try again.");
        }
        finally
        {
            // The service is disposed even when Connect or GetUserIDList throws.
            if (groupWiseService != null)
            {
                groupWiseService.Dispose();
            }
        }
    }

    private void RunGroupWiseSecurityTests()
    {
        var testStatusId = InitTest($"Testing connection to target server",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);

        // The trusted-connection test runs on its own thread set to the multithreaded apartment
        // (MTA), not on the calling thread. Results come back only through the two fields that
        // TestGroupWiseSecurity writes.
        System.Threading.Thread testThready = new System.Threading.Thread(TestGroupWiseSecurity);
        testThready.SetApartmentState(System.Threading.ApartmentState.MTA);
        testThready.Start();

        // Join blocks until TestGroupWiseSecurity has finished. That makes both result fields safe
        // to read below, and it means a hanging connection attempt blocks this test run too.
        testThready.Join();
        // On success the method returns at once, so the GWMIG.EXE location and version checks run
        // only after the connection test has failed.
        if (groupWiseDomainPasswordTestSuccess)
        {
            SetTest(testStatusId, $"Testing connection to target server",
                mireza.Common.TestStatus.Success, Strings.Useable);
            return;
        }

        SetTest(testStatusId, $"Testing connection to target server",
            mireza.Common.TestStatus.Failed,
            "This may be due to the GroupWise agents being unavailable. Check Groupwise agents are running and test again. Error: " +
            groupwiseDomainTreeErrorMessage);

        testStatusId = InitTest($"Locating GWMIG.EXE on target",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        var gwmigExe = LocateValidGwmigPath();
        if (gwmigExe == null)
        {
            SetTest(testStatusId, $"Locating GWMIG.EXE on target",
                mireza.Common.TestStatus.Failed,
                "The environment does not have a valid GWMIG.EXE. From the target Agents server, please copy the file located at  GroupWiseAgent 18.1\\MigrationToolsWin32\\GWMIG\\ from the provided GroupWise installation media and then specify the desired GWMIG.EXE within the setup.");
        }
        else
        {
            SetTest(testStatusId, $"Locating GWMIG.EXE on target",
                mireza.Common.TestStatus.Success, "Found GWMIG.EXE on target.");
        }

        testStatusId = InitTest($"Check GWMIG.EXE version on target",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        // A null gwmigExe from the locate step also ends up here. GetVersionInfo throws on a null
        // path, IsWorkingGwmigDll catches it and returns false, so a missing file is also reported
        // as a version error.
        if (!IsWorkingGwmigDll(gwmigExe))
        {
            SetTest(testStatusId, $"Check GWMIG.EXE version on target",
                mireza.Common.TestStatus.Failed,
                "Expected GWMIG.EXE to be equal to or greater than version 7.0. From the target Agents server, please copy the file located at GroupWiseAgent 18.1\\MigrationToolsWin32\\GWMIG\\GWMIG.EXE from the provided GroupWise installation media.");
            return;
        }

        SetTest(testStatusId, $"Check GWMIG.EXE version on target",
            mireza.Common.TestStatus.Success, "GWMIG.EXE version is supported.");
    }

    private void RunCheckBox()
    {
        var exporter = new mireza.Migration.Box.BoxUserExporter(
            mireza.Common.UI.ConfigurationProvider.Data);
        var testName = "Checking Box Prerequisites - {0}";
        RunSubTests(testName);

        var testProxyId = InitTest(string.Format(testName, "User Read Access"),
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            var testUserName = mireza.Common.UI.ConfigurationProvider.Data.BoxTestUserNameExport;
            // The name is checked as an email address before any call to Box. An invalid value
            // fails the user test with a message that says so.
            if (!mireza.Common.StringUtil.IsValidEmail(testUserName))
            {
                throw new Exception("The Box test user name must be a valid email address.");
            }

            exporter.InitTests("Box Connection Test", testUserName);
            exporter.TestUsers(mireza.Common.UI.ConfigurationProvider.Data.BoxTestUserNameExport);
            SetTest(testProxyId, string.Format(testName, "User Read Access"),
                mireza.Common.TestStatus.Success, Strings.Successful);

            // Nested so that content read access is tested only after the user test has passed.
            try
            {
                testProxyId = InitTest(string.Format(testName, "Content Read Access"),
                    Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
                exporter.TestFolderFileRead();
                SetTest(testProxyId, string.Format(testName, "Content Read Access"),
                    mireza.Common.TestStatus.Success, Strings.Successful);
            }
            catch (Exception ex)
            {
                SetTest(testProxyId, string.Format(testName, "Content Read Access"),
                    mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
            }
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testName, "User Read Access"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }
    }

    /// <summary>
    /// Returns true only when the file's version is accepted. Any exception, including one caused
    /// by a null or missing path, gives false.
    /// </summary>
    private bool IsWorkingGwmigDll(string gwmigPath)
    {
        try
        {
            var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(gwmigPath);
            // Version 7 or later is accepted straight away, whatever the rest of the version
            // string holds.
            if (versionInfo.FileMajorPart >= 7)
            {
                return true;
            }

            if (string.IsNullOrEmpty(versionInfo.FileVersion))
            {
                return false;
            }

            Version version;
            // For major version 6 both the minor and the build are checked separately. 6.5.6
            // passes, while 6.5.5 and 6.4.9 fail. Versions below 6 always fail.
            if (Version.TryParse(versionInfo.FileVersion, out version))
            {
                if (version.Major < 6)
                {
                    return false;
                }

                if (version.Major == 6)
                {
                    if (version.Minor < 5)
                    {
                        return false;
                    }

                    if (version.Build < 6)
                    {
                        return false;
                    }
                }

                return true;
            }

            // Fallback for a FileVersion that Version.TryParse rejects. Only the text before the
            // first dot is read: "7 beta.1" is not an integer, so the parse gives 0 and the check
            // fails. A string with no dot fails too.
            var dotIndex = versionInfo.FileVersion.IndexOf('.');
            if (dotIndex == -1)
            {
                return false;
            }

            int majorVersion;
            // The return value is ignored. When parsing fails, majorVersion stays 0 and the result
            // is false.
            int.TryParse(versionInfo.FileVersion.Substring(0, dotIndex), out majorVersion);
            return majorVersion >= 7;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private string LocateValidGwmigPath()
    {
        // The migration tool's install folder is read from this HKLM key. A missing key, a missing
        // InstallPath value or a missing file each return null.
        var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Novell\GroupWise Migration");
        if (registryKey == null)
        {
            return null;
        }

        var installPath = (string)registryKey.GetValue("InstallPath");
        if (installPath == null)
        {
            return null;
        }

        // Makes sure a separator comes before the file name: "C:\Tools" becomes
        // "C:\Tools\GWMIG.EXE", and "C:\Tools\" is not doubled.
        if (!installPath.EndsWith("\\"))
        {
            installPath += "\\";
        }

        installPath += "GWMIG.EXE";
        if (!System.IO.File.Exists(installPath))
        {
            return null;
        }

        return installPath;
    }

    /// <summary>
    /// Creates the migration database when it does not exist. The row is first labelled "Checking
    /// migration database" and then relabelled with the caller's format, for example "Checking Box
    /// Prerequisites - Migration Database".
    /// </summary>
    private void RunSubTests(string testNameFormat)
    {
        var testProxyId = InitTest("Checking migration database",
            Strings.ConfigureExport, mireza.Common.TestStatus.Progress);
        try
        {
            if (!mireza.Migration.Core.DatabaseCreator.DatabaseExists(
                    mireza.Common.UI.ConfigurationProvider.Data))
            {
                mireza.Migration.Core.DatabaseCreator.CreateDatabase(
                    mireza.Common.UI.ConfigurationProvider.Data);
            }

            SetTest(testProxyId, string.Format(testNameFormat, "Migration Database"),
                mireza.Common.TestStatus.Success, Strings.Successful);
        }
        catch (Exception ex)
        {
            SetTest(testProxyId, string.Format(testNameFormat, "Migration Database"),
                mireza.Common.TestStatus.Failed, Strings.FailedWithErrorPrefix + ex.Message);
        }
    }
}
