/*
 * Tells CsvHelper how to write one CSV row per SharePoint library report, with thirteen headed
 * columns at fixed positions 0 to 12. Unlike the mail mapping, the positions are written as
 * literals. Adding or moving a column means renumbering by hand, with each index kept unique.
 */
using mireza.Migration.Core.EnvironmentScan.SharePoint;

using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    /// <summary>
    /// The SharePoint library csv mapping.
    /// </summary>
    public class SharePointLibraryCsvMapping : ClassMap<SharePointUserLibraryReport>
    {
        public SharePointLibraryCsvMapping()
        {
            // The UserName property fills the column headed "SharePoint Site Collection". The
            // header text, not the property name, is what appears in the CSV.
            Map(e => e.UserName).Name("SharePoint Site Collection").Index(0);
            Map(e => e.LibraryId).Name("Library Guid").Index(1);
            Map(e => e.LibraryName).Name("Library").Index(2);
            Map(e => e.Created).Name("Created").Index(3);
            Map(e => e.Modified).Name("Modified").Index(4);
            Map(e => e.VersioningEnabled).Name("Versioning Enabled").Index(5);
            Map(e => e.TotalCheckedOutFiles).Name("Number Of Checked Out Files").Index(6);
            Map(e => e.TotalFileCount).Name("Number Of Files").Index(7);
            Map(e => e.TotalFileSize).Name("File Size").Index(8);
            Map(e => e.TotalFolderCount).Name("Number Of Folders").Index(9);
            Map(e => e.TotalPermissionCount).Name("Number Of Permissions").Index(10);
            Map(e => e.TotalExternalPermissionCount).Name("Number Of External Permissions").Index(11);
            // Index 12 is the last column. A new mapping appended after this line needs index 13.
            Map(e => e.TotalSiteCollectionAdministrators).Name("Number Of SharePoint Site Collection Administrators").Index(12);
        }
    }
}
