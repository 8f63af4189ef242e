/*
 * Returns one shared type helper per database type, created on first request and cached under a
 * lock. A type not handled in the switch gets no entry, so the final lookup throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    public class DbTypeHelperFactory
    {
        private static readonly Dictionary<CmtDbType, IDbTypeHelper> _dbTypes = new Dictionary<CmtDbType, IDbTypeHelper>();
        private static readonly object _lock = new();

        public static IDbTypeHelper Get(CmtDbType type)
        {
            lock (_lock)
            {
                if (_dbTypes.ContainsKey(type))
                {
                    return _dbTypes[type];
                }

                switch (type)
                {
                    case CmtDbType.Sqlite:
                        _dbTypes[type] = new SqliteTypeHelper();
                        break;
                    case CmtDbType.SqlServer:
                        _dbTypes[type] = new SqlServerTypeHelper();
                        break;
                    case CmtDbType.PostgreSql:
                        _dbTypes[type] = new PostgreSqlTypeHelper();
                        break;
                }
                return _dbTypes[type];
            }
        }
    }
}
