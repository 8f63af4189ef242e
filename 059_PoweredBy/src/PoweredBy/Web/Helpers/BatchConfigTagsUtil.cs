/*
 * Splits a delimited tag string into a list. Null or empty input yields an empty list. Otherwise
 * entries are split on the delimiter without trimming and without dropping blanks, so "a, b,,c"
 * gives "a", " b", "" and "c".
 */
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.Web.Helpers
{
    public static class BatchConfigTagsUtil
    {

        public static List<string> ProcessDelimitedTags(string delimitedTags, char delimiter = ',')
        {
            if (string.IsNullOrEmpty(delimitedTags))
                return new List<string>();

            if (delimitedTags.Contains(delimiter.ToString()))
                return delimitedTags.Split(delimiter).ToList();

            return new List<string> { delimitedTags };
        }
    }
}
