/*
 * Per-user statistics row serialized with Newtonsoft.Json. It carries the user's import and export
 * success and failure totals, status and migration state, several ids, parallel-migration details
 * and API throughput indicators for both directions. Selected string fields are routed through
 * SanitizeJsonConvertor when they are converted.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Json;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PoweredBy.Domain.Models.Statistics
{
    public class UserStatisticData
    {
        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string UserId { get; set; }

        public int TotalImportSuccess { get; set; }

        public int TotalImportFailure { get; set; }

        public int TotalExportSuccess { get; set; }

        public int TotalExportFailure { get; set; }

        public string Status { get; set; }
        /// <summary>
        /// Held as a string here, unlike the long SizeImported in TotalStatisticsModel.
        /// </summary>
        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string SizeImported { get; set; }
        public MigrationState State { get; set; }

        public string InternalUserId { get; set; }

        /// <summary>
        /// NullValueHandling.Include makes a null SlaveId appear as an explicit null in the JSON
        /// even when the serializer settings ignore nulls.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public string SlaveId { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string UserExportName { get; set; }

        public bool IsMultipleSourceAccount { get; set; }

        public bool IsMultipleSourceAccountDetails { get; set; }

        public bool MigrateItemsInParallel { get; set; }

        /// <summary>
        /// No initializer, so this stays null until it is set.
        /// </summary>
        public List<ParallelStatisticsData> ParallelStatistics { get; set; }

        /// <summary>
        /// Throughput indicators and their messages start as NoIndication and empty strings, so
        /// they are non-null by default.
        /// </summary>
        public APIThroughputState APIThroughputStateImport { get; set; } = APIThroughputState.NoIndication;

        public APIThroughputState APIThroughputStateExport { get; set; } = APIThroughputState.NoIndication;

        public string APIThroughputStateMessageImport { get; set; } = string.Empty;

        public string APIThroughputStateMessageExport { get; set; } = string.Empty;

        public string TooltipText { get; set; } = string.Empty;
    }
}
