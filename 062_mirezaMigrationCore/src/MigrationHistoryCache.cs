/*
 * Packs a migration history entry into a fixed-width byte record for Redis and reads it back.
 * GetBytes writes the Id into bytes 0 to 19 and, when Hash is not empty, the Hash into bytes 20 to
 * 39, giving a record of 20 or 40 bytes. FromBytes reverses this layout.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class MigrationHistoryCache : MigrationHistory, IByteConvertible
    {
        public MigrationHistoryCache()
        {
        }

        public MigrationHistoryCache(Configuration configuration, string userId, string id) : base(configuration, userId, id)
        {
            this.Id = id;
        }

        public byte[] GetBytes()
        {
            // Id and Hash are each expected to convert to at most 20 bytes, or CopyTo will throw.
            byte[] ba = new byte[20 + (!string.IsNullOrEmpty(Hash) ? 20 : 0)];

            StringUtil.StringToByteArray(Id).CopyTo(ba, 0);
            if (!string.IsNullOrEmpty(Hash))
            {
                StringUtil.StringToByteArray(Hash).CopyTo(ba, 20);
            }
            return ba;
        }

        public void FromBytes(byte[] ba)
        {
            byte[] id = new byte[20];
            for (int n = 0; n < 20; n++)
            {
                id[n] = ba[n];
            }

            Id = StringUtil.ByteArrayToString(id);

            // Only a record of exactly 40 bytes carries a hash. A 20-byte record leaves Hash
            // unchanged, and an array shorter than 20 bytes throws while the Id is being read.
            if (ba.Length == 40)
            {
                byte[] hash = new byte[20];
                for (int n = 20; n < 40; n++)
                {
                    hash[n - 20] = ba[n];
                }

                Hash = StringUtil.ByteArrayToString(hash);
            }
        }
    }
}
