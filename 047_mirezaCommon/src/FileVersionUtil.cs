/*
 * Parses version strings and keeps either major versions (x.0) or minor ones (x.y with y above
 * zero). It sorts them and caps the count at the number a DocumentVersions value is declared with.
 * FilterVersions does the work, and the other filters fix its flags or turn its results into
 * strings. FilterMajorVersionsWithLabels renumbers the kept majors 1.0, 2.0 and onward from oldest
 * to newest and picks the label for the current version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Common
{
    public class FileVersionUtil
    {
        /// <summary>
        /// Passing this count to Take keeps every version.
        /// </summary>
        public const int MAX_VERSIONS = int.MaxValue;

        public FileVersionUtil()
        {
        }

        /// <summary>
        /// Every string must parse as a Version, or the Version constructor throws. Duplicates are
        /// dropped by Version equality, so "1.0" twice counts once, but "1.0" and "1.0.0" both
        /// stay. Example: ["3.0","1.0","1.5","2.0","2.0"] with a take of 2 as majors keeps 3.0, 2.0
        /// and 1.0, then trims them to two.
        /// </summary>
        public static List<Version> FilterVersions(List<string> fileVersions, DocumentVersions takeTop, bool isMajor = true, bool descending = false)
        {
            if (fileVersions == null || fileVersions.None())
            {
                return new List<Version>();
            }

            // A take of zero returns an empty list before any string is parsed.
            int take = DocumentVersionsEnumToInt(takeTop);
            if (take == 0)
            {
                return new List<Version>();
            }

            List<Version> versions = new List<Version>();

            foreach (string value in fileVersions)
            {
                Version version = new Version(value);
                if (!versions.Contains(version))
                {
                    versions.Add(version);
                }
            }

            var preFilteredVersions = versions.OrderByDescending(i => i, Comparer<Version>.Default).ToList();

            if (preFilteredVersions.None())
            {
                return new List<Version>();
            }

            // The major test ignores the build and revision parts, so "2.0.5" counts as major.
            // "0.0" is neither major nor minor and is dropped by both filters.
            List<Version> filteredVersions = isMajor ? preFilteredVersions.Where(i => i.Major > 0 && i.Minor == 0).ToList() : preFilteredVersions.Where(i => i.Minor > 0).ToList();

            // The limit is applied after the final sort, so ascending order keeps the oldest
            // versions and descending order keeps the newest. In the earlier example, ascending
            // gives 1.0 and 2.0, and descending gives 3.0 and 2.0.
            return (descending
                ? filteredVersions.OrderByDescending(i => i, Comparer<Version>.Default).Take(take)
                : filteredVersions.OrderBy(i => i, Comparer<Version>.Default).Take(take)).ToList();
        }

        public static List<string> FilterVersionsAsStrings(List<string> fileVersions, DocumentVersions takeTop, bool isMajor = true, bool descending = false)
        {
            var versions = FilterVersions(fileVersions, takeTop, isMajor, descending);

            if (versions == null || versions.None())
            {
                return new List<string>();
            }

            // Version.ToString prints only the parsed components, so "2.0" comes back as "2.0".
            return versions.Select(i => i.ToString()).ToList();
        }

        public static List<Version> FilterMajorVersions(List<string> fileVersions, DocumentVersions takeTop, bool descending = false)
        {
            return FilterVersions(fileVersions, takeTop, true, descending);
        }

        /// <summary>
        /// The current version is parsed first, so a malformed one throws even when the list is
        /// empty. Majors arrive newest first and the loop walks them from the end, so the oldest
        /// kept major is labelled "1.0". Example: ["1.0","4.0","7.0"] with a take of 2 and current
        /// "7.1" keeps 7.0 and 4.0 and maps 4.0→1.0 and 7.0→2.0. Since "7.1" is minor, it is mapped
        /// to "3.0", and "3.0" is returned.
        /// </summary>
        public static (string newCurrentVersion, Dictionary<string, string> convertedVersions) FilterMajorVersionsWithLabels(List<string> fileVersions, DocumentVersions takeTop, string currentVersion)
        {
            bool currentVersionIsMinor = new Version(currentVersion).Minor > 0;
            var mayorVersionsDescending = FilterVersionsAsStrings(fileVersions, takeTop, true, true);

            // With no majors, the current version is labelled "1.0" and nothing is mapped.
            if (mayorVersionsDescending.None())
            {
                return new("1.0", new());
            }

            int count = 0;
            var convertedVersions = new Dictionary<string, string>();

            for (int i = mayorVersionsDescending.Count - 1; i >= 0; i--)
            {
                string version = mayorVersionsDescending[i];
                count++;
                string convertedVersion = $"{count}.0";
                convertedVersions.Add(version, convertedVersion);
            }

            // A minor current version always gets the next label and its own entry in the map. A
            // major one is relabelled, without an entry, only when the count of kept majors has
            // reached the take limit; otherwise the original string is returned unchanged.
            if (currentVersionIsMinor)
            {
                count++;
                var newCurrentVersion = $"{count}.0";
                convertedVersions.Add(currentVersion, newCurrentVersion);
                currentVersion = newCurrentVersion;
            }
            else
            {
                int majorVersions = DocumentVersionsEnumToInt(takeTop);
                if (count >= majorVersions)
                {
                    count++;
                    currentVersion = $"{count}.0";
                }
            }

            return new(currentVersion, convertedVersions);
        }

        public static List<string> FilterMajorVersionsAsStrings(List<string> fileVersions, DocumentVersions takeTop, bool descending = false)
        {
            return FilterVersionsAsStrings(fileVersions, takeTop, true, descending);
        }

        public static List<Version> FilterMinorVersions(List<string> fileVersions, DocumentVersions takeTop, bool descending = false)
        {
            return FilterVersions(fileVersions, takeTop, false, descending);
        }

        public static List<string> FilterMinorVersionsAsStrings(List<string> fileVersions, DocumentVersions takeTop, bool descending = false)
        {
            return FilterVersionsAsStrings(fileVersions, takeTop, false, descending);
        }

        /// <summary>
        /// The count is whatever number each DocumentVersions member is declared with.
        /// </summary>
        public static int DocumentVersionsEnumToInt(DocumentVersions val)
        {
            return (int)val;
        }
    }
}
