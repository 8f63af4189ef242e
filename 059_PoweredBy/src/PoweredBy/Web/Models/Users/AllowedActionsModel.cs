/*
 * Holds independent boolean flags that switch individual migration actions on or off. The flags
 * cover migrating selected items as, or to, a given kind of target, adding a given kind of item,
 * and auto-importing batch items. A bool defaults to false, so every action stays off unless its
 * flag is set.
 */
namespace PoweredBy.Web.Models.Users
{
    public class AllowedActionsModel
    {
        public bool MigrateSelectedAsGoogleGroup { get; set; }

        public bool MigrateSelectedAsPublicFolder { get; set; }

        public bool MigrateSelectedAsResource { get; set; }

        public bool MigrateSelectedAsTeamSite { get; set; }

        public bool MigrateSelectedAsUser { get; set; }

        public bool MigrateSelectedAsUnifiedGroup { get; set; }

        public bool MigrateSelectedAsMicrosoftTeam { get; set; }

        public bool MigrateSelectedAsGoogleSpace { get; set; }

        public bool AddResource { get; set; }

        public bool MigrateSelectedToSharedDrive { get; set; }

        public bool MigrateSelectedToMicrosoftTeam { get; set; }

        public bool AddPublicFolder { get; set; }

        public bool AddUnifiedGroup { get; set; }

        public bool AddMicrosoftTeam { get; set; }

        public bool AddTeamSite { get; set; }

        public bool AddSharedDrive { get; set; }

        public bool AddGroup { get; set; }

        public bool AllowAutoImportBatchItems { get; set; }

        public bool AddDropboxTeamFolder { get; set; }

        public bool AddGoogleSpace { get; set; }
    }
}
