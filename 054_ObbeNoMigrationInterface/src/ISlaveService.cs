using System.Collections.Generic;
using ObbeNo.Common.Models;

namespace ObbeNo.MigrationInterface
{
    public interface ISlaveService
    {
        Dictionary<string, List<SlaveProcessingItem>> GetState();

        bool TemporaryStopped { get; }

        PendingOperation GetPendingOperation();
    }
}
