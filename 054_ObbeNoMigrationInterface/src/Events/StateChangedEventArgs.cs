/*
 * Copies a StateChangedEvent message into read-only event args for StateChanged. The args identify
 * one item of a migration on a slave, with its result status and whether it failed on start.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using mireza.Common;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.Events
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(StateChangedEvent message)
        {
            SlaveId = message.SlaveId;
            MigrationId = message.MigrationId;
            ItemId = message.ItemId;
            ResultStatus = message.ResultStatus;
            FailedOnStart = message.FailedOnStart;
        }

        public string ItemId { get; }
        public string MigrationId { get; }
        public string SlaveId { get; }        
        public ResultStatus ResultStatus { get; }
        public bool FailedOnStart { get; }
    }
}
