/*
 * Carries a configuration's total item count and its migrate-marked count.
 */
namespace PoweredBy.Domain.UsersExport
{
    public class UsersSummary
    {
        public int TotalCount { get; set; }
        public int MigrateCount { get; set; }
    }
}
