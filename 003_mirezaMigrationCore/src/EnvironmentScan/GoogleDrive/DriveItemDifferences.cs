/*
 * Pairs a user id with two string-to-string maps, one of missing and one of extra differences.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class DriveItemDifferences
    {
        public string UserId { get; set; }
        public Dictionary<string, string> MissingDifferences { get; set; }
        public Dictionary<string, string> ExtraDifferences { get; set; }
    }
}
