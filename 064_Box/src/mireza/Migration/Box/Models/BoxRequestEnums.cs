/*
 * Defines the collaboration roles and item kinds, and converts each role to the lowercase string
 * Box uses for it.
 */
namespace mireza.Migration.Box.Models
{
    public enum BoxCollaborationRole
    {
        Editor,
        Viewer,
        Previewer,
        Uploader,
        PreviewerUploader,
        ViewerUploader,
        CoOwner
    }

    /// <summary>
    /// Member names are lowercase, so the enum's own ToString yields "file", "folder" and so on.
    /// </summary>
    public enum BoxType
    {
        file,
        comment,
        folder,
        user,
        group
    }

    public static class BoxRequestEnums
    {
        /// <summary>
        /// Static helper, not an override of object.ToString; BoxCollaborationRoles.GetAclRole
        /// compares incoming role strings against its results.
        /// </summary>
        public static string ToString(BoxCollaborationRole value)
        {
            switch (value)
            {
                case BoxCollaborationRole.Editor:
                    return "editor";

                case BoxCollaborationRole.Viewer:
                    return "viewer";

                case BoxCollaborationRole.Previewer:
                    return "previewer";

                case BoxCollaborationRole.Uploader:
                    return "uploader";

                // Compound roles join their parts with a space, as in "previewer uploader", while
                // CoOwner uses a hyphen.
                case BoxCollaborationRole.PreviewerUploader:
                    return "previewer uploader";

                case BoxCollaborationRole.ViewerUploader:
                    return "viewer uploader";

                case BoxCollaborationRole.CoOwner:
                    return "co-owner";

                // A value outside the declared members, such as (BoxCollaborationRole)99, returns
                // null.
                default:
                    return null;
            }
        }
    }
}
