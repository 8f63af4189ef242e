/*
 * Pairs a source-stream delegate with a temporary file path; disposing deletes that file when it
 * is present and leaves the delegate as it is.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using Pri.LongPath;

    public class FileSourceStream : IDisposableSourceStream
    {
        private readonly GetSourceStreamDelegate _stream;

        private readonly string _tempFile;

        public FileSourceStream(string tempFile, GetSourceStreamDelegate stream)
        {
            _tempFile = tempFile;
            _stream = stream;
        }

        public void Dispose()
        {
            // The existence check means Dispose makes no delete attempt when the file is already
            // gone or was never created.
            if (global::Pri.LongPath.File.Exists(_tempFile))
            {
                global::Pri.LongPath.File.Delete(_tempFile);
            }
        }

        public GetSourceStreamDelegate Stream => _stream;
    }
}
