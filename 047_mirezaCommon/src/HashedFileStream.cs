/*
 * A write-through file stream that creates the target file and feeds every byte written to it into
 * an optional hash algorithm. The content hash is therefore ready when writing ends, without
 * reading the file again. Reads, seeks and length changes go straight to the file and never touch
 * the hash. Disposal closes the file, frees the algorithm and can delete the file.
 */
using System.IO;
using System.Security.Cryptography;
using IO = System.IO;  // Pri.LongPath stand-in hands on to System.IO

namespace mireza.Common
{
    public class HashedFileStream : Stream
    {
        private readonly string _filePath;
        private readonly bool _deleteFileOnDispose;
        private readonly HashAlgorithm _algorithm;
        private readonly Stream _fileStream;

        public HashedFileStream(string filePath, FileHashType hashType = FileHashType.None, bool deleteFileOnDispose = false)
        {
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));

            _filePath = filePath;
            _deleteFileOnDispose = deleteFileOnDispose;
            // File.Create creates or truncates the file, so any existing content at this path is
            // lost.
            _fileStream = IO.File.Create(filePath);
            // FileHashType.None, the default, yields a null algorithm, which turns hashing off.
            _algorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(hashType);
        }

        #region Overrides
        public override bool CanRead { get { return _fileStream.CanRead; } }
        public override bool CanSeek { get { return _fileStream.CanSeek; } }
        public override bool CanWrite { get { return _fileStream.CanWrite; } }
        public override long Length { get { return _fileStream.Length; } }

        public override long Position
        {
            get { return _fileStream.Position; }
            set { _fileStream.Position = value; }
        }

        /// <summary>
        /// Finalizes the hash with an empty last block, so it belongs after all writes. Without an
        /// algorithm, it returns an empty string.
        /// </summary>
        public string GetHash()
        {
            if (_algorithm == null)
            {
                return string.Empty;
            }

            _algorithm.TransformFinalBlock(new byte[0], 0, 0);

            return StringUtil.ByteArrayToString(_algorithm.Hash);
        }

        /// <summary>
        /// The hash covers bytes in the order Write receives them. Bytes written after a Seek are
        /// hashed as if appended, so the hash matches the file only when writing is sequential.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_algorithm != null)
            {
                _algorithm.TransformBlock(buffer, offset, count, null, 0);
            }

            _fileStream.Write(buffer, offset, count);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _fileStream.Read(buffer, offset, count);
        }

        public override void Flush()
        {
            _fileStream.Flush();
        }

        public override void SetLength(long value)
        {
            _fileStream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _fileStream.Seek(offset, origin);
        }

        protected override void Dispose(bool disposing)
        {
            if (_fileStream != null)
            {
                _fileStream.Dispose();
            }

            if (_algorithm != null)
            {
                _algorithm.Dispose();
            }

            // The file is closed above before this delete, because an open file cannot be removed
            // on Windows.
            if (_deleteFileOnDispose && IO.File.Exists(_filePath))
            {
                IO.File.Delete(_filePath);
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
