using System;

namespace PoweredBy.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences
{
    /// <summary>
    /// Service that manages displayed columns in connection batch table (also referred to as UserViews Clients and Batches table)
    /// for authenticated user
    /// </summary>
    public interface IConnectionBatchUserColumnPreferencesService
    {
        /// <summary>
        /// Gets all displayed columns for authenticated user
        /// </summary>
        /// <param name="configurationId">Configuration id</param>
        /// <returns>Connection batch columns model that contains displayed columns data for authenticated user</returns>
        ConnectionBatchUserColumnPreferencesModel GetUserBatchColumnsPreference(Guid configurationId);

        /// <summary>
        /// Updates all displayed columns for authenticated user
        /// </summary>
        /// <param name="configurationId">Configuration id</param>
        /// <param name="model">Connection batch columns model that contains displayed columns data for authenticated user</param>
        void UpdateUserBatchColumnsPreference(Guid configurationId,
            ConnectionBatchUserColumnPreferencesModel model);
    }
}
