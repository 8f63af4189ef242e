/*
 * Contract exposing a secondary service's processing items grouped by string key, whether it is
 * temporarily stopped, and its pending operation.
 */
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.MigrationInterface
{
    public interface ISecondaryService
    {
        Dictionary<string, List<SecondaryServiceProcessingItem>> GetState();

        bool TemporaryStopped { get; }

        PendingOperation GetPendingOperation();
    }
}
