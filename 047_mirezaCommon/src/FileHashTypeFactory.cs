/*
 * Turns a FileHashType value into a new, initialized HashAlgorithm that the stream classes use to
 * hash content. MD5, SHA1 and SHA512 come from the framework, while the Dropbox content hasher,
 * QuickXor and CRC32C come from the Cryptography namespace.
 */
using System.Security.Cryptography;
using mireza.Common.Cryptography;

namespace mireza.Common
{
    public class FileHashTypeFactory
    {
        /// <summary>
        /// Each call returns a fresh instance that the caller owns and must dispose. A type with no
        /// case, such as None, returns null, which HashedFileStream and the memory wrapper treat as
        /// no hashing.
        /// </summary>
        public static HashAlgorithm GetInitializedHashAlgorithm(FileHashType type)
        {
            HashAlgorithm hashAlgorithm = null;
            switch (type)
            {
                case FileHashType.Md5:
                    hashAlgorithm = MD5.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.Sha1:
                    hashAlgorithm = SHA1.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.DropBoxSha256:
                    hashAlgorithm = DropboxContentHasher.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.QuickXor:
                    hashAlgorithm = QuickXorHash.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.CRC32C:
                    hashAlgorithm = Crc32C.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.Sha512:
                    hashAlgorithm = SHA512.Create();
                    hashAlgorithm.Initialize();
                    break;
            }

            return hashAlgorithm;
        }
    }
}
