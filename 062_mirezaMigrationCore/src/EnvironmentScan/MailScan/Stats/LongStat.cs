/*
 * A counter that many threads can update and read without locks, using Interlocked operations on
 * one long.
 */
using System;
using System.Threading;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Stats
{
    public class LongStat
    {
        private long count;

        public LongStat()
        {
        }

        public long Value => Interlocked.Read(ref count);

        public void Increment()
        {
            Interlocked.Increment(ref count);
        }

        public void IncrementIf(Func<bool> predicate)
        {
            // The predicate runs on the caller's thread before the increment, and the check and
            // the increment are not one atomic step.
            if (!predicate())
            {
                return;
            }

            Increment();
        }

        public void Add(long value)
        {
            Interlocked.Add(ref count, value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
