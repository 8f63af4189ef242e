/*
 * Records a domain's migration start with Insert and its end with Update.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IMigrationTimeRepository
    {
        void Insert(string domain, DateTime start);
        void Update(string domain, DateTime end);
    }
}
