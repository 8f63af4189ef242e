/*
 * A per-item result of a Dropbox scan that extends the shared scan unit. It adds team-folder flags
 * and counts of editor and viewer grants, split into users, groups and invitees.
 */
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class DropboxEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public DropboxEnvironmentScanUnit()
        {
        }

        /// <summary>
        /// Forwards the validation result to the base scan unit, so the item carries its validation
        /// outcome.
        /// </summary>
        public DropboxEnvironmentScanUnit(Validation.ScanItemValidationResult validationResult) : base(validationResult)
        {
        }

        public bool IsTeamFolder { get; set; }

        public bool InsideTeamFolder { get; set; }

        /// <summary>
        /// Each count starts at zero. The three pairs split users, groups and invitees by editor
        /// versus viewer access.
        /// </summary>
        public int UsersEditor { get; set; }

        public int UsersViewer { get; set; }

        public int GroupsEditor { get; set; }

        public int GroupsViewer { get; set; }

        public int InviteesEditor { get; set; }

        public int InviteesViewer { get; set; }
    }
}
