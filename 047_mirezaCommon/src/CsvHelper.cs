using System;
using System.Collections.Generic;
using System.IO;
using ConfigurationException = System.Configuration.ConfigurationException;

namespace mireza.Common
{

    /// <summary>
    /// Reads and writes "name,value" lines. Names are unique without regard to case.
    /// </summary>
    public class CsvHelper
    {
        public CsvHelper()
        {
        }

        public static void SaveNameValueFile(string fileName, List<NameValueStringPair> pairs)
        {
            // Check for duplicates first
            var count = 1;
            var ht = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var p in pairs)
            {
                if(ht.Contains(p.Name))
                {
                    throw new ConfigurationException(string.Format("The entry '{0}' on line number {1} is already present, duplicate entries are not permitted", p.Name, count));
                }
                ht.Add(p.Name);
                count++;
            }

            using StreamWriter outputFile = new StreamWriter(fileName, false);
            foreach (var item in pairs)
            {
                // Pairs with an empty name or value are skipped, but they still count toward the
                // line number reported for duplicates.
                if (!String.IsNullOrEmpty(item.Name) && !String.IsNullOrEmpty(item.Value))
                {
                    // No quoting is done. A value containing ',' is written as is, and
                    // ParseNameValuePair rejects that line when it is read back.
                    outputFile.WriteLine(string.Format("{0},{1}", item.Name, item.Value));
                }
            }
        }

        public static List<NameValueStringPair> ParseNameValueFile(string fileName, bool lowerCase)
        {
            var dict = new Dictionary<string, NameValueStringPair>(StringComparer.OrdinalIgnoreCase);

            using (StreamReader sr = File.OpenText(fileName))
            {
                string s;
                var count = 1;
                // count is the 1-based line number in the file, including blank and comment lines.
                while ((s = sr.ReadLine()) != null)
                {
                    var pair = ParseNameValuePair(s, lowerCase, count);

                    if (pair != null)
                    {
                        if (dict.ContainsKey(pair.Name))
                        {
                            throw new ConfigurationException(string.Format("The entry '{0}' on line number {1} is already present, duplicate entries are not permitted", pair.Name, count));
                        }

                        dict.Add(pair.Name, pair);
                    }

                    count++;
                }
            }

            var list = new List<NameValueStringPair>(dict.Values);
            // The result is sorted, not kept in file order. The ordering comes from
            // NameValueStringPair's comparison.
            list.Sort();

            return list;
        }

        public static Dictionary<string, string> ParseNameValueFileDictionary(string fileName, bool lowerCase)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using (StreamReader sr = File.OpenText(fileName))
            {
                var s = string.Empty;
                var count = 1;
                while ((s = sr.ReadLine()) != null)
                {
                    var pair = ParseNameValuePair(s, lowerCase, count);

                    if (pair != null)
                    {
                        if (dict.ContainsKey(pair.Name))
                        {
                            throw new ConfigurationException(string.Format("The entry '{0}' on line number {1} is already present, duplicate entries are not permitted", pair.Name, count));
                        }

                        dict.Add(pair.Name, pair.Value);
                    }

                    count++;

                }
            }

            return dict;
        }

        private static NameValueStringPair ParseNameValuePair(string str, bool lowerCase, int lineNum)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // Trimming comes before the '#' check, so an indented comment is still skipped.
            str = str.Trim();

            if (lowerCase)
            {
                // Lowercases the value as well as the name.
                str = str.ToLowerInvariant();
            }

            if (str.StartsWith("#"))
            {
                return null;
            }

            var tokens = str.Split(',');

            // Exactly one comma is required. "a,b,c" and "a" both throw.
            if (tokens.Length != 2)
            {
                throw new Exception(string.Format("Line number {0} is invalid", lineNum));
            }

            var name = tokens[0];
            var value = tokens[1];

            // Checked before trimming, so a name of only spaces passes and becomes empty.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
            {
                throw new Exception(string.Format("Both name and value cannot be empty (line {0})", lineNum));
            }

            name = name.Trim();
            value = value.Trim();

            return new NameValueStringPair
            {
                Name = name,
                Value = value
            };
        }
    }
}
