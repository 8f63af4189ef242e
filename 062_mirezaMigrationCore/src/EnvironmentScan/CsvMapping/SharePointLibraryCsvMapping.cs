/*
 * Maps each SharePoint user library report to a thirteen-column CSV row through CsvHelper's
 * ClassMap. Each property gets a fixed header name and a zero-based column index, so column order
 * follows Index rather than the order of the Map calls.
 */
using System;

using mireza.Migration.Core.EnvironmentScan.SharePoint;

using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class SharePointLibraryCsvMapping : ClassMap<SharePointUserLibraryReport>
    {
        public SharePointLibraryCsvMapping()
        {
            Map(m => m.UserName).Name("User").Index(0);
            Map(m => m.Id).Name("LibraryId").Index(1);
            Map(m => m.LibraryName).Name("LibraryName").Index(2);
            Map(m => m.Created).Name("Created").Index(3);
            Map(m => m.Modified).Name("Modified").Index(4);
            Map(m => m.VersioningEnabled).Name("VersioningEnabled").Index(5);
            // From here on, header names differ from property names (TotalCheckedOutFiles is
            // written as CheckedOutFileCount, for example). Renaming a property leaves the CSV
            // unchanged, but editing a Name string changes the file layout.
            Map(m => m.TotalCheckedOutFiles).Name("CheckedOutFileCount").Index(6);
            Map(m => m.TotalFileCount).Name("FileCount").Index(7);
            Map(m => m.TotalFileSize).Name("FileSize").Index(8);
            Map(m => m.TotalFolderCount).Name("FolderCount").Index(9);
            Map(m => m.TotalPermissionCount).Name("TotalPermissionCount").Index(10);
            Map(m => m.TotalExternalPermissionCount).Name("TotalExternalPermissionCount").Index(11);
            Map(m => m.TotalSiteCollectionAdministrators).Name("TotalSiteCollectionAdministrators").Index(12);
        }
    }
}
