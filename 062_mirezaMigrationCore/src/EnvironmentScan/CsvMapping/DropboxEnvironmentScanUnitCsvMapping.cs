/*
 * Appends eight Dropbox team-folder and sharing columns after the thirteen base columns. Call
 * order decides column position, so reordering these lines reorders the file.
 */
using System;
using System.Linq;
using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class DropboxEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<DropboxEnvironmentScanUnit>
    {
        public DropboxEnvironmentScanUnitCsvMapping()
        {
            // Numbering resumes at 13 from the base constructor, so IsTeamFolder is column 13 and
            // InviteesViewer, the eighth, is column 20.
            Map(m => m.IsTeamFolder).Name(nameof(DropboxEnvironmentScanUnit.IsTeamFolder)).Index(ColumnIndex++);
            Map(m => m.InsideTeamFolder).Name(nameof(DropboxEnvironmentScanUnit.InsideTeamFolder)).Index(ColumnIndex++);
            // Editor and viewer columns come in pairs for users, then groups, then invitees.
            Map(m => m.UsersEditor).Name(nameof(DropboxEnvironmentScanUnit.UsersEditor)).Index(ColumnIndex++);
            Map(m => m.UsersViewer).Name(nameof(DropboxEnvironmentScanUnit.UsersViewer)).Index(ColumnIndex++);
            Map(m => m.GroupsEditor).Name(nameof(DropboxEnvironmentScanUnit.GroupsEditor)).Index(ColumnIndex++);
            Map(m => m.GroupsViewer).Name(nameof(DropboxEnvironmentScanUnit.GroupsViewer)).Index(ColumnIndex++);
            Map(m => m.InviteesEditor).Name(nameof(DropboxEnvironmentScanUnit.InviteesEditor)).Index(ColumnIndex++);
            Map(m => m.InviteesViewer).Name(nameof(DropboxEnvironmentScanUnit.InviteesViewer)).Index(ColumnIndex++);

        }
    }
}
