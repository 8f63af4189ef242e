/*
 * Delegate reporting a user id together with 64-bit counts of users, groups and group members
 * obtained.
 */
namespace mireza.Migration.Google
{
    public delegate void UsersObtainedHandler(string userId, long usersObtained, long groupsObtained, long groupMembersObtained);
}
