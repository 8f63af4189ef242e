/*
 * Database platforms, each given a display label through its Description attribute.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum DatabasePlatform {
    [Description("Microsoft SQL Server")]
    SqlServer,

    [Description("Redis")]
    Redis
  }
}
