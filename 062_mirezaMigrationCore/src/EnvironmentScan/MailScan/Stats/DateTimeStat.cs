/*
 * Holds one date that threads can lower or raise without locks, to track an earliest or latest
 * value. The date is stored as a tick count so Interlocked can read and swap it, and zero means
 * unset and reads as null.
 */
using System;
using System.Globalization;
using System.Threading;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Stats
{
    public class DateTimeStat
    {
        private long storedTicks; // use .Ticks long value for Interlocked support

        public DateTimeStat()
        {
        }

        public DateTime? Value
        {
            get
            {
                // Zero, the unset default, and the tick count of MaxValue read as null, so
                // ToString and its variants then return an empty string.
                var load = Interlocked.Read(ref storedTicks);
                if (load <= DateTime.MinValue.Ticks || load >= DateTime.MaxValue.Ticks)
                {
                    return null;
                }

                // Only the tick count is stored, so the returned date does not keep the Kind of
                // the date that was passed in.
                return DateTime.FromBinary(storedTicks);
            }
        }

        public void ReplaceIfEarlier(DateTime date)
        {
            long ticks = date.Ticks;
            long current;
            do
            {
                current = Interlocked.Read(ref storedTicks);
                // A stored zero counts as unset, so the first date always wins. Example: from
                // unset, 500 is stored, then 300 replaces it, and 400 leaves 300. If another
                // thread changes the value between the read and the swap, CompareExchange fails
                // and the loop retries.
                if (current > 0 && current <= ticks) break;
            } while (Interlocked.CompareExchange(ref storedTicks, ticks, current) != current);
        }

        public void ReplaceIfLater(DateTime date)
        {
            long ticks = date.Ticks;
            long current;
            do
            {
                current = Interlocked.Read(ref storedTicks);
                // An unset zero is below any positive tick count, so the first such date is
                // stored, and a date equal to the current one is not written.
                if (current >= ticks) break; // not later
            } while (Interlocked.CompareExchange(ref storedTicks, ticks, current) != current);
        }

        public override string ToString()
        {
            return Value.HasValue ? Value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public string ToString(string format)
        {
            return Value.HasValue ? Value.Value.ToString(format) : string.Empty;
        }

        public string ToString(IFormatProvider provider)
        {
            return Value.HasValue ? Value.Value.ToString(provider) : string.Empty;
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return Value.HasValue ? Value.Value.ToString(format, provider) : string.Empty;
        }

        public string ToLongDateString()
        {
            return Value.HasValue ? Value.Value.ToLongDateString() : string.Empty;
        }

        public string ToLongTimeString()
        {
            return Value.HasValue ? Value.Value.ToLongTimeString() : string.Empty;
        }

        public string ToShortDateString()
        {
            return Value.HasValue ? Value.Value.ToShortDateString() : string.Empty;
        }

        public string ToShortTimeString()
        {
            return Value.HasValue ? Value.Value.ToShortTimeString() : string.Empty;
        }
    }
}
