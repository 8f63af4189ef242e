using System;
using MelveVia.Grpc.Common.Interfaces;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public interface IConfigurationPreprocessor
    {
        /// <summary>
        /// Each flag defaults to false. Setting one narrows the run to checking users, reprocessing
        /// failed users, or reprocessing failed items.
        /// </summary>
        void PrepareMigrationProcessWebVersion(IUserContext userContext, Guid configurationId,
            bool checkUsersOnly = false, bool processFailedUsersOnly = false, bool processFailedItemsOnly = false);

        /// <summary>
        /// Desktop start: stores the start request of the in-memory configuration (ApplicationName
        /// is the id) with the given licence key; checkUsersOnly narrows the run to checking users.
        /// </summary>
        void PrepareMigrationProcessDesktopVersion(mireza.Migration.Core.Configuration configuration, string licenseKey, bool checkUsersOnly);
    }
}
