/*
 * Splits a colon-separated string into three ref outputs.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal static class TripleParser
{
    internal static void ParseTriple(string value, ref string first, ref string second, ref string third)
    {
        string[] parts = value.Split(new char[]{':'});

        // Only exactly three parts are accepted. Both "a:b" and "a:b:c:d" put the whole string in
        // first and fill the other two from StringLookup.
        if (parts.Length == 3)
        {
            first = parts[0];
            second = parts[1];
            third = parts[2];
        }
        else
        {
            second = StringLookup.GetString(-1515396641);
            first = value;
            third = StringLookup.GetString(-1515396638);
        }
    }
}
