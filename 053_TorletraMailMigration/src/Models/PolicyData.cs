/*
 * Holds a policy's options: an optional start and end time plus forward, copy and print
 * permissions. It exposes them internally as a list of permission names and as invariant-culture
 * date strings, so the output does not depend on the machine's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Torletra.MailMigration.Models
{
    public class PolicyData
    {
        // yyyy-MM-dd'T'HH:mm:ss.fffK
        private const string DateFormatString = "yyyy-MM-dd'T'HH:mm:ss.fffK";

        /// <summary>
        /// The default has no time bounds and allows all three actions.
        /// </summary>
        public PolicyData() : this(null, null, true, true, true)
        {
        }

        public PolicyData(DateTime? startDateTime, DateTime? endDateTime, bool enableForward, bool enableCopy,
            bool enablePrint)
        {
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;

            EnableForward = enableForward;
            EnableCopy = enableCopy;
            EnablePrint = enablePrint;
        }

        public DateTime? StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        public bool EnableForward { get; set; }

        public bool EnableCopy { get; set; }

        public bool EnablePrint { get; set; }

        /// <summary>
        /// Builds a new list on every read, always in the order forward, copy, print; with all
        /// three flags off it returns null rather than an empty list.
        /// </summary>
        internal IList<string> Authorizations
        {
            get
            {
                var auth = new List<string>();

                if (EnableForward)
                {
                    auth.Add("forward");
                }

                if (EnableCopy)
                {
                    auth.Add("copy");
                }

                if (EnablePrint)
                {
                    auth.Add("print");
                }

                return auth.Count > 0 ? auth : null;
            }
        }

        internal string StartDateTimeStr
        {
            get
            {
                // A null time stays null. The K specifier appends Z for a UTC value, the local
                // offset for a Local value and nothing for an Unspecified one, so the caller's
                // DateTimeKind shapes the string.
                return StartDateTime?.ToString(DateFormatString,
                    DateTimeFormatInfo.InvariantInfo);
            }
        }

        internal string EndDateTimeStr
        {
            get
            {
                return EndDateTime?.ToString(DateFormatString, DateTimeFormatInfo.InvariantInfo);
            }
        }
    }
}
