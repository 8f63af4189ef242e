/*
 * Writes migration result files into a results directory and can then run an external report
 * program over them. GenerateResults drives the flow. When CSV output is requested it first
 * appends per-user statistics to UserStatistics.csv. It then writes export and import item results
 * for each user found, running up to ten users at once. Each user's results go to that user's own
 * per-type CSV file. When a report is requested it launches the report program with the run's
 * parameters, waits for it to exit and records any failure in the returned status rather than
 * throwing.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using RegistryHelper = mireza.Migration.Core.Windows.RegistryHelper;
using MelveVia.Grpc.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace mireza.Migration.MigrationProcess.MigrationResults
{
    /// <summary>
    /// Generates detailed reports of.Results using code from the database to determine which results to write
    /// </summary>
    public partial class MigrationResultsGenerator
    {
        #region declarations

        /// <summary>
        /// Logger named "Detailed"; the statistics and item-result writers only log their failures
        /// and trace counts here, so errors in them do not reach the caller's status.
        /// </summary>
        private static readonly NLog.Logger LOG = NLog.LogManager.GetLogger("Detailed");

        /// <summary>
        /// Static and shared by every call; GenerateResults stores the most recently launched
        /// report process here, so it is also reachable from outside while the report runs.
        /// </summary>
        private static Process process;

        public static Process Process
        {
            get { return process; }
            set { process = value; }
        }

        #endregion declarations

        /// <summary>
        /// Generate detailed.Results
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="parameters"></param>
        public static GenerateResultsStatus GenerateResults(Configuration configuration, GenerateResultsParameters parameters)
        {
            // Every failure below is caught and copied into this status, so callers must check
            // HadError instead of expecting an exception.
            GenerateResultsStatus status = new GenerateResultsStatus();

            try
            {
                if (parameters.GenerateCsv)
                {
                    // The returned ids drive the per-user item-result pass, so a user absent from
                    // the statistics query gets no item-result files.
                    List< string > userIds = WriteUserStatistics(configuration, parameters.DirectoryName);
                    // Each iteration writes the two files named for its own user, and at most ten
                    // users are processed concurrently.
                    Parallel.ForEach(userIds
                        , new ParallelOptions { MaxDegreeOfParallelism = 10 }
                        , userId =>
                        {
                            WriteItemResults<ItemResultExport>(() => { return new ItemResultExport(configuration); }, configuration, parameters.DirectoryName, userId);
                            WriteItemResults<ItemResultImport>(() => { return new ItemResultImport(configuration); }, configuration, parameters.DirectoryName, userId);
                        });

                    // Set only after every user has finished, because Parallel.ForEach returns
                    // only once all iterations complete; an exception in any iteration skips this
                    // and lands in the catch.
                    status.WrittenCsv = true;
                }
                if (parameters.GenerateReport)
                {
                    // DirectoryName is trimmed by its last character, since the writers below
                    // append file names straight onto it and so expect a trailing separator. An
                    // empty DirectoryName makes Substring throw, which is reported through the
                    // status.
                    Dictionary<string, string> values = new Dictionary<string, string>()
                    {
                        { "-ConfigurationLocation", parameters.ConfigurationLocation },
                        { "-DirectoryName", parameters.DirectoryName.Substring(0, parameters.DirectoryName.Length - 1) },
                        { "-RunTime", parameters.RunTime.ToString() },
                        { "-DateTimeString", parameters.DateTimeString},
                        { "-AverageItemImport", parameters.AverageItemImport},
                        { "-AverageItemExport", parameters.AverageItemExport}
                    };

                    string installationPath = RegistryHelper.GetResultsGeneratorInstallationPath();
                    // The report step fails early, with a status error, when no installation path
                    // is found.
                    if (string.IsNullOrEmpty(installationPath))
                    {
                        throw new Exception("Could not locate the installation path of the SummaryReportGenerator - Please ensure it's already installed.");
                    }
                    Process = ProcessUtils.CreateProcessWithPath(installationPath, "ReportProgram.exe", values); // the summary report generator: 023's ReportProgram (ReportProgram.csproj AssemblyName), whose arguments these are
                    Process.Start();
                    // The priority is lowered only after Start, because a process must be running
                    // before its priority class can be set.
                    Process.PriorityClass = ProcessPriorityClass.BelowNormal;
                    // Blocks the calling thread until the report program exits.
                    Process.WaitForExit();
                    // Only exit code 2 is treated as success here; any other value, including 0,
                    // becomes an error in the status.
                    if (Process.ExitCode != 2)
                    {
                        throw new Exception("Non-zero exit code when generating the report, possibly insufficient resources available or file permissions error - Check event log (TODO:Improve the details of this error to make it more informative).");
                    }
                }
            }
            catch (Exception ex)
            {
                status.ErrorMessage = ex.Message;
                status.HadError = true;
            }

            return status;
        }

        /// <summary>
        /// Gets the UserStatistics from the database and writes those that were migrated to a file in the specified directory
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="directoryName"></param>
        public static List<string> WriteUserStatistics(Configuration configuration, string directoryName, string userId = null)
        {
            // A non-empty userId narrows both queries to that single user; null or empty leaves
            // the list empty, which each query below handles differently.
            List<string> userIds = !string.IsNullOrEmpty(userId) ? new List<string>() { userId } : new List<string>();
            WriteUserStatisticsToFile(configuration, directoryName, userIds);
            // The users found in the statistics, whose item results GenerateResults writes next:
            // the one asked for, or else the migration's users.
            return GetUserStatistics(userIds, DbAccessFactory.Create(configuration, typeof(UserStatistics), false, false, false), configuration).Select(s => s.UserId).ToList();
        }

        /// <summary>
        /// Appends statistics rows to UserStatistics.csv in the given directory. Any failure is
        /// logged and swallowed, so GenerateResults continues with the item results.
        /// </summary>
        private static void WriteUserStatisticsToFile(Configuration configuration, string directoryName, List<string> userIds)
        {
            try
            {
                List<MultipleSourceAccountUserStatistics> results = GetMultipleSourceAccountUserStatistics(userIds, configuration);
                // When there are no rows the method returns before opening the file, so an empty
                // run creates no file and no header.
                if (results == null || !results.Any())
                {
                    return;
                }
                var filename = Path.Combine(directoryName, "UserStatistics.csv");
                // Existence is checked before the StreamWriter opens in append mode, because
                // opening it creates the file; checking afterwards would always report true.
                var fileExists = File.Exists(filename);
                using StreamWriter file = new StreamWriter(filename, true);
                // The header and each row are both built by enumerating this same unchanged
                // dictionary, so every value falls under its matching column name. Adding a column
                // needs one entry here.
                var columnItemCodeFunctionMap = new Dictionary<string, Func<UserStatistics, string>>()
                {
                    ["UserId"] = c => c.UserId.ToString(),
                    ["UserExportName"] = c => c.UserExportName.ToString(),
                    ["TotalImportSuccess"] = c => c.TotalImportSuccess.ToString(),
                    ["TotalImportFailure"] = c => c.TotalImportFailure.ToString(),
                    ["TotalExportSuccess"] = c => c.TotalExportSuccess.ToString(),
                    ["TotalExportFailure"] = c => c.TotalExportFailure.ToString(),
                    ["EmailExportSuccess"] = c => c.EmailExportSuccess.ToString(),
                    ["EmailExportFailure"] = c => c.EmailExportFailure.ToString(),
                    ["AppointmentExportSuccess"] = c => c.AppointmentExportSuccess.ToString(),
                    ["AppointmentExportFailure"] = c => c.AppointmentExportFailure.ToString(),
                    ["TaskExportSuccess"] = c => c.TaskExportSuccess.ToString(),
                    ["TaskExportFailure"] = c => c.TaskExportFailure.ToString(),
                    ["ContactExportSuccess"] = c => c.ContactExportSuccess.ToString(),
                    ["ContactExportFailure"] = c => c.ContactExportFailure.ToString(),
                    ["GroupExportSuccess"] = c => c.GroupExportSuccess.ToString(),
                    ["GroupExportFailure"] = c => c.GroupExportFailure.ToString(),
                    ["GroupMemberExportSuccess"] = c => c.GroupMemberExportSuccess.ToString(),
                    ["GroupMemberExportFailure"] = c => c.GroupMemberExportFailure.ToString(),
                    ["DocumentExportSuccess"] = c => c.DocumentExportSuccess.ToString(),
                    ["DocumentExportFailure"] = c => c.DocumentExportFailure.ToString(),
                    ["OtherExportSuccess"] = c => c.OtherExportSuccess.ToString(),
                    ["OtherExportFailure"] = c => c.OtherExportFailure.ToString(),
                    ["FolderExportFailure"] = c => c.FolderExportFailure.ToString(),
                    ["FolderImportFailure"] = c => c.FolderImportFailure.ToString(),
                    ["EmailImportSuccess"] = c => c.EmailImportSuccess.ToString(),
                    ["EmailImportFailure"] = c => c.EmailImportFailure.ToString(),
                    ["AppointmentImportSuccess"] = c => c.AppointmentImportSuccess.ToString(),
                    ["AppointmentImportFailure"] = c => c.AppointmentImportFailure.ToString(),
                    ["TaskImportSuccess"] = c => c.TaskImportSuccess.ToString(),
                    ["TaskImportFailure"] = c => c.TaskImportFailure.ToString(),
                    ["ContactImportSuccess"] = c => c.ContactImportSuccess.ToString(),
                    ["ContactImportFailure"] = c => c.ContactImportFailure.ToString(),
                    ["GroupImportSuccess"] = c => c.GroupImportSuccess.ToString(),
                    ["GroupImportFailure"] = c => c.GroupImportFailure.ToString(),
                    ["GroupMemberImportSuccess"] = c => c.GroupMemberImportSuccess.ToString(),
                    ["GroupMemberImportFailure"] = c => c.GroupMemberImportFailure.ToString(),
                    ["DocumentImportSuccess"] = c => c.DocumentImportSuccess.ToString(),
                    ["DocumentImportFailure"] = c => c.DocumentImportFailure.ToString(),
                    ["OtherImportSuccess"] = c => c.OtherImportSuccess.ToString(),
                    ["OtherImportFailure"] = c => c.OtherImportFailure.ToString(),
                    ["ChatMessageImportSuccess"] = c => c.ChatMessageImportSuccess.ToString(),
                    ["ChatMessageImportFailure"] = c => c.ChatMessageImportFailure.ToString(),
                    ["SizeImported"] = c => c.SizeImported.ToString()
                };
                // The header is written only for a new file, so runs that append to an existing
                // file add rows without repeating it.
                if (!fileExists)
                {
                    file.WriteLine(string.Join(",", columnItemCodeFunctionMap.Keys));
                }
                foreach (UserStatistics itemResult in results)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, Func<UserStatistics, string>> column in columnItemCodeFunctionMap)
                    {
                        sb.AppendQuotedComma(column.Value(itemResult));

                    }
                    file.WriteLine(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                LOG.Error(ex, "Failed to generate UserStatistics");
            }
        }

        /// <summary>
        /// Builds a single UserId constraint and returns the GetObjectsDeferred sequence for rows
        /// of type T belonging to that user.
        /// </summary>
        private static IEnumerable<T> GetDataAccessObjects<T>(Configuration configuration, string userId, bool hasNonTransactionalData) where T : new()
        {
            var keyValues = new List<DbConstraint>() { new DbConstraint() { Name = "UserId", Value = userId } };
            IDbAccess dataAccess = DbAccessFactory.Create(configuration, typeof(T), userId, true);
            return dataAccess.GetObjectsDeferred<T>(keyValues);
        }


        /// <summary>
        /// Adds one UserId "=" constraint per id; an empty list adds none. On a database error it
        /// logs and returns the empty list created first, never null.
        /// </summary>
        private static List<MultipleSourceAccountUserStatistics> GetMultipleSourceAccountUserStatistics(List<string> userIds, Configuration configuration)
        {
            List<MultipleSourceAccountUserStatistics> results = new List<MultipleSourceAccountUserStatistics>();
            try
            {
                IDbAccess dataAccess = DbAccessFactory.Create(configuration, typeof(MultipleSourceAccountUserStatistics), null, true, true, false);


                List<DbConstraint> dbConstraints = new List<DbConstraint>();
                userIds.ForEach(userId => dbConstraints.Add(new DbConstraint() { Name = "UserId", Value = userId, Operator = "=" }));

                // The results are the multi-source statistics type, but the writer reads them
                // through the UserStatistics column map.
                results = dataAccess.GetObjects<MultipleSourceAccountUserStatistics>(dbConstraints, null, true, -1);
            }
            catch (Exception ex)
            {
                LOG.Error(ex, "GetMultipleSourceAccountUserStatistics");
            }
            return results;
        }

        /// <summary>
        /// Chooses its filter from the id list: ids given means rows matching those UserIds; none
        /// means every row whose Status differs from Success.
        /// </summary>
        private static List<UserStatistics> GetUserStatistics(List<string> userIds, IDbAccess _dataAccess, Configuration _configuration)
        {
            List<UserStatistics> results;
            if (userIds == null || userIds.Count == 0)
            {
                // ToString("d") renders the enum as its numeric value, so the filter compares
                // Status against the number stored for Success.
                results = _dataAccess.GetObjects<UserStatistics>(
                    new List<DbConstraint>(){
                        new DbConstraint(){ Name="Status", Value=MigrationState.Success.ToString("d"), Operator="<>" }
                    }, null, false, -1);
            }
            else
            {
                List<DbConstraint> dbConstraints = new List<DbConstraint>();
                userIds.ForEach(userId => dbConstraints.Add(new DbConstraint() { Name = "UserId", Value = userId, Operator = "=" }));

                results = _dataAccess.GetObjects<UserStatistics>(dbConstraints, null, true, -1);
            }
            return results;
        }



        #region ItemResult

        /// <summary>
        /// Instantiates the type specified returning a writable type. Useful to avoid creating a metadata set per tenant.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="configuration"></param>
        /// <param name="directoryName"></param>
        /// <param name="userId"></param>
        public static void WriteItemResults<T>(Func<T> creator, Configuration configuration, string directoryName, string userId) where T : ItemResult, new()
        {
            // Reads the item results of type T for one user and appends them to that user's CSV
            // file.
            IDbAccess dataAccess = null;

            // In a multi-server migration the access object is always created for user "1". The
            // rows are still filtered by the real userId below, so each user's file holds only
            // that user's results.
            if (configuration.MultiServerMigration) // Target tenant
            {                                              // We need to WRITE results in an non transactional table created by UserStatistics on Refresh so we need a concrete class but don't specify a userid to avoid creating tables for each user
                dataAccess = DbAccessFactory.CreateNonCached(configuration, typeof(T), "1", true, true, false); // Target tenant userId is 1
            }
            else
            {
                dataAccess = DbAccessFactory.CreateNonCached(configuration, typeof(T), userId, true, false, false);
            }
            IEnumerable<T> itemResults;
            // With RecordAllResults every row for the user is written. Otherwise rows whose Code
            // is 200, 201 or 501 are left out, each exclusion being its own "<>" constraint.
            if (configuration.RecordAllResults)
            {
                itemResults = dataAccess.GetObjectsDeferred<T>(new Dictionary<string, Object>() { { "UserId", userId } });
            }
            else
            {
                itemResults = dataAccess.GetObjectsDeferred<T>(new List<DbConstraint>() {
                        new DbConstraint(){ Name="UserId", Value=userId },
                        new DbConstraint(){ Name="Code", Value=200.ToString(), Operator="<>" },
                        new DbConstraint(){ Name="Code", Value=201.ToString(), Operator="<>" },
                        new DbConstraint(){ Name="Code", Value=501.ToString(), Operator="<>" },
                    });
            }
            WriteDataSetToFile(itemResults, directoryName, userId);
        }

        /// <summary>
        /// Appends one CSV row per item, so a second run for the same user and type adds to the
        /// existing file.
        /// </summary>
        public static void WriteDataSetToFile<T>(IEnumerable<T> items, string directoryName, string userId) where T : ItemResult
        {
            // The name is the directory, the type name, a dash and the user id with '/' replaced
            // by '-'. For example, directory "C:\out\", ItemResultExport and user "a/b" give
            // "C:\out\ItemResultExport-a-b.csv"; a null user id yields "ItemResultExport-.csv".
            string filename = directoryName + typeof(T).Name + "-" + (!string.IsNullOrEmpty(userId) ? userId.Replace('/', '-') : userId) + ".csv";
            var fileExists = File.Exists(filename);
            using (StreamWriter file = new StreamWriter(filename, true))
            {
                // Flushing after every line keeps what was written on disk if enumerating the
                // items fails partway.
                file.AutoFlush = true;
                // The header has ten columns, and each row below appends exactly ten values in the
                // same order; four are always empty.
                if (!fileExists)
                {
                    file.WriteLine("\"Type\",\"DetailedType\",\"Code\",\"Id\",\"Reason\",\"FilePath\",\"UserId\",\"Details\",\"AdditionalInfo\",\"ParentId\"");
                }
                int writtenCount = 0;
                foreach (T itemResult in items)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendQuotedComma(string.Empty); // Type: ItemResult has none
                    sb.AppendQuotedComma(itemResult.DetailedType);
                    sb.AppendQuotedComma(itemResult.Code.ToString());
                    sb.AppendQuotedComma(itemResult.Id);
                    // Only Reason and Details pass through Escape, because these free-text fields
                    // can hold quotes and line breaks.
                    sb.AppendQuotedComma(Escape(itemResult.Reason));
                    sb.AppendQuotedComma(string.Empty); // FilePath: ItemResult has none
                    sb.AppendQuotedComma(itemResult.UserId);
                    sb.AppendQuotedComma(Escape(itemResult.Details));
                    sb.AppendQuotedComma(string.Empty); // AdditionalInfo: ItemResult has none
                    sb.AppendQuotedComma(string.Empty); // ParentId: ItemResult has none
                    file.WriteLine(sb.ToString());
                    writtenCount++;
                }
                // The count is only traced, not returned, so callers cannot tell how many rows
                // were written.
                LOG.Trace("Wrote {0} item results to {1}", writtenCount, filename);
            }
        }

        /// <summary>
        /// Ensures the details don't insert invalid characters which would make the csv inconsistent
        /// </summary>
        /// <param name="detailedReason"></param>
        private static string Escape(string detailedReason)
        {
            // Null and empty input are returned unchanged, so a null Reason or Details reaches the
            // row builder as null.
            if (string.IsNullOrEmpty(detailedReason)) return detailedReason; // Nothing to do
            detailedReason = detailedReason.Replace(@"""", @"""""");
            // Carriage returns and line feeds both become spaces, so a "\r\n" pair turns into two
            // spaces and each record stays on one line.
            detailedReason = detailedReason.Replace('\r', ' ');
            detailedReason = detailedReason.Replace('\n', ' ');
            detailedReason = detailedReason.Replace('\"', '\'');
            return detailedReason;
        }

        #endregion ItemResult
    }
}
