/*
 * An NLog file target registered under the type name MigrationTrace. It also has a helper that
 * closes and reinitializes the target named Migration when that target's current log file exists.
 */
using NLog;
using NLog.Targets;
using mireza.Migration.Core;
using PoweredBy.Domain;

namespace PoweredBy.MigrationService.Common
{
    /// <summary>
    /// Provides helper methods for managing migration technical tracing
    /// </summary>
    [Target("MigrationTrace")]
    public class MigrationTraceTarget : FileTarget
    {
        public MigrationTraceTarget()
        {
        }

        /// <summary>
        /// Closes the target, which releases its open files, and then initializes it again.
        /// </summary>
        public void ReinitializeTarget()
        {
            CloseTarget();
            InitializeTarget();
        }

        public static void ArchiveTrace(Configuration configuration)
        {
            MigrationTraceTarget target =
                LogManager.Configuration.FindTargetByName<MigrationTraceTarget>(
                    "Migration");

            // The layout is rendered with an empty event, so parts of the file name that depend on
            // event data resolve to empty or default values.
            string fileName = target.FileName.Render(new LogEventInfo());

            // If file can't be found then exit
            if (!System.IO.File.Exists(fileName))
            {
                return;
            }

            target.ReinitializeTarget();
        }
    }
}
