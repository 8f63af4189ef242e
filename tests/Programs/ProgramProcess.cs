using System.Diagnostics;

namespace Tests.Programs
{
    /// <summary>Starts a program of the solution (built into its own bin folder beside the
    /// tests) under Mono and collects its exit code and output.</summary>
    internal static class ProgramProcess
    {
        public static string Find(string project, string exeName)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (var configuration in new[] { "Release", "Debug" })
                {
                    var exe = Path.Combine(dir.FullName, project, "bin", configuration, exeName);
                    if (File.Exists(exe))
                    {
                        return exe;
                    }
                }
            }
            throw new FileNotFoundException($"{project}/bin/*/{exeName} is not built");
        }

        public static (int ExitCode, string Output) Run(string exe, string arguments, IDictionary<string, string> environment = null, int timeoutMs = 180000)
        {
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                start.EnvironmentVariables[pair.Key] = pair.Value;
            }
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException($"{Path.GetFileName(exe)} did not end: {output.Result}{error.Result}");
                }
                return (process.ExitCode, output.Result + error.Result);
            }
        }
    }
}
