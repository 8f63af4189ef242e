/*
 * Exposes five migration-service notifications as .NET events. Each On method passes its event
 * arguments to the RaiseAsync extension, with this subscriber as the sender and the matching event
 * field by ref.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Events;
using PoweredBy.Common.Extensions;

namespace PoweredBy.MigrationInterface.Grpc;

public class EventsSubscriber : IEventsSubscriber
{
    /// <summary>
    /// These are field-like events, so inside this class each name refers to the delegate field
    /// that the On methods pass by ref.
    /// </summary>
    public event EventHandler<StateChangedEventArgs> StateChanged;
    public event EventHandler<HeartbeatEventArgs> SecondaryMigrationServiceHeartbeatRaised;
    public event EventHandler<SecondaryMigrationServiceStoppedEventArgs> SecondaryMigrationServiceStoppedRaised;
    public event EventHandler<MigrationStoppedEventArgs> MigrationStoppedRaised;
    public event EventHandler<ErrorMessageEventArgs> SecondaryServiceErrorRaised;

    public void OnSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs e) => 
        e.RaiseAsync(this, ref SecondaryMigrationServiceHeartbeatRaised);

    /// <summary>
    /// Raises MigrationStoppedRaised, whose name differs from this method's name.
    /// </summary>
    public void OnSlaveMigrationStopped(MigrationStoppedEventArgs e) => 
        e.RaiseAsync(this, ref MigrationStoppedRaised);
    
    public void OnSecondaryMigrationServiceStopped(SecondaryMigrationServiceStoppedEventArgs e) => 
        e.RaiseAsync(this, ref SecondaryMigrationServiceStoppedRaised);

    public void OnStateChanged(StateChangedEventArgs e) => 
        e.RaiseAsync(this, ref StateChanged);
    
    public void OnSecondaryMigrationServiceError(ErrorMessageEventArgs e) => 
        e.RaiseAsync(this, ref SecondaryServiceErrorRaised);
}
