/*
 * Wraps a file created at the given path as a Stream that forwards each read, write, seek and
 * length call to that file, and deletes the file on dispose, so the data stays on disk only as
 * long as the object lives.
 */
using System.IO;

using File = System.IO.File;

namespace mireza.Migration.Core
{
    public class CloudStorageTempStream : Stream
    {
        private readonly string _fileName;
        private readonly Stream _stream;
        private bool _disposed;

        public CloudStorageTempStream(string fileName)
        {
            this._fileName = fileName;
            // File.Create makes a new file or truncates an existing one at this path, and opens it
            // for reading and writing.
            this._stream = File.Create(fileName);
        }

        /// <summary>
        /// Copies from the current Position to the end, so after writing, a caller must seek to 0
        /// first or get an empty array; returns null once disposed.
        /// </summary>
        public byte[] ToArray()
        {
            if (this._stream == null
                || this._disposed)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                this._stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this._stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this._stream.Write(buffer, offset, count);
        }

        public override bool CanRead => this._stream.CanRead;

        public override bool CanSeek => this._stream.CanSeek;

        public override bool CanWrite => this._stream.CanWrite;

        public override long Length => this._stream.Length;

        public override long Position
        {
            get => this._stream.Position;
            set => this._stream.Position = value;
        }

        public override void Flush()
        {
            this._stream.Flush();
        }

        public override void SetLength(long value)
        {
            this._stream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this._stream.Seek(offset, origin);
        }

        protected override void Dispose(bool disposing)
        {
            if (this._stream != null)
            {
                this._stream.Dispose();
            }

            base.Dispose(disposing);

            // The file is deleted only after the inner stream is closed, since deleting a file
            // that still has an open handle can fail.
            File.Delete(this._fileName);

            this._disposed = true;
        }
    }
}
