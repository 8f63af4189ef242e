/*
 * A stream over a newly created file that passes each written block into an optional hash, so the
 * content hash is ready without rereading the file. Reads, seeks and length changes go straight to
 * the file and leave the hash alone, so it covers only the bytes given to Write, in the order they
 * were written. The file can be deleted on dispose.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using File = Pri.LongPath.File;

namespace mireza.Common
{
    public class HashedFileStream : Stream
    {
        private readonly string _FilePath;
        private readonly bool _DeleteFileOnDispose;
        private readonly HashAlgorithm _HashAlgorithm;
        private readonly Stream _BaseStream;

        public HashedFileStream(string filePath, FileHashType hashType = FileHashType.None, bool deleteFileOnDispose = false)
        {
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));

            _FilePath = filePath;
            _DeleteFileOnDispose = deleteFileOnDispose;

            _BaseStream = File.Create(filePath);
            // FileHashType.None gives a null algorithm, which turns hashing off for Write and
            // GetHash.
            _HashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(hashType);
        }

        public override bool CanRead => _BaseStream.CanRead;

        public override bool CanSeek => _BaseStream.CanSeek;

        public override bool CanWrite => _BaseStream.CanWrite;

        public override long Length => _BaseStream.Length;

        public override long Position
        {
            get => _BaseStream.Position;
            set => _BaseStream.Position = value;
        }

        /// <summary>
        /// Finishes the hash over all bytes written so far and formats it with StringUtil, or
        /// returns empty when there is no algorithm; call it after the last Write.
        /// </summary>
        public string GetHash()
        {
            if (_HashAlgorithm == null) return string.Empty;

            _HashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);

            return StringUtil.ByteArrayToString(_HashAlgorithm.Hash);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_HashAlgorithm != null)
                _HashAlgorithm.TransformBlock(buffer, offset, count, null, 0);

            _BaseStream.Write(buffer, offset, count);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _BaseStream.Read(buffer, offset, count);
        }

        public override void Flush()
        {
            _BaseStream.Flush();
        }

        public override void SetLength(long value)
        {
            _BaseStream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _BaseStream.Seek(offset, origin);
        }

        protected override void Dispose(bool disposing)
        {
            if (_BaseStream != null)
            {
                _BaseStream.Dispose();
            }

            if (_HashAlgorithm != null)
            {
                _HashAlgorithm.Dispose();
            }

            // Deletion comes after the file stream is disposed, so the handle is closed before the
            // file is removed.
            if (_DeleteFileOnDispose && File.Exists(_FilePath))
            {
                File.Delete(_FilePath);
            }

            base.Dispose(disposing);
        }
    }
}
