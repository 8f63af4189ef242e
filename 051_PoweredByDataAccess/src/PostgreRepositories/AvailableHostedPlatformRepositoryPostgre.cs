/*
 * Repository for the hosted platforms made available to customers. It is built on the generic base
 * with fixed function names and adds a lookup and a delete by customer id. Reads of one entry and
 * of all entries share a single get function. Insert is replaced so that only four fields are sent
 * and the returned int becomes the entry's Id.
 */
using mireza.Common;
using mireza.Migration.Core;
using System;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class AvailableHostedPlatformRepositoryPostgre : RepositoryPostgre<AvailableHostedPlatformEntry, int>, IAvailableHostedPlatformRepository
    {
        private const string GET_SP = "GetAvailableHostedPlatform";
        private const string INSERT_SP = "InsertAvailableHostedPlatform";
        private const string DELETE_SP = "DeleteAvailableHostedPlatform";
        private const string UPDATE_SP = "UpdateAvailableHostedPlatform";
        private const string GET_LIST_BY_CUST_ID_SP = "GetAvailableHostedPlatformsByCustomerId";
        private const string DELETE_BY_CUST_ID_SP = "DeleteAvailablePlatformsByCustomerId";

        /// <summary>
        /// GET_SP is passed for both getById and getAll, so the base's single and list reads call
        /// the same function.
        /// </summary>
        public AvailableHostedPlatformRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(
                  connectionFactory, 
                  retryExecuter, 
                  getByIdSp: GET_SP,
                  getAllSp: GET_SP,
                  insertSp: INSERT_SP,
                  deleteSp: DELETE_SP,
                  updateSp: UPDATE_SP)
        {
        }

        public void DeleteByCustomerId(Guid customerId)
        {
            // Only the customer id is sent to the delete-by-customer function.
            ExecuteFunction(DELETE_BY_CUST_ID_SP, new
            {
                CustomerId = customerId
            });
        }

        public IEnumerable<AvailableHostedPlatformEntry> GetByCustomerId(Guid customerId)
        {
            // Uses the list function filtered by customer id instead of the base's get-all
            // function.
            return GetList(GET_LIST_BY_CUST_ID_SP, new { CustomerId = customerId });
        }

        public override void Insert(AvailableHostedPlatformEntry entity)
        {
            // Only CustomerId, PlatformId, ConnectionType and CreatedOn are sent; no other
            // property of the entry is passed by this insert.
            entity.Id = ExecuteScalarFunctionInternal<int>(_insertSp, new { entity.CustomerId, entity.PlatformId, entity.ConnectionType, entity.CreatedOn });
        }
    }
}
