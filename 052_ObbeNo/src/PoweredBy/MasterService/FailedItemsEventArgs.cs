/*
 * Event data holding failed item ids grouped under string keys; the dictionary reference is stored
 * as given and the private setter keeps it from being replaced afterwards.
 */
using mireza.Common;
using System;
using System.Collections.Concurrent;

namespace PoweredBy.MasterService
{
	public class FailedItemsEventArgs : EventArgs
    {
		private ConcurrentDictionary<string, ConcurrentHashSet<string>> _failedItems;

		public FailedItemsEventArgs(ConcurrentDictionary<string, ConcurrentHashSet<string>> failedItems)
		{
			FailedItems = failedItems;
		}

		public ConcurrentDictionary<string, ConcurrentHashSet<string>> FailedItems
		{
			get { return _failedItems; }
			private set
			{
				_failedItems = value;
			}
		}
	}
}
