namespace mireza.Migration.Core
{
    /// <summary>
    ///     DTO used to describe the context from where usage tracking events are triggered
    /// </summary>
    public class ContextData
    {
        /// <summary>
        ///     The type of the context in which the runner is running
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     The value describing the context in which the runner is running
        /// </summary>
        public string Value { get; set; }
    }
}
