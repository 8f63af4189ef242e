using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Cache History Data
    /// </summary>
    public class MigrationHistoryCache : MigrationHistory, IByteConvertible
    {
        /// <summary>
        /// Standard Constructor
        /// </summary>
        public MigrationHistoryCache()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="MigrationHistoryCache" /> class.</summary>
        /// <param name="configuration">Configuration context.</param>
        /// <param name="userId">User ID associated with history Id.</param>
        /// <param name="id">History ID.</param>
        public MigrationHistoryCache(Configuration configuration, string userId, string id) : base(configuration, userId, id)
        {
            // The base constructor sets Id already, so this assignment sets it to the same value
            // again.
            this.Id = id;
        }

        /// <summary>
        /// Returns the bytes of this object to save to cache
        /// </summary>
        public byte[] GetBytes()
        {
            // The layout is 20 bytes of Id, then 20 bytes of Hash when Hash is not empty, giving
            // 20 or 40 bytes in total.
            var ba = new byte[20+(!string.IsNullOrEmpty(Hash) ? 20 : 0)];
            // CopyTo throws if the converted Id is longer than 20 bytes. A shorter Id leaves the
            // rest of the 20 bytes as zero.
            StringUtil.StringToByteArray(this.Id).CopyTo(ba, 0);
            if (!string.IsNullOrEmpty(Hash))
            {
                StringUtil.StringToByteArray(this.Hash).CopyTo(ba, 20);
            }
            return ba;
        }

        /// <summary>
        /// Populates this object from the bytes of the serialized object
        /// </summary>
        public void FromBytes(byte[] ba)
        {
            // Get first 20 bytes for ID
            var ids = new byte[20];
            for (var i = 0; i < 20; i++)
            {
                // The input must be at least 20 bytes long, or indexing throws.
                ids[i] = ba[i];
            }

            this.Id = StringUtil.ByteArrayToString(ids);

            // Get the hash bytes if present.
            if (ba.Length == 40)
            {
                var hashBytes = new byte[20];
                for (var i = 20; i < 40; i++)
                {
                    hashBytes[i - 20] = ba[i];
                }
                this.Hash = StringUtil.ByteArrayToString(hashBytes);
            }
        }
    }
}
