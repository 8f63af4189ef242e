/*
 * Wraps a FileStream so that disposing the wrapper also deletes the backing file. Reads, writes,
 * seeks, flushes and length changes all pass straight to the inner stream; the only added behavior
 * is in Dispose, which closes the inner stream first and then removes the file by its path. Create
 * and OpenRead are the factory entry points: Create always returns a deleting wrapper, while
 * OpenRead returns one by default and a plain FileStream when asked not to delete.
 */
using System.IO;
namespace mireza.Common
{
    public class AutoDeleteFileStream : Stream
    {
        private readonly FileStream inner;
        private readonly string fileName;

        /// <summary>
        /// Throws through ThrowIf on a null stream or empty name; the name must be the path the
        /// stream was opened on, because Dispose deletes that path.
        /// </summary>
        public AutoDeleteFileStream(FileStream stream, string fileName)
        {
            ThrowIf.Argument.IsNull(stream, "stream");
            ThrowIf.Argument.IsEmpty(fileName, "fileName");

            this.inner = stream;
            this.fileName = fileName;
        }

        public override bool CanRead
        {
            get { return this.inner.CanRead; }
        }
        public override bool CanSeek
        {
            get { return this.inner.CanSeek; }
        }
        public override bool CanWrite
        {
            get { return this.inner.CanWrite; }
        }

        public override long Length
        {
            get { return this.inner.Length; }
        }

        protected override void Dispose(bool disposing)
        {
            // The inner stream is closed before deleting, since an open handle on the file would
            // keep it from being removed.
            if (this.inner != null)
                this.inner.Dispose();
            if (this.fileName != null)
                Delete(fileName);
            base.Dispose(disposing);
        }

        public override long Position
        {
            get { return this.inner.Position; }
            set { this.inner.Position = value; }
        }

        public override void Flush()
        {
            this.inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.inner.Write(buffer, offset, count);
        }

        /// <summary>
        /// Creates new auto delete file stream.
        /// </summary>
        /// <param name="fileName">The file name to create.</param>
        public static Stream Create(string fileName)
        {
            // File.Create makes the file, or empties an existing one, and the wrapper deletes it
            // when disposed.
            return new AutoDeleteFileStream(File.Create(fileName), fileName);
        }

        /// <summary>
        /// Opens an existing file for reading
        /// </summary>
        /// <param name="fileName">The path to a file.</param>
        public static Stream OpenRead(string fileName, BackingFileOperation fileOperation = BackingFileOperation.Delete)
        {
            // Only the Delete option gets the wrapper; any other value returns an ordinary
            // FileStream that leaves the file in place.
            if (fileOperation == BackingFileOperation.Delete)
            {
                return new AutoDeleteFileStream(File.OpenRead(fileName), fileName);
            }

            return File.OpenRead(fileName);
        }


        /// <summary>
        /// A missing file is ignored; any other failure, such as a denied access, is passed to the
        /// caller.
        /// </summary>
        public static void Delete(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (FileNotFoundException)
            {
            }
        }
    }
}
