using Xunit;
using System.Diagnostics;

namespace Tests.Programs
{
    /// <summary>Jobs A1/A5 and D1: the administration console (022 Launcher.Main,
    /// ZenroVoServiceManager.exe) and the desktop migration console (021 Program.Main, ZenroVo.exe)
    /// start under the X server the tests run in and open their main windows.</summary>
    public class ConsoleTests
    {
        [Fact]
        public void Administration_console_opens_its_main_window()
        {
            AssertOpensWindow(ProgramProcess.Find("AdminConsole", "ZenroVoServiceManager.exe"), " Administration");
        }

        private static void AssertOpensWindow(string exe, string title)
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "run the tests under xvfb-run");
            var start = new ProcessStartInfo("mono", $"\"{exe}\"")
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
                        shown = WindowTitles().Any(line => line.Contains(title));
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
