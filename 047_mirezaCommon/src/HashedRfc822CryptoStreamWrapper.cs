/*
 * Adapts a stream to IHashedStream like the resettable wrapper does, but the inner stream is an
 * Rfc822CryptoStream. It also receives modifyMessageIds and two further flags fixed at false, with
 * BackingFileOperation.Delete.
 */
using System.IO;

namespace mireza.Common
{
    public class HashedRfc822CryptoStreamWrapper : IHashedStream
    {
        private HashConversion _sourceConversion;
        private HashConversion _destinationConversion;
        private Stream _m_stream;

        /// <summary>
        /// Base64 is requested only for a QuickXor hash; the other conversion stays at the default
        /// HashConversion.
        /// </summary>
        public HashedRfc822CryptoStreamWrapper(string filePath, FileHashType sourceType, FileHashType destinationType, bool modifyMessageIds)
        {
            if (sourceType == FileHashType.QuickXor)
            {
                _sourceConversion = HashConversion.Base64;
            }

            if (destinationType == FileHashType.QuickXor)
            {
                _destinationConversion = HashConversion.Base64;
            }

            SetInternalStream(new Rfc822CryptoStream(filePath, sourceType, destinationType, BackingFileOperation.Delete, modifyMessageIds, false, false));
        }

        public Stream Stream { get { return _m_stream; } }

        private void SetInternalStream(Stream m_stream)
        {
            _m_stream = m_stream;
        }

        /// <summary>
        /// The getters cast Stream to ResettableCryptoStream, so they depend on Rfc822CryptoStream
        /// being usable as that type; otherwise the cast throws InvalidCastException.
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
