using Xunit;
using mireza.Common;
using mireza.Migration.Core;

namespace Tests.Programs
{
    /// <summary>Job R1: the report program (023 ReportProgram.exe) turns the results of executed
    /// migrations into report files.</summary>
    public class ReportProgramTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "r1-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>Two users migrated by the worker (their statistics in the application's
        /// statistics database): the program writes the summary report naming both and one user
        /// report each, and exits with Success.</summary>
        [Fact]
        public void Writes_the_summary_and_a_report_per_user_of_two_migrated_users()
        {
            Directory.CreateDirectory(_dir);
            var configuration = new Configuration { ApplicationName = "r1-" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            var configFile = Path.Combine(_dir, "migration.xml");
            configuration.Save(configFile);

            foreach (var (user, exported) in new[] { ("alice@example.test", 3), ("bob@example.test", 5) })
            {
                var stats = new UserStatistics(configuration, true) { UserId = user };
                stats.TotalExportSuccess = exported;
                stats.TotalImportSuccess = exported;
                stats.UpdateStatus("Migration completed", MigrationState.Success);
            }

            var exe = ProgramProcess.Find("ReportProgram", "ReportProgram.exe");
            var (exitCode, output) = ProgramProcess.Run(exe,
                $"-ConfigurationLocation \"{configFile}\" -DirectoryName \"{_dir}\" -DateTimeString run1 -RunTime 00:01:00 -ReportType Full");
            Assert.True((int)MelveVia.Grpc.Common.Models.Enums.ResultStatus.Success == exitCode, $"exit {exitCode}: {output}");

            // The generator joins its file names with a Windows separator: search the whole folder.
            var summary = Directory.GetFiles(_dir, "*agencyreport.html", SearchOption.AllDirectories);
            Assert.Single(summary);
            var html = File.ReadAllText(summary[0]);
            Assert.Contains("alice@example.test", html);
            Assert.Contains("bob@example.test", html);
            Assert.Equal(2, Directory.GetFiles(_dir, "*userreport.html", SearchOption.AllDirectories).Length);
        }
    }
}
