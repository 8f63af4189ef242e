/*
 * Contract for raw REST calls: GET and POST that return strings, and a Stream read of a document
 * between the from and to offsets.
 */
using System.IO;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IOneDriveRest
    {
        string GetRequest(string resourceUrl, int retryCount, bool logResponse = true, bool modernAuthUseCachedToken = true);
        Stream GetStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
        string PostRequest(string resourceUrl, string payLoad, int retryCount = 0);
    }
}
