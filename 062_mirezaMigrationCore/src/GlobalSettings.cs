using mireza.Common;

namespace mireza.Migration.Core
{
  public class GlobalSettings
  {
    protected IDbAccess _dbAccess;
    protected string _sqlConnectionString;

    private string id = "GlobalSettings";

    /// <summary>
    /// Initializes a new instance of the <see cref="GlobalSettings"/> class.
    /// </summary>
    public GlobalSettings()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlobalSettings"/> class.
    /// </summary>
    /// <param name="sqlConnection"></param>
    public GlobalSettings(string sqlConnection)
    {
      _sqlConnectionString = sqlConnection;
      // Settings are stored in SQL Server; with the parameterless constructor _dbAccess is null
      // and Load, Save and CheckSchema do nothing.
      _dbAccess = new DbAccess(CmtDbType.SqlServer, _sqlConnectionString, string.Empty, this.GetType(), false);
    }

    /// <summary>
    /// Settings stored in the platform's database: SQL Server through DbAccess as above, PostgreSQL
    /// in the table globalsettings (one row, key "GlobalSettings").
    /// </summary>
    public GlobalSettings(string sqlConnection, DatabaseProvider databaseProvider)
    {
      _sqlConnectionString = sqlConnection;
      _databaseProvider = databaseProvider;
      if (databaseProvider == DatabaseProvider.MsSql)
      {
        _dbAccess = new DbAccess(CmtDbType.SqlServer, _sqlConnectionString, string.Empty, this.GetType(), false);
      }
    }

    private readonly DatabaseProvider _databaseProvider = DatabaseProvider.MsSql;

    /// <summary>Name of the settings table (SQL Server adds "_0").</summary>
    public static string TableName => nameof(GlobalSettings);

    /// <summary>Name of the key column.</summary>
    public static string ColumnKey() => nameof(Id);

    private bool IsPostgre => _databaseProvider == DatabaseProvider.PostgreSql && !string.IsNullOrEmpty(_sqlConnectionString);

    public void Load()
    {
      if (!IsPostgre)
      {
        _dbAccess?.Load(this, Id);
        return;
      }

      using (var connection = new Npgsql.NpgsqlConnection(_sqlConnectionString))
      using (var command = new Npgsql.NpgsqlCommand("SELECT redislocation, encryptionversion, installerurl, inst, featuredummyplatformenabled, to_jsonb(g) ->> 'hosteddomain' FROM globalsettings g WHERE id = @id", connection))
      {
        command.Parameters.AddWithValue("id", Id);
        connection.Open();
        using (var reader = command.ExecuteReader())
        {
          if (reader.Read())
          {
            RedisLocation = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
            EncryptionVersion = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            InstallerUrl = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            Inst = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
            FeatureDummyPlatformEnabled = !reader.IsDBNull(4) && reader.GetBoolean(4);
            HostedDomain = reader.IsDBNull(5) ? string.Empty : reader.GetString(5); // a table without the column reads as empty
          }
        }
      }
    }

    public void Save()
    {
      if (!IsPostgre)
      {
        _dbAccess?.Save(this);
        return;
      }

      using (var connection = new Npgsql.NpgsqlConnection(_sqlConnectionString))
      using (var command = new Npgsql.NpgsqlCommand(
        "INSERT INTO globalsettings (id, redislocation, encryptionversion, installerurl, inst, featuredummyplatformenabled) VALUES (@id, @redis, @encryption, @installer, @inst, @dummy) " +
        "ON CONFLICT (id) DO UPDATE SET redislocation = @redis, encryptionversion = @encryption, installerurl = @installer, inst = @inst, featuredummyplatformenabled = @dummy", connection))
      {
        command.Parameters.AddWithValue("id", Id);
        command.Parameters.AddWithValue("redis", RedisLocation ?? string.Empty);
        command.Parameters.AddWithValue("encryption", EncryptionVersion ?? string.Empty);
        command.Parameters.AddWithValue("installer", InstallerUrl ?? string.Empty);
        command.Parameters.AddWithValue("inst", Inst ?? string.Empty);
        command.Parameters.AddWithValue("dummy", FeatureDummyPlatformEnabled);
        connection.Open();
        command.ExecuteNonQuery();
      }
    }

    public void CheckSchema()
    {
      if (!IsPostgre)
      {
        _dbAccess?.CheckSchema();
        return;
      }

      using (var connection = new Npgsql.NpgsqlConnection(_sqlConnectionString))
      using (var command = new Npgsql.NpgsqlCommand(
        "CREATE TABLE IF NOT EXISTS globalsettings (id text PRIMARY KEY, redislocation text, encryptionversion text, installerurl text, inst text, featuredummyplatformenabled boolean NOT NULL DEFAULT false); ALTER TABLE globalsettings ADD COLUMN IF NOT EXISTS hosteddomain text", connection))
      {
        connection.Open();
        command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// The stored (encrypted) key of this instance.
    /// </summary>
    public string Inst { get; set; } = string.Empty;

    /// <summary>
    /// Whether the dummy (test) platform is offered.
    /// </summary>
    public bool FeatureDummyPlatformEnabled { get; set; }

    /// <summary>
    /// Dns host/port for a redis instance
    /// </summary>
    public string RedisLocation { get; set; } = string.Empty;

    public string EncryptionVersion { get; set; } = string.Empty;

    public string InstallerUrl { get; set; } = string.Empty;

    /// <summary>The hosted domain that activity callbacks (Flamingo) are sent for.</summary>
    public string HostedDomain { get; set; } = string.Empty;

    /// <summary>
    /// The setter ignores the value, so every instance reads and writes the one row keyed
    /// "GlobalSettings".
    /// </summary>
    [PrimaryKey(true, false, false)]
    public string Id
    {
      get { return id; }
      set { id = "GlobalSettings"; }
    }

  }
}
