/*
 * Ways a migration run can be started, each with a fixed numeric value.
 */
namespace PoweredBy.Web.Enums
{
	public enum StartMode
	{
		StartMigration = 0,

		CheckUsersOnly = 1,

		RestartFailedUsers = 2,

		RestartFailedItems = 3
	}
}
