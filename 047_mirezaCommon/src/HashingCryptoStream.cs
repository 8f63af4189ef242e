/*
 * Writes data to a newly created file while feeding the same bytes to an optional hash algorithm,
 * and deletes that file when the stream is disposed. Each Write updates the hash first and then
 * the file. Reads, seeks and length changes touch only the file, so the hash covers just the bytes
 * passed through Write. GetHash finalizes the hash, so call it after the last Write. ToArray reads
 * the file back from its current position.
 */
using System.IO;
using System.Security.Cryptography;
using File = System.IO.File;  // Pri.LongPath stand-in hands on to System.IO

namespace mireza.Common
{
    public class HashingCryptoStream : Stream
    {
        private readonly string _filePath;
        private readonly Stream _stream;
        private readonly HashAlgorithm _hashAlgorithm;
        private bool _disposed;

        public HashingCryptoStream(string fileName, FileHashType hashType = FileHashType.None)
        {
            _filePath = fileName;
            // File.Create overwrites any existing file at this path and opens it for both reading
            // and writing, which ToArray relies on.
            _stream = File.Create(fileName);
            // The null checks in Write and GetHash cover a factory result of null, in which case
            // the stream only writes the file.
            _hashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(hashType);
        }

        /// <summary>
        /// Copies from the current Position to the end, so after writing the caller must seek to 0
        /// first to get the whole file; returns null once disposed.
        /// </summary>
        public byte[] ToArray()
        {
            if (_stream == null ||
                _disposed)
            {
                return null;
            }

            using (var ms = new MemoryStream())
            {
                _stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public string GetHash()
        {
            if (_hashAlgorithm == null)
            {
                return string.Empty;
            }

            // Send Empty to Flush the Hash algorithm
            _hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
            return StringUtil.ByteArrayToString(_hashAlgorithm.Hash);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_hashAlgorithm != null)
            {
                _hashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
            }

            _stream.Write(buffer, offset, count);
        }

        public override bool CanRead => _stream.CanRead;

        public override bool CanSeek => _stream.CanSeek;

        public override bool CanWrite => _stream.CanWrite;

        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        /// <summary>
        /// Closes the stream, then deletes its file; a file that is already gone is ignored, but
        /// other delete errors propagate before _disposed is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _stream?.Dispose();
            _hashAlgorithm?.Dispose();
            base.Dispose(disposing);

            try
            {
                File.Delete(_filePath);
            }
            catch (FileNotFoundException)
            {
            }

            _disposed = true;
        }
    }
}
