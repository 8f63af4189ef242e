using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.Domain.Flamingo
{
    /// <summary>
    /// Sends the Windows Update logs of this machine to the cloud storage of the (first) project's
    /// customer, zipped into the WindowUpdatesLog path of the project's domain for today.
    /// </summary>
    public partial class WindowUpdatesLogManager
    {
        public void ProcessLogs()
        {
            try
            {
                var project = GetProject();
                if (project == null)
                {
                    Logger.Info("No project found; Windows Update logs are not sent.");
                    return;
                }

                var files = GetWindowsUpdateLogFiles();
                if (files.Count == 0)
                {
                    Logger.Info("No Windows Update log files found.");
                    return;
                }

                var bucketFileName = GetTraceFilesBucketPath(project.Domain, DispatchFilesType.WindowUpdatesLog)
                                     + $"{Environment.MachineName}_{DateTime.UtcNow:yyyyMMddHHmmss}.zip";
                var sent = _cloudStorageFilesDispatcher.ZipAndSendFiles(files, bucketFileName, project.CustomerId);
                Logger.Info("Windows Update logs ({0} files) sent to {1}: {2}", files.Count, bucketFileName, sent);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to process Windows Update logs.");
            }
        }

        private void InternalOnInstallCompleted()
        {
            ProcessLogs();
        }

        private void InternalOnReportCleanupCompleted()
        {
            ProcessLogs();
        }

        /// <summary>
        /// The classic WindowsUpdate.log in the Windows folder and the files under
        /// Windows\Logs\WindowsUpdate, where they exist.
        /// </summary>
        private static List<string> GetWindowsUpdateLogFiles()
        {
            var files = new List<string>();
            var windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (string.IsNullOrEmpty(windowsFolder))
            {
                return files;
            }

            var classicLog = Path.Combine(windowsFolder, "WindowsUpdate.log");
            if (File.Exists(classicLog))
            {
                files.Add(classicLog);
            }

            var logsFolder = Path.Combine(windowsFolder, "Logs", "WindowsUpdate");
            if (Directory.Exists(logsFolder))
            {
                files.AddRange(Directory.GetFiles(logsFolder));
            }

            return files;
        }
    }
}
