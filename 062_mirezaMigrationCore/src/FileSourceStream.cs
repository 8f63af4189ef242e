/*
 * Pairs a source-stream delegate with a temporary file path and deletes that file when disposed.
 */
using mireza.Migration.Core.Exceptions;
using Pri.LongPath;

namespace mireza.Migration.Core
{
    public class FileSourceStream : Interfaces.IDisposableSourceStream
    {
        private readonly Interfaces.GetSourceStreamDelegate _stream;
        private readonly string _tempFile;

        public FileSourceStream(string tempFile, Interfaces.GetSourceStreamDelegate stream)
        {
            _tempFile = tempFile;
            _stream = stream;
        }

        public void Dispose()
        {
            // Dispose removes only the temporary file, and only if it exists; the stream delegate
            // is neither called nor released.
            if (File.Exists(_tempFile))
            {
                File.Delete(_tempFile);
            }
        }

        public Interfaces.GetSourceStreamDelegate Stream => _stream;
    }
}
