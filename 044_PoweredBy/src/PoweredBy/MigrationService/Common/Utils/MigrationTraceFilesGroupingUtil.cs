using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PoweredBy.MigrationService.Common.Utils
{
    /// <summary>
    /// Files of one group: trace files that share the date written in their names.
    /// </summary>
    public class GroupedFileInfo
    {
        public string GroupName { get; set; }

        public List<FileInfo> FileInfos { get; set; } = new List<FileInfo>();
    }

    /// <summary>
    /// Groups migration trace files by the date in their names. A trace file is named
    /// "{configuration}_{date}{TraceFileSuffix}.csv" (the watcher may put more parts between
    /// configuration and date); the date is the part just before the splitter.
    /// </summary>
    public static class MigrationTraceFilesGroupingUtil
    {
        public const string TraceFileSuffix = "_trace";

        /// <summary>
        /// Groups the files by the name part that stands before the last <paramref name="splitter"/>
        /// and after the '_' before it. A file whose name has no splitter makes a group of its own.
        /// </summary>
        public static IEnumerable<GroupedFileInfo> GroupFileInfosByFileNameDate(IEnumerable<FileInfo> files, string splitter, bool orderByName)
        {
            if (files == null)
            {
                return null;
            }

            var groups = files
                .Where(f => f != null)
                .GroupBy(f => GetGroupName(Path.GetFileNameWithoutExtension(f.Name), splitter), StringComparer.OrdinalIgnoreCase)
                .Select(g => new GroupedFileInfo { GroupName = g.Key, FileInfos = g.ToList() });

            return orderByName ? groups.OrderBy(g => g.GroupName, StringComparer.OrdinalIgnoreCase).ToList() : groups.ToList();
        }

        private static string GetGroupName(string name, string splitter)
        {
            if (string.IsNullOrEmpty(splitter))
            {
                return name;
            }

            var end = name.LastIndexOf(splitter, StringComparison.OrdinalIgnoreCase);
            if (end <= 0)
            {
                return name;
            }

            var head = name.Substring(0, end);
            var start = head.LastIndexOf('_');
            return start >= 0 ? head.Substring(start + 1) : head;
        }
    }

    /// <summary>
    /// Names shared by the migration services: the user statistics columns that the secondary sets
    /// (IDbAccess.SaveSingleObject writes each key as a column name; the columns are UserStatistics'
    /// property names) and the marker that trace file names carry.
    /// </summary>
    public static class Consts
    {
        public const string FIELD_IS_COUNTER_UPDATED = "IsCounterUpdated";
        public const string FIELD_MIGRATION_STATE = "State";
        public const string FIELD_SLAVE_ID = "SlaveId";
        public const string FILE_SPLITTER = MigrationTraceFilesGroupingUtil.TraceFileSuffix;
    }
}
