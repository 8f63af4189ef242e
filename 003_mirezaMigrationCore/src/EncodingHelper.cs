/*
 * Builds, when the type is first used, a lowercase set of the charset names the runtime reports,
 * stored as name-to-name pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Core
{
    public class EncodingHelper
    {
        static EncodingHelper()
        {
            var charSets = new Dictionary<string, string>();
            foreach (var ei in Encoding.GetEncodings())
            {
                // touch it to see if it breaks
                ei.GetEncoding();

                // Duplicate names collapse to one entry.
                charSets[ei.Name.ToLowerInvariant()] = ei.Name.ToLowerInvariant();
            }

            CharSets = charSets;
        }

        public static Dictionary<string, string> CharSets { get; set; }
    }
}
