/*
 * Single-record global settings, read and written through a SQL Server IDbAccess; the
 * parameterless constructor creates no accessor, so Load, Save and CheckSchema then do nothing.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;

    public class GlobalSettings
    {
        protected IDbAccess _dbAccess;

        protected string _sqlConnectionString;

        private string _id = "Global";
        private string _redisLocation = string.Empty;
        private string _encryptionVersion = string.Empty;
        private string _installerUrl = string.Empty;

        public GlobalSettings()
        {
        }

        public GlobalSettings(string sqlConnection)
        {
            _sqlConnectionString = sqlConnection;

            // GetType passes the runtime type, which differs from GlobalSettings when a subclass
            // is constructed.
            _dbAccess = new DbAccess(CmtDbType.SqlServer, _sqlConnectionString, string.Empty, this.GetType());
        }

        public void Load()
        {
            if (_dbAccess != null)
            {
                // Loads into this instance the record whose key is _id.
                _dbAccess.Load(this, this._id);
            }
        }

        public void Save()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Save(this);
            }
        }

        public void CheckSchema()
        {
            if (_dbAccess != null)
            {
                _dbAccess.CheckSchema();
            }
        }

        public string RedisLocation { get => _redisLocation; set => _redisLocation = value; }

        public string EncryptionVersion { get => _encryptionVersion; set => _encryptionVersion = value; }

        public string InstallerUrl { get => _installerUrl; set => _installerUrl = value; }

        [PrimaryKey]
        public string Id
        {
            get
            {
                return this._id;
            }

            // The setter ignores the assigned value, so the key stays Global and every load and
            // save targets that one record.
            set
            {
                this._id = "Global";
            }
        }
    }
}
