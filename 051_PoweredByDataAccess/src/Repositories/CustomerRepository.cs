/*
 * Reads and writes customer records through the generic repository. It adds one call that runs the
 * procedure deleting a customer's cloud logging connections and maps the first returned row to a
 * CustomerEntry.
 */
using mireza.Common;
using Dapper;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Data;

namespace PoweredBy.DataAccess.Repositories
{
    public class CustomerRepository : Repository<CustomerEntry, Guid>, ICustomerRepository, IRepository<CustomerEntry, Guid>
    {
        private const string SP_DELETE_CLOUD_LOGGING_CONNECTION_BY_CUSTOMER_ID = "DeleteCloudLoggingConnectionByCustomerId";

        public CustomerRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
                : base(connectionFactory, retryExecuter, "GetCustomers", "GetCustomers", "InsertCustomer", "DeleteCustomer", "UpdateCustomer") {
        }

        /// <summary>
        /// Despite the method name, the argument is a customer id, sent as CustomerId; the retry
        /// wraps both opening the connection and the call, with a fresh connection on each attempt.
        /// </summary>
        public CustomerEntry DeleteCloudLoggingConnectionsByProjectId(Guid customerId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, SP_DELETE_CLOUD_LOGGING_CONNECTION_BY_CUSTOMER_ID);
                    // QueryFirstOrDefault yields null when the procedure returns no row and
                    // ignores any extra rows.
                    return conn.QueryFirstOrDefault<CustomerEntry>(SP_DELETE_CLOUD_LOGGING_CONNECTION_BY_CUSTOMER_ID, new { CustomerId = customerId }, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(SP_DELETE_CLOUD_LOGGING_CONNECTION_BY_CUSTOMER_ID));
        }
    }
}
