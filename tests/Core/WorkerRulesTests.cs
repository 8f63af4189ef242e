using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;

namespace Tests.Core
{
    /// <summary>
    /// Rules the worker's run (job W1) rests on: the arguments its callers start it with, the
    /// configuration file it loads and the licence rule it passes before a user is migrated.
    /// </summary>
    public class WorkerRulesTests
    {
        /// <summary>Splits a command line the way the runtime gives it to Main ("..." keeps spaces).</summary>
        private static string[] SplitArguments(string commandLine) =>
            Regex.Matches(commandLine, "(?:\"[^\"]*\"|[^\\s\"])+").Cast<Match>().Select(m => m.Value.Replace("\"", string.Empty)).ToArray();

        [Fact]
        public void WorkerOptions_ReadTheArgumentsTheProcessControllerStartsTheWorkerWith()
        {
            // 027 ProcessController/ThreadController name each argument after the WorkerOptions
            // property and ProcessUtils writes it as /Name:"value" (a flag has no value).
            var arguments = new Dictionary<string, string>
            {
                [nameof(WorkerOptions.Name)] = "room w1@target.test",
                [nameof(WorkerOptions.File)] = "/tmp/a folder/config.xml",
                [nameof(WorkerOptions.AssemblyName)] = "mireza.MigrationProcess",
                [nameof(WorkerOptions.EnableTrace)] = null,
                [nameof(WorkerOptions.FeatureFailureItemsRetryEnabled)] = null,
            };
            Process process = ProcessUtils.CreateProcessWithPath(Path.GetTempPath(), "mireza.MigrationWorker.exe", arguments);

            var options = new WorkerOptions();
            Assert.True(options.ParseArgs(SplitArguments(process.StartInfo.Arguments)));

            Assert.Equal("room w1@target.test", options.Name);
            Assert.Equal("/tmp/a folder/config.xml", options.File);
            Assert.True(options.EnableTrace);
            Assert.True(options.FeatureFailureItemsRetryEnabled);
            Assert.False(options.ProgressStatsEnabled);
        }

        [Fact]
        public void ConfigurationFile_SavedAndLoaded_KeepsPlatformsAndFindsOnlyUsersMarkedToProcess()
        {
            var folder = Path.Combine(Path.GetTempPath(), "core-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "config.xml");
            var saved = new Configuration
            {
                ConfigurationName = "rules",
                MigrationPlatform = MigrationPlatformExport.Imap,
                MigrationPlatformImport = MigrationPlatformImport.Exchange2016,
                ImapServerAddress = "127.0.0.1",
            };
            saved.UserConfigurations.Add(new UserConfiguration(saved) { ObjectType = UserType.Resource, ExportName = "one", ImportName = "room-one@target.test", ProcessUser = true, ProcessMail = true });
            saved.UserConfigurations.Add(new UserConfiguration(saved) { ObjectType = UserType.Resource, ExportName = "two", ImportName = "room-two@target.test", ProcessUser = false, ProcessMail = true });
            saved.Save(file);

            var loaded = new Configuration();
            loaded.Load(file, initialiseLogger: false);

            Assert.Equal(MigrationPlatformExport.Imap, loaded.MigrationPlatform);
            Assert.Equal(MigrationPlatformImport.Exchange2016, loaded.MigrationPlatformImport);
            Assert.Equal("127.0.0.1", loaded.ImapServerAddress);
            var user = loaded.LocateProcessingUser("room-one@target.test");
            Assert.NotNull(user);
            Assert.Equal("one", user.ExportName);
            Assert.True(user.ProcessMail);
            Assert.Null(loaded.LocateProcessingUser("room-two@target.test"));
        }

        [Fact]
        public void ConfigurationFile_WithoutASetting_KeepsTheDefaultOfThatSetting()
        {
            // A setting the file leaves out keeps its default (0 document threads never start, a
            // 0-byte size limit or a 0001-01-01 end date skips every item).
            var file = Path.Combine(Path.GetTempPath(), "core-defaults-" + Guid.NewGuid().ToString("N") + ".xml");
            new Configuration { ConfigurationName = "defaults", MigrationPlatform = MigrationPlatformExport.FileSystem }.Save(file);
            var xml = XDocument.Load(file);
            xml.Descendants().Attributes().Where(a => a.Name == nameof(Configuration.DocumentsThreadCount) || a.Name == nameof(Configuration.AmazonStorageMaxFileSizeImport) || a.Name == nameof(Configuration.EmailToDate)).Remove();
            xml.Save(file);

            var loaded = new Configuration();
            loaded.Load(file, initialiseLogger: false);

            Assert.Equal(MigrationPlatformExport.FileSystem, loaded.MigrationPlatform);
            Assert.Equal(20, loaded.DocumentsThreadCount);
            Assert.Equal(5L << 30, loaded.AmazonStorageMaxFileSizeImport);
            Assert.Equal(new DateTime(2050, 1, 1), loaded.EmailToDate);
        }

        [Fact]
        public void ImapSearch_DateRangeOfTheConfiguration_IsWidenedByADayAndWrittenAsImapDates()
        {
            // The IMAP exporter (062 ImapBaseExporter.GetSearchMessageSet) sends this as SEARCH criteria.
            var configuration = new Configuration { EmailFromDate = new DateTime(2000, 1, 1), EmailToDate = new DateTime(2024, 9, 30) };
            Assert.Equal("SINCE 31-Dec-1999 BEFORE 01-Oct-2024", configuration.ToImapFilterString());

            // An unset range is sent as it is (no overflow at the ends), and the range can be switched off.
            var unset = new Configuration { EmailFromDate = DateTime.MinValue, EmailToDate = DateTime.MaxValue };
            Assert.Equal("SINCE 01-Jan-0001 BEFORE 31-Dec-9999", unset.ToImapFilterString());
            Assert.Null(new Configuration { ImapIgnoreSearchDateRange = true }.ToImapFilterString());
        }

        [Fact]
        public void RunResult_ChatMessageNoteAndFolderFailures_CountAsErrors()
        {
            // UserStatistics.SetMigrationStatusSuccess ends the run with warnings, not success, when
            // one of these is true.
            Assert.True(new UserStatistics { ChatMessageImportFailure = 1 }.HasImportErrors());
            Assert.True(new UserStatistics { NoteImportFailure = 1 }.HasImportErrors());
            Assert.True(new UserStatistics { FolderImportFailure = 1 }.HasImportErrors());
            Assert.True(new UserStatistics { ChatMessageExportFailure = 1 }.HasExportErrors());
            Assert.True(new UserStatistics { NoteExportFailure = 1 }.HasExportErrors());
            Assert.False(new UserStatistics { ChatMessageImportSuccess = 1 }.HasImportErrors());
        }

        [Theory]
        [InlineData(UserType.User, UserType.User, true)]
        [InlineData(UserType.Group, UserType.Group, false)]
        [InlineData(UserType.User, UserType.UnifiedGroup, true)]
        [InlineData(UserType.Group, UserType.UnifiedGroup, false)]
        [InlineData(UserType.User, UserType.Resource, false)]
        [InlineData(UserType.User, UserType.TeamSite, false)]
        public void LicenceRule_CountsUserImportsAndLeavesGroupToGroupAndResourcesFree(UserType exportType, UserType importType, bool counted)
        {
            Assert.Equal(counted, ServerLicenseVerifier.ShouldConsumeLicenseForUserMigration(exportType, importType));
        }
    }
}
