using Xunit;
using System.Diagnostics;

namespace Tests.Programs
{
    /// <summary>Jobs A1/A5, D1 and D2: the administration console (022 Launcher.Main,
    /// ZenroVoServiceManager.exe) and the desktop migration console (021 Program.Main, ZenroVo.exe)
    /// start under the X server the tests run in and open their main windows.</summary>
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
            var configuration = new mireza.Migration.Core.Configuration
            {
                MigrationPlatform = mireza.Migration.Core.MigrationPlatformExport.Office365,
                MigrationPlatformImport = mireza.Migration.Core.MigrationPlatformImport.Office365
            };
            // The console's defaults of the values that its settings refuse when empty (each setter shows a box).
            var from = new DateTime(2000, 1, 1);
            foreach (var (name, value) in new (string, object)[] { ("SharePointBatchSizeExport", 500), ("SharePointOnPremiseBatchSizeExport", 500),
                ("MicrosoftGraphPageSize", 999), ("MicrosoftGraphPageSizeExport", 999), ("DropboxMaximumResultsPerRequestExport", 1000),
                ("DropboxMaximumResultsPerRequest", 1000), ("DropboxFolderBatchSize", 500), ("DropboxFileBatchSize", 1000),
                ("DropboxBatchTimeoutCheck", 7200000), ("GroupWiseServerPort", 1677), ("Office365GroupTimeoutCheck", 300000), ("SharePointMaxFileSize", 16106127360L),
                ("EmailFromDate", from), ("ChatMessagesFromDate", from), ("AppointmentsFromDate", from), ("DocumentsFromDate", from) })
                typeof(mireza.Migration.Core.Configuration).GetProperty(name)?.SetValue(configuration, value);
            configuration.Save(file);
            try
            {
                AssertOpensWindow(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"), $"\"ZenroVo - {Path.GetFileName(file)}\"", $"--file=\"{file}\"", notShown: "\"ZenroVo - Error\"");
            }
            finally
            {
                File.Delete(file);
            }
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
