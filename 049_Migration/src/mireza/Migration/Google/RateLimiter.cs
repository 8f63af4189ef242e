using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Keeps the calls of one key within a number of events per time window (a sliding window):
    /// LimitEvent gives a task that completes once the caller's event fits into the window.
    /// </summary>
    public static class RateLimiter
    {
        private static readonly Dictionary<string, Queue<DateTime>> Windows = new Dictionary<string, Queue<DateTime>>();

        /// <summary>
        /// Records one event under <paramref name="key"/> as soon as fewer than
        /// <paramref name="limit"/> events of that key fall into the last <paramref name="window"/>;
        /// a limit of 0 or less does not limit.
        /// </summary>
        public static async Task LimitEvent(string key, TimeSpan window, int limit)
        {
            if (limit <= 0)
            {
                return;
            }

            while (true)
            {
                TimeSpan wait;
                lock (Windows)
                {
                    if (!Windows.TryGetValue(key, out var events))
                    {
                        events = new Queue<DateTime>();
                        Windows[key] = events;
                    }

                    var now = DateTime.UtcNow;
                    while (events.Count > 0 && now - events.Peek() >= window)
                    {
                        events.Dequeue();
                    }

                    if (events.Count < limit)
                    {
                        events.Enqueue(now);
                        return;
                    }

                    wait = window - (now - events.Peek());
                }

                await Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.FromMilliseconds(1)).ConfigureAwait(false);
            }
        }
    }
}
