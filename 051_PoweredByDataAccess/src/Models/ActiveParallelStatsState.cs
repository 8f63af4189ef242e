namespace PoweredBy.DataAccess.Models;

/// <summary>
/// How a running migration is spread: users whose items migrate in parallel, and the number of
/// active workers (running parallel item groups plus running users that are not split).
/// </summary>
public class ActiveParallelStatsState
{
    public int RunningUsersInParallel { get; set; }
    public int ActiveMigrationWorkers { get; set; }
}
