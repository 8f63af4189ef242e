/*
 * Declares the write and administration side of Dropbox access. It covers uploads, folder and team
 * folder creation, sharing membership changes, file property templates and team-wide lookups of
 * users, groups and namespaces. Most members take a DropboxClientArgs before their request
 * argument, while team-level members such as GetGroups or CreateTeamFolder take only the request.
 * Some Dropbox operations run as async jobs, so they come in pairs: a launch call returns a result
 * carrying a job id, which the matching Check method then polls. Instances come from
 * IDropboxServiceFactory.CreateServiceWriter.
 */
using mireza.Migration.Core;
using mireza.Common;
using Dropbox.Api;
using Dropbox.Api.Async;
using Dropbox.Api.FileProperties;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using Dropbox.Api.TeamCommon;
using Dropbox.Api.Users;
using NLog;
using System.Collections.Generic;
using System.IO;


namespace mireza.Migration.Dropbox
{
    public interface IDropboxServiceWriter
    {
        /// <summary>
        /// Exposes the SDK team client itself, beside the wrapped calls below.
        /// </summary>
        DropboxTeamClient TeamClient { get; }

        FeaturesGetValuesBatchResult FeaturesGetValues(FeaturesGetValuesBatchArg featuresGetValues);
        FileMetadata UploadSessionFinish(DropboxClientArgs dropboxServiceArg, UploadSessionFinishArg uploadSessionFinishArg, Stream stream);
        void HardDeleteFile(DropboxClientArgs dropboxServiceArg, DeleteArg deleteArg);
        /// <summary>
        /// Returns both lookups in one call through out parameters, each a dictionary keyed by
        /// string.
        /// </summary>
        void GetCachedUsersGroups(out Dictionary<string, DropboxBasicUser> allUsers, out Dictionary<string, DropboxBasicGroup> allGroups);
        MemberAccessLevelResult UpdateFileMember(DropboxClientArgs dropboxServiceArg, UpdateFileMemberArgs updateFileMemberArg);
        List<PropertiesSearchMatch> PropertiesSearch(DropboxClientArgs dropboxServiceArg, PropertiesSearchArg propertiesSearchArg);
        CreateFolderResult CreateFolder(DropboxClientArgs dropboxServiceArg, CreateFolderArg createFolderArg);
        TeamFolderMetadata CreateTeamFolder(TeamFolderCreateArg teamFolderCreateArg);
        List<GroupSummary> GetGroups(GroupsListArg groupsListArg);
        FileMemberRemoveActionResult RemoveFileMember(DropboxClientArgs dropboxServiceArg, RemoveFileMemberArg removeFileMemberArg);
        List<AclItem> GetFileAcls(DropboxClientArgs dropboxServiceArg, string fileId);
        Metadata GetFileMetadata(DropboxClientArgs dropboxServiceArg, GetMetadataArg getMetadataArg);
        List<AclItem> GetFolderAcls(DropboxClientArgs dropboxServiceArg, string sharedFolderId);
        List<TeamFolderMetadata> TeamFolderListList(TeamFolderListArg teamFolderListArg);
        List<NamespaceMetadata> TeamNamespacesList(TeamNamespacesListArg teamNamespacesListArg);
        /// <summary>
        /// Polls a job started by ShareFolder; the PollArg carries the async job id from that
        /// launch result.
        /// </summary>
        ShareFolderJobStatus CheckShareJobStatus(DropboxClientArgs dropboxServiceArg, PollArg pollArg);
        RemoveMemberJobStatus CheckRemoveMemberJobStatus(DropboxClientArgs dropboxServiceArg, PollArg pollArg);
        MemberAccessLevelResult UpdateFolderMember(DropboxClientArgs dropboxServiceArg, UpdateFolderMemberArg updateFolderMemberArg);
        LaunchResultBase RemoveFolderMember(DropboxClientArgs dropboxServiceArg, RemoveFolderMemberArg removeFolderMemberArg);
        SharedItemAcls ListFolderMembers(DropboxClientArgs dropboxServiceArg, ListFolderMembersArgs listFolderMembersArgs);
        /// <summary>
        /// Pairs with CreateFolderBatchCheck, which takes the async job id as a plain string rather
        /// than a PollArg.
        /// </summary>
        CreateFolderBatchLaunch CreateFolderBatch(DropboxClientArgs dropboxServiceArg, CreateFolderBatchArg createFolderBatchArg);
        CreateFolderBatchJobStatus CreateFolderBatchCheck(DropboxClientArgs dropboxServiceArg, string asyncJobId);
        GetTemplateResult GetTemplate(string templateId);
        ListTemplateResult ListTemplates();
        ShareFolderLaunch ShareFolder(DropboxClientArgs dropboxServiceArg, ShareFolderArg shareFolderArg);
        AddTemplateResult AddTemplate(AddTemplateArg addTemplateArg);
        /// <summary>
        /// The global:: prefix is required because, inside mireza.Migration.Dropbox, the bare name
        /// Dropbox would bind to this project's namespace instead of the SDK.
        /// </summary>
        List<global::Dropbox.Api.Team.TeamMemberInfo> GetUsers(MembersListArg membersListArg);

        void AddFolderMembers(DropboxClientArgs dropboxServiceArg, AddFolderMemberArg addFolderMemberArg);
        void AddFileMembers(DropboxClientArgs dropboxServiceArg, AddFileMemberArgs addFileMemberArgs);

        /// <summary>
        /// This is the only member that also takes an IDbAccess; isOwner is nullable so callers can
        /// leave ownership unstated.
        /// </summary>
        void SaveFolders(IDbAccess dbAccess, DropboxClientArgs dropboxServiceArg, ListFolderArg listFolderArg, string zenroVoTemplateId,
            string userId, bool? isOwner = null, string parentFolderId = null, string userEmail = null, bool isTestConnection=false);
        FullAccount GetUserFullAccount(DropboxClientArgs dropboxServiceArg);
        /// <summary>
        /// Takes the InternalDocument being uploaded beside its stream, plus a chunkSize for
        /// splitting the upload.
        /// </summary>
        ChunkUploadResult ChunkUpload(DropboxClientArgs dropboxServiceArg, CommitInfo commitInfo, Stream stream, InternalDocument internalDocument, int chunkSize);

        /// <summary>
        /// Launches a batch finish of upload sessions; the job is then polled with
        /// UploadSessionFinishBatchCheck.
        /// </summary>
        UploadSessionFinishBatchLaunch UploadSessionFinishBatch(DropboxClientArgs dropboxServiceArg, UploadSessionFinishBatchArg uploadSessionFinishBatchArg);
        UploadSessionFinishBatchJobStatus UploadSessionFinishBatchCheck(DropboxClientArgs dropboxServiceArg, PollArg pollArg);
    }
}
