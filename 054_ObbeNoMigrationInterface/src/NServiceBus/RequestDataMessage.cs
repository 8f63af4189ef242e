namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    /// <summary>
    /// Generic request holding an id and a text value.
    /// </summary>
    public class RequestDataMessage : IMessage
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the data identifier.
        /// </summary>
        /// <value>
        /// The data identifier.
        /// </value>
        public Guid DataId { get; set; }

        /// <summary>
        /// Gets or sets the string.
        /// </summary>
        /// <value>
        /// The string.
        /// </value>
        public string String { get; set; }

        #endregion Public Properties
    }
}
