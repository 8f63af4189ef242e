/*
 * Contract for an exporter: a full Process pass and a separate pass over a set of FailedItemRetry
 * entries.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IOneDriveExporter
    {
        void Process();

        void ProcessFailedItems(IEnumerable<FailedItemRetry> failedItems);
    }
}
