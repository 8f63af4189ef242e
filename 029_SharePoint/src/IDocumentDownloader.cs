/*
 * Opens a document's content as an awaited Stream and exposes a concurrent set of string keys.
 */
using System.IO;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;

internal interface IDocumentDownloader
{
    Task<Stream> DownloadDocumentStream(InternalDocument document, string path);

    ConcurrentHashSet<string> GetSeenKeys();
}
