using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// A migration item of a secondary service changed its state.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public string MigrationId { get; set; }
        public string ItemId { get; set; }
        public string MachineName { get; set; }
        public ResultStatus ResultStatus { get; set; }
        public bool FailedOnStart { get; set; }
    }
}
