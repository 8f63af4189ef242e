/*
 * Entity Framework Core Identity context keyed by Guid, with UserEntry as the user type. It maps
 * users to the "Users" table and ties each RefreshToken to its user so deleting a user deletes
 * that user's tokens.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories
{
    public class AppDbContext : IdentityDbContext<UserEntry, Microsoft.AspNetCore.Identity.IdentityRole<System.Guid>, System.Guid>
    {
        public AppDbContext(DbContextOptions<AppDbContext> options)
            : base(options)
        {
        }
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Identity's own mapping must be configured first; the table name set next then
            // replaces its default user table name.
            base.OnModelCreating(builder);
            builder.Entity<UserEntry>().ToTable("Users");
            builder.Entity<RefreshToken>()
                .HasOne(u => u.User)
                .WithMany(r => r.RefreshTokens)
                .HasForeignKey(u => u.UserId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
