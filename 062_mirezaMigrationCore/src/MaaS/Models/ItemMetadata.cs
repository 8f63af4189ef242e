/*
 * Event body for one migrated item.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using mireza.Migration.Core.MaaS.Interfaces;

namespace mireza.Migration.Core.MaaS.Models
{
    public class ItemMetadata : IItemMetadata
    {
        /// <summary>
        /// Created defaults to the UTC time at which the object was built, unless a caller sets it.
        /// </summary>
        private DateTime _created = DateTime.UtcNow;

        public string Id { get; set; }
        public string Type { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// StringEnumConverter makes Json.NET write the enum's name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public UserType SourceUserType { get; set; }
        public string BucketName { get; set; }
        public string Domain { get; set; }
        public string Storage { get; set; }
        public DateTime Created
        {
            get => _created;
            set => _created = value;
        }

        public object Data { get; set; }
    }
}
