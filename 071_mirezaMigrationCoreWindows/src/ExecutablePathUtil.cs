/*
 * Rebuilds a development-tree path from the running executable's path. The path is cut after its
 * first src component, a fixed StatsProcessor subpath is appended, and then everything from the
 * Installer component onward is appended. The three public methods differ only in the subpath they
 * pass to the private worker, and each returns null when src or Installer is absent. For
 * C:\repo\src\Installer\bin\Debug, the migration worker variant returns
 * C:\repo\src\StatsProcessor\bin\FileCrawler\Installer\bin\Debug\.
 */
using System.IO;
using System.Linq;
using mireza.Common;

namespace mireza.Migration.Core.Windows
{
    /// <summary>
    /// Provides support for getting the conditional execution path of an executable given the current executable path.
    /// These utilities are to enable debugging and to work around the installer setup when the intaller path is a subdirectory of the solution path.
    /// 
    /// For example, this enables the FileCrawler installer to be placed within FileCrawlerSolutionPath\StatsProcessor\bin\FileCrawler\Setup.exe
    /// </summary>
    public static class ExecutablePathUtil
    {
        private static readonly string MigrationWorkerDebugExistsPath = $@"\StatsProcessor{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}FileCrawler{Path.DirectorySeparatorChar}";
        private static readonly string ResultsGeneratorDebugExistsPath = $@"\StatsProcessor{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}ResultsGenerator{Path.DirectorySeparatorChar}";
        private static readonly string StatsProcessorDebugExistsPath = $@"\StatsProcessor{Path.DirectorySeparatorChar}";
        private static readonly string PathSeparator = $"{Path.DirectorySeparatorChar}";

        public static string GetMigrationWorkerDebugPath(string currentExecutionPath)
        {
            return GetStatsProcessorDebugPath(currentExecutionPath, MigrationWorkerDebugExistsPath);
        }

        public static string GetResultsGeneratorDebugPath(string currentExecutionPath)
        {
            return GetStatsProcessorDebugPath(currentExecutionPath, ResultsGeneratorDebugExistsPath);
        }

        public static string GetStatsProcessorDebugPath(string currentExecutionPath)
        {
            return GetStatsProcessorDebugPath(currentExecutionPath, StatsProcessorDebugExistsPath);
        }

        private static string GetStatsProcessorDebugPath(string currentExecutionPath, string debugDirectoryPath)
        {
            ThrowIf.Argument.IsEmpty(currentExecutionPath, nameof(currentExecutionPath));

            // Empty entries are dropped so doubled or trailing separators give no blank
            // components; the src and Installer lookups below are case-sensitive, so Src is not
            // matched.
            var currentExecutionComponents = currentExecutionPath.Split(new[] { Path.DirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries).ToList();

            if (currentExecutionComponents.Count > 0)
            {
                var srcDirectoryIndex = currentExecutionComponents.IndexOf("src");

                if (srcDirectoryIndex > -1)
                {
                    // GetRange(0, srcIndex + 1) keeps src itself; the subpath brings its own
                    // leading and trailing separators.
                    var statsProcDebugPath = string.Join(PathSeparator, currentExecutionComponents.GetRange(0, srcDirectoryIndex + 1)) + debugDirectoryPath;

                    var unblockedBinIndex = currentExecutionComponents.IndexOf("Installer");

                    if (unblockedBinIndex > -1)
                    {
                        // Copies everything from Installer to the end and adds a trailing
                        // separator so the result names a directory.
                        statsProcDebugPath += string.Join(PathSeparator, currentExecutionComponents.GetRange(unblockedBinIndex, currentExecutionComponents.Count - unblockedBinIndex)) + PathSeparator;
                        return statsProcDebugPath;
                    }
                }
            }

            // Reached when the path has no components, no src, or no Installer.
            return null;
        }
    }
}
