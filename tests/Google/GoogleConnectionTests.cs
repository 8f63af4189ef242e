using System.Diagnostics;
using System.Threading;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.TestConnectionService;
using PoweredBy.TestConnectionService.TestConnection;
using Tests.Service;

namespace Tests.Google
{
    /// <summary>
    /// M5: the service's connection test for a Google Workspace source (042 GoogleExportTestConnection, each
    /// step one service of the user or the admin) against the stand-in accounts of GoogleWorkerTests.GoogleSource.
    /// </summary>
    [Collection("Google stand-in")]  // one stand-in folder (LocalStandInSettings.Root) per process at a time
    public class GoogleConnectionTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "google-m5-" + Guid.NewGuid().ToString("N"));

        public GoogleConnectionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void ConnectionTest_UnknownTestUser_TheUserStepsFailAndTheAdminStepsPass()
        {
            var test = new TestConnectionFactory(new TestConnectionServiceTests.Dependencies()).GetSourceTestingConnection(MigrationPlatformExport.GoogleAppsMigration, 0);
            Assert.IsType<GoogleExportTestConnection>(test);

            test.Start(GoogleWorkerTests.GoogleSource(_folder, "nobody@source.test"), Guid.Empty);
            var clock = Stopwatch.StartNew();
            TestConnectionResult result;
            while (!(result = test.GetResult()).Completed)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(90), "the connection test did not complete");
                Thread.Sleep(200);
            }

            // Steps in GoogleExportTestConnection's order: set-up, the admin's Gmail, groups, then the test user's
            // calendar, contacts, Drive, tasks and Gmail settings, then the admin's resource calendars.
            var steps = result.Results.Where(r => r.Title != "Redis").ToList();
            Assert.All(new[] { 0, 1, 2, 8 }, i => Assert.Equal(TestConnectionStatus.Success, steps[i].Status));
            Assert.All(new[] { 3, 4, 5, 6, 7 }, i => Assert.Equal(TestConnectionStatus.Error, steps[i].Status));
        }
    }
}
