using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.Report;
using Newtonsoft.Json;
using NLog;

using ReportType = mireza.Migration.Report.ReportType;

internal sealed class Launcher
{
    #region Private Members

    // Create a logger for use in this class
    private static readonly Logger Logger = LogManager.GetLogger("ReportProgram");
    private static Configuration configuration;

    #endregion

    #region Public Methods

    /// <summary>
    /// Boring main entry point
    /// </summary>
    private static void Main(string[] args)
    {
        var clp = new ReportArguments() { WindowsApplication = true };
        try
        {
            clp.ParseArgs(args);
            // initialize the config file
            configuration = new Configuration();
            // The configuration must load before InitializeLogger; errors before that point are
            // logged through whatever NLog setup already exists.
            configuration.Load(clp.Configuration, true, false);
            // Init logger
            configuration.InitializeLogger();
            // generate report
            var generator = new ReportBuilder(configuration, clp);
            var returnCode = ResultStatus.None;
            if (configuration.ReportFormatType == ReportFormatType.Html)
            {
                returnCode = generator.BuildHtmlReports();
            }
            if (configuration.ReportFormatType == ReportFormatType.Pdf)
            {
                returnCode = generator.BuildReports();
            }
            // With a format other than Html or Pdf, no report is built, the code stays None and
            // the path ends at Directory with no file name.
            if (configuration.LaunchReportViewer)
            {
                // launch report viewer
                var auditFileName = string.Empty;
                if (configuration.ReportFormatType == ReportFormatType.Html)
                {
                    // ReportGenerator.GenerateHtmlReports writes the summary report as
                    // "{DateTimeStr}-agencyreport.html" in Directory.
                    auditFileName = clp.DateTimeStr + "-agencyreport.html";
                }
                if (configuration.ReportFormatType == ReportFormatType.Pdf)
                {
                    // ReportGenerator.GenerateReports writes it as "_Report_{DateTimeStr}.pdf".
                    auditFileName = "_Report_" + clp.DateTimeStr + ".pdf";
                }
                // The viewer path is Directory + separator + the report's file name, e.g. "C:\out"
                // and "run1" give "C:\out\run1-agencyreport.html".
                var param = string.Format("{0}{1}", clp.Directory + Path.DirectorySeparatorChar, auditFileName);

                try
                {
                    // Process.Start on a file path opens it with the shell's default program; any
                    // failure is swallowed so a missing viewer does not change the exit code.
                    Process.Start(param);
                }
                catch (Exception)
                {
                    // Ignore if the viewer cannot be started
                }
            }
            // The process exit code is the ResultStatus value, None if no report format matched.
            Environment.Exit((int)returnCode);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unexpected error while generating report.");
            // Exit code 4 marks any unexpected failure, including argument parsing and
            // configuration loading.
            Environment.Exit(4);
        }
    }

    #endregion
}

internal sealed class ReportArguments : CommandLineParser
{
    #region Private Members

    private string mConfig;
    private string mDirectory;
    private string mRunTime;
    private string mDateTimeStr;
    private string mAverageItemImport;
    private string mAverageItemExport;
    private ReportType mReportType;
    private string mSerializedItemIds;

    #endregion

    #region Constructors

    public ReportArguments()
        : base()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Configuration file path + name
    /// </summary>
    [Option("Configuration file path + name")]
    public string Configuration
    {
        get { return mConfig; }
        set { mConfig = value; }
    }

    /// <summary>
    /// Directory where the result file will be saved
    /// </summary>
    [Option("Directory where the result file will be saved")]
    public string Directory
    {
        get { return mDirectory; }
        set { mDirectory = value; }
    }

    /// <summary>
    /// Run time string
    /// </summary>
    [Option("Run time string")]
    public string RunTime
    {
        get { return mRunTime; }
        set { mRunTime = value; }
    }

    /// <summary>
    /// Run date and time string
    /// </summary>
    [Option("Run date and time string")]
    public string DateTimeStr
    {
        get { return mDateTimeStr; }
        set { mDateTimeStr = value; }
    }

    [Option("Average number of items imported per second")]
    public string AverageItemImport
    {
        get { return mAverageItemImport; }
        set { mAverageItemImport = value; }
    }

    [Option("Average number of items exported per second")]
    public string AverageItemExport
    {
        get { return mAverageItemExport; }
        set { mAverageItemExport = value; }
    }

    [Option("Report type")]
    public ReportType ReportType
    {
        get { return mReportType; }
        set { mReportType = value; }
    }

    /// <summary>
    /// If serialized item IDs are provided. report will be generated only for these item IDs
    /// </summary>
    [Option("Base64 of a UTF-8 JSON list of the user ids to report on")]
    public string SerializedItemIds
    {
        get { return mSerializedItemIds; }
        set { mSerializedItemIds = value; }
    }

    #endregion
}

/// <summary>
/// Collects report data from the migration database and hands it to ReportGenerator; output goes
/// under Directory with a trailing separator added.
/// </summary>
internal sealed class ReportBuilder
{
    #region Private Members

    private readonly ReportArguments _parser;
    private readonly Configuration _configuration;

    #endregion

    #region Public Members

    public ReportBuilder(Configuration configuration, ReportArguments parser)
    {
        _configuration = configuration;
        _parser = parser;
    }

    #endregion

    #region Private Members

    // Create a logger for use in this class
    private static readonly Logger Logger = LogManager.GetLogger("ReportGenerator");

    #endregion

    #region Public Methods

