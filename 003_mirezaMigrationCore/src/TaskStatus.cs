/*
 * Task progress states. The name matches System.Threading.Tasks.TaskStatus, so files that import
 * both namespaces must qualify it.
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
