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

    public void Load()
    {
      _dbAccess?.Load(this, Id);
    }

    public void Save()
    {
      _dbAccess?.Save(this);
    }

    public void CheckSchema()
    {
      _dbAccess?.CheckSchema();
    }

    /// <summary>
    /// Dns host/port for a redis instance
    /// </summary>
    public string RedisLocation { get; set; } = string.Empty;

    public string EncryptionVersion { get; set; } = string.Empty;

    public string InstallerUrl { get; set; } = string.Empty;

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
