/*
 * Caches one IDbTypeHelper per CmtDbType behind a lock, creating the SQLite or SQL Server helper
 * on first request. Every later call for that type returns the same instance.
 */
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Common
{
    public class DbTypeHelperFactory
    {
        private static readonly Dictionary<CmtDbType, IDbTypeHelper> _types = new Dictionary<CmtDbType, IDbTypeHelper>();
        private static readonly object _lockObject = new object();
 
        public static IDbTypeHelper Get(CmtDbType type)
        {
            lock (_lockObject)
            {
                if (_types.ContainsKey(type))
                {
                    return _types[type];
                }

                // For any type other than the two handled, nothing is stored, so the lookup below
                // throws KeyNotFoundException.
                switch (type)
                {
                    case CmtDbType.Sqlite:
                        _types[type] = new SqliteTypeHelper();
                        break;
                    case CmtDbType.SqlServer:
                        _types[type] = new SqlServerTypeHelper();
                        break;
                }

                return _types[type];
            }
        }
    }
}
