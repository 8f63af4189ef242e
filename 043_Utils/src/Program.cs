/*
 * Parses command-line options, builds a DI container from them, runs the export through
 * MigrationRunner and exits with the returned status as the process exit code. RunMigration parses
 * the arguments again, registers the container with DIProvider before creating the runner, and
 * shuts down the Redis connection helper whether the run succeeds or fails. Any exception that
 * escapes is logged and the process exits with code 4.
 */
using System;
using Autofac;
using Autofac.Extensions.DependencyInjection;

using MelveVia.Grpc.Common.Models.Enums;

using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;


using mireza.Migration.MigrationWorker.Utils;
using NLog;

/// <summary>
/// Program
/// </summary>
public static class Program
{
    /// <summary>
    /// NLog Logger 
    /// </summary>
    private static readonly Logger _log = LogManager.GetLogger("MigrationServiceMain");


    /// <summary>
    /// Main program
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        try
        {
            WorkerOptions options = GetOptions(args);
            var container = DIRegistration.Build(options);

            // The ResultStatus value is cast to int and becomes the exit code.
            Environment.Exit((int)RunMigration(args, container));
        }
        catch (Exception Ex)
        {
            _log.Error(Ex, "Unhandle exception. Migration aborted {0}", Ex.Message);

            //Write error to log and exit with error code
            LogManager.Flush();
            // Code 4 reports an unhandled failure; the log is flushed first so the error entry is
            // written.
            Environment.Exit(4);
        }
    }

    private static WorkerOptions GetOptions( string[] args)
    {
        WorkerOptions options = new WorkerOptions();
        options.ParseArgs(args);
        return options;
    }



    /// <summary>
    /// Execute Parameters
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public static ResultStatus RunMigration(string[] args, IContainer container)
    {
        try
        {

            WorkerOptions options = GetOptions(args);
            // Done before the runner is created so the shared provider is set when the export
            // runs.
            DIProvider.Init(container, new AutofacServiceProvider(container));

            _log.Info("Start migration {0}", DateTime.Now);


            foreach (string arg in args)
            {
                _log.Info($"Run with Parameter> {arg}");
            }

            var service = new MigrationRunner(options);

            var result = service.RunExport();

            _log.Info("Finish migration {0}", DateTime.Now);

            return result;
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Worker execution error");
            // Rethrown so Main logs it and exits with code 4, after the finally block runs.
            throw;
        }
        finally
        {
            RedisConnectionHelper.Shutdown();
        }
    }
}
