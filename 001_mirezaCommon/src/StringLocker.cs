/*
 * Hands out one shared string instance per key to serve as a lock object, until TryRemove drops
 * that key.
 */
using System;
using System.Collections.Concurrent;

namespace mireza.Common
{
	public class StringLocker
	{
		private readonly ConcurrentDictionary<string, string> _lock;

		public StringLocker()
		{
			this._lock = new ConcurrentDictionary<string, string>();
		}

		public string GetLockObject(string s)
		{
			// string.Copy yields an instance distinct from interned strings; under a race it may
			// run twice, but only one value is stored.
			return this._lock.GetOrAdd(s, new Func<string, string>(string.Copy));
		}

		public bool TryRemove(string s)
		{
			string removed;
			return this._lock.TryRemove(s, out removed);
		}
	}
}
