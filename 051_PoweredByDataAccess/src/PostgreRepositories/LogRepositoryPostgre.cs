using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// DB connection provider (postgreSql) for Log entries related operations
    /// </summary>
    public class LogRepositoryPostgre : BaseRepositoryPostgre<LogRowEntry>, ILogRepository
    {
        #region Constants
        private const string DELETE_SP = "DeleteLogs";
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the class LogRepositoryPostgre
        /// </summary>
        /// <param name="connectionFactory">DB connection communicator</param>
        /// <param name="retryExecuter">Provides the ability to retry on fail</param>
        public LogRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Deletes all the log rows, associated with the given application name
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        public void Delete(string applicationName)
        {
            // A null application name is passed on unchanged; which rows that deletes is up to the
            // database function.
            ExecuteFunction(DELETE_SP, new
            {
                ApplicationName = applicationName
            });
        }
        #endregion
    }
}
