/*
 * Holds one encrypted export file: its name, the path of the local file behind it, the crypto
 * stream over its data, and key, IV and random values kept for that stream. Disposing it closes
 * the stream and then removes the backing file, so whoever holds the object owns both and should
 * dispose it once the data has been read.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Encypted file object containing user data.
    /// </summary>
    public class VaultEncryptedExportFile : IDisposable
    {
        private string _name;
        private string _backingFilePath;
        private ResettableCryptoStream _stream;
        private byte[] _storeKeyBytes = new byte[] { };
        private byte[] _storeIVBytes = new byte[] { };
        private int _storeRandomValue = -1;

        /// <summary>
        /// Name of the file.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Full path to the actual backing file.
        /// </summary>
        public string BackingFilePath
        {
            get { return _backingFilePath; }
            set { _backingFilePath = value; }
        }

        /// <summary>
        /// Encrypted stream containing user data.
        /// </summary>
        public ResettableCryptoStream Stream
        {
            get { return _stream; }
            set { _stream = value; }
        }

        public byte[] StoreKeyBytes
        {
            get { return _storeKeyBytes; }
            set { _storeKeyBytes = value; }
        }

        public byte[] StoreIVBytes
        {
            get { return _storeIVBytes; }
            set { _storeIVBytes = value; }
        }

        public int StoreRandomValue
        {
            get { return _storeRandomValue; }
            set { _storeRandomValue = value; }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The stream is released before the backing file is removed, and the reference is set
            // to null so a second Dispose skips the stream. The file removal call runs on every
            // Dispose.
            if (Stream != null)
            {
                Stream.Dispose();
                Stream = null;
            }

            SafeFileUtils.RemoveFileSafe(BackingFilePath);
        }
    }
}
