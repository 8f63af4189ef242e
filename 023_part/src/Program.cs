/*
 * Builds the migration reports from the command line and a configuration file, then exits with the
 * report status as the process exit code. Arguments are parsed first because they name the
 * configuration file and the output folder. If the configuration asks for it, the program tries to
 * open the written HTML reports.
 */
using System;
using System.Diagnostics;
using System.IO;

using mireza.Migration.Core;

using NLog;

/// <summary>
/// The result report generator. Called via gRPC.
/// </summary>
internal sealed class ReportProgram
{
    /// <summary>
    /// The logger to write log entries.
    /// </summary>
    private static Logger log = LogManager.GetLogger(nameof(ReportProgram));

    /// <summary>
    /// The configuration provided by the configuration file.
    /// </summary>
    private static Configuration configuration;

    /// <summary>
    /// The main method. Entry point in the program.
    /// </summary>
    /// <param name="args">The parameter.</param>
    private static void Main(string[] args)
    {
        var parser = new ReportCommandLine();
        parser.WindowsApplication = true;

        try
        {
            parser.ParseArgs(args);

            // The configuration is loaded from the parsed location and the logger is set up before
            // the builder gets both objects.
            configuration = new Configuration();
            configuration.Load(parser.ConfigurationLocation);
            configuration.InitializeLogger();

            var generator = new ReportBuilder(configuration, parser);

            var returnCode = generator.GenerateReports();

            if (configuration.LaunchReportViewer)
            {
                // Now show the report
                var reportFile = Path.Combine(parser.DirectoryName, $"ExecutedMigrations {parser.DateTimeString}", "*.html");

                try
                {
                    // Any failure to open the viewer is swallowed, so the exit code still reflects
                    // the report result.
                    Process.Start(reportFile);
                }
                catch (Exception)
                {
                }
            }

            // The exit code is the numeric value of the returned ResultStatus.
            Environment.Exit((int)returnCode);
        }
        catch (Exception e)
        {
            log.Error(e, "Error creating migration report.");
            // Any exception from parsing, loading or report building is logged and ends the
            // process with the fixed code 4.
            Environment.Exit(4);
        }
    }
}
