/*
 * Lists task states; NotStarted is the default 0, and None comes last at 5.
 */
namespace mireza.Migration.Core
{
    public enum TaskStatus
    {
        NotStarted,
        InProgress,
        Completed,
        WaitingOnOthers,
        Deferred,
        None
    }
}
