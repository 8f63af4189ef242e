/*
 * Response envelope holding a status code, a message and one page of typed results.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Backup.Models
{
    public sealed class BackupItemsResponse<T> where T : class
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public BackupItemsResults<T> Result { get; set; }
    }
}
