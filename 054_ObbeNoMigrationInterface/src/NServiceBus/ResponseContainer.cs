namespace PoweredBy.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Base for replies handled by the Send helpers: Data is returned only when Exception is null.
    /// </summary>
    public class ResponseContainer<TData>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public TData Data { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public TransferedException Exception { get; set; }

        #endregion Public Properties
    }
}
