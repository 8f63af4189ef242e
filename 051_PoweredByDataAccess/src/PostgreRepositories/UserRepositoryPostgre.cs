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

    private List<Guid> GetUserRoleIds(AppDbContext dbContext, UserRole userRole)
    {
        // Roles are ranked by the enum's numeric order, and each one matches a role row by its
        // member name, so renaming or reordering members changes who qualifies.
        var userRolesNames = Enum.GetValues(typeof(UserRole)).Cast<UserRole>().Where(x => x >= userRole).Select(x => x.ToString()).ToList();
        return dbContext.Roles.Where(x => !string.IsNullOrEmpty(x.Name) && userRolesNames.Contains(x.Name!)).Select(x => x.Id).ToList();
    }
}
