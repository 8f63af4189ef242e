using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using System;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Adds one row to a connection test: the state of the configuration's licence for its domain and
/// platforms, as the licence manager reports it. It only reports; the licence checks that the
/// migration itself makes stay where they are.
/// </summary>
public class LicenseTest : BaseTest
{
    public LicenseTest(ITestConnectionDependencies dependencies, TestConnectionResult testConnectionResult)
        : base(dependencies, testConnectionResult)
    {
    }

    public override int TestIterations => 1;

    public override void Start(Configuration configuration, Guid configurationId)
    {
        var row = new TestStateResult { Title = "License", Status = TestConnectionStatus.Testing, Message = TestingMessage };
        AddTestResult(row);
        try
        {
            var state = _dependencies.LicenseManager.GetLicenseState(
                configuration.LicenseKey,
                configuration.LicenseDomain,
                configuration.MigrationPlatform,
                configuration.MigrationPlatformImport);
            switch (state)
            {
                case LicenseState.Valid:
                    UpdateResult(row.Id, TestConnectionStatus.Success, SuccessTestMessage);
                    break;
                case LicenseState.Demo:
                    UpdateResult(row.Id, TestConnectionStatus.Warning, "No valid license: the migration runs in trial mode.");
                    break;
                default:
                    UpdateResult(row.Id, TestConnectionStatus.Error, "License check failed: " + state);
                    break;
            }
        }
        catch (Exception e)
        {
            UpdateResult(row.Id, TestConnectionStatus.Error, string.Format(FailedTestMessage, e.Message));
        }
    }
}
