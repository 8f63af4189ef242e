using System;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Events that the primary migration service receives from the secondary services; the gRPC
    /// host of the primary calls the On* methods, the primary's parts subscribe to the events.
    /// </summary>
    public interface IEventsSubscriber
    {
        event EventHandler<StateChangedEventArgs> StateChanged;
        event EventHandler<HeartbeatEventArgs> SecondaryMigrationServiceHeartbeatRaised;
        event EventHandler<SecondaryMigrationServiceStoppedEventArgs> SecondaryMigrationServiceStoppedRaised;
        event EventHandler<MigrationStoppedEventArgs> MigrationStoppedRaised;
        event EventHandler<ErrorMessageEventArgs> SecondaryServiceErrorRaised;

        void OnSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs e);
        void OnSlaveMigrationStopped(MigrationStoppedEventArgs e);
        void OnSecondaryMigrationServiceStopped(SecondaryMigrationServiceStoppedEventArgs e);
        void OnStateChanged(StateChangedEventArgs e);
        void OnSecondaryMigrationServiceError(ErrorMessageEventArgs e);
    }
}
