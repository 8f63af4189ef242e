/*
 * Per-item Dropbox scan record holding two team-folder flags and counts of editor and viewer
 * grants, split into users, groups and invitees. The second constructor hands a validation result
 * to the base class.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class DropboxEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public DropboxEnvironmentScanUnit() { }
        public DropboxEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult) { }

        public bool IsTeamFolder { get; set; }
        public bool InsideTeamFolder { get; set; }
        /// <summary>
        /// Each role is counted separately per kind of grantee, so an item's total editors is
        /// UsersEditor plus GroupsEditor plus InviteesEditor.
        /// </summary>
        public int UsersEditor { get; set; }        
        public int UsersViewer { get; set; }
        public int GroupsEditor { get; set; }        
        public int GroupsViewer { get; set; }
        public int InviteesEditor { get; set; }
        public int InviteesViewer { get; set; }
    }
}
