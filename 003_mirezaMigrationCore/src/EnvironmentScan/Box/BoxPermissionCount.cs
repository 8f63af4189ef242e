/*
 * Adds Box-specific permission counters to PermissionCountBase, one long per capability.
 */
namespace mireza.Migration.Core.EnvironmentScan.Box
{
    public class BoxPermissionCount : PermissionCountBase
    {
        /// <summary>
        /// Each counter is zero until a caller sets it.
        /// </summary>
        public long CanDownload { get; set; }

        public long CanUpload { get; set; }

        public long CanComment { get; set; }

        public long CanRename { get; set; }

        public long CanDelete { get; set; }

        public long CanShare { get; set; }

        public long CanSetShareAccess { get; set; }

        public long CanPreview { get; set; }
        
        public long CanInviteCollaborator { get; set; }
    }
}
