/*
 * Records one user's migration duration, as a long, under a domain.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IUserMigrationTimeRepository
    {
        void Insert(string domain, string userId, long duration);
    }
}
