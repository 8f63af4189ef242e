/*
 * Adds a running flag, a filtered count and per-user rows to the base counts; Items starts empty.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models;

public class MigrationItemsStatisticsEntry : BaseMigrationItemsStatisticsEntry
{
    public bool MigrationRunning { get; set; }
    public int TotalFiltered { get; set; }
    public IList<UserStatisticEntry> Items { get; set; } = new List<UserStatisticEntry>();
}
