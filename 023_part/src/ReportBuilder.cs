/*
 * Collects the data for the migration reports and passes it to the HTML report generator.
 * GenerateReports first reads the user statistics, then the export and import item results for
 * those users, plus the total statistics, and writes everything under one run folder. The report
 * type and the serialized user ids from the command line decide which users are read. The report
 * type also decides whether item results are read at all. The configuration decides whether the
 * item results come from one shared database or from a separate database per user.
 */
using System;
using System.Collections.Generic;
using System.Text;

using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.Report;

using MelveVia.Grpc.Common.Models.Enums;

using ReportType = mireza.Migration.Report.ReportType;

using NLog;

/// <summary>
/// Access to the database to prepare the data for the reports.
/// </summary>
internal sealed class ReportBuilder
{
    /// <summary>
    /// The logger.
    /// </summary>
    private static Logger log = LogManager.GetLogger(nameof(ReportBuilder));

    /// <summary>
    /// The configuration from the service.
    /// </summary>
    private readonly Configuration configuration;

    /// <summary>
    /// The parameter from the command line call.
    /// </summary>
    private readonly ReportCommandLine parser;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportBuilder"/> class.
    /// </summary>
    /// <param name="config">
    /// The configuration.
    /// </param>
    /// <param name="parser">
    /// The parser.
    /// </param>
    public ReportBuilder(Configuration config, ReportCommandLine parser)
    {
        this.configuration = config;
        this.parser = parser;
    }

    /// <summary>
    /// Writes the HTML reports of the executed migrations (the summary report and one report per
    /// user, as the report type asks) into the folder "ExecutedMigrations {DateTimeString}" under
    /// Directory, the folder that the program opens afterwards.
    /// </summary>
    /// <returns>
    /// Success (2, the exit code that the callers of the report program wait for) once the
    /// reports are written.
    /// </returns>
    public ResultStatus GenerateReports()
    {
        // The user list is read first because both item-result reads below walk it in the per-user
        // database case.
        var userStats = this.GetUserStatistics(this.configuration);
        var exportResults = this.GetItemResults<ItemResultExport>(userStats);
        var importResults = this.GetItemResults<ItemResultImport>(userStats);
        var totalStatistics = TotalStatisticsManager.GetAndLoadInstance(this.configuration);

        // The folder name joins the run's DateTimeString to a fixed prefix; Program opens this
        // same path afterwards.
        var location = System.IO.Path.Combine(parser.DirectoryName, $"ExecutedMigrations {parser.DateTimeString}");

        // The report writer creates the files, not their folders: the user reports go to "users".
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(location, "users"));

        log.Info("Writing the {0} report of {1} users to {2}", parser.ReportType, userStats.Count, location);

        // The averages and run time are passed on as the raw strings from the command line,
        // without parsing here.
        ReportGenerator.GenerateHtmlReports(
            this.configuration,
            location,
            this.configuration.ImportDomain,
            totalStatistics,
            userStats,
            exportResults,
            importResults,
            parser.AverageItemExport,
            parser.AverageItemImport,
            parser.RunTime,
            parser.DateTimeString,
            parser.ReportType);

        // Success is returned whenever the generator returns; failures leave as exceptions, which
        // Main turns into exit code 4.
        return ResultStatus.Success;
    }

    /// <summary>
    /// Gets all user statistics.
    /// </summary>
    /// <param name="config">
    /// The config.
    /// </param>
    /// <returns>
    /// A list with user statistics.
    /// </returns>
    private List<UserStatistics> GetUserStatistics(Configuration config)
    {
        // get the Access Layer
        IDbAccess adminDao = DbAccessFactory.Create(config, typeof(UserStatistics), true);

        var constraint = new List<DbConstraint>();

        List<UserStatistics> userStats;

        // If the user has selected different users
        if ((int)parser.ReportType >= (int)ReportType.SingleIndividual && !string.IsNullOrEmpty(parser.SerializedItemIds))
        {
            // This branch runs only when the report type's numeric value is at least that of
            // SingleIndividual and ids were given; otherwise every user in state Success is read.
            // The ids are decoded in three steps: Base64 to bytes, bytes to UTF-8 text, then text
            // to a JSON list of strings. For example, a list of two ids adds two equality
            // constraints on UserId.
            var items = Convert.FromBase64String(parser.SerializedItemIds);

            var strings = Encoding.UTF8.GetString(items);

            var selectedUsers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(strings);

            selectedUsers.ForEach(
                s => constraint.Add(new DbConstraint { Name = "UserId", Value = s, Operator = "=" }));

            userStats = adminDao.GetObjects<UserStatistics>(constraint, null, true);
        }
        else
        {
            // Without a selection, only users whose state equals Success are read.
            constraint.Add(
                new DbConstraint
                {
                    Name = "state", Value = MigrationState.Success.ToString(), Operator = "=" }); // DbBase stores an enum column as its name

            userStats = adminDao.GetObjects<UserStatistics>(constraint);
        }

        // Sorting with the default comparer of UserStatistics fixes the order of the users in the
        // reports and of the item results collected per user.
        userStats.Sort();
        return userStats;
    }

    /// <summary>
    /// Gets item results for a list of user statistics.
    /// </summary>
    /// <param name="userStats">The user statistics.</param>
    /// <returns>The generic specific list of item result.</returns>
    /// <typeparam name="T">Generic type of item result.</typeparam>
    private List<T> GetItemResults<T>(List<UserStatistics> userStats)
        where T : ItemResult, new()
    {
        // This list is returned empty for the Total report type.
        var itemResults = new List<T>();

        // The total report is the summary alone: no user report, so no item results are read.
        if (parser.ReportType == ReportType.Total)
        {
            return itemResults;
        }

        // Item results are filtered on Code, which is compared as the enum's integer value in text
        // form. The three constraints are for Created, Updated and Warning.
        var constraints = new List<DbConstraint>
                              {
                                  new DbConstraint { Name = "Code", Value = ((int)Code.Created).ToString(), Operator = "=" }, 
                                  new DbConstraint
                                      {
                                          Name = "Code", Value = ((int)Code.Updated).ToString(), Operator = "=" 
                                      }, 
                                  new DbConstraint { Name = "Code", Value = ((int)Code.Warning).ToString(), Operator = "=" }
                              };

        // In a multi-server migration a single query reads all item results from the database
        // opened with the shared user key, without going through the user list.
        if (this.configuration.MultiServerMigration)
        {
            // multi server migration all user statistics are in one database

            IDbAccess adminDao = DbAccessFactory.Create(this.configuration, typeof(T), DbContext.SHARED_USER_KEY);

            // get all item results
            itemResults = adminDao.GetObjects<T>(constraints, null, true);
        }
        else
        {
            // through the user statistics the databases of every mailbox migration is opened and every item result collected
            foreach (UserStatistics stats in userStats)
            {
                // If an item result exists then read the database
                if (!stats.HasItemResults())
                {
                    // Users without item results are skipped, so no database is opened for them.
                    continue;
                }

                // Each user's own database is opened by UserId, with SQL Server not forced.
                var dao = DbAccessFactory.Create(this.configuration, typeof(T), stats.UserId, inheritedMembers: true, forceSqlServer: false);

                // and collect all results depending on the report type
                itemResults.AddRange(dao.GetObjects<T>(constraints, null, true));
            }
        }

        // The results are the concatenation of each user's rows in sorted user order, or the
        // shared query's rows.
        return itemResults;
    }
}
