/*
 * Reads and writes a user's viewed-page flags through stored procedures, passing anonymous objects
 * whose property names become the procedure parameters. The writes use the inherited Execute
 * helper, while the read runs its own connection inside the retry executer.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.Common.Models;

namespace PoweredBy.DataAccess.Repositories
{
	public class UserViewedPagesRepository : BaseRepository<UserViewedPageEntry>, IUserViewedPagesRepository
	{
		private const string GET_ALL_STORED_PROCEDURE = "GetUserViewedPages";
		private const string SET_PAGE_AS_VIEWED = "SetPageAsViewed";
		private const string SET_ALL_PAGES_AS_VIEWED = "SetAllPagesAsViewed";

		public UserViewedPagesRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		public void SetPageAsViewed(Guid userId, PageType pageType, bool viewed)
		{
			Execute(SET_PAGE_AS_VIEWED, new {
				UserId = userId,
				PageType = pageType,
				Viewed = viewed
			});
		}

		public IEnumerable<UserViewedPageEntry> GetByUserId(Guid userId)
		{
			// Each attempt of the delegate opens a fresh connection, which the using block
			// disposes.
			return _retryExecuter.Execute(() =>
				{
					using (var conn = _connectionFactory.CreateConnection())
					{
						OpenConnection(conn, GET_ALL_STORED_PROCEDURE);
						// Dapper buffers rows by default, so the result stays readable after the
						// connection is disposed.
						return conn.Query<UserViewedPageEntry>(GET_ALL_STORED_PROCEDURE, new {
							UserId = userId
						}, commandType: System.Data.CommandType.StoredProcedure);
					}
				},
				QueryLogInfo(GET_ALL_STORED_PROCEDURE), null, false);
		}

		public void SetAllPagesAsViewed(Guid userId, bool viewed)
		{
			// No PageType is sent, so the stored procedure alone decides which pages change.
			Execute(SET_ALL_PAGES_AS_VIEWED, new {
				UserId = userId,
				Viewed = viewed
			});
		}
	}

	public interface IUserViewedPagesRepository
	{
		IEnumerable<UserViewedPageEntry> GetByUserId(Guid userId);
		void SetPageAsViewed(Guid userId, PageType pageType, bool viewed);
		void SetAllPagesAsViewed(Guid userId, bool viewed);
	}
}
