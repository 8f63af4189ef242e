/*
 * Operations to create, test, check for and remove a database and its cache files.
 */
namespace mireza.Common {
  public interface IDbSchemaSaver {
    void RemoveDatabase(bool forceRemoteDbRemove);
    void RemoveCacheFiles();
    void CreateDatabase();
    bool DatabaseExists();
    bool TestConnection();
  }
}
