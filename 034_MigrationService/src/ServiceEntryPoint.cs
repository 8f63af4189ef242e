using System;
using System.Diagnostics;
using System.ServiceProcess;
using mireza.Common;
using NLog;

public sealed class ServiceEntryPoint : MigrationService
{
    public ServiceEntryPoint()
    {
    }

    #region Members

    /// <summary>
    /// Static, so timing starts when the type is first used, before Main logs anything.
    /// </summary>
    private static readonly Stopwatch s_watch = Stopwatch.StartNew();

    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    public static Stopwatch GetStartupTimer()
    {
        return s_watch;
    }

    #endregion

    #region Program

    private static void Main(string[] args)
    {
        try
        {
            Logger.Info($@"Program is starting ...");

            Logger.Info(@"Cloud Migrate Version: {CloudMigrateVersion}, Assembly Version: {AssemblyVersion}",
                VersionHelper.GetZenroVoVersionName(), VersionHelper.GetInfoAppVersionString());

            ServiceEntryPoint program = new ServiceEntryPoint();

            // Started by hand there is no service control manager, so start and stop are driven
            // directly. Mono reports no interactive session, so there "--console" asks for it.
            if (Environment.UserInteractive || Array.Exists(args, a => string.Equals(a, "--console", StringComparison.OrdinalIgnoreCase)))
            {
                program.OnStart(args);
                Console.WriteLine(@"Press Enter to stop the services");
                Console.WriteLine(@"and end the console process...");

                // wait for keyboard input
                Console.ReadLine();

                // manually stop the services
                program.OnStop();
            }
            else
            {
                Logger.Debug($@"WindowService starting ...");
                ServiceBase.Run(program); 
            } 
        }
        catch (Exception ex)
        {
            Logger.Error(ex, @"Program can not be run: {Message}", ex.Message); 
            // Rethrown so the process still ends with the failure after it is logged.
            throw;
        }
    }

    #endregion
}
