/*
 * Holds a history record with an id, item type, size, configuration id, time and user id. It packs
 * the record to and from bytes: a fixed 41-byte header followed by the UTF-8 user id.
 */
using System;
using System.Text;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class PersistentHistoryItem : InternalBase, IByteConvertible
    {
        [PrimaryKey(true)]
        public override string Id { get => base.Id; set => base.Id = value; }
        public int ItemType { get; set; }
        public long Size { get; set; }
        public string ConfigurationId { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// Not persisted; only FromBytes sets it, from the first eight bytes.
        /// </summary>
        [NotPersistable]
        public long Key { get; private set; }

        public PersistentHistoryItem()
        {
        }

        public PersistentHistoryItem(Configuration configuration, string userId, string id) : base(configuration, userId)
        {
            Id = id;
        }

        /// <summary>
        /// Layout: bytes 0-7 hold Id as a long, byte 8 ItemType, 9-24 the configuration Guid, 25-32
        /// Size, 33-40 the Time ticks, and 41 onward the user id, so a user id "abc" gives 44
        /// bytes. Id must parse as a long and ItemType must fit in a byte, or the conversions
        /// throw.
        /// </summary>
        public byte[] GetBytes()
        {
            var userIdBytes = Encoding.UTF8.GetBytes(UserId);
            var bytes = new byte[8 + 1 + 16 + 8 + 8 + userIdBytes.Length];
            BitConverter.GetBytes(long.Parse(Id)).CopyTo(bytes, 0);
            bytes[8] = Convert.ToByte(ItemType);
            // A ConfigurationId that is not a Guid is written as a fixed placeholder Guid, so its
            // original text does not survive the round trip.
            if (!Guid.TryParse(ConfigurationId, out var configId))
            {
                configId = Guid.Parse("00000000-0000-0000-0000-000000000000");
            }
            configId.ToByteArray().CopyTo(bytes, 9);
            BitConverter.GetBytes(Size).CopyTo(bytes, 25);
            BitConverter.GetBytes(Time.Ticks).CopyTo(bytes,33);
            userIdBytes.CopyTo(bytes, 41);
            return bytes;
        }

        public void FromBytes(byte[] ba)
        {
            Key = BitConverter.ToInt64(ba, 0);
            Id = Key.ToString();
            ItemType = Convert.ToInt32(ba[8]);
            var id = new byte[16];
            Array.Copy(ba, 9, id, 0, 16);
            ConfigurationId = new Guid(id).ToString();
            Size = BitConverter.ToInt64(ba, 25);
            // new DateTime(ticks) has Kind Unspecified, which ToUniversalTime treats as local time
            // and shifts by the local offset.
            Time = new DateTime(BitConverter.ToInt64(ba, 33)).ToUniversalTime();

            // Everything after the header is read as the user id, so the array must hold exactly
            // one record.
            var ida = new byte[ba.Length - 41];
            Array.Copy(ba, 41, ida, 0, ida.Length);
            UserId = Encoding.UTF8.GetString(ida);
        }

        public static PersistentHistoryItem GetItemFromBytes(byte[] ba)
        {
            var item = new PersistentHistoryItem();
            item.FromBytes(ba);
            return item;
        }

    }
}
