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
}
