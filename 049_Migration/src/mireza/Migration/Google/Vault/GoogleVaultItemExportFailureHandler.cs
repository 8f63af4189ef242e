/*
 * Records a failed item export for one import user by checking the item id and message and passing
 * them, with the stored configuration, user id and statistics, to
 * ItemResult.RecordItemExportFailure.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault
{
    public class GoogleVaultItemExportFailureHandler : IGoogleVaultItemExportFailureHandler
    {
        private readonly Configuration m_configuration;
        private readonly IUserStatistics m_userStatistics;
        private readonly string m_userId;
        /// <summary>
        /// Configuration and statistics must be non-null and the user id non-empty; the exporter
        /// passes the import name here.
        /// </summary>
        public GoogleVaultItemExportFailureHandler(
            Configuration configuration,
            IUserStatistics userStatistics,
            string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            this.m_configuration = configuration;
            this.m_userStatistics = userStatistics;
            this.m_userId = userId;
        }

        /// <summary>
        /// An empty id or message throws before anything is recorded.
        /// </summary>
        public void HandleFailure(string id, MessageType messageType, string errorMessage)
        {
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ThrowIf.Argument.IsEmpty(errorMessage, nameof(errorMessage));

            ItemResult.RecordItemExportFailure(
                this.m_configuration, id, this.m_userId, messageType, errorMessage, this.m_userStatistics);
        }
    }
}
