// Stand-in for Chilkat (CkDateTime): a point in time, kept in UTC, read and set as .NET ticks
// (local or UTC) or from an RFC 822 date string (parsed by MimeKit).
using System;
using MimeKit.Utils;

namespace Chilkat
{
    public class CkDateTime
    {
        private DateTime _utc = DateTime.UtcNow;

        internal DateTime Utc
        {
            get => _utc;
            set => _utc = DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        /// <summary>Sets the time from ticks; bLocal says whether the ticks are local time or UTC.</summary>
        public bool SetFromDateTimeTicks(bool bLocal, long ticks)
        {
            var dt = new DateTime(ticks, bLocal ? DateTimeKind.Local : DateTimeKind.Utc);
            Utc = bLocal ? dt.ToUniversalTime() : dt;
            return true;
        }

        /// <summary>Returns the time as ticks, in local time when bLocal is true, else in UTC.</summary>
        public long GetAsDateTimeTicks(bool bLocal)
        {
            return bLocal ? _utc.ToLocalTime().Ticks : _utc.Ticks;
        }

        /// <summary>Parses an RFC 822 date such as "Tue, 1 Mar 2022 10:00:00 +0100"; false when it is no date.</summary>
        public bool SetFromRfc822(string rfc822Str)
        {
            if (string.IsNullOrWhiteSpace(rfc822Str)) return false;
            if (!DateUtils.TryParse(rfc822Str.Trim(), out DateTimeOffset value)) return false;
            Utc = value.UtcDateTime;
            return true;
        }
    }
}
