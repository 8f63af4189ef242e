/*
 * Buffers data in memory and, through IHashedStream, gives hashes of the whole buffer for a source
 * type and a destination type. Each hash property rehashes all the current content with a new
 * algorithm every time it is read, so it reflects everything written up to then.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;

namespace mireza.Common
{
    public class HashedMemoryStream : IHashedStream
    {
        private readonly FileHashType _SourceType;
        private readonly FileHashType _DestinationType;

        private Stream _Stream;

        public HashedMemoryStream(FileHashType sourceType, FileHashType destinationType)
        {
            _SourceType = sourceType;
            _DestinationType = destinationType;
            Stream = new MemoryStream();
        }

        public Stream Stream
        {
            get => _Stream;
            private set => _Stream = value;
        }

        public string SourceHash
        {
            get
            {
                using (var hashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(_SourceType))
                {
                    return GetHash(hashAlgorithm);
                }
            }
        }

        public string DestinationHash
        {
            get
            {
                using (var hashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(_DestinationType))
                    return GetHash(hashAlgorithm);
            }
        }

        private string GetHash(HashAlgorithm hashAlgorithm)
        {
            if (hashAlgorithm == null) return string.Empty;

            // GetBuffer returns the backing array, which can be longer than the data, so only the
            // first Length bytes are hashed.
            return StringUtil.ByteArrayToString(hashAlgorithm.ComputeHash(((MemoryStream)Stream).GetBuffer(), 0, (int)Stream.Length));
        }
    }
}
