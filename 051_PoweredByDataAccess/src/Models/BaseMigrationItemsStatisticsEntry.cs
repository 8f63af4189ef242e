/*
 * Total, failed and completed item counts, shared by derived statistics entries.
 */
namespace PoweredBy.DataAccess.Models;

public class BaseMigrationItemsStatisticsEntry
{
    public int Total { get; set; }
    public int Failed { get; set; }
    public int Completed { get; set; }
}
