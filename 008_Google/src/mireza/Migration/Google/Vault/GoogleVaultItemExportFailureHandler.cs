namespace mireza.Migration.Google.Vault
{
    using mireza.Common;
    using mireza.Migration.Core;

    /// <inheritdoc cref="IGoogleVaultItemExportFailureHandler"/>
    public class GoogleVaultItemExportFailureHandler : IGoogleVaultItemExportFailureHandler
    {
        private readonly Configuration configuration;

        private readonly IUserStatistics userStatistics;

        private readonly string userId;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleVaultItemExportFailureHandler"/> class.
        /// </summary>
        /// <param name="configuration">
        /// The application configuration.
        /// </param>
        /// <param name="userStatistics">
        /// The user statistics to update.
        /// </param>
        /// <param name="userId">
        /// The user's identifier or email address.
        /// </param>
        public GoogleVaultItemExportFailureHandler(
            Configuration configuration,
            IUserStatistics userStatistics,
            string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            this.configuration = configuration;
            this.userStatistics = userStatistics;
            this.userId = userId;
        }

        /// <inheritdoc cref="IGoogleVaultItemExportFailureHandler.HandleFailure"/>
        public void HandleFailure(string id, MessageType messageType, string errorMessage)
        {
            // Both arguments must be non-empty, so an error lacking a message id throws instead of
            // being recorded.
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ThrowIf.Argument.IsEmpty(errorMessage, nameof(errorMessage));
            ItemResult.RecordItemExportFailure(
                this.configuration,
                id,
                this.userId,
                messageType,
                errorMessage,
                (UserStatistics)this.userStatistics);
        }
    }
}
