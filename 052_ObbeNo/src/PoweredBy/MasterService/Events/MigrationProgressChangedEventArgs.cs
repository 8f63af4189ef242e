/*
 * Carries a migration's completion percentage, either computed from item counts or given directly,
 * plus an elapsed time that neither constructor sets.
 */
using System;

namespace PoweredBy.MasterService.Events
{
    public class MigrationProgressChangedEventArgs : BaseMigrationDataEventArgs
    {
        public MigrationProgressChangedEventArgs(string migrationId, int totalItems, int completedItems)
        {
            MigrationId = migrationId;

            // A zero total leaves the percentage at 0; otherwise 3 of 8 gives 100/8*3 = 37.5,
            // truncated to 37.
            if (totalItems != 0)
                CompletedProgressInPercent = (int)(100d / totalItems * completedItems);
        }

        public MigrationProgressChangedEventArgs(int completedProgressInPercent)
        {
            CompletedProgressInPercent = completedProgressInPercent;
        }

        public int CompletedProgressInPercent { get; set; }

        public TimeSpan ElapsedTime { get; set; }
    }
}
