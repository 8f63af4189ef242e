/*
 * Four start options with implicit consecutive values, StartMigration being 0 and the rest 1 to 3.
 */
using System;

namespace PoweredBy.Web.Models.Progress
{
    public enum StartMode
    {
        StartMigration = 0,
        CheckUsersOnly,
        RestartFailedUsers,
        RestartFailedItems
    }
}
