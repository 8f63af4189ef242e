/*
 * Deletes the logs that belong to one application name.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface ILogRepository
    {
        void Delete(string applicationName);
    }
}
