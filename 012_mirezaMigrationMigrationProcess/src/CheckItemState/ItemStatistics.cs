using mireza.Migration.Core;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    /// <summary>
    /// A class providing status tracking for Migrations
    /// </summary>
    /// <seealso cref="mireza.Migration.MigrationProcess.CheckItemState.IItemStatistics" />
    public class ItemStatistics : IItemStatistics
    {
        /// <summary>
        /// Adapts UserStatistics to IItemStatistics so the helper can be tested with a substitute.
        /// </summary>
        private UserStatistics _statistics;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemStatistics"/> class.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        public ItemStatistics(UserStatistics statistics)
        {
            this._statistics = statistics;
        }

        /// <summary>
        /// Gets the wrapped user statistics.
        /// </summary>
        internal UserStatistics Statistics { get { return this._statistics; } }

        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <param name="message">The message.</param>
        public void UpdateStatus(string message)
        {
            // A message without a state is recorded as Information, so it never by itself marks
            // the item as succeeded or failed.
            this._statistics.UpdateStatus(message, MigrationState.Information);
        }

        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="state">The state.</param>
        public void UpdateStatus(string message, MigrationState state)
        {
            this._statistics.UpdateStatus(message, state);
        }
    }
}
