namespace PoweredBy.Web.Models.Connections.Batches
{
    using mireza.Migration.Core;
    using System;

    /// <summary>
    ///     Model object for data arguments.
    /// </summary>
    public class EditBatchConfigModel
    {
        /// <summary>
        ///     Required for identifying the configuration batch upon submitting
        /// </summary>
        public Guid ConfigurationId { get; set; }

        /// <summary>
        ///     The name of the Configuration Batch
        /// </summary>
        public string BatchName { get; set; }

        /// <summary>
        ///     Comma seperated values on the user interface, this is the delimited string
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// The migration phases
        /// </summary>
        public MigrationPhase? Phase { get; set; }
    }
}
