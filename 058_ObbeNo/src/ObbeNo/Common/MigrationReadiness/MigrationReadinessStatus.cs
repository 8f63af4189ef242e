/*
 * Lists migration readiness states, which Json.NET writes as their names rather than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Grpc.Common.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MigrationReadinessStatus
    {
        None = 0,
        Completed = 10,
        CompletedWithWarnings = 20,
        Cancelling = 30,
        Cancelled = 40,
        Failed = 50,
        Pending = 60,
        InProgress = 70,
        ConfigurationChanged = 80,
        /// <summary>
        /// Unnumbered members continue counting from 80, so CheckRequired is 81 and Unknown is 90.
        /// </summary>
        CheckRequired,
        Collecting,
        Error,
        FoundErrors,
        Gathering,
        OutOfDate,
        Paused,
        Ready,
        Running,
        Unknown
    }
}
