/*
 * Event body published when a whole migration finishes. The three enum properties serialize as
 * names, not numbers, because of StringEnumConverter. ToJson uses Json.NET's default settings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using mireza.Migration.Core.MaaS.Interfaces;
using mireza.Migration.Core.MaaS.Models;

namespace mireza.Migration.Core.MaaS.Models
{
    public class MigrationCompletedMetadata : IMigrationCompletedMetadata
    {
        public string Id { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MigrationState State { get; set; }
        public string StateDetails { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MigrationFailureReason FailureReason { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MigrationJobType JobType { get; set; }
        public DateTime CompletedOnDateTimeUtc { get; set; }
        public MetadataStatisticsDetails Details { get; set; }
        
        /// <summary>
        /// Tuple element names exist only at compile time, so Json.NET writes this as Item1 and
        /// Item2.
        /// </summary>
        public (string TopicId, string TopicName) PubSubTopicSettings { get; set; }
        public bool IsTeamDrive { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
