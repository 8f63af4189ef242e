/*
 * Contract for posting an object to a URL, optionally gzipped, reporting success.
 */
using System.Threading.Tasks;

namespace mireza.Migration.Core
{
    public interface IDataDispatcher
    {
        bool Send<T>(T data, string url, bool gzipData = false);
        Task<bool> SendAsync<T>(T data, string url, bool gzipData = false);
    }
}
