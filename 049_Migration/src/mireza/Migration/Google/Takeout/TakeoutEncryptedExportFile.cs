/*
 * Pairs an encrypted export's name with its backing file on disk, the ResettableCryptoStream over
 * it, and the stored key, IV and random value. Dispose releases the stream and then removes the
 * backing file.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Google.Takeout
{
    public class TakeoutEncryptedExportFile : IDisposable
    {
        private string _name;
        private string _backingFilePath;
        private ResettableCryptoStream _stream;

        /// <summary>
        /// Key and IV start as empty arrays rather than null, so readers never get a null array
        /// unless one is assigned.
        /// </summary>
        private byte[] _storeKeyBytes = new byte[0];

        private byte[] _storeIVBytes = new byte[0];

        /// <summary>
        /// -1 marks that no random value has been stored yet.
        /// </summary>
        private int _storeRandomValue = -1;

        public TakeoutEncryptedExportFile()
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string BackingFilePath
        {
            get { return _backingFilePath; }
            set { _backingFilePath = value; }
        }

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

        public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Dispose();
                // Clearing the reference makes a second Dispose skip the stream and go straight to
                // file removal.
                Stream = null;
            }
            SafeFileUtils.RemoveFileSafe(BackingFilePath);
        }
    }
}
