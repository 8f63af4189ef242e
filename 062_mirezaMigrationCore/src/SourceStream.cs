/*
 * Wraps a GetSourceStreamDelegate as an IDisposableSourceStream; GoogleSpace here is an alias for
 * the Interfaces namespace. Dispose does nothing.
 */
using System.IO;
using GoogleSpace = mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core
{
    public class SourceStream : Interfaces.IDisposableSourceStream 
    {
        private readonly GoogleSpace.GetSourceStreamDelegate _stream;

        public SourceStream(GoogleSpace.GetSourceStreamDelegate stream)
        {
            _stream = stream;
        }

        public void Dispose()
        {
        }

        public GoogleSpace.GetSourceStreamDelegate Stream
        {
            get { return _stream; }
        }
    }
}
