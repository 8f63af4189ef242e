namespace mireza.Migration.Core
{
    using mireza.Common;

    /// <summary>
    /// Result strategy which can be injected to control the behavior
    /// of how results are saved.
    /// </summary>
    public class ItemResultSaveStrategy : IItemResultSaveStrategy
    {
        /// <summary>
        /// When true, successful results are dropped and only failures reach the database.
        /// </summary>
        private readonly bool saveOnlyFailedResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemResultSaveStrategy"/> class.
        /// </summary>
        /// <param name="saveOnlyFailedResults">Boolean value to determine if only failures should be saved.</param>
        public ItemResultSaveStrategy(bool saveOnlyFailedResults = false)
        {
            this.saveOnlyFailedResults = saveOnlyFailedResults;
        }

        /// <summary>
        /// Method saves the ItemResult within the desired database.
        /// </summary>
        /// <param name="dbAccess">The db access of the API we're currently working with.</param>
        /// <param name="result">The itemResult we're wanting to save.</param>
        /// <param name="isSuccess">If the result is a success, we don't need to save it into the database if only failures are saved.</param>
        /// <returns>True if the save was successful.</returns>
        public bool Save(IDbAccess dbAccess, ItemResult result, bool isSuccess)
        {
            // A skipped success still reports true, so callers treat it as saved.
            if (this.saveOnlyFailedResults && isSuccess)
            {
                return true;
            }

            // The second argument is passed as true on every save through this strategy.
            return dbAccess.Save(result, true);
        }
    }
}
