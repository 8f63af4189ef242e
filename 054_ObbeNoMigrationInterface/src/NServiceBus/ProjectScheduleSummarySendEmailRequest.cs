/*
 * NServiceBus command identifying a project by a Guid, its only property, with no behavior.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    public class ProjectScheduleSummarySendEmailRequest : ICommand
    {
        #region Public Properties

        public Guid ProjectId { get; set; }

        #endregion Public Properties
    }
}
