/*
 * Fetches one page of backup items of type T for a request from the given endpoint.
 */
using mireza.Migration.Backup.Models;
using System.Threading.Tasks;

namespace mireza.Migration.Backup.Interfaces
{
    public interface IBackupItemsProvider
    {
        Task<BackupItemsResponse<T>> GetAsync<T>(BackupItemsRequest request, string endpoint) where T : class;
    }
}
