/*
 * Defines an async source that fetches pages of backup items of type T from an endpoint.
 */
using mireza.Migration.Google.RestoreBackup.Models;
using System.Threading.Tasks;

namespace mireza.Migration.Google.RestoreBackup.Interfaces
{
    public interface IBackupItemsProvider
    {
        Task<BackupItemsResponse<T>> GetAsync<T>(BackupItemsRequest request, string endpoint) where T : class;
    }
}
