/*
 * Splits separator-delimited strings into their parts: SplitNonEmpty handles one string, and
 * SplitAllDistinct runs it over many, trims each part and keeps unique results.
 */
using System;
using System.Linq;
using System.Collections.Generic;

internal sealed class LineSplitter
{
    public LineSplitter()
    {
    }

    public static System.Collections.Generic.List<string> SplitAllDistinct(System.Collections.Generic.IEnumerable<string> values, char separator)
    {
        System.Collections.Generic.HashSet<string> distinct = new System.Collections.Generic.HashSet<string>();
        foreach (string value in values)
        {
            System.Collections.Generic.List<string> parts = SplitNonEmpty(value, separator);
            if (parts == null)
            {
                continue;
            }

            foreach (string part in parts)
            {
                // Trimming happens after the empty filter, so a, ,b split on a comma yields a, an
                // empty string and b, while parts such as b and " b" collapse into one.
                distinct.Add(part.Trim());
            }
        }

        return System.Linq.Enumerable.ToList<string>(distinct);
    }

    public static System.Collections.Generic.List<string> SplitNonEmpty(string value, char separator)
    {
        if (string.IsNullOrEmpty(value))
        {
            // Null or empty input yields null, not an empty list, and SplitAllDistinct skips it.
            return null;
        }

        if (value.Contains(separator.ToString()))
        {
            string[] parts = value.Split(new char[]{separator});
            System.Collections.Generic.IEnumerable<string> nonEmpty = System.Linq.Enumerable.Where<string>(parts, part => !string.IsNullOrEmpty(part));
            // For example, x;;y gives x and y, and a lone ; gives an empty list.
            return System.Linq.Enumerable.ToList<string>(nonEmpty);
        }

        return new System.Collections.Generic.List<string>(){value};
    }
}
