using Xunit;
using System.Diagnostics;

namespace Tests.Programs
{
    /// <summary>Jobs A1/A5, D1 and D2: the administration console (022 Launcher.Main,
    /// ZenroVoServiceManager.exe) and the desktop migration console (021 Program.Main, ZenroVo.exe)
    /// start under the X server the tests run in and open their main windows; D3 and D5: the desktop console
    /// imports a user list from CSV, loads it back from its configuration file and starts its migration.</summary>
    public class ConsoleTests
    {
        [Fact]
        public void Administration_console_opens_its_main_window()
        {
            AssertOpensWindow(ProgramProcess.Find("AdminConsole", "ZenroVoServiceManager.exe"), " Administration");
        }

        /// <summary>D1: MigrationContext's window is titled "ZenroVo" (the crash box of Program.RunApplication
        /// is too, so the users list's "Refresh" button must show as well), with no error box from loading
        /// its settings.</summary>
        [Fact]
        public void Desktop_console_opens_its_main_window()
        {
            AssertOpensWindow(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"), "\"ZenroVo\"", child: "\"Refresh\"", notShown: "\"ZenroVo - Error\"");
        }

        /// <summary>D2: --file loads a configuration file (as the console saves it: its settings' defaults
        /// beside the two platforms); the window then carries the file's name.</summary>
        [Fact]
        public void Desktop_console_loads_the_configuration_file_given_by_file()
        {
            var file = Path.Combine(Path.GetTempPath(), $"console-{Guid.NewGuid():N}.xml");
            ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport.Office365, mireza.Migration.Core.MigrationPlatformImport.Office365).Save(file);
            try
            {
                AssertOpensWindow(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"), $"\"ZenroVo - {Path.GetFileName(file)}\"", $"--file=\"{file}\"", notShown: "\"ZenroVo - Error\"");
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>D3 and D5: two users imported from a CSV file by the user list that the Users menu fills
        /// (UserConfigurationsControl.ImportUsersFromCsv), saved with an IMAP source and the Amazon S3 target
        /// and loaded back by --file; --start hands them to the ThreadController, whose first step is the
        /// licence check: with no licence key stored it refuses the migration, so no worker starts.</summary>
        [Fact]
        public void Desktop_console_starts_the_migration_of_two_users_imported_from_csv_and_the_licence_check_stops_it()
        {
            var csv = Path.Combine(Path.GetTempPath(), $"console-users-{Guid.NewGuid():N}.csv");
            File.WriteAllText(csv, "ExportName;ImportName;ImportObjectType;ProcessUser;ProcessMail\n"
                + "conn-user;mailbox-d5a@target.test;Mailbox;true;true\nconn-user2;mailbox-d5b@target.test;Mailbox;true;true\n");
            var console = System.Reflection.Assembly.LoadFrom(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"));
            var usersList = console.GetType("UserConfigurationsControl", true);
            var control = Activator.CreateInstance(usersList, true);
            usersList.GetMethod("ImportUsersFromCsv").Invoke(control, new object[] { csv });
            var users = (List<mireza.Migration.Core.UserConfiguration>)usersList.GetMethod("GetUserConfigurations").Invoke(control, null);
            File.Delete(csv);
            Assert.Equal(new[] { "mailbox-d5a@target.test", "mailbox-d5b@target.test" }, users.Select(u => u.ImportName));
            Assert.All(users, u => Assert.Equal(mireza.Migration.Core.UserType.Mailbox, u.ObjectType));

            var configuration = ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport.Imap, mireza.Migration.Core.MigrationPlatformImport.AmazonStorage);
            configuration.UserConfigurations = users;
            var log = RunConsoleUntilLogged(configuration, "--start", "The migration did not start", "Migration ended");
            Assert.Contains("Starting the migration of 2 users", log);
            Assert.Contains("The migration did not start: " + mireza.Migration.Core.Constants.InvalidLicense, log);
        }

        /// <summary>D5: a required value left empty (the IMAP server's address) is refused by the check that
        /// runs before a start (ConfigurationValidater through MigrationForm.ValidateConfiguration).</summary>
        [Fact]
        public void Desktop_console_refuses_to_start_a_migration_with_an_empty_required_field()
        {
            var configuration = ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport.Imap, mireza.Migration.Core.MigrationPlatformImport.AmazonStorage);
            configuration.ImapServerAddress = string.Empty;
            var log = RunConsoleUntilLogged(configuration, "--start", "configuration options that need correcting", "Starting the migration");
            Assert.Contains("Imap server address", log);
            Assert.DoesNotContain("Starting the migration", log);
        }

