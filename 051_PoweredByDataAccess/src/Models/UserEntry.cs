using Microsoft.AspNetCore.Identity;
using PoweredBy.Common.User;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A user of the platform. It is the ASP.NET Identity user of AppDbContext (table "Users"), so the
/// Identity members (Id, UserName, Email, PasswordHash ...) come from IdentityUser; the members
/// below are the platform's own: customer, names, role, account lock state and refresh tokens.
/// </summary>
public class UserEntry : IdentityUser<Guid>
{
    public Guid CustomerId { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Address { get; set; }
    public string Phone { get; set; }
    public bool IsActive { get; set; }
    public UserRole RoleId { get; set; }
    public int LoginAttempts { get; set; }
    public bool LockedAccount { get; set; }
    public DateTime? DateTimeLocked { get; set; }
    public bool PasswordResetRequired { get; set; }
    public List<RefreshToken> RefreshTokens { get; set; } = new List<RefreshToken>();
}
