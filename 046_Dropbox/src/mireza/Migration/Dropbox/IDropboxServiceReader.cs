/*
 * Declares the read side of a Dropbox migration: member identities and profile, file content
 * streams, team and shared folder listings, environment scans from a folder path, folder walks
 * with item and folder callbacks, and metadata and ownership checks on shared items.
 * Implementations come from IDropboxServiceFactory.CreateServiceReader, built from
 * IDropboxServiceInitArgs.
 */
namespace mireza.Migration.Dropbox
{
    using System.Collections.Generic;
    using mireza.Migration.Core;
    using mireza.Migration.Dropbox.EnvironmentScan;
    using mireza.Migration.Dropbox.Models.V2;
    using System.IO;
    using System.Threading;

    public interface IDropboxServiceReader
    {
        string UserTeamMemberId { get; }

        string AdminTeamMemberId { get; }

        bool IsTeamOwner { get; }

        DropboxUserProfile.Profile UserTeamMemberProfile { get; }

        /// <summary>
        /// retryCount defaults to 0.
        /// </summary>
        Stream GetDropboxStream(
            InternalDocument document,
            long from,
            long to,
            string tempFile,
            int retryCount = 0);

        void SetUp(string email);
        /// <summary>
        /// Same as the overload above, with a getRootPathInfo flag added.
        /// </summary>
        void SetUp(string email, bool getRootPathInfo);

        List<DropboxSharedListFolder.SharedEntry> GetFoldersUserCanAccess();

        List<DropboxTeamMember.Member> GetTeamList();

        List<DropboxUserProfile> GetTeamMemberInfo(string email);

        /// <summary>
        /// cursor and adminTeamMemberId default to null.
        /// </summary>
        DropboxEnvironmentScanResults EnvironmentScan(
            string folderPath,
            bool processPermissions,
            string cursor = null,
            string adminTeamMemberId = null);

        /// <summary>
        /// Differs from the overload above only in taking a CancellationToken.
        /// </summary>
        DropboxEnvironmentScanResults EnvironmentScan(
            string folderPath,
            bool processPermissions,
            CancellationToken cancellationToken,
            string cursor = null,
            string adminTeamMemberId = null);

        /// <summary>
        /// Takes DropboxUserExporter delegates that handle each item and each folder.
        /// testConnection, isTeamSpace and isRootFolder default to false, and pathRoot defaults to
        /// null.
        /// </summary>
        List<DropboxListFolder.ListFolderEntry> GetUsersFoldersFiles(
            string parentFolderName,
            DropboxUserExporter.ProcessDropboxItemDelegate processItem,
            DropboxUserExporter.ProcessDropboxFolderDelegate processFolder,
            string folderPath,
            bool hasAlternateRoot,
            int folderDepth,
            string adminTeamMemberId,
            bool testConnection = false,
            string pathRoot = null,
            bool isTeamSpace = false,
            bool isRootFolder = false);

        void UpdateFolderPath(DropboxListFolder.ListFolderEntry entry, int folderDepth);

        /// <summary>
        /// Shared folder and shared file member lookups both default to true, so a caller must pass
        /// false to skip them.
        /// </summary>
        DropboxListFolder.ListFolderEntry GetMetadata(
            string path,
            bool getSharedFolderMembers = true,
            bool getSharedFileMembers = true,
            string adminTeamMemberId = null,
            string pathRoot = null,
            string rootPath = null);

        DropboxFolderMetadata GetFolderMetadata(
            string sharedFolderId,
            string adminTeamMemberId = null,
            string pathRoot = null);

        /// <summary>
        /// Both ownership checks take the same user and admin member id pair, applied to a file id
        /// here and to a shared folder id below.
        /// </summary>
        bool IsSharedFileOwner(
            string fileId,
            string userTeamMemberId,
            string adminMemberId);

        bool IsSharedFolderOwner(
            string sharedFolderId,
            string userTeamMemberId,
            string adminMemberId);

        void ProcessItem(
            DropboxProcessItemArgs dropboxProcessItemArgs);
    }
}
