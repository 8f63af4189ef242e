/*
 * Abstract base for a controller that runs migration work on threads and reports its progress. It
 * holds the configuration, the set of users being created and the users currently being processed.
 * Derived classes supply liveness, elapsed time and the stop and restart operations. Process
 * records the license key on the configuration and has a verifier resolved from the DI container
 * check it. The static helpers reset stored results by recreating each statistics table and
 * checking its schema, and only then clear the statistics managers.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.DI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using NLog;
namespace mireza.Migration.MigrationProcess.Controllers
{
  public abstract class ThreadControllerBase
  {
    protected Configuration _configuration;
    private static readonly Logger Logger = LogManager.GetLogger("MigrationProcess");
    protected string _configLocation;
    protected string _originalConfigLocation;
    /// <summary>
    /// Readonly, so CreatingUsers hands out this same list for the object's lifetime, and callers
    /// change it in place.
    /// </summary>
    private readonly List<string> mCreatingUsers = new List<string>();
    protected bool _autoStart;
    protected MigrationProcessState _cachedState;
    /// <summary>
    /// Concurrent map for entries that several threads may add or remove; the
    /// CurrentlyProcessingUsers setter can replace the whole instance.
    /// </summary>
    private ConcurrentDictionary<string, string> _currentlyProcessingUsers = new ConcurrentDictionary<string, string>();
    
    protected ThreadControllerBase(Configuration configuration)
    {
      _configuration = configuration;
    }

    public string ConfigLocation
    {
      get => _configLocation;
      set => _configLocation = value;
    }

    /// <summary>
    /// Static, so one value is shared by every controller in the process rather than each instance
    /// having its own.
    /// </summary>
    private static bool mCheckUsersOnly = false;
    private static bool mCreateUserOnly = false;

    public static bool CheckUsersOnly { get => mCheckUsersOnly; set => mCheckUsersOnly = value; }
    public static bool CreateUserOnly { get => mCreateUserOnly; set => mCreateUserOnly = value; }

    private bool mMigrationRequestInProgress = false;

    public bool MigrationRequestInProgress { get => mMigrationRequestInProgress; set => mMigrationRequestInProgress = value; }
    public abstract bool IsAlive { get; }
    public abstract bool HasExportUsers { get; }
    public abstract int CurrentlyProcessingUsersCount { get; }

    public string OriginalConfigLocation
    {
      set { _originalConfigLocation = value; }
    }

    public abstract TimeSpan ElapsedTime { get; }
    public abstract void Stop();

    public abstract void StopUser(string userId);

    public abstract void RestartUser(string userId, string skipId = null, bool enableTrace = false);

    /// <summary>
    /// When clear is false the call has no effect; otherwise it empties the temp folder, then the
    /// database, then the total and per-user statistics, in that order.
    /// </summary>
    public static void ClearAndCreate(Configuration configuration, bool clear)
    {
      if (clear)
      {
        configuration.StorageContext.ClearTempFolder(configuration.ApplicationName);
        DatabaseCreator.ClearDatabase(configuration);
        TotalStatisticsManager.Clear(configuration);
        StatisticsManager.Clear(configuration);
      }
    }

    public List<string> CreatingUsers => mCreatingUsers;

    public bool SystemAddressBook { get; set; } = false;

    public MigrationProcessState CachedState => _cachedState;

    public StopReason StopReason
    {
      get;
      protected set;
    }

    public ConcurrentDictionary<string, string> CurrentlyProcessingUsers { get => _currentlyProcessingUsers; set => _currentlyProcessingUsers = value; }

    /// <summary>
    /// The key is stored on the configuration before the check, so it stays set even when the
    /// verifier throws; overrides must call this base method to keep the license check.
    /// </summary>
    public virtual void Process(string key)
    {
      _configuration.LicenseKey = key;
      DIProvider.Resolve<IServerLicenseVerifier>().CheckLicenseStateAndThrow(_configuration, key);
    }

    /// <summary>
    /// Recreates the user statistics table, then the total and per-item export and import result
    /// tables, and only then clears the in-memory statistics managers. Each table's schema is
    /// checked right after it is recreated.
    /// </summary>
    /// <summary>
    /// Clears the statistics the manager keeps for this configuration, then the stored ones.
    /// </summary>
    public static void ClearStatistics(Configuration configuration, IStatisticsManager statisticsManager)
    {
      // A null manager is skipped; the in-memory clear runs before the stored tables are
      // recreated.
      statisticsManager?.Clear(configuration);
      ClearStatistics(configuration);
    }

    /// <summary>
    /// The same forceSqlServer value is passed on to every table recreated below.
    /// </summary>
    public static void ClearStatistics(Configuration configuration, bool forceSqlServer = false)
    {
      var dbAccess = DbAccessFactory.Create(configuration, typeof(UserStatistics), "MigrationProcess", true, forceSqlServer: forceSqlServer);
      dbAccess.Recreate();
      dbAccess.CheckSchema();

      ClearTable(configuration, typeof(TotalStatistics), forceSqlServer);
      ClearTable(configuration, typeof(ItemResultExport), forceSqlServer);
      ClearTable(configuration, typeof(ItemResultImport), forceSqlServer);

      TotalStatisticsManager.Clear(configuration);
      StatisticsManager.Clear(configuration);
    }

    /// <summary>
    /// Applies to any table type the same recreate-then-check steps used for UserStatistics above.
    /// </summary>
    private static void ClearTable(Configuration configuration, Type type, bool forceSqlServer = false)
    {
      var dbAccess = DbAccessFactory.Create(configuration, type, "MigrationProcess", true, forceSqlServer: forceSqlServer);
      dbAccess.Recreate();
      dbAccess.CheckSchema();
    }
  }
}
