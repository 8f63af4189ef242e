namespace mireza.Common
{
    /// <summary>
    /// Hands data written on one thread to a reader as a stream, through a temporary file: the
    /// writer fills WriteStream and calls WriteFinished; TransferStream then reads the file from
    /// its start and deletes it when closed. A failure given to RiseException is thrown to the
    /// reader instead.
    /// </summary>
    public class FileStreamManager
    {
        private readonly string _tempFilePath;
        private readonly object _lock = new object();
        private FileStream _writeStream;
        private Exception _exception;
        private bool _finished;

        public FileStreamManager(string tempFilePath)
        {
            _tempFilePath = tempFilePath ?? throw new ArgumentNullException(nameof(tempFilePath));
            var folder = Path.GetDirectoryName(tempFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            _writeStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
        }

        public Stream WriteStream
        {
            get
            {
                lock (_lock)
                {
                    if (_finished)
                    {
                        throw new InvalidOperationException("Writing has finished.");
                    }

                    return _writeStream;
                }
            }
        }

        /// <summary>
        /// Closes the written file so it can be read.
        /// </summary>
        public void WriteFinished()
        {
            lock (_lock)
            {
                _finished = true;
                _writeStream?.Dispose();
                _writeStream = null;
            }
        }

        /// <summary>
        /// Records the writer's failure; the written file is closed and removed.
        /// </summary>
        public void RiseException(Exception exception)
        {
            lock (_lock)
            {
                _exception = exception;
                WriteFinished();
                try
                {
                    File.Delete(_tempFilePath);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// The written data from its start; the file is deleted when the stream is closed.
        /// </summary>
        public Stream TransferStream
        {
            get
            {
                lock (_lock)
                {
                    if (_exception != null)
                    {
                        throw new IOException("The data could not be written.", _exception);
                    }

                    if (!_finished)
                    {
                        WriteFinished();
                    }

                    return new FileStream(_tempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 81920, FileOptions.DeleteOnClose);
                }
            }
        }
    }
}
