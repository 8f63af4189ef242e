/*
 * Signature for handlers subscribed to the monitor's OnDeadLetterRecived event.
 */
namespace PoweredBy.MigrationService.Common.MSMQ
{
    public delegate void DeadLetterRecivedEventHandler(object sender, DeadLetterRecivedEventArgs e);
}
