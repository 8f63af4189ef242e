using System;
using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// DB connection (postgreSql) provider for Customers related operations
    /// </summary>
    public class CustomerRepositoryPostgre : RepositoryPostgre<CustomerEntry, Guid>, ICustomerRepository
    {
        #region Constants
        private const string DELETE_CLOUD_LOGGING_CONNECTION_BY_CUSTOMER_ID_SP = "DeleteCloudLoggingConnectionByCustomerId";
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the class CustomerRepositoryPostgre
        /// </summary>
        /// <param name="connectionFactory">DB connection communicator</param>
        /// <param name="retryExecuter">Provides the ability to retry on fail</param>
        public CustomerRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter, "GetCustomers", "GetCustomers", "InsertCustomer", "DeleteCustomer", "UpdateCustomer")
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Inserts the given entity into the database
        /// </summary>
        /// <param name="entity">Entity to be inserted</param>
        public override void Insert(CustomerEntry entity)
        {
            // The anonymous property names become the function's parameter names; Id comes first
            // because the caller supplies the key.
            ExecuteFunction(_insertSp, new
            {
                entity.Id,
                entity.Name,
                entity.Email,
                entity.Address,
                entity.Phone,
                entity.CloudLoggingUrl
            });
        }

        /// <summary>
        /// Updates the fields of the supplied entity using the provided DB connection
        /// </summary>
        /// <param name="entity">The instance of the entity to be updated</param>
        public override void Update(CustomerEntry entity)
        {
            // Sends the same six fields as the insert, so a null field is passed on as null, not
            // skipped.
            ExecuteFunction(_updateSp, new
            {
                entity.Id,
                entity.Name,
                entity.Email,
                entity.Address,
                entity.Phone,
                entity.CloudLoggingUrl
            });
        }

        /// <summary>
        /// Deletes the cloud logging connection for the specified customer ID from the data source.
        /// </summary>
        /// <param name="customerId">The identifier of the customer whose cloud logging connection should be deleted.</param>
        /// <returns>The customer entry returned by the delete operation.</returns>
        public CustomerEntry DeleteCloudLoggingConnectionsByProjectId(Guid customerId)
        {
            // Returns the single row the function yields, which may be null when nothing matches.
            return ExecuteSingleFunctionInternal<CustomerEntry>(
                DELETE_CLOUD_LOGGING_CONNECTION_BY_CUSTOMER_ID_SP,
                new
                {
                    CUSTOMERId = customerId
                }                
            );
        }
        #endregion
    }
}
