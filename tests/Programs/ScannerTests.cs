using Xunit;
using mireza.Migration.Core;

namespace Tests.Programs
{
    /// <summary>Jobs S1/S2: the environment scanner (041 EnvironmentScanProcess.exe) reads its options
    /// as JSON from the "Options" variable and dispatches the scan.</summary>
    public class ScannerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "scan-" + Guid.NewGuid().ToString("N"));

        public ScannerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>A malformed Options value is logged and the process ends normally (Program
        /// catches every failure), without an unhandled exception.</summary>
        [Fact]
        public void Malformed_options_end_the_process_without_a_crash()
        {
            var exe = ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe");
            var (exitCode, output) = ProgramProcess.Run(exe, string.Empty,
                new Dictionary<string, string> { ["Options"] = "{ \"ConfigurationPath\": " });
            Assert.True(exitCode == 0, $"exit {exitCode}: {output}");
            Assert.DoesNotContain("Unhandled Exception", output);
        }

    }
}
