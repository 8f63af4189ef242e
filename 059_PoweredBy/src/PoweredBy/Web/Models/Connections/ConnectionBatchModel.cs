namespace PoweredBy.Web.Models.Connections
{
    using MelveVia.Grpc.Common.Models.Enums;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;

    /// <summary>
    /// Json return model for recent configs
    /// </summary>
    public class ConnectionBatchModel
    {
        /// <summary>
        /// The id of the connection
        /// </summary>
        public Guid Id
        {
            // Unlike the connection models, this id is a Guid because it identifies a batch
            // configuration.
            get; set;
        }

        /// <summary>
        /// The name of the connection/batch
        /// </summary>
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Get or set the current state of the MigrationProcessState.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MigrationProcessState MigrationState
        {
            // Serialized by Newtonsoft as the enum name, so clients compare against names, not
            // numbers.
            get; set;
        }
    }
}
