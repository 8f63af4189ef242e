/*
 * Parses an RFC 822 email Date header with Chilkat's CkDateTime and returns it as a UTC DateTime.
 * When parsing fails, it returns false and a null date.
 */
using System;
using Chilkat;

namespace mireza.Migration.Core
{
    public static class Rfc822DateParser
    {
        public static bool TryParse(string dateHeader, out DateTime? emailDate)
        {
            var date = new CkDateTime();
            // A header that SetFromRfc822 rejects, which includes an unparseable one, sets
            // emailDate to null before returning false.
            if (!date.SetFromRfc822(dateHeader))
            {
                emailDate = null;
                return false;
            }
            

            // return the date in UTC - the correct UTC date - not the local date as the library does by default when you convert it
            emailDate = new DateTime(date.GetAsDateTimeTicks(false),DateTimeKind.Utc);
            return true; 
        }
    }
}
