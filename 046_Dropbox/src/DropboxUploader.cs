/*
 * Turns failed Dropbox batch results into message strings or debug log lines, and defines JSON
 * request bodies whose C# properties map onto the API's snake_case field names. It also adds small
 * helpers for listing entries, paths and lists. ErrorDescriber walks a result's nested union tags
 * and picks one constant per case, keeping the caller's fallback message when nothing matches.
 * ListingHelpers builds a hashed fingerprint of a listed entry from its name, modification time,
 * parent path and sharing members, so the same unchanged entry listed twice gives the same value.
 * The remaining helpers prefix paths with a base path and guard list access against a null list.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Dropbox;
using mireza.Migration.Dropbox.Models.V2;
using Dropbox.Api.Sharing;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using NLog;

internal sealed class ErrorDescriber
{
    /// <summary>
    /// Only LogRemoveMemberFailure writes through this logger; the two Describe methods return
    /// strings instead of logging.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ErrorDescriber));

    // ############################ FILES ############################

    public static string DescribeUploadFinishError(Dropbox.Api.Files.UploadSessionFinishBatchResultEntry res,
        string msg)
    {
        // A successful entry returns msg untouched, so the caller's default comes back; a failure
        // whose tags match none of the checks below also keeps that default.
        if (res.IsFailure)
        {
            var error = res.AsFailure.Value;
            if (error.IsLookupFailed)
            {
                // Lookup errors concern the upload session itself, such as a wrong offset or a
                // session that is already closed, rather than the destination path.
                var lookupError = error.AsLookupFailed.Value;
                if (lookupError.IsClosed)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_CLOSED;
                else if (lookupError.IsIncorrectOffset)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_INCORRECT_OFFSET;
                else if (lookupError.IsNotClosed)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_NOT_CLOSED;
                else if (lookupError.IsOther)
                    msg = Constants.DROPBOX_ADDMEMBER_ERROR_DROPBOX_OTHER;
                else if (lookupError.IsNotFound)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_NOT_FOUND;
                else if (lookupError.IsTooLarge)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_TOO_LARGE;
            }
            else if (error.IsOther)
                msg = Constants.DROPBOX_RESULT_ERROR;
            else if (error.IsPath)
            {
                // Path errors concern the destination, such as a name conflict or no write
                // permission there.
                var pathError = error.AsPath.Value;
                if (pathError.IsConflict)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_CONFLICT;
                else if (pathError.IsDisallowedName)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_DISALLOWED_NAME;
                else if (pathError.IsInsufficientSpace)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_INSUFFICIENT_SPACE;
                else if (pathError.IsMalformedPath)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_MALFORMED_PATH;
                else if (pathError.IsOther)
                    msg = Constants.DROPBOX_RESULT_ERROR;
                else if (pathError.IsNoWritePermission)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_NO_WRITE_PERMISSION;
                else if (pathError.IsTeamFolder)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_TEAM_FOLDER;
            }
            else if (error.IsPropertiesError)
            {
                var propertiesError = error.AsPropertiesError.Value;
                if (propertiesError.IsDoesNotFitTemplate)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_PROPERTIES_DOES_NOT_FIT_TEMPLATE;
                else if (propertiesError.IsPath)
                    msg = propertiesError.AsPath.Value.ToString();
                else if (propertiesError.IsPropertyFieldTooLarge)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_PROPERTIES_FIELD_TOO_LARGE;
                else if (propertiesError.IsUnsupportedFolder)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_PROPERTIES_UNSUPPORTED_FOLDER;
            }
            else if (error.IsTooManySharedFolderTargets)
                msg = Constants.DROPBOX_QUOTA_TOO_MANY_SHARED_FOLDERS_TARGET;
        }
        // The returned value is either one of the constants chosen above or the msg passed in.
        return msg;
    }

    /// <summary>
    /// Same pattern as DescribeUploadFinishError, but for folder creation; msg is the fallback
    /// returned when the entry succeeded or no tag matched.
    /// </summary>
    public static string DescribeCreateFolderError(Dropbox.Api.Files.CreateFolderBatchResultEntry res, string msg)
    {
        if (res.IsFailure)
        {
            var error = res.AsFailure.Value;

            if (error.IsPath)
            {
                // No conflict check exists here, so a path conflict while creating a folder
                // returns the caller's msg unchanged.
                if (error.AsPath.Value.IsDisallowedName)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_DISALLOWED_NAME;
                else if (error.AsPath.Value.IsInsufficientSpace)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_INSUFFICIENT_SPACE;
                else if (error.AsPath.Value.IsMalformedPath)
                    msg = Constants.DROPBOX_UPLOAD_SESSION_FINISH_ERROR_MALFORMED_PATH;
                else if (error.AsPath.Value.IsNoWritePermission)
                    msg = Constants.DROPBOX_CREATEFOLDER_ERROR_NOWRITEPERMISSION;
                else if (error.AsPath.Value.IsOther)
                    msg = Constants.DROPBOX_RESULT_ERROR;
                else if (error.AsPath.Value.IsTeamFolder)
                    msg = Constants.DROPBOX_CREATEFOLDER_ERROR_TEAMFOLDER;
            }
            else if (error.IsOther)
                msg = Constants.DROPBOX_ADDMEMBER_ERROR_DROPBOX_OTHER;
        }
        return msg;
    }

    // ############################ SHARING ############################

    public static void LogRemoveMemberFailure(RemoveMemberJobStatus res)
    {
        // Only a failed job status is logged; a status that is not failed produces no output.
        if (res.IsFailed)
        {
            var msg = Constants.DROPBOX_ERROR_UNABLE_TO_REMOVE_MEMBER;
            var error = res.AsFailed.Value;

            // Access and member errors log their nested value as well, while the other cases log
            // only the tag name; a tag matched by no branch logs "Unknown error".
            if (error.IsAccessError)
                Logger.Debug("{0} :: {1} error.IsAccessError", msg, error.AsAccessError.Value);
            else if (error.IsFolderOwner)
                Logger.Debug("{0} :: error.IsFolderOwner", msg);
            else if (error.IsGroupAccess)
                Logger.Debug("{0} :: error.IsGroupAccess", msg);
            else if (error.IsMemberError)
                Logger.Debug("{0} :: {1} error.IsMemberError", msg, error.AsMemberError.Value);
            else if (error.IsNoPermission)
                Logger.Debug("{0} :: error.IsNoPermission", msg);
            else if (error.IsOther)
                Logger.Debug("{0} :: error.IsOther", msg);
            else if (error.IsTeamFolder)
                Logger.Debug("{0} :: error.IsTeamFolder", msg);
            else if (error.IsTooManyFiles)
                Logger.Debug("{0} :: error.IsTooManyFiles", msg);
            else
                Logger.Debug("{0} :: Unknown error", msg);
        }
    }
}

#region Results

/// <summary>
/// Newtonsoft.Json uses each JsonProperty name as the field name on the wire, so the C# property
/// names can differ freely from the API's names.
/// </summary>
internal sealed class PathMediaRequest
{
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("include_media_info")]
    public bool IncludeMediaInfo { get; set; }

    [JsonProperty("include_has_explicit_shared_members")]
    public bool IncludeHasExplicitSharedMembers { get; set; }
}

internal sealed class PathRequest
{
    [JsonProperty("path")]
    public string Path { get; set; }
}

internal sealed class ListFolderRequest
{
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("recursive")]
    public bool Recursive { get; set; }

    [JsonProperty("include_media_info")]
    public bool IncludeMediaInfo { get; set; }

    [JsonProperty("include_has_explicit_shared_members")]
    public bool IncludeHasExplicitSharedMembers { get; set; }

    /// <summary>
    /// Limit is always serialized, so an unset value is sent as 0.
    /// </summary>
    [JsonProperty("limit")]
    public int Limit { get; set; }
}

#endregion

#region BatchJob

internal sealed class ShareFolderActionsRequest
{
    [JsonProperty("shared_folder_id")]
    public string SharedFolderId { get; set; }

    [JsonProperty("actions")]
    public List<Tag> Actions { get; set; }
}

#endregion

#region AddFolderMember

/// <summary>
/// MemberId has a private setter, so calling code cannot assign it; Newtonsoft.Json can still fill
/// it on deserialization because it carries a JsonProperty attribute.
/// </summary>
internal sealed class MemberEmailRecord
{
    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("external_id")]
    public string ExternalId { get; set; }

    [JsonProperty("member_id")]
    public string MemberId { get; private set; }

    /// <summary>
    /// Serialized as the ".tag" field, which Dropbox uses to name the variant of a union value.
    /// </summary>
    [JsonProperty(PropertyName = ".tag")]
    public string Tag { get; set; }
}

#endregion

#region Other

internal static class ListingHelpers
{
    #region hashcode

    /// <summary>
    /// Concatenates name, ServerModified in its default string form, parent path (empty when null)
    /// and the member code without separators, then hashes the result. For example, an entry with
    /// name "a.txt" and no parent path contributes "a.txt", then the time text, then the member
    /// code.
    /// </summary>
    public static string ComputeEntryHash(this DropboxListFolder.ListFolderEntry item)
    {
        var sb = new System.Text.StringBuilder();

        sb.Append(item.Name);
        sb.Append(item.ServerModified);
        sb.Append(string.IsNullOrEmpty(item.ParentPath) ? string.Empty : item.ParentPath);
        sb.Append(item.getListMembersCode());

        // The text is hashed only through StringUtil.SHA1, so equal input text gives an equal
        // result.
        return StringUtil.SHA1(sb.ToString());
    }

    /// <summary>
    /// Builds one string from every user, group and invitee on the entry, appending each one's id
    /// or email followed by its access tag. A null item or null collection adds nothing, giving an
    /// empty string for an entry without members.
    /// </summary>
    private static string getListMembersCode(this DropboxListFolder.ListFolderEntry item)
    {
        var sb = new System.Text.StringBuilder();

        if (item != null)
        {
            // USERS
            if (item.Users != null)
            {
                // Users are sorted by team member id, with null ids sorted as empty, so the order
                // the API returns them in does not change the hash.
                foreach (var user in item.Users.OrderBy(p => p.User.TeamMemberId == null ? string.Empty : p.User.TeamMemberId))
                {
                    sb.Append(string.IsNullOrEmpty(user.User.TeamMemberId) ? string.Empty : user.User.TeamMemberId);
                    if (user.AccessType != null)
                        sb.Append(string.IsNullOrEmpty(user.AccessType.Tag) ? string.Empty : user.AccessType.Tag);
                }
            }

            // GROUPS
            if (item.Groups != null)
            {
                // Groups are sorted by group id the same way, for the same reason.
                foreach (var group in item.Groups.OrderBy(p => p.Group.GroupId == null ? string.Empty : p.Group.GroupId))
                {
                    sb.Append(string.IsNullOrEmpty(group.Group.GroupId) ? string.Empty : group.Group.GroupId);
                    if (group.AccessType != null)
                        sb.Append(string.IsNullOrEmpty(group.AccessType.Tag) ? string.Empty : group.AccessType.Tag);
                }
            }

            // INVITEES
            if (item.Invitees != null)
            {
                // Invitees are not sorted, so the same invitees returned in a different order
                // produce a different hash.
                foreach (var invites in item.Invitees)
                {
                    sb.Append(string.IsNullOrEmpty(invites.Invitee.Email) ? string.Empty : invites.Invitee.Email);
                    if (invites.AccessType != null)
                        sb.Append(string.IsNullOrEmpty(invites.AccessType.Tag) ? string.Empty : invites.AccessType.Tag);
                }
            }
        }

        return sb.ToString();
    }
    #endregion
    /// <summary>
    /// Trims every trailing slash and adds Constants.DROPBOX_BASE_PATH in front unless the string
    /// already starts with it. For example, "docs/" becomes the base path followed by "docs". A
    /// null argument throws ArgumentNullException.
    /// </summary>
    public static string NormalizePath(this string v)
    {
        if (v == null)
            throw new ArgumentNullException(nameof(v));

        if (!v.StartsWith(Constants.DROPBOX_BASE_PATH))
            return $"{Constants.DROPBOX_BASE_PATH}{v.TrimEnd('/')}";

        return v.TrimEnd('/');
    }

    public static List<AclItem> RemoveNoneRoleItems(this List<AclItem> items)
    {
        // Removes, in place, every item whose Role equals Constants.ROLE_AS_OWNER. Equals is
        // called on the constant, so an item with a null Role is kept rather than throwing. A null
        // list is returned as null.
        items?.RemoveAll(item => Constants.ROLE_AS_OWNER.Equals(item.Role));
        return items;
    }
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal static class ListExtensions
{
    /// <summary>
    /// Only a null list throws; an empty list returns default(T), meaning null for reference types.
    /// </summary>
    internal static T FirstOrDefaultOrThrow<T>(List<T> items)
    {
        if (items == null)
            throw new ArgumentNullException();

        return items.Count > 0 ? items[0] : default;
    }

    internal static bool HasItems<T>(List<T> items)
    {
        if (items == null)
            throw new ArgumentNullException();
        // Returns true when the list holds at least one item, and false for an empty list; a null
        // list throws.
        return items.Count == 0 ? false : true;
    }
}

#endregion
