namespace mireza.Migration.Core.Windows
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    ///     Generic SizeList
    /// </summary>
    public class SizeList<T>
    {
        /// <summary>
        ///     List containing the items
        /// </summary>
        private readonly SynchronizedCollection<T> sc =
            new SynchronizedCollection<T>();

        /// <summary>
        ///     Locking position
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        ///     Maximum number of elements
        /// </summary>
        private readonly int size;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SizeList{T}" /> class.
        /// </summary>
        /// <param name="maxSize">Maximum Size of the gueue</param>
        public SizeList(int maxSize)
        {
            size = maxSize;
        }

        /// <summary>
        ///     Adds the item.
        /// </summary>
        /// <param name="item">Item to add</param>
        public void Add(T item)
        {
            // Wait and PulseAll need this lock to be held, so both methods lock the same list
            // object they signal on.
            lock (sc)
            {
                // Checked in a loop because PulseAll wakes every waiter, and another adder may
                // take the freed slot first.
                while (sc.Count >= size)
                {
                    Monitor.Wait(sc);
                }

                sc.Add(item);

                // A count of 1 means the list was empty, the only state in which removers can be
                // waiting.
                if (sc.Count == 1)
                {
                    // wake up any blocked dequeue
                    Monitor.PulseAll(sc);
                }
            }
        }

        /// <summary>
        ///     Removes the specified item.
        /// </summary>
        /// <param name="item">Item to delete</param>
        public void Remove(T item)
        {
            lock (sc)
            {
                // Blocks while empty even if the item is absent; then the count stays unchanged.
                while (sc.Count == 0)
                {
                    Monitor.Wait(sc);
                }

                if (sc.Contains(item))
                {
                    sc.Remove(item);
                }

                // Only the step down from full (size 4, count now 3) can free adders blocked at 4.
                if (sc.Count == size - 1)
                {
                    // wake up any blocked enqueue
                    Monitor.PulseAll(sc);
                }
            }
        }

        /// <summary>
        ///     Gets the current Count
        /// </summary>
        public int Count
        {
            // Read without the lock, so the value may already be out of date.
            get { return sc.Count; }
        }
    }
}
