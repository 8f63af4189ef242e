/*
 * Reduces any Box collaboration role string to one of two coarse roles, viewer or editor, and
 * rejects anything else.
 */
using System;

namespace mireza.Migration.Box.Models.Request
{
    public static class BoxCollaborationRoles
    {
        public const string Editor = "editor";
        public const string Viewer = "viewer";
        public const string Previewer = "previewer";
        public const string Uploader = "uploader";
        public const string PreviewerUploader = "previewer uploader";
        public const string ViewerUploader = "viewer uploader";

        public static string GetAclRole(string aclRole)
        {
            // Matching uses exact, case-sensitive string equality against
            // BoxRequestEnums.ToString, so "viewer uploader" maps to "viewer" and "co-owner" maps
            // to "editor".
            if (aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Viewer) ||
                aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Previewer) ||
                aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Uploader) ||
                aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.ViewerUploader) ||
                aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.PreviewerUploader))
            {
                return Viewer;
            }
            else if (aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Editor) ||
                aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.CoOwner))
            {
                return Editor;
            }
            else
            {
                // Null, an empty string, or a differently cased value such as "Editor" throws
                // here.
                throw new ArgumentException("Unknown aclRole: " + aclRole, "aclRole");
            }
        }
    }
}
