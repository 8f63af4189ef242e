/*
 * Holds content in a MemoryStream and computes a source hash and a destination hash of it on
 * demand, each with its own hash type, through the same IHashedStream shape as the file-backed
 * wrappers. QuickXor hashes are rendered as Base64, and every other type goes through
 * StringUtil.ByteArrayToString.
 */
using System.IO;
using System.Security.Cryptography;

namespace mireza.Common
{
    public class HashedMemoryStreamWrapper : IHashedStream
    {
        private readonly FileHashType _sourceType;
        private readonly FileHashType _destinationType;
        private HashConversion _sourceConversion;
        private HashConversion _destinationConversion;
        private Stream _m_stream;

        public HashedMemoryStreamWrapper(FileHashType sourceType, FileHashType destinationType)
        {
            if (sourceType == FileHashType.QuickXor)
            {
                _sourceConversion = HashConversion.Base64;
            }

            if (destinationType == FileHashType.QuickXor)
            {
                _destinationConversion = HashConversion.Base64;
            }

            _sourceType = sourceType;
            _destinationType = destinationType;

            SetInternalStream(new MemoryStream());
        }

        public Stream Stream { get { return _m_stream; } }
        private void SetInternalStream(Stream m_stream)
        {
            _m_stream = m_stream;
        }

        /// <summary>
        /// Each read creates, uses and disposes a fresh algorithm over the current buffer, so
        /// reading again after more writes gives an updated hash.
        /// </summary>
        public string SourceHash
        {
            get
            {
                using (HashAlgorithm algorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(_sourceType))
                {
                    return GetHash(algorithm, _sourceConversion);
                }
            }
        }

        public string DestinationHash
        {
            get
            {
                using (HashAlgorithm algorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(_destinationType))
                {
                    return GetHash(algorithm, _destinationConversion);
                }
            }
        }

        private string GetHash(HashAlgorithm algorithm, HashConversion hashConversion)
        {
            // A type without an algorithm, such as None, gives an empty hash.
            if (algorithm == null)
            {
                return string.Empty;
            }

            // GetBuffer returns the whole backing array, which can be longer than the data, so the
            // hash is bounded by Length. The stream's Position plays no part.
            var hash = algorithm.ComputeHash(((MemoryStream)Stream).GetBuffer(), 0, (int)Stream.Length);

            switch (hashConversion)
            {
                case HashConversion.Base64:
                    return System.Convert.ToBase64String(hash);
            }

            return StringUtil.ByteArrayToString(hash);
        }
    }
}
