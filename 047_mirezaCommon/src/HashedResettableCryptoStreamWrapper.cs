/*
 * Adapts a ResettableCryptoStream opened on filePath with BackingFileOperation.Delete to
 * IHashedStream and passes both hash types to it. Each hash is requested in Base64 when its type
 * is QuickXor, and in the default HashConversion otherwise.
 */
using System.IO;

namespace mireza.Common
{
    public class HashedResettableCryptoStreamWrapper : IHashedStream
    {
        private Stream _m_stream;
        private HashConversion _sourceConversion;
        private HashConversion _destinationConversion;

        public HashedResettableCryptoStreamWrapper(string filePath, FileHashType sourceType, FileHashType destinationType)
        {
            if (sourceType == FileHashType.QuickXor)
            {
                _sourceConversion = HashConversion.Base64;
            }

            if (destinationType == FileHashType.QuickXor)
            {
                _destinationConversion = HashConversion.Base64;
            }

            SetInternalStream(new ResettableCryptoStream(filePath, sourceType, destinationType, BackingFileOperation.Delete));
        }

        public Stream Stream { get { return _m_stream; } }

        private void SetInternalStream(Stream m_stream)
        {
            _m_stream = m_stream;
        }

        /// <summary>
        /// Both getters cast Stream back to the ResettableCryptoStream set in the constructor and
        /// do no hashing themselves.
        /// </summary>
        public string SourceHash
        {
            get
            {
                return ((ResettableCryptoStream)(Stream)).GetSourceHash(_sourceConversion);
            }
        }

        public string DestinationHash
        {
            get { return ((ResettableCryptoStream)(Stream)).GetDestinationHash(_destinationConversion); }
        }
    }
}
