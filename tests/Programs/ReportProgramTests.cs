using Xunit;
using mireza.Common;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models.Enums;

namespace Tests.Programs
{
    /// <summary>Jobs R1 and R2: the report programs (023 ReportProgram.exe, 078 ReportLauncher.exe)
    /// turn the results of executed migrations into report files. Both are started the way the
    /// service starts them (ProcessUtils: /Name:"value"), with a run date in the folder-date form
    /// that the report header reads back (DateTimeUtility.ConvertFolderStringToDate).</summary>
    public class ReportProgramTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "r1-" + Guid.NewGuid().ToString("N"));
        private readonly string _runDate = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>R1: two users migrated by the worker (their statistics in the application's
        /// statistics database): the program writes the summary report naming both and one user
        /// report each into "ExecutedMigrations {run}", and exits with Success.</summary>
        [Fact]
        public void Writes_the_summary_and_a_report_per_user_of_two_migrated_users()
        {
            var configFile = SaveConfigurationOfTwoMigratedUsers();

            var exe = ProgramProcess.Find("ReportProgram", "ReportProgram.exe");
            var (exitCode, output) = ProgramProcess.Run(exe,
                $"/ConfigurationLocation:\"{configFile}\" /DirectoryName:\"{_dir}\" \"/DateTimeString:{_runDate}\" /RunTime:00:01:00 /ReportType:Full", timeoutMs: 120000);
            Assert.True((int)ResultStatus.Success == exitCode, $"exit {exitCode}: {output}");

            var folder = Path.Combine(_dir, $"ExecutedMigrations {_runDate}");
            AssertReportsOfAliceAndBob(folder);
        }

        /// <summary>R1: an item result of a user (a warning) is listed in that user's report with one
        /// cell under each header of the item results table (056 HtmlExtensions).</summary>
        [Fact]
        public void User_report_lists_an_item_result_with_a_cell_under_each_header()
        {
            var configFile = SaveConfigurationOfTwoMigratedUsers(itemResultOfAlice: true);

            var exe = ProgramProcess.Find("ReportProgram", "ReportProgram.exe");
            var (exitCode, output) = ProgramProcess.Run(exe,
                $"/ConfigurationLocation:\"{configFile}\" /DirectoryName:\"{_dir}\" \"/DateTimeString:{_runDate}\" /RunTime:00:01:00 /ReportType:Full", timeoutMs: 120000);
            Assert.True((int)ResultStatus.Success == exitCode, $"exit {exitCode}: {output}");

            var report = File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, $"ExecutedMigrations {_runDate}", "users"), "*alice*-userreport.html").Single());
            var rows = System.Text.RegularExpressions.Regex.Split(report, "<tr");
            var header = rows.First(r => r.Contains("Item Path"));
            var item = rows.First(r => r.Contains("r1-mail-1"));
            Assert.Equal(System.Text.RegularExpressions.Regex.Matches(header, "<th").Count, System.Text.RegularExpressions.Regex.Matches(item, "<td").Count);
        }

        /// <summary>R2: the older launcher (078) with the configuration's report format Html writes
        /// the summary report and the user reports straight into the directory it was given.</summary>
        [Fact]
        public void Launcher_writes_the_html_reports_of_two_migrated_users()
        {
            var configFile = SaveConfigurationOfTwoMigratedUsers();

            var exe = ProgramProcess.Find("ReportLauncher", "ReportLauncher.exe");
            var (exitCode, output) = ProgramProcess.Run(exe,
                $"/Configuration:\"{configFile}\" /Directory:\"{_dir}\" \"/DateTimeStr:{_runDate}\" /RunTime:00:01:00 /ReportType:Full", timeoutMs: 120000);
            Assert.True((int)ResultStatus.Completed == exitCode, $"exit {exitCode}: {output}");

            AssertReportsOfAliceAndBob(_dir);
        }

        /// <summary>R2, PDF form: the user summary of the PDF report (016's PdfReportWriter) says the
        /// detailed user reports are disabled only when the configuration asks for none.</summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void Pdf_user_summary_says_user_reports_are_disabled_only_when_they_are(bool produceUserReports, bool disabledNotice)
        {
            var document = new MigraDocCore.DocumentObjectModel.Document();
            document.AddSection();
            typeof(mireza.Migration.Report.ReportGenerator).Assembly.GetType("mireza.Migration.Report.PdfReportWriter", true).GetMethod("WriteUserStatisticsSection")
                .Invoke(null, new object[] { new Configuration { ProduceUserReports = produceUserReports }, document, "r2", new List<UserStatistics>() });

            var texts = document.LastSection.Elements.OfType<MigraDocCore.DocumentObjectModel.Paragraph>()
                .SelectMany(p => p.Elements.OfType<MigraDocCore.DocumentObjectModel.Text>()).Select(t => t.Content);
            Assert.Equal(disabledNotice, texts.Contains("Detailed user reports are disabled."));
        }

        private string SaveConfigurationOfTwoMigratedUsers(bool itemResultOfAlice = false)
        {
            Directory.CreateDirectory(_dir);
            var configuration = new Configuration
            {
                ApplicationName = "r1-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                MigrationPlatform = MigrationPlatformExport.FileSystem,
                ReportFormatType = ReportFormatType.Html
            };
            var configFile = Path.Combine(_dir, "migration.xml");
            configuration.Save(configFile);

            foreach (var (user, exported) in new[] { ("alice@example.test", 3), ("bob@example.test", 5) })
            {
                var stats = new UserStatistics(configuration, true) { UserId = user };
                stats.TotalExportSuccess = exported;
                stats.TotalImportSuccess = exported;
                stats.UpdateStatus("Migration completed", MigrationState.Success);
            }
            if (itemResultOfAlice)
            {
                // a warning: the report program reads the results coded success, exists or warning
                DbAccessFactory.Create(configuration, typeof(ItemResultExport), "alice@example.test").Save(new ItemResultExport
                    { UserId = "alice@example.test", Id = "r1-mail-1", Code = ItemResult.RESULT_WARNING, Reason = "r1 item warned", Details = "r1 details" });
            }

            return configFile;
        }

        private void AssertReportsOfAliceAndBob(string folder)
        {
            var summary = Path.Combine(folder, $"{_runDate}-agencyreport.html");
            Assert.True(File.Exists(summary), $"no {summary}: {string.Join(", ", Directory.GetFileSystemEntries(_dir, "*", SearchOption.AllDirectories))}");
            var html = File.ReadAllText(summary);
            // the user overview: each user's row with its exported and imported item counts
            var text = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " "), @"\s+", " ");
            Assert.Contains("alice@example.test Migration completed 3 3 0 0", text);
            Assert.Contains("bob@example.test Migration completed 5 5 0 0", text);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(folder, "users"), "*-userreport.html").Length);
        }
    }
}
