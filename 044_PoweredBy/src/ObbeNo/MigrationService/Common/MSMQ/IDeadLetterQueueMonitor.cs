/*
 * Contract for starting a dead letter listener and subscribing to its notifications.
 */
namespace PoweredBy.MigrationService.Common.MSMQ
{
    public interface IDeadLetterQueueMonitor
    {
        void Initialize();
        event DeadLetterRecivedEventHandler OnDeadLetterRecived;

    }
}
