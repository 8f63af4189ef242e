/*
 * Holds a guarded call's state and, only on success, its value.
 */
namespace mireza.Migration.MigrationProcess.Service
{
    public class ServiceCallResult<T>
    {
        public ServiceCallState State { get; set; }
        public T Value { get; set; }
    }

    public enum ServiceCallState
    {
        /// <summary>
        /// As the first member, this is the default State of a new result.
        /// </summary>
        InProgress,
        Success,
        Failed
    }
}
