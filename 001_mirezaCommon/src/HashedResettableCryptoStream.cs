/*
 * Wraps a ResettableFileCryptoStream on a file behind IHashedStream, passing both hash types to it
 * and reading the source and destination hashes back from it. The casts hold because Stream is set
 * only in the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;

namespace mireza.Common
{
    public class HashedResettableCryptoStream : IHashedStream
    {
        private Stream _Stream;

        public HashedResettableCryptoStream(string filePath, FileHashType sourceType, FileHashType destinationType)
        {
            Stream = new ResettableFileCryptoStream(filePath, sourceType, destinationType);
        }

        public Stream Stream
        {
            get => _Stream;
            private set => _Stream = value;
        }

        public string SourceHash => ((ResettableFileCryptoStream)Stream).GetSourceHash();

        public string DestinationHash => ((ResettableFileCryptoStream)Stream).GetDestinationHash();
    }
}
