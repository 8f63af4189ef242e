/*
 * Temporary file stream that keeps data masked on disk but returns it unmasked on read, with
 * optional running hashes of what was written. Each Write hashes the plain bytes, XORs them in
 * place with a keystream and stores them. Each Read XORs the stored bytes back. The mask for a
 * 16-byte block is the AES encryption of that block's index plus a random offset, so it depends
 * only on file position, and any seek or reread decodes correctly. The random key lives only in
 * this object, and Dispose closes and deletes the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace mireza.Common
{
	public class ResettableFileCryptoStream : Stream
	{
		private readonly Stream _internal;
		private readonly string _filename;
		private readonly int _blockSize;
		private readonly int _hashOffset;
		private readonly AesManaged _aes;
		private readonly ICryptoTransform _encryptor;
		private readonly HashAlgorithm _sourceHashAlgorithm;
		private readonly HashAlgorithm _destinationHashAlgorithm;

		private static Random rand = new Random();

		public ResettableFileCryptoStream(string fileName, FileHashType sourceType = FileHashType.None, FileHashType destinationType = FileHashType.None)
		{
			_filename = fileName;
			// File.Create truncates any existing file at that path.
			_internal = File.Create(fileName);

			_aes = new AesManaged() { KeySize = 256, Mode = CipherMode.ECB, Padding = PaddingMode.None };
			_aes.GenerateKey();
			_aes.GenerateIV();


			_encryptor = _aes.CreateEncryptor(_aes.Key, _aes.IV);
			_blockSize = _aes.BlockSize / 8;
			// Counter start in 0..4095; block n of the file is masked with the encryption of n
			// plus this value.
			_hashOffset = rand.Next(0, 4096);

			/* allows computing of checksum on the fly */
			_sourceHashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(sourceType);
			_destinationHashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(destinationType);
		}

		/// <summary>
		/// Finalizes the running hash, so call it only after the last Write; returns empty when no
		/// algorithm was made for the chosen type.
		/// </summary>
		public string GetSourceHash() {
			if(_sourceHashAlgorithm == null) {
				return string.Empty;
			}

			_sourceHashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);

			return StringUtil.ByteArrayToString(_sourceHashAlgorithm.Hash);
		}

		public string GetDestinationHash() {
			if (_destinationHashAlgorithm == null) {
				return string.Empty;
			}

			_destinationHashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);

			return StringUtil.ByteArrayToString(_destinationHashAlgorithm.Hash);
		}

		/// <summary>
		/// With 16-byte blocks and position 20, the counter starts at 1 plus the offset and the gap
		/// at 4. The first 12 bytes use mask bytes 4..15, then a fresh mask from the next counter
		/// starts again at index 0.
		/// </summary>
		private void Obfuscate(byte[] buffer, int offset, int count, long position)
		{
			long hashCounter = (position / _blockSize) + _hashOffset;
			var ivHash = new byte[_blockSize];
			long offsetGap = position % _blockSize;

			for (int i = offset; i < count + offset; ++i) {
				if (CipherCheck(_blockSize, offsetGap, i, offset)) {
					CreateMask(hashCounter, ivHash);

					if (i != offset)
						offsetGap = 0;

					hashCounter++;
				}

				buffer[i] = (byte)(buffer[i] ^ ivHash[offsetGap]);
				offsetGap++;
			}

		}

		private void CreateMask(long hashCounter, byte[] output)
		{
			/* the to-be-encrypted data block is filled fully with 0's, so we can use this to make hashing very fast */
			var staticIv = new byte[_blockSize];
			// The counter's 8 bytes fill the front of an otherwise zero 16-byte block, so each
			// counter value gives a distinct input.
			byte[] hashCounterArray = BitConverter.GetBytes(hashCounter);
			ArrayExtensions.FastCopy(hashCounterArray, 0, staticIv, 0, hashCounterArray.Length);

			_encryptor.TransformBlock(staticIv, 0, _blockSize, output, 0);
		}


		/* this methods checks if a new block must be hashed.
		 * during init, it *must* return true
		 * if a read op has begun in the middle of a block (offsetGap > 0), this block must be hashed.
		 * if the current block is full (modulo 0), it must be hashed. */
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private static bool CipherCheck(int blockSize, long offsetGap, int currentOffset, int initialOffset)
		{
			return currentOffset == initialOffset || offsetGap % blockSize == 0;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Taken before reading, because Read advances the position that the mask must follow.
			long length = _internal.Position;
			int read = _internal.Read(buffer, offset, count);
			Obfuscate(buffer, offset, read, length);
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_sourceHashAlgorithm != null) {
				_sourceHashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
			}

			if (_destinationHashAlgorithm != null) {
				_destinationHashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
			}

			Obfuscate(buffer, offset, count, _internal.Position);
			_internal.Write(buffer, offset, count);
		}

		public override bool CanRead {
			get { return _internal.CanRead; }
		}

		public override bool CanSeek {
			get { return _internal.CanSeek; }
		}

		public override bool CanWrite {
			get { return _internal.CanWrite; }
		}

		public override long Length {
			get { return _internal.Length; }
		}

		public override long Position {
			get { return _internal.Position; }
			set { _internal.Position = value; }
		}

		public override void Flush()
		{
			_internal.Flush();
		}

		public override void SetLength(long value)
		{
			_internal.SetLength(value);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _internal.Seek(offset, origin);
		}

		protected override void Dispose(bool disposing)
		{
			if (_encryptor != null) {
				_encryptor.Dispose();
			}

			if (_aes != null) {
				_aes.Dispose();
			}

			if (_internal != null) {
				_internal.Dispose();
			}

			if (_sourceHashAlgorithm != null) {
				_sourceHashAlgorithm.Dispose();
			}

			if (_destinationHashAlgorithm != null) {
				_destinationHashAlgorithm.Dispose();
			}

			base.Dispose(disposing);

			// The file is deleted only after the handle above has been closed.
			try {
				File.Delete(_filename);
			} catch (FileNotFoundException) { }
		}
	}
}
