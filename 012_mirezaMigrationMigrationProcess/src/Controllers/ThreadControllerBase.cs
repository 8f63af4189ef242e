/*
 * Defines the abstract base for controllers that run a migration on worker threads. Subclasses
 * supply liveness, elapsed time, per-user counts and stop or restart behaviour. The base holds the
 * configuration, config-file locations, a cached process state and per-user bookkeeping that
 * callers read and replace through properties. Process puts the license key on the configuration
 * before checking it. The static helpers ClearAndCreate and ClearStatistics reset temp files, the
 * database and statistics tables without needing a controller instance.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Policy;

namespace mireza.Migration.MigrationProcess.Controllers {
  public abstract class ThreadControllerBase {
    protected Configuration _configuration;
    protected string _configLocation;
    protected string _originalConfigLocation;
    protected bool _autoStart;
    protected MigrationProcessState _cachedState;
    /// <summary>
    /// Static, so one value is shared by every controller in the process rather than set per
    /// instance.
    /// </summary>
    private static bool _checkUsersOnly = false;

    public abstract bool IsAlive { get; }
    public abstract bool HasExportUsers { get; }
    public abstract int CurrentlyProcessingUsersCount { get; }
    public abstract TimeSpan ElapsedTime { get; }

    public abstract void Stop();
    public abstract void StopUser(string userId);
    public abstract void RestartUser(string userId, string skipId = null, bool enableTrace = false);

    /// <summary>
    /// The logger is named after the declaring type, found by reflection on the current method.
    /// </summary>
    private static readonly NLog.Logger _theLogger = NLog.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

    private List<string> _creatingUsers = new List<string>();
    private bool _migrationRequestInProgress = false;
    private bool _systemAddressBook = false;
    /// <summary>
    /// A ConcurrentDictionary keyed by string, so worker threads can add and remove entries without
    /// outside locking, though the setter below can swap in a whole new dictionary.
    /// </summary>
    private ConcurrentDictionary<string, string> _currentlyProcessingUsers = new ConcurrentDictionary<string, string>();

    protected ThreadControllerBase(Configuration configuration) {
      this._configuration = configuration;
    }

    public string ConfigLocation {
      get { return _configLocation; }
      set { _configLocation = value; }
    }

    public static bool CheckUsersOnly {
      get { return _checkUsersOnly; }
      set { _checkUsersOnly = value; }
    }

    public bool MigrationRequestInProgress {
      get { return _migrationRequestInProgress; }
      set { _migrationRequestInProgress = value; }
    }

    public string OriginalConfigLocation {
      set { _originalConfigLocation = value; }
    }

    /// <summary>
    /// Nothing happens when clear is false. When it is true, temp files, pooled connections, the
    /// database and both statistics managers are reset in that order.
    /// </summary>
    public static void ClearAndCreate(Configuration configuration, bool clear) {

      if (clear) {
        configuration.StorageContext.ClearTempFolder(configuration.ApplicationName);
        // Pooled SQLite connections are dropped before the database is cleared, so no pooled
        // connection outlives the reset.
        SQLiteConnection.ClearAllPools();

        DatabaseCreator.ClearDatabase(configuration);
        TotalStatisticsManager.Clear(configuration);
        StatisticsManager.Clear(configuration);
      }
    }
    public List<string> CreatingUsers { get { return _creatingUsers; } }

    public bool SystemAddressBook { get { return this._systemAddressBook; } set { this._systemAddressBook = value; } }

    public virtual void Process(string key) {
      // The key is stored before verification, so the configuration keeps it even if the check
      // below throws.
      this._configuration.LicenseKey = key;
      var licenseVerifier = new ServerLicenseVerifier();

      licenseVerifier.CheckLicenseStateAndThrow(_configuration, key);
    }
    public MigrationProcessState CachedState { get { return _cachedState; } }
    public StopReason StopReason { get; protected set; }

    public ConcurrentDictionary<string, string> CurrentlyProcessingUsers {
      get { return _currentlyProcessingUsers; }
      set { _currentlyProcessingUsers = value; }
    }

    /// <summary>
    /// Recreates and schema-checks the user statistics table, then three more tables through the
    /// helper, and only then clears the statistics managers. forceSqlServer is passed unchanged to
    /// every table.
    /// </summary>
    public static void ClearStatistics(Configuration configuration, bool forceSqlServer = false) {
      var userDac = DbAccessFactory.Create(configuration, typeof(UserStatistics), DbFactory.DefaultDb, true, forceSqlServer);
      userDac.Recreate();
      userDac.CheckSchema();

      createStatisticsTables(configuration, typeof(TotalStatistics), forceSqlServer);
      createStatisticsTables(configuration, typeof(ItemResultExport), forceSqlServer);
      createStatisticsTables(configuration, typeof(ItemResultImport), forceSqlServer);

      TotalStatisticsManager.Clear(configuration);
      StatisticsManager.Clear(configuration);
    }

    /// <summary>
    /// Repeats for one statistics type the recreate-then-check-schema steps used for
    /// UserStatistics.
    /// </summary>
    private static void createStatisticsTables(Configuration configuration, Type type, bool forceSqlServer) {
      var dac3 = DbAccessFactory.Create(configuration, type, DbFactory.DefaultDb, true, forceSqlServer);
      dac3.Recreate();
      dac3.CheckSchema();
    }
  }
}
