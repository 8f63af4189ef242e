using System.Collections.Generic;
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationInterface
{
    public interface ISlaveService
    {
        Dictionary<string, List<SlaveProcessingItem>> GetState();

        bool TemporaryStopped { get; }

        PendingOperation GetPendingOperation();
    }
}
