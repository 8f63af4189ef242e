using mireza.Common;
using mireza.Common.Configuration;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;

namespace PoweredBy.DataAccess.PostgreRepositories;

public abstract class UserRepositoryPostgre : BaseRepositoryPostgre<UserEntry>
{
    protected UserRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    protected List<UserEntry> GetAll(AppDbContext dbContext)
    {
        return dbContext.Users.ToList();
    }

    protected List<UserEntry> GetAll(AppDbContext dbContext, Guid customerId, UserRole userRole)
    {
        var userRoleIds = GetUserRoleIds(dbContext, userRole);
        // Any() returns each user once, even with several qualifying roles.
        return dbContext.Users.Where(x => x.CustomerId == customerId && dbContext.UserRoles.Any(ur => ur.UserId == x.Id && userRoleIds.Contains(ur.RoleId))).ToList();
    }

    protected UserEntry? GetUser(AppDbContext dbContext, Guid userId)
    {
        return dbContext.Users.SingleOrDefault(x => x.Id == userId);
    }

    protected UserEntry? GetUserByUsername(AppDbContext dbContext, string username)
    {
        // The stored name is lowercased but the argument is not, so callers must pass a lowercase
        // username or nothing matches. Two users whose names differ only by case make
        // SingleOrDefault throw.
        return dbContext.Users.SingleOrDefault(x => !string.IsNullOrEmpty(x.UserName) && x.UserName!.ToLower() == username);
    }

    protected UserEntry? GetUserByLogin(AppDbContext dbContext, string login)
    {
        return dbContext.Users.FirstOrDefault(x => x.Login == login);
    }

    /// <summary>Adds a user (a new Id when it has none) and its role row (RoleId by name).</summary>
    protected void Insert(AppDbContext dbContext, UserEntry user)
    {
        ThrowIf.Argument.IsNull(user, nameof(user));
        if (user.Id == Guid.Empty)
        {
            user.Id = Guid.NewGuid();
        }
        // The login is the account's user name (stored lowercased, as GetUserByUsername reads it).
        user.UserName ??= user.Login?.ToLowerInvariant();
        user.NormalizedUserName ??= user.UserName?.ToUpperInvariant();

        dbContext.Users.Add(user);
        var roleName = user.RoleId.ToString();
        var role = dbContext.Roles.FirstOrDefault(x => x.Name == roleName);
        if (role != null)
        {
            dbContext.UserRoles.Add(new Microsoft.AspNetCore.Identity.IdentityUserRole<Guid> { UserId = user.Id, RoleId = role.Id });
        }
        dbContext.SaveChanges();
    }

    protected void Update(AppDbContext dbContext, UserEntry user)
    {
        ThrowIf.Argument.IsNull(user, nameof(user));
        dbContext.Users.Update(user);
        dbContext.SaveChanges();
    }

    /// <summary>
    /// Locking records the time (UTC), unlocking clears the failed login count; the caller's
    /// object gets the same values. False when the user is not stored.
    /// </summary>
    /// <summary>
    /// One more failed login: the stored count and the caller's object get the new value, which is
    /// returned. A user that is not stored counts from the caller's object only.
    /// </summary>
    protected int UpdateLoginAttempts(AppDbContext dbContext, UserEntry user)
    {
        ThrowIf.Argument.IsNull(user, nameof(user));

        var stored = dbContext.Users.SingleOrDefault(x => x.Id == user.Id);
        if (stored == null)
        {
            return ++user.LoginAttempts;
        }

        user.LoginAttempts = ++stored.LoginAttempts;
        dbContext.SaveChanges();
        return user.LoginAttempts;
    }

    protected bool UpdateLock(AppDbContext dbContext, UserEntry user, bool lockAccount)
    {
        ThrowIf.Argument.IsNull(user, nameof(user));

        var stored = dbContext.Users.SingleOrDefault(x => x.Id == user.Id);
        if (stored == null)
        {
            return false;
        }

        user.LockedAccount = stored.LockedAccount = lockAccount;
        if (lockAccount)
        {
            user.DateTimeLocked = stored.DateTimeLocked = DateTime.UtcNow;
        }
        else
        {
            user.LoginAttempts = stored.LoginAttempts = 0;
        }
        dbContext.SaveChanges();
        return true;
    }

    private List<Guid> GetUserRoleIds(AppDbContext dbContext, UserRole userRole)
    {
        // Roles are ranked by the enum's numeric order, and each one matches a role row by its
        // member name, so renaming or reordering members changes who qualifies.
        var userRolesNames = Enum.GetValues(typeof(UserRole)).Cast<UserRole>().Where(x => x >= userRole).Select(x => x.ToString()).ToList();
        return dbContext.Roles.Where(x => !string.IsNullOrEmpty(x.Name) && userRolesNames.Contains(x.Name!)).Select(x => x.Id).ToList();
    }
}
