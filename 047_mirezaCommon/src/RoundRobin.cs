/*
 * Hands out the items of a fixed snapshot in cyclic order, with a lock so that concurrent callers
 * each advance the position exactly once.
 */
using System.Collections.Generic;
using System.Linq;

namespace mireza.Common
{

    public class RoundRobin<T>
    {
        private readonly T[] _sequence;
        private readonly object _lock = new object();
        private int _index = -1;

        public RoundRobin(IEnumerable<T> sequence)
        {
            // The sequence is copied once, so later changes to the source are not seen; an empty
            // sequence is rejected.
            _sequence = sequence.ToArray();
            if (_sequence.Length == 0)
            {
                throw new System.ArgumentException("Sequence contains no elements.", "sequence");
            }
        }

        public T GetNextItem()
        {
            lock (_lock)
            {
                // The index starts at -1, so with three items the calls return items 0, 1, 2, 0, 1
                // and so on.
                _index++;

                if (_index >= _sequence.Length)
                {
                    _index = 0;
                }

                return _sequence[_index];
            }
        }

        public IEnumerable<T> GetAllItems()
        {
            return _sequence;
        }

        public int ItemCount
        {
            get { return _sequence.Length; }
        }
    }
}
