namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// One problem found for an item: its category and the text shown in the report.
    /// </summary>
    public class LimitationData
    {
        public LimitationData(LimitationState state, string message)
        {
            this.State = state;
            this.Message = message;
        }

        /// <summary>
        /// Gets or sets the message of the limitation state.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the limitation state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public LimitationState State { get; set; }
    }
}
