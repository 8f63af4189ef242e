using System;

namespace PoweredBy.DataAccess.Repositories
{
	public partial class AuthorizationRepository
	{
		/// <summary>
		/// True when the platform connection belongs to the current user's customer.
		/// </summary>
		public bool IsUserCanAccessToConnectionData(int connectionId)
		{
			Guid userId = _userInfoProvider.CurrentUser.UserId;
			return CheckConditionInternal(CacheType.IsUserCanAccessToPlatformConnectionData, () => ExecuteSingleQueryInternal<bool>("SELECT CASE WHEN COUNT([dbo].[PlatformConnections].[Id])>0 THEN 1 ELSE 0 END FROM [dbo].[PlatformConnections] inner join [dbo].[Users] on [dbo].[PlatformConnections].[CustomerId] = [dbo].[Users].[CustomerId] WHERE [dbo].[Users].[Id] = @UserId AND [dbo].[PlatformConnections].[Id] = @ConnectionId", null, new
			{
				UserId = userId,
				ConnectionId = connectionId
			}), userId, connectionId);
		}
	}
}
