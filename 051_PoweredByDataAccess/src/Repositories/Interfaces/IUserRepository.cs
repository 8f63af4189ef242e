using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

/// <summary>
/// Reads users by id, by username, or by customer and role.
/// </summary>
public interface IUserRepository
{
    UserEntry GetUser(Guid userId);
    List<UserEntry> GetAll();
    List<UserEntry> GetAll(Guid customerId, UserRole userRole);
    UserEntry GetUserByUsername(string username);
    /// <summary>The user whose Login is this one; null when there is none.</summary>
    UserEntry GetUserByLogin(string login);
    /// <summary>Adds a user (a new Id when it has none) with its role (RoleId).</summary>
    void Insert(UserEntry user);
    /// <summary>Stores the changed fields of a user (password, names, lock state...).</summary>
    void Update(UserEntry user);
    /// <summary>
    /// Locks or unlocks the account: locking records the time (UTC), unlocking clears the failed
    /// login count. False when the user is not stored.
    /// </summary>
    bool UpdateLock(UserEntry user, bool lockAccount);
    /// <summary>Counts one more failed login of the user and returns the new count (the older IUserRepository's member, called by the portal's login).</summary>
    int UpdateLoginAttempts(UserEntry user);
}
