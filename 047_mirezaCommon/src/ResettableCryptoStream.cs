/*
 * Wraps a stream so that, when an AES key is set, each byte read or written is XORed with a
 * keystream made by encrypting that byte's block number with AES in ECB mode, so any position can
 * be read or written on its own. Write feeds the plaintext into up to two hash algorithms before
 * encrypting it, and GetSourceHash and GetDestinationHash finalize and cache those digests. Reset
 * rewinds the stream and starts new hashes. The path constructors open or create a backing file
 * and may delete it on Dispose, while the stream constructor wraps the caller's stream with no
 * encryption. Two retry-related serializable types follow.
 */
using System;
using System.IO;
using NLog;
using File = System.IO.File;  // Pri.LongPath stand-in hands on to System.IO
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace mireza.Common
{
    public class ResettableCryptoStream : Stream
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ResettableCryptoStream));
        /// <summary>
        /// Guards Dispose so that a second call returns before anything is disposed or deleted
        /// again.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Holds either the caller's stream or the file opened in Initialize; Dispose disposes it
        /// in both cases.
        /// </summary>
        private Stream _inner;
        private string _filePath;
        /// <summary>
        /// When this is null, Read and Write pass bytes through without XOR.
        /// </summary>
        private AesManaged _aes = null;
        private ICryptoTransform _encryptor;
        /// <summary>
        /// AES block length in bytes, which is 16 for the 128-bit AES block.
        /// </summary>
        private int _blockSize;
        /// <summary>
        /// Added to every block number before encryption, so the keystream depends on this offset
        /// as well as the key; data can only be read back with the same key and the same value.
        /// </summary>
        private int _randomBlock;
        private HashAlgorithm _inputHashAlg = null;
        private HashAlgorithm _outputHashAlg = null;
        private FileHashType _inputType = FileHashType.None;
        private FileHashType _outputType = FileHashType.None;
        private string _inputHash = null;
        private string _outputHash = null;
        private readonly object _inputLock = new object();
        private readonly object _outputLock = new object();
        /// <summary>
        /// Scratch space for the 8 bytes of a long block number.
        /// </summary>
        private byte[] _buffer8 = new byte[8];
        /// <summary>
        /// Keystream bytes for the block currently being XORed.
        /// </summary>
        private byte[] _xor;
        /// <summary>
        /// Counter input to AES: the first 8 bytes hold the block number and the rest stay zero,
        /// because only those 8 bytes are ever copied in.
        /// </summary>
        private byte[] _hash;
        private BackingFileOperation _backFileOp;

        public ResettableCryptoStream(Stream stream,
            FileHashType sourceType = FileHashType.None,
            FileHashType destinationType = FileHashType.None)
        {
            ThrowIf.Argument.IsNull(stream, nameof(stream));
            // The -1 block offset is never used, because aes is null and XOR is skipped.
            Initialize(null, stream, null, -1, sourceType, destinationType);
        }

        public ResettableCryptoStream(string filePath,
            FileHashType sourceType = FileHashType.None,
            FileHashType destinationType = FileHashType.None,
            BackingFileOperation backingFileOperation = BackingFileOperation.Delete)
        {
            ThrowIf.Argument.IsNull(filePath, nameof(filePath));
            this._backFileOp = backingFileOperation;
            // Uses a new random key, so the file's content can be decoded only through this
            // instance or by saving the Aes and RandomBlock values.
            Initialize(filePath, null, GetAes(), SafeRandom.Next(0, 4096), sourceType, destinationType);
        }

        public ResettableCryptoStream(string filePath,
            AesManaged aes,
            int randomBlock,
            BackingFileOperation backingFileOperation = BackingFileOperation.Delete)
        {
            ThrowIf.Argument.IsNull(filePath, nameof(filePath));
            ThrowIf.Argument.IsNull(aes, nameof(aes));
            this._backFileOp = backingFileOperation;
            // This overload turns hashing off by passing None for both hash types.
            Initialize(filePath, null, aes, randomBlock, FileHashType.None, FileHashType.None);
        }

        public ResettableCryptoStream(string filePath,
            AesManaged aes,
            int randomBlock,
            FileHashType sourceType = FileHashType.None,
            FileHashType destinationType = FileHashType.None,
            BackingFileOperation backingFileOperation = BackingFileOperation.Delete)
        {
            ThrowIf.Argument.IsNull(filePath, nameof(filePath));
            ThrowIf.Argument.IsNull(aes, nameof(aes));
            this._backFileOp = backingFileOperation;
            Initialize(filePath, null, aes, randomBlock, sourceType, destinationType);
        }

        public void Reset()
        {
            // Needs a seekable inner stream; because the keystream depends only on position,
            // reading from 0 again gives the same plaintext.
            this.Seek(0, SeekOrigin.Begin);
            InitHashFunc(true);
        }

        public static AesManaged GetAes()
        {
            // ECB without padding is enough here because only single 16-byte counter blocks are
            // encrypted; the generated IV has no effect in ECB.
            AesManaged aes = new AesManaged()
            {
                KeySize = 256,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.None
            };

            aes.GenerateKey();
            aes.GenerateIV();
            return aes;
        }

        public static AesManaged GetAes(byte[] key, byte[] iv)
        {
            return new AesManaged()
            {
                KeySize = 256,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.None,
                Key = key,
                IV = iv
            };
        }

        private void Initialize(string filePath,
             Stream sourceStream,
             AesManaged aes,
             int randomBlock,
             FileHashType sourceType = FileHashType.None,
             FileHashType destinationType = FileHashType.None)
        {
            _filePath = filePath;
            // OpenOrCreate keeps any existing content of the file and does not truncate it.
            _inner = sourceStream ?? File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

            if (aes != null)
            {
                _aes = aes;
                _encryptor = _aes.CreateEncryptor(_aes.Key, _aes.IV);
                _blockSize = _aes.BlockSize / 8;
                _randomBlock = randomBlock;
                _hash = new byte[_blockSize];
                _xor = new byte[_blockSize];
            }

            _inputType = sourceType;
            _outputType = destinationType;
            InitHashFunc();
        }

        private void InitHashFunc(bool dispose = false)
        {
            lock (_inputLock)
            {
                // Old algorithms are disposed only on Reset; at construction there is nothing to
                // dispose.
                if (_inputHashAlg != null & dispose)
                    _inputHashAlg.Dispose();
                // When the factory gives null, Write skips this hash and GetSourceHash returns an
                // empty string.
                _inputHashAlg = FileHashTypeFactory.GetInitializedHashAlgorithm(_inputType);
                _inputHash = null;
            }
            lock (_outputLock)
            {
                if (_outputHashAlg != null & dispose)
                    _outputHashAlg.Dispose();
                _outputHashAlg = FileHashTypeFactory.GetInitializedHashAlgorithm(_outputType);
                _outputHash = null;
            }
        }

        public virtual string GetSourceHash(HashConversion hashConversion = HashConversion.ByteArrayString)
        {
            if (_inputHashAlg == null)
                return string.Empty;

            lock (_inputLock)
            {
                // The digest is computed once and cached, so a different hashConversion on a later
                // call has no effect until Reset clears the cache.
                if (_inputHash == null)
                {
                    // Finalizes the running hash with an empty last block, so the digest covers
                    // exactly the bytes passed to Write.
                    _inputHashAlg.TransformFinalBlock(new byte[0], 0, 0);
                    switch (hashConversion)
                    {
                        case HashConversion.Base64:
                            _inputHash = Convert.ToBase64String(_inputHashAlg.Hash);
                            break;

                        default:
                            _inputHash = StringUtil.ByteArrayToString(_inputHashAlg.Hash);
                            break;
                    }
                }
            }

            return _inputHash;
        }

        public virtual string GetDestinationHash(HashConversion hashConversion = HashConversion.ByteArrayString)
        {
            if (_outputHashAlg == null)
                return string.Empty;

            lock (_outputLock)
            {
                if (_outputHash == null)
                {
                    _outputHashAlg.TransformFinalBlock(new byte[0], 0, 0);
                    switch (hashConversion)
                    {
                        case HashConversion.Base64:
                            _outputHash = Convert.ToBase64String(_outputHashAlg.Hash);
                            break;

                        default:
                            _outputHash = StringUtil.ByteArrayToString(_outputHashAlg.Hash);
                            break;
                    }
                }
            }

            return _outputHash;
        }

        private void XOR(byte[] buffer, int offset, int count, long position)
        {
            // Example: with a 16-byte block, randomBlock 5 and position 20, blockID is 6 and
            // blockIndex is 4. The first byte encrypts block 6 and uses _xor[4]. After 12 bytes
            // blockIndex reaches 16, so block 7 is encrypted and the index wraps to 0.
            long blockID = (position / this._blockSize) + this._randomBlock;
            long blockIndex = position % this._blockSize;

            for (int i = offset; i < count + offset; i++)
            {
                // check if we need to encrypt the next block
                if (ShouldEncrypt(this._blockSize, blockIndex, i, offset))
                {
                    // Unsafe memcopy (int64* solution --> just copy 8 bytes)
                    LongBlockIdToByteArray(blockID, ref this._buffer8);
                    this._buffer8.CopyTo(this._hash, 0);

                    // create hashBlock with the current position as seed and the AES key
                    this._encryptor.TransformBlock(this._hash, 0, this._blockSize, this._xor, 0);

                    // The first byte keeps its mid-block index. At later boundaries the index has
                    // reached blockSize and must wrap to 0.
                    if (i != offset)
                        blockIndex = 0;

                    blockID++;
                }

                // xor the current byte
                buffer[i] ^= this._xor[blockIndex];
                // Advances through the block. When it reaches a multiple of blockSize, the next
                // iteration makes a new keystream block.
                blockIndex++;
            }
        }

        private static unsafe void LongBlockIdToByteArray(long bid, ref byte[] b)
        {
            // Writes the long in the machine's native byte order, so encrypted data depends on
            // that order.
            Array.Clear(b, 0, b.Length);
            fixed (byte* ptr = b)
            {
                *(long*)ptr = bid;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool ShouldEncrypt(int blockSize, long blockIndex, int currentBufferIndex, int offset)
        {
            // A new keystream block is needed for the first byte of each call, whatever its offset
            // in the block, and at every block boundary after that.
            return currentBufferIndex == offset || blockIndex % blockSize == 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Records the position before reading, because XOR must know the stream offset of the
            // first byte returned.
            var pos = _inner.Position;
            int bytesRead = _inner.Read(buffer, offset, count);
            
            if (_aes != null)
                XOR(buffer, offset, bytesRead, pos);

            return bytesRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Hashes run on the plaintext before XOR, and both algorithms see the same bytes. Read
            // does not feed the hashes.
            if (_inputHashAlg != null)
            {
                lock (_inputLock)
                {
                    _inputHashAlg.TransformBlock(buffer, offset, count, null, 0);
                }
            }

            if (_outputHashAlg != null)
            {
                lock (_outputLock)
                {
                    _outputHashAlg.TransformBlock(buffer, offset, count, null, 0);
                }
            }

            if (_aes != null)
                XOR(buffer, offset, count, _inner.Position);
            
            _inner.Write(buffer, offset, count);
        }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position - 0;
            set => _inner.Position = value;
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        public override void SetLength(long value)
        {
            _inner.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _inner.Seek(offset, origin);
        }

        public AesManaged Aes
        {
            get { return _aes; }
            // Setting a new key rebuilds the encryptor and buffers but keeps RandomBlock. Setting
            // null turns off XOR in Read and Write.
            set
            {
                _aes = value;
                if (value != null)
                {
                    if (_encryptor != null)
                        _encryptor.Dispose();
                    _encryptor = _aes.CreateEncryptor(_aes.Key, _aes.IV);
                    _blockSize = _aes.BlockSize / 8;
                    _hash = new byte[_blockSize];
                    _xor = new byte[_blockSize];
                }
            }
        }

        public int RandomBlock
        {
            get { return _randomBlock; }
            // Must equal the value used when the data was written, or reads give wrong bytes.
            set { _randomBlock = value; }
        }

        public BackingFileOperation BackingFileOperation
        {
            get
            {
                return this._backFileOp;
            }
            set { this._backFileOp = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            // Also disposes an AesManaged the caller passed in, so the caller must not use it
            // after this stream is disposed.
            if (this._encryptor != null)
                this._encryptor.Dispose();

            if (this._aes != null)
                this._aes.Dispose();

            if (_inner != null)
                _inner.Dispose();

            if (this._inputHashAlg != null)
                this._inputHashAlg.Dispose();

            if (this._outputHashAlg != null)
                this._outputHashAlg.Dispose();

            base.Dispose(disposing);

            // Nothing is deleted for the stream constructor because _filePath is null. Only
            // FileNotFoundException is caught, so other delete errors leave _disposed false.
            if (this._backFileOp == BackingFileOperation.Delete)
            {
                try
                {
                    if (this._filePath != null)
                    {
                        File.Delete(this._filePath);
                    }
                }
                catch (FileNotFoundException)
                {
                    _logger.Debug("Could Not Delete Backing File: {FilePath}", _filePath);
                }
            }
            this._disposed = true;
        }
    }

    /// <summary>
    /// Carries either a UTC time after which to retry or a delay in milliseconds, set by the
    /// matching constructor. The other value keeps its default.
    /// </summary>
    [Serializable]
    public class RetryAfterTimeException : Exception
    {
        private DateTime? _retryTime = null;

        private int _sleepTimeMs = 0;

        public RetryAfterTimeException(DateTime? dateTimeUtc)
        {
            RetryAfterTimeUtc = dateTimeUtc;
        }

        public RetryAfterTimeException(int sleepTimeMs)
        {
            SleepTimeMs = sleepTimeMs;
        }

        public RetryAfterTimeException(string message) : base(message)
        {
        }

        public RetryAfterTimeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RetryAfterTimeException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public DateTime? RetryAfterTimeUtc
        {
            get
            {
                return this._retryTime;
            }
            set
            {
                this._retryTime = value;
            }
        }

        public int SleepTimeMs
        {
            get
            {
                return this._sleepTimeMs;
            }
            set
            {
                this._sleepTimeMs = value;
            }
        }
    }

    [Serializable()]
    public class RetryErrorDetails
    {
        public RetryErrorDetails(string exceptionName, object value)
        {
            this.ExceptionName = exceptionName;
            this.Value = value;
        }

        public string ExceptionName { get; set; }
        public object Value { get; set; }
    }

    [Serializable()]
    public class RetryErrorsData
    {
        public RetryErrorsData()
        {
        }

        /// <summary>
        /// Starts as an empty list, so Errors is not null unless a caller sets it to null.
        /// </summary>
        public System.Collections.Generic.List<RetryErrorDetails> Errors { get; set; } =
            new System.Collections.Generic.List<RetryErrorDetails>();
    }
}
