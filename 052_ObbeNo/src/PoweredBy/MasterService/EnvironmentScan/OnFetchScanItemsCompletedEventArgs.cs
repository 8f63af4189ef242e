using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.MasterService.EnvironmentScan
{
    /// <summary>
    /// Raised by the scan process monitor once the items to scan are known.
    /// </summary>
    public class OnFetchScanItemsCompletedEventArgs : EventArgs
    {
        public OnFetchScanItemsCompletedEventArgs(IEnumerable<ItemToScan> items, int importedItemsCount)
        {
            Items = items;
            ImportedItemsCount = importedItemsCount;
        }

        public IEnumerable<ItemToScan> Items { get; }

        public int ImportedItemsCount { get; }
    }
}