    /// <summary>
    /// Builds the HTML reports from finished or selected users, their item results and the run
    /// totals; it always reports Completed, since failures surface as exceptions.
    /// </summary>
    public ResultStatus BuildHtmlReports()
    {
        // now fetch the data
        // user list
        var user_list = FetchUserList(_configuration);
        // item results
        var export_item_list = FetchItemList<ItemResultExport>(user_list);
        var import_item_list = FetchItemList<ItemResultImport>(user_list);
        // total stats
        var total_stats = TotalStatisticsManager.GetAndLoadInstance(_configuration);
        // call report generator class
        ReportGenerator.GenerateHtmlReports(
            _configuration,
            _parser.Directory + Path.DirectorySeparatorChar,
            _configuration.ImportDomain,
            total_stats,
            user_list,
            export_item_list,
            import_item_list,
            _parser.AverageItemExport,
            _parser.AverageItemImport,
            _parser.RunTime,
            _parser.DateTimeStr,
            _parser.ReportType);
        return ResultStatus.Completed;
    }

    /// <summary>
    /// Same data as the HTML path, but the report type is not passed on to the generator.
    /// </summary>
    public ResultStatus BuildReports()
    {
        // now fetch the data
        // user list
        var user_list = FetchUserList(_configuration);
        // item results
        var export_item_list = FetchItemList<ItemResultExport>(user_list);
        var import_item_list = FetchItemList<ItemResultImport>(user_list);
        // total stats
        var total_stats = TotalStatisticsManager.GetAndLoadInstance(_configuration);
        // call report generator class
        ReportGenerator.GenerateReports(
            _configuration,
            _parser.Directory + Path.DirectorySeparatorChar,
            _configuration.ImportDomain,
            total_stats,
            user_list,
            export_item_list,
            import_item_list,
            _parser.AverageItemExport,
            _parser.AverageItemImport,
            _parser.RunTime,
            _parser.DateTimeStr);
        return ResultStatus.Completed;
    }

    #endregion

    #region Private Methods

    private List<UserStatistics> FetchUserList(Configuration configuration)
    {
        var db = DbAccessFactory.Create(
            configuration,
            typeof(UserStatistics),
            null,
            true,
            true);
        // user query constraints
        var constr_user = new List<DbConstraint>();
        // if serialized items are provided. it should just pick them
        List<UserStatistics> user_list;
        // The ID list is used only when ReportType is SingleIndividual or MultiIndividual and IDs were
        // given; otherwise every finished user is reported, even if IDs were passed.
        if (_parser.ReportType >= ReportType.SingleIndividual && !string.IsNullOrEmpty(_parser.SerializedItemIds))
        {
            // The argument must be Base64 of a UTF-8 JSON array of strings; bad Base64 or JSON
            // throws here and Main exits with code 4.
            var user_ids = JsonConvert.DeserializeObject<List<string>>(System.Text
                .Encoding
                .UTF8
                .GetString(Convert.FromBase64String(_parser.SerializedItemIds)));
            // One "UserId =" constraint is added per ID; the final true argument to GetObjects
            // differs from the finished-user query below, so how these constraints combine is
            // decided there.
            user_ids.ForEach(uid =>
            {
                constr_user.Add(new DbConstraint()
                {
                    Name = "UserId",
                    Value = uid,
                    Operator = "="
                });
            });
            user_list = db.GetObjects<UserStatistics>(constr_user, null, true);
        }
        else
        {
            //get all finished user objects
            constr_user.Add(new DbConstraint()
            {
                Name = "State",
                Value = MigrationState.Success.ToString(),
                Operator = "="
            });
            user_list = db.GetObjects<UserStatistics>(constr_user, null, false);
        }
        // sort the list
        user_list.Sort();
        return user_list;
    }

    private List<T> FetchItemList<T>(List<UserStatistics> user_list) where T : ItemResult, new()
    {
        var item_list = new List<T>();
        // The total report is the summary alone (no user report), so no item results are read:
        // both item lists stay empty and no database is touched.
        if (_parser.ReportType == ReportType.Total)
        {
            return item_list;
        }
        // query constraints for the item results
        var constr_item = new List<DbConstraint>();
        // Three constraints on the same Code column, combined as alternatives (OR); the codes 200,
        // 201 and 501 pick which results are reported.
        constr_item.Add(new DbConstraint()
        {
            Name = "Code",
            Value = 200.ToString(),
            Operator = "="
        });
        constr_item.Add(new DbConstraint()
        {
            Name = "Code",
            Value = 201.ToString(),
            Operator = "="
        });
        constr_item.Add(new DbConstraint()
        {
            Name = "Code",
            Value = 501.ToString(),
            Operator = "="
        });
        // get the data - based on migration mode
        if (_configuration.MultiServerMigration)
        {
            // fetch from the master migration table
            var method = DbAccessFactory.Create(
                _configuration,
                typeof(T),
                "MasterMigrationRecord",
                true,
                true);
            // In multi-server mode every matching row in the master table is returned, not just
            // rows for the users in user_list.
            item_list = method.GetObjects<T>(constr_item, null, true);
        }
        else
        {
            // fetch each item and add
            IDbAccess db;
            // In single-server mode each user's items come from a store keyed by that user's
            // UserId, so one access object is created per user with results; users without results
            // are skipped entirely.
            foreach (var user in user_list)
            {
                if (user.HasItemResults())
                {
                    db = DbAccessFactory.Create(
                        _configuration,
                        typeof(T),
                        user.UserId,
                        true,
                        false);
                    item_list.AddRange(db.GetObjects<T>(constr_item, null, true));
                }
            }
        }
        return item_list;
    }
    #endregion
}
