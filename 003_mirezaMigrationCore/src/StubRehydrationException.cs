namespace mireza.Migration.Core
{
    /// <summary>
    /// Thrown when a stub file cannot be rehydrated to local disk.
    /// </summary>
    public class StubRehydrationException : System.Exception
    {
        public StubRehydrationException() { }
        public StubRehydrationException(string message) : base(message) { }
        /// <summary>
        /// Keeps the original failure as InnerException so callers can see why rehydration failed.
        /// </summary>
        public StubRehydrationException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
