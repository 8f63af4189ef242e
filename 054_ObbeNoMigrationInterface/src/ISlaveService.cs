/*
 * Reports a worker's own status: items in processing grouped under string keys, whether it is
 * temporarily stopped, and any pending operation.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationInterface
{
    public interface ISlaveService
    {
        Dictionary<string, List<SecondaryServiceProcessingItem>> GetState();

        bool TemporaryStopped { get; }

        PendingOperation GetPendingOperation();
    }
}
