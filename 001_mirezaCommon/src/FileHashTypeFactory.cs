/*
 * Maps a FileHashType to a fresh, initialized hash algorithm: MD5, SHA-1 or the Dropbox content
 * hasher. Any other value, such as None, falls through the switch and returns null, which the
 * hashed streams take to mean no hashing. Each call makes a new instance, and the caller disposes
 * of it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace mireza.Common
{
    // https://www.dropbox.com/developers/reference/content-hash
    // https://dl-web.dropbox.com/spec/content_hash_2016_07_25.txt
    // https://github.com/dropbox/dropbox-api-content-hasher/releases/tag/1.2.0

    public class FileHashTypeFactory
    {
        public static HashAlgorithm GetInitializedHashAlgorithm(FileHashType type)
        {
            HashAlgorithm hashAlgorithm = null;

            switch (type)
            {
                case FileHashType.Md5:
                    hashAlgorithm = System.Security.Cryptography.MD5.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.Sha1:
                    hashAlgorithm = System.Security.Cryptography.SHA1.Create();
                    hashAlgorithm.Initialize();
                    break;

                case FileHashType.DropBoxSha256:
                    // DropboxContentHasher is returned as a HashAlgorithm, so callers use it
                    // exactly like MD5 or SHA-1.
                    hashAlgorithm = DropboxContentHasher.Create();
                    hashAlgorithm.Initialize();
                    break;
            }

            return hashAlgorithm;
        }
    }
}
