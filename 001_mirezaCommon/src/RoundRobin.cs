using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Common
{
	/// <summary>
	/// Cycles through a snapshot copied once at construction; later changes to the source sequence
	/// are not seen.
	/// </summary>
	public class RoundRobin<T>
	{
		private readonly T[] _items;

		private readonly object _cycleLock = new object();

		/// <summary>
		/// Starts at -1 so the first call returns the first item.
		/// </summary>
		private int _currentIndex = -1;

		public RoundRobin(IEnumerable<T> sequence)
		{
			_items = sequence.ToArray();

			if (_items.Length == 0) {
				throw new ArgumentException("Sequence contains no elements.", "sequence");
			}
		}

		/// <summary>
		/// Gets the item selected as the next item.
		/// </summary>
		public T GetNextItem()
		{
			// The lock keeps the step and the wrap together, so concurrent callers each get the
			// next item in turn.
			lock (_cycleLock) {
				++_currentIndex;

				if (_currentIndex >= _items.Length) {
					_currentIndex = 0;
				}

				return _items[_currentIndex];
			}
		}

		/// <summary>
		/// Returns all items.
		/// </summary>
		public IEnumerable<T> GetAllItems()
		{
			return _items;
		}

		/// <summary>
		/// Gets the total number of available items.
		/// </summary>
		public int ItemCount {
			get { return _items.Length; }
		}
	}
}
