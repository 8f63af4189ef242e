using System;
using System.IO;
using System.Linq;

using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.EmailArchive;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.MailArchive
{
    /// <summary>
    /// Exports one mail archive file, or every archive file of a folder tree, through the core's
    /// MailArchiveExporter. The files of a folder are labelled with that folder's path below the
    /// root folder (the root's own name for files directly in it).
    /// </summary>
    public sealed class MailArchiveMigrationItemProcessor : IDisposable
    {
        private readonly MailArchiveExporter _exporter;

        public MailArchiveMigrationItemProcessor(Configuration configuration, UserConfiguration user, IUserStatistics statistics, IImportMonitor monitor)
        {
            _exporter = new MailArchiveExporter(configuration, user, statistics, monitor);
        }

        public void ProcessFile(string filePath, string folderName, bool hasCachedLabels, bool isChat)
        {
            _exporter.ProcessFile(filePath, folderName, hasCachedLabels, isChat);
        }

        public void ProcessDirectory(string directory, string rootDirectory)
        {
            var relative = directory.Substring(Math.Min(rootDirectory.Length, directory.Length)).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var folderName = string.IsNullOrEmpty(relative) ? new DirectoryInfo(directory).Name : relative.Replace(Path.DirectorySeparatorChar, '/');

            foreach (var file in Directory.GetFiles(directory).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                ProcessFile(file, folderName, false, false);
            }

            foreach (var subDirectory in Directory.GetDirectories(directory).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                ProcessDirectory(subDirectory, rootDirectory);
            }
        }

        public void Dispose()
        {
            (_exporter as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Runs a user's export so that it always ends in a result status: the run's own status is
    /// returned as it is, and an exception out of it is logged and ends as UnknownException (or
    /// UserStoppedByUser after a stop request).
    /// </summary>
    internal static class ExecutionReports
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(ExecutionReports));

        internal static ResultStatus EnforceMigrationState(Configuration configuration, UserConfiguration userConfiguration, Func<ResultStatus> process)
        {
            try
            {
                return process();
            }
            catch (Exception ex)
            {
                var error = ex is AggregateException aggregate && aggregate.InnerException != null ? aggregate.InnerException : ex;
                Logger.Error(error, "Export of {user} ({application}) has failed", userConfiguration?.ExportName, configuration?.ApplicationName);
                return Controller.Stop ? ResultStatus.UserStoppedByUser : ResultStatus.UnknownException;
            }
        }
    }
}
