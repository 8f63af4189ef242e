/*
 * Groups an archive's item counts with its archive record, its overall statistics and its per-user
 * statistic rows.
 */
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models;

public class ArchiveMigrationEntry
{
    public int Total { get; set; }
    public int Failed { get; set; }
    public int Completed { get; set; }
    public int TotalFiltered { get; set; }
    public ArchiveEntry Archive { get; set; }
    public TotalStatisticArchiveEntry TotalStatistic { get; set; }
    public IList<UserStatisticArchiveEntry> Items { get; set; }
}
