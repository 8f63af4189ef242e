/*
 * Item permission model for folders, adding the can_invite_collaborator flag, which stays false
 * when the field is missing.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models.Permissions
{
    public class BoxFolderPermission : BoxItemPermission
    {
        private bool _can_invite_collaborator;

        [JsonProperty(PropertyName = "can_invite_collaborator")]
        public bool CanInviteCollaborator
        {
            get { return _can_invite_collaborator; }

            private set { _can_invite_collaborator = value; }
        }
    }
}
