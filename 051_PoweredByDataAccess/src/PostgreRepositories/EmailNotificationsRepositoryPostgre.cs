using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// DB connection (postgreSql) provider for email notifications related operations
    /// </summary>
    public class EmailNotificationsRepositoryPostgre : BaseRepositoryPostgre<EmailNotificationEntry>, IEmailNotificationsRepository
    {
        #region Constants
        private const string GET_SP = "GetEmailNotifications";
        private const string UPDATE_SP = "UpdateEmailNotification";
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the class EmailNotificationsRepositoryPostgre
        /// </summary>
        /// <param name="connectionFactory">DB connection communicator</param>
        /// <param name="retryExecuter">Provides the ability to retry on fail</param>
        public EmailNotificationsRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Gets the email notifications for the given project Id
        /// </summary>
        /// <returns>List of EmailNotificationEntry objects</returns>
        public List<EmailNotificationEntry> Get(Guid? projectId)
        {
            return GetList<EmailNotificationEntry>(GET_SP, new
            {
                ProjectId = projectId,
                Id = (int?)null
            }).ToList();
        }

        /// <summary>
        /// Get an email notification setting by its identifier.
        /// </summary>
        /// <param name="id">The unique numeric identifier of the email notification.</param>
        /// <returns>An <see cref="EmailNotificationEntry"/> instance containing the configuration for the requested
        /// notification.</returns>
        public EmailNotificationEntry Get(int id)
        {
            // Here the project is null and the id selects one row; null when none matches.
            return ExecuteSingleFunctionInternal<EmailNotificationEntry>(GET_SP, new
            {
                ProjectId = (Guid?)null,
                Id = id
            });
        }

        /// <summary>
        /// Updates an existing email notification's fields in the database
        /// </summary>
        public void Update(int id, bool enable, string subject = null, string address = null, string body = null, string data = null, int? localTimeZone = null)
        {
            ExecuteFunction(UPDATE_SP, new
            {
                Id = id,
                Enable = enable,
                Address = address,
                Subject = subject,
                Body = body,
                Data = data,
                LocalTimeZone = localTimeZone
            });
        }
        #endregion
    }
}
