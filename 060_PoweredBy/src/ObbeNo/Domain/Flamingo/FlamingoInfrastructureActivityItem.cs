/*
 * Holds one infrastructure activity record for JSON serialization and logging. Its time is stamped
 * as a UTC text string when the object is constructed. ToString renders a header line followed by
 * one line per active secondary.
 */
using MelveVia.Grpc.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PoweredBy.Domain.Flamingo
{
    public class FlamingoInfrastructureActivityItem
    {
        public FlamingoInfrastructureActivityItem()
        {
            // The stamp is fixed at construction, so it records when the item was built, not when
            // it is serialized. A deserializer can overwrite it through the setter.
            ActivityTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss UTC");
        }

        public string ActivityTime { get; set; }

        /// <summary>
        /// Serializes the enum as its member name rather than its numeric value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ActivityType ActivityType { get; set; }

        public string Message { get; set; }

        public int CountQueuedMigrationItems { get; set; } 

        /// <summary>
        /// Starts as an empty list, so ToString can loop over it without a null check unless a
        /// caller assigns null.
        /// </summary>
        public List<ActiveSecondaryServiceData> ActiveSecondaries { get; set; } = [];

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat("{0} - Type: {1} - {2}", ActivityTime, ActivityType, Message);
            sb.AppendLine();
            
            foreach (var secondary in ActiveSecondaries)
            {
                sb.AppendFormat(" - Machine: {0} - Status: {1} - Running Migrations: {2}", 
                    secondary.MachineName, 
                    secondary.Status, 
                    secondary.RunningMigrationsCount);
                sb.AppendLine();
            }
            
            return sb.ToString();
        }
    }
}
