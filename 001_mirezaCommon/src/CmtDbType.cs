/*
 * Names the two database engines, Sqlite and SqlServer, plus an Unknown fallback.
 */
namespace mireza.Common {
  public enum CmtDbType {
    Sqlite,
    SqlServer,
    Unknown
  }
}
