/*
 * Holds one Dropbox scan's permission tallies as long counters, one per sharing action, alongside
 * whatever PermissionCountBase carries.
 */
namespace mireza.Migration.Core.EnvironmentScan.Dropbox
{
    public class DropboxPermissionCount : PermissionCountBase
    {
        public long LeaveCopy { get; set; }
        public long MakeEditor { get; set; }
        public long MakeOwner { get; set; }
        public long MakeViewer { get; set; }
        public long MakeViewerNoComment { get; set; }
        public long Remove { get; set; }
    }
}
