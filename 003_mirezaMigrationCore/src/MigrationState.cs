/*
 * Migration outcome states, numbered 0 to 6 in declaration order.
 */
namespace mireza.Migration.Core
{
    public enum MigrationState
    {
        None,
        InProgress,
        Waiting,
        Warning,
        Success,
        Failed,
        Stopped,
    }
}
