namespace PoweredBy.Web.Models.Connections.Batches
{
    using mireza.Migration.Core;
    using PoweredBy.Localization.Attributes;
    using System;

    /// <summary>
    ///     The model that we use to create a new configuration for a project.
    ///     This is used for api\Connections\CreateBatchConfig route.
    /// </summary>
    public class NewBatchModel
    {
        /// <summary>
        ///     The name of the batch.
        /// </summary>
        public string BatchName { get; set; }

        /// <summary>
        ///     The guid of the project.
        ///     Note: This is required because we only allow the user to add
        ///     and configure batches from the projects workbench page.  From
        ///     the workbench page will be called, we will have the guid
        ///     of the project.
        /// </summary>
        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }

        /// <summary>
        ///     The MigrationPhase of the batch.
        /// </summary>
        [LocalizationAttribute("Common.Migration_Phase", "Common.Migration_Phase_Desc")]
        public MigrationPhase MigrationPhase { get; set; }

        /// <summary>
        ///     The source connection id of the batch.
        /// </summary>
        public int SourceConnectionId { get; set; }

        /// <summary>
        ///     The destination connection id of the batch.
        /// </summary>
        public int DestinationConnectionId { get; set; }
    }
}
