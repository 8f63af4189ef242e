/*
 * Reports counts of users, groups and group members obtained, along with a user id.
 */
namespace mireza.Migration.Google
{
  public delegate void UsersObtainedHandler(string userId, long usersObtained, long groupsObtained, long groupMembersObtained);
}
