/*
 * Wraps one UserStatistics so callers can write a status message. Both overloads forward to
 * UserStatistics.UpdateStatus, and the one-argument form always uses MigrationState.InProgress.
 */
using mireza.Migration.Core;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    public class ItemStatistics : IItemStatistics
    {
        private readonly UserStatistics _userStatistics;

        public ItemStatistics(UserStatistics statistics)
        {
            this._userStatistics = statistics;
        }

        public UserStatistics UserStatistics => _userStatistics;

        public void UpdateStatus(string message)
        {
            this.UserStatistics.UpdateStatus(message, MigrationState.InProgress);
        }

        public void UpdateStatus(string message, MigrationState state)
        {
            this.UserStatistics.UpdateStatus(message, state);
        }
    }
}
