/*
 * Database lifecycle contract: create, check existence, test the connection, remove the database
 * or its cache files.
 */
using System.Runtime.CompilerServices;

namespace mireza.Common
{
    public interface IDbSchemaSaver
    {
        void RemoveDatabase(bool forceRemoteDbRemove);
        void RemoveCacheFiles();
        void CreateDatabase();
        bool DatabaseExists();
        bool TestConnection();
    }
}
