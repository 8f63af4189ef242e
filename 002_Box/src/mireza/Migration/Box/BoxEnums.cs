/*
 * Enumerations used across the Box migration code: item kinds, shared-link access levels, sync
 * states, collaboration roles, sort field and direction, and HTTP request methods. No member has
 * an explicit value, so each one takes its declared position, starting at zero.
 */
using System;

namespace mireza.Migration.Box
{
    public enum BoxSharedLinkAccessType
    {
        open,
        company,
        collaborators
    }

    public enum BoxPermissionType
    {
        Open,
        Company
    }

    public enum BoxSyncStateType
    {
        synced,
        not_synced,
        partially_synced
    }

    public enum BoxType
    {
        file,
        discussion,
        comment,
        folder,
        user,
        group
    }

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

    public enum BoxSortBy
    {
        Type,
        Name
    }

    public enum BoxSortDirection
    {
        ASC,
        DESC
    }

    public enum RequestMethod
    {
        Get,
        Post,
        Put,
        Delete,
        Options
    }
}
