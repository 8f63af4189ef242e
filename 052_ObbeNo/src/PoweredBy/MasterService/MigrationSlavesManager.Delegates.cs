using mireza.Migration.Core;

namespace PoweredBy.MasterService
{
    public partial class MigrationSlavesManager
    {
        /// <summary>
        /// Records on the user's statistics the delegates of one kind (SendAs, SendOnBehalf,
        /// FullAccess) that the import could not apply, so the results show them; nothing is
        /// written when all of that kind were applied.
        /// </summary>
        private void UpdateNotMigratedDelegates(Configuration configuration, UserConfiguration user, string delegateKind, List<string> delegates)
        {
            if (delegates == null || delegates.Count == 0)
            {
                return;
            }

            string message = $"{delegateKind} delegates not migrated: {string.Join(", ", delegates)}";
            _logger.Warn("User {0}: {1}", user.ImportName, message);
            var statistics = new UserStatistics(user.ImportName, configuration, !configuration.SlaveSide);
            statistics.UpdateItem(nameof(UserStatistics.Status), message);
        }
    }
}
