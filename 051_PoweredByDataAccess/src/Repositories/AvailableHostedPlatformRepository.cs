/*
 * Stores hosted-platform entries keyed by int through the generic Repository base, which receives
 * the get, insert, delete and update procedure names. It adds a fetch and a delete that both
 * filter by customer id.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
	public class AvailableHostedPlatformRepository : Repository<AvailableHostedPlatformEntry, int>, IAvailableHostedPlatformRepository, IRepository<AvailableHostedPlatformEntry, int>
	{
		private const string GET_SP = "GetAvailableHostedPlatform";

		private const string INSERT_SP = "InsertAvailableHostedPlatform";

		private const string DELETE_SP = "DeleteAvailableHostedPlatform";

		private const string UPDATE_SP = "UpdateAvailableHostedPlatform";

		private const string GET_LIST_BY_CUST_ID_SP = "GetAvailableHostedPlatformsByCustomerId";

		private const string DELETE_BY_CUST_ID_SP = "DeleteAvailablePlatformsByCustomerId";

		public AvailableHostedPlatformRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter, "GetAvailableHostedPlatform", "GetAvailableHostedPlatform", "InsertAvailableHostedPlatform", "DeleteAvailableHostedPlatform", "UpdateAvailableHostedPlatform")
		{
		}

		/// <summary>
		/// Runs the by-customer procedure through the inherited GetList, with the customer id as
		/// its only parameter.
		/// </summary>
		public IEnumerable<AvailableHostedPlatformEntry> GetByCustomerId(Guid customerId)
		{
			return GetList("GetAvailableHostedPlatformsByCustomerId", new
			{
				CustomerId = customerId
			});
		}

		/// <summary>
		/// Runs the by-customer delete procedure through the inherited Execute, with the customer
		/// id as its only parameter.
		/// </summary>
		public void DeleteByCustomerId(Guid customerId)
		{
			Execute("DeleteAvailablePlatformsByCustomerId", new
			{
				CustomerId = customerId
			});
		}
	}
}
