/*
 * Declares the read side of Dropbox access: it identifies the current and admin team members and
 * looks up teams and profiles. It also lists folders, runs environment scans, fetches metadata,
 * checks sharing ownership and streams byte ranges of documents. Instances come from
 * IDropboxServiceFactory.CreateServiceReader.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using mireza.Migration.Core;
using mireza.Migration.Dropbox.EnvironmentScan;
using mireza.Migration.Dropbox.Models.V2;
using System.Collections.Generic;
using System.IO;



namespace mireza.Migration.Dropbox
{
    public interface IDropboxServiceReader
    {
        string UserTeamMemberId { get; }
        string AdminTeamMemberId { get; }
        bool IsTeamOwner { get; }

        DropboxUserProfile.Profile UserTeamMemberProfile { get; }

        /// <summary>
        /// The from and to arguments bound a byte range of the document; retryCount is 0 unless a
        /// caller passes a retry attempt.
        /// </summary>
        Stream GetDropboxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);

        void SetUp(string email);
        List<DropboxSharedListFolder.SharedEntry> GetFoldersUserCanAccess();
        List<DropboxTeamMember.Member> GetTeamList();
        List<DropboxUserProfile> GetTeamMemberInfo(string email);

        DropboxEnvironmentScanResults EnvironmentScan(string folderPath, bool processPermissions, string cursor = null, string adminTeamMemberId = null);
        /// <summary>
        /// Takes the same parameters as the overload above plus a CancellationToken, placed before
        /// the optional cursor and admin ID.
        /// </summary>
        DropboxEnvironmentScanResults EnvironmentScan(string folderPath, bool processPermissions, System.Threading.CancellationToken cancellationToken, string cursor = null, string adminTeamMemberId = null);
        /// <summary>
        /// Takes the exporter's item and folder delegates as callbacks besides returning a list of
        /// entries; testConnection is false unless set.
        /// </summary>
        List<DropboxListFolder.ListFolderEntry> GetUsersFoldersFiles(string parentFolderName, DropboxUserExporter.ProcessDropboxItemDelegate processItem, DropboxUserExporter.ProcessDropboxFolderDelegate processFolder, string folderPath, bool hasAlternateRoot, int folderDepth, string adminTeamMemberId, bool testConnection = false);
        void UpdateFolderPath(DropboxListFolder.ListFolderEntry entry, int folderDepth);

        DropboxListFolder.ListFolderEntry GetMetadata(string path, bool getSharedFolderMembers = true, bool getSharedFileMembers = true, string adminTeamMemberId = null);
        DropboxFolderMetadata GetFolderMetadata(string sharedFolderId, string adminTeamMemberId = null);

        bool IsSharedFileOwner(string fileId, string userTeamMemberId, string adminMemberId);
        bool IsSharedFolderOwner(string sharedFolderId, string userTeamMemberId, string adminMemberId);

    }
}
