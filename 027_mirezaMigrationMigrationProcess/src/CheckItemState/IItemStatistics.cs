/*
 * Contract for an item's statistics: it exposes the user's statistics and takes status messages,
 * optionally with a migration state.
 */
namespace mireza.Migration.MigrationProcess.CheckItemState
{
    using mireza.Migration.Core;

    /// <summary>
    ///     Interface for item statistics.
    /// </summary>
    public interface IItemStatistics
    {
        #region Public Properties

        UserStatistics UserStatistics { get; }

        #endregion

        #region Public Methods and Operators

        void UpdateStatus(string message);

        void UpdateStatus(string message, MigrationState state);

        #endregion
    }
}