        /// <summary>A configuration as the console saves it: its settings' defaults of the values that its
        /// settings refuse when empty (each setter shows a box) beside the two platforms; for the IMAP source
        /// and the Amazon S3 target the hosts that tests/Core/WorkerTests.cs uses.</summary>
        private static mireza.Migration.Core.Configuration ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport source, mireza.Migration.Core.MigrationPlatformImport target)
        {
            var name = "console-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var configuration = new mireza.Migration.Core.Configuration
            {
                ConfigurationName = name,
                ApplicationName = name,
                TraceLevel = mireza.Common.DebugLevel.Information,
                MigrationPlatform = source,
                MigrationPlatformImport = target,
                ImapServerAddress = "127.0.0.1",
                ImapServerPort = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143"),
                ImapAuthentication = mireza.Migration.Core.ImapAuthentication.UserCredentials,
                ImapTestName = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user",
                ImapTestPassword = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret",
                AmazonStorageAccessKeyImport = "S3RVER",
                AmazonStorageSecretKeyImport = "S3RVER",
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = name,
                AmazonStorageDomainNameImport = "target.test",
            };
            var from = new DateTime(2000, 1, 1);
            foreach (var (property, value) in new (string, object)[] { ("SharePointBatchSizeExport", 500), ("SharePointOnPremiseBatchSizeExport", 500),
                ("MicrosoftGraphPageSize", 999), ("MicrosoftGraphPageSizeExport", 999), ("DropboxMaximumResultsPerRequestExport", 1000),
                ("DropboxMaximumResultsPerRequest", 1000), ("DropboxFolderBatchSize", 500), ("DropboxFileBatchSize", 1000),
                ("DropboxBatchTimeoutCheck", 7200000), ("GroupWiseServerPort", 1677), ("Office365GroupTimeoutCheck", 300000), ("SharePointMaxFileSize", 16106127360L),
                ("EmailFromDate", from), ("ChatMessagesFromDate", from), ("AppointmentsFromDate", from), ("DocumentsFromDate", from) })
                typeof(mireza.Migration.Core.Configuration).GetProperty(property)?.SetValue(configuration, value);
            return configuration;
        }

        /// <summary>Saves the configuration, starts the console with --file and the arguments, and returns
        /// the console's log (the application folder's log that loading the file points it at) once a line
        /// with one of the texts is written; the window must carry the file's name.</summary>
        private static string RunConsoleUntilLogged(mireza.Migration.Core.Configuration configuration, string arguments, params string[] texts)
        {
            var file = Path.Combine(Path.GetTempPath(), configuration.ConfigurationName + ".xml");
            configuration.Save(file);
            configuration.InitStorageContext();
            var folder = configuration.StorageContext.GetApplicationFolder(configuration.ApplicationName);
            var logFile = Path.Combine(folder, configuration.ApplicationName + ".log");
            var exe = ProgramProcess.Find("MigrationConsole", "ZenroVo.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" --file=\"{file}\" {arguments}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            var log = string.Empty;
            using (var console = Process.Start(start))
            {
                var output = console.StandardOutput.ReadToEndAsync();
                var error = console.StandardError.ReadToEndAsync();
                try
                {
                    for (var waited = 0; waited < 120 && !texts.Any(log.Contains) && !console.HasExited; waited++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        log = ReadShared(logFile);
                    }
                    if (console.HasExited)
                        Assert.Fail($"ZenroVo.exe ended (exit {console.ExitCode}): {output.Result}{error.Result}{log}");
                    Assert.True(texts.Any(log.Contains), $"the console logged none of: {string.Join(", ", texts)}\n{log}");
                    Assert.Contains(WindowTitles(), line => line.Contains($"\"ZenroVo - {Path.GetFileName(file)}\""));
                }
                finally
                {
                    if (!console.HasExited)
                    {
                        console.Kill();
                        console.WaitForExit(10000);
                    }
                    File.Delete(file);
                    try { Directory.Delete(folder, true); } catch (IOException) { }
                }
            }
            return log;
        }

        private static string ReadShared(string path)
        {
            if (!File.Exists(path))
                return string.Empty;
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }

        private static void AssertOpensWindow(string exe, string title, string arguments = "", string child = null, string notShown = null)
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "run the tests under xvfb-run");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            using (var console = Process.Start(start))
            {
                var output = console.StandardOutput.ReadToEndAsync();
                var error = console.StandardError.ReadToEndAsync();
                try
                {
                    var shown = false;
                    for (var waited = 0; waited < 90 && !shown && !console.HasExited; waited++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        var titles = WindowTitles();
                        shown = titles.Any(line => line.Contains(title)) && (child == null || titles.Any(line => line.Contains(child)));
                        if (notShown != null)
                            Assert.DoesNotContain(titles, line => line.Contains(notShown));
                    }
                    if (console.HasExited)
                        Assert.Fail($"{Path.GetFileName(exe)} ended (exit {console.ExitCode}): {output.Result}{error.Result}");
                    Assert.True(shown, $"no window titled like {title} appeared");
                }
                finally
                {
                    if (!console.HasExited)
                    {
                        console.Kill();
                        console.WaitForExit(10000);
                    }
                }
            }
        }

        /// <summary>The X server's windows with their names (xwininfo -root -tree).</summary>
        private static IEnumerable<string> WindowTitles()
        {
            var info = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit(10000);
                return text.Split('\n').Where(line => line.Contains("\"")).Select(line => line.Substring(line.IndexOf('"'))).ToList();
            }
        }
    }
}
