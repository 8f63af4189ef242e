/*
 * Declares delegates for getting a disposable source stream, refreshing a file hash, and reading a
 * document stream.
 */
using System.IO;

namespace mireza.Migration.Core.Interfaces
{
   public delegate IDisposableSourceStream DisposableStreamGetter(DisposableStreamGetterOptions options = null);

   public delegate FileHashRefresh GetRefreshedSourceFileHash(string originalLocation);

   /// <summary>
   /// from and to default to 0L when the caller gives no range.
   /// </summary>
   public delegate Stream GetSourceStreamDelegate(InternalDocument document, long from = 0L, long to = 0L);
}
