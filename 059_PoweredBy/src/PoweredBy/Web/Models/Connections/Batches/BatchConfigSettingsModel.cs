/*
 * Gathers a batch configuration's settings: the source and destination platforms, the items batch
 * type, and general, general advanced, source advanced and destination advanced values. Most
 * groups sit beside a default copy and a string-keyed map of bool hidden flags.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class BatchConfigSettingsModel
    {
        /// <summary>
        /// Both platform enums serialize as their names through StringEnumConverter. ItemsBatchType
        /// has no such attribute, so it uses the serializer's default.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public mireza.Migration.Core.MigrationPlatformExport SourcePlatform { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public mireza.Migration.Core.MigrationPlatformImport DestinationPlatform { get; set; }

        public MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType ItemsBatchType { get; set; }
        public PoweredBy.Domain.ConfigurationModels.BatchGeneralMigrationModel General { get; set; }
        public PoweredBy.Domain.ConfigurationModels.BatchGeneralMigrationModel GeneralDefault { get; set; }
        public PoweredBy.Domain.ConfigurationModels.BaseGeneralMigrationAdvancedModel GeneralAdvanced { get; set; }
        public IDictionary<string, bool> GeneralHidden { get; set; }
        public IDictionary<string, bool> GeneralAdvancedHidden { get; set; }
        public PoweredBy.Domain.ConfigurationModels.BaseGeneralMigrationAdvancedModel GeneralAdvancedDefault { get; set; }

        // Source
        public object SourceAdvanced { get; set; }
        /// <summary>
        /// These are typed as object, so any platform-specific settings shape fits. The Available
        /// flags are separate bools beside them.
        /// </summary>
        public object SourceAdvancedDefault { get; set; }
        public IDictionary<string, bool> SourceHidden { get; set; }
        public bool SourceAdvancedAvailable { get; set; }

        // Destination
        public object DestinationAdvanced { get; set; }
        public object DestinationAdvancedDefault { get; set; }
        public IDictionary<string, bool> DestinationHidden { get; set; }
        public bool DestinationAdvancedAvailable { get; set; }
    }
}
