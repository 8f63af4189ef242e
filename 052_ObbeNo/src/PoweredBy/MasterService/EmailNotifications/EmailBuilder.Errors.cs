using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PoweredBy.MasterService.EmailNotifications
{
    public partial class EmailBuilder
    {
        /// <summary>
        /// How many different failure reasons each side lists; the rest are counted together.
        /// </summary>
        private const int MaxSummarizedReasons = 10;

        /// <summary>
        /// The migration's failed items (codes 400 and 500) grouped by reason, most frequent first,
        /// export and import separately, in the same block style as the statistics.
        /// </summary>
        private static string BuildSummarizedErrors(Configuration configuration, string migrationId, string configurationName)
        {
            var sb = new StringBuilder("Errors");
            sb.AppendLine();
            sb.AppendFormat("Migration: {0} ({1}) {2}", configurationName, migrationId, Environment.NewLine);
            try
            {
                if (configuration == null)
                {
                    sb.AppendLine("No configuration to read the errors from.");
                }
                else
                {
                    AppendSummarizedErrors(sb, "Export", ReadFailures<ItemResultExport>(configuration));
                    AppendSummarizedErrors(sb, "Import", ReadFailures<ItemResultImport>(configuration));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to build the error summary of migration {0}", migrationId);
                sb.AppendFormat("** ERROR WHILE QUERYING MIGRATION ERRORS **{0}", Environment.NewLine);
            }

            sb.AppendLine("--------------------------");
            return sb.ToString();
        }

        private static void AppendSummarizedErrors(StringBuilder sb, string side, IEnumerable<ItemResult> failures)
        {
            var groups = failures.GroupBy(r => string.IsNullOrWhiteSpace(r.Reason) ? "(no reason given)" : r.Reason.Trim())
                .Select(g => new { Reason = g.Key, Count = g.Count() })
                .OrderByDescending(g => g.Count)
                .ToList();
            sb.AppendFormat("Total {0} Failures: {1} {2}", side, groups.Sum(g => g.Count), Environment.NewLine);
            foreach (var group in groups.Take(MaxSummarizedReasons))
            {
                sb.AppendFormat("  {0} x {1} {2}", group.Count, group.Reason, Environment.NewLine);
            }

            if (groups.Count > MaxSummarizedReasons)
            {
                sb.AppendFormat("  {0} x other reasons {1}", groups.Skip(MaxSummarizedReasons).Sum(g => g.Count), Environment.NewLine);
            }
        }

        private static IEnumerable<ItemResult> ReadFailures<T>(Configuration configuration) where T : ItemResult, new()
        {
            // Multi-server results share one table per configuration (user id "1").
            IDbAccess dataAccess = DbAccessFactory.CreateNonCached(configuration, typeof(T), "1", true, configuration.MultiServerMigration, false);
            var failures = new List<ItemResult>();
            foreach (var code in new[] { ItemResult.RESULT_FAILURE, ItemResult.RESULT_FAILURE_EXISTS })
            {
                failures.AddRange(dataAccess.GetObjectsDeferred<T>(new List<DbConstraint> { new DbConstraint { Name = "Code", Value = code.ToString() } }));
            }

            return failures;
        }
    }
}
